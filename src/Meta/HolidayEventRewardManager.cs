using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Holiday campaigns: one reward per campaign day (app file HolidayEventRewards.xml, dates
/// dd/MM/yyyy by DateTimeUtil's date). Each day's rewardId is a RewardDetailList entry, so the
/// RewardManager keeps it to one claim and reports it to the server; gold is paid by that entry,
/// items go to the GiftManager. Items the registered checker reports locked are not paid.
/// </summary>
public class HolidayEventRewardManager
{
	public enum EventRewardStatus
	{
		NotInitialized,
		Locked,
		Available,
		Redeemed
	}

	public const string RewardListFile = "HolidayEventRewards.xml";
	const string DateFormat = "dd/MM/yyyy";

	RewardManager rewardManager;
	GiftManager giftManager;
	List<HolidayEventReward> rewardList;
	Func<string, bool> isItemUnlocked = itemID => true;

	public HolidayEventRewardManager(RewardManager rewardManager, GiftManager giftManager)
	{
		this.rewardManager = rewardManager;
		this.giftManager = giftManager;
		rewardList = XML.DeserializeObject<List<HolidayEventReward>>(FileManager.LoadAppFile(RewardListFile)) ?? new List<HolidayEventReward>();
	}

	public void RegisterItemStatusChecker(Func<string, bool> itemStatusChecker)
	{
		isItemUnlocked = itemStatusChecker;
	}

	public bool IsCampaignActive(string campaign)
	{
		return GetTodayReward(campaign) != null;
	}

	/// <summary>Today's reward of the campaign with its status worked out; null on a day without one.</summary>
	public HolidayEventReward GetTodayReward(string campaign)
	{
		string today = DateTimeUtil.Inst.ServerDate.ToString(DateFormat, CultureInfo.InvariantCulture);
		HolidayEventReward reward = rewardList.Find(r => r.date == today && string.Equals(r.campaign, campaign, StringComparison.OrdinalIgnoreCase));
		if (reward != null)
		{
			if (!rewardManager.IsRewardAvailable(reward.rewardId))
				reward.status = EventRewardStatus.Redeemed;
			else
				reward.status = (reward.randomRewardsList.Count > 0 ? reward.randomRewardsList.Exists(IsUnlocked) : IsUnlocked(reward)) ? EventRewardStatus.Available : EventRewardStatus.Locked;
		}
		return reward;
	}

	/// <summary>
	/// Pays today's reward once; a weighted day draws one of its unlocked options by weight.
	/// Returns what was paid, or null when nothing was.
	/// </summary>
	public HolidayEventRewardAbstract RedeemTodayReward(string campaign)
	{
		HolidayEventReward reward = GetTodayReward(campaign);
		if (reward == null || reward.status != EventRewardStatus.Available)
			return null;

		HolidayEventRewardAbstract paid = reward.randomRewardsList.Count > 0 ? Draw(reward.randomRewardsList.FindAll(IsUnlocked)) : reward;
		// The day's claim; on a gold day this also pays its gold.
		rewardManager.RedeemReward(reward.rewardId);
		if (paid != reward && IsGold(paid))
			rewardManager.RedeemReward(paid.rewardId);
		else if (!IsGold(paid))
			giftManager.AddGift(paid.rewardType, null, paid.rewardAmount);

		reward.status = EventRewardStatus.Redeemed;
		paid.status = EventRewardStatus.Redeemed;
		return paid;
	}

	static bool IsGold(HolidayEventRewardAbstract reward)
	{
		return string.Equals(reward.rewardType, RewardType.GOLD.ToString(), StringComparison.OrdinalIgnoreCase);
	}

	bool IsUnlocked(HolidayEventRewardAbstract reward)
	{
		return IsGold(reward) || isItemUnlocked(reward.rewardType);
	}

	static RandomHolidayEventReward Draw(List<RandomHolidayEventReward> options)
	{
		int total = 0;
		options.ForEach(o => total += o.weight);
		int roll = UnityEngine.Random.Range(0, total);
		foreach (RandomHolidayEventReward option in options)
		{
			roll -= option.weight;
			if (roll < 0)
				return option;
		}
		return options[options.Count - 1];
	}
}

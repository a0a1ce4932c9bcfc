using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Holiday campaigns: one reward per campaign day (app file HolidayEventRewards.xml, dates
/// dd/MM/yyyy by DateTimeUtil's date). Each day's rewardId is a RewardDetailList entry: one the
/// RewardManager has paid counts as redeemed. Items the registered checker reports locked lock the day.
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
	List<HolidayEventReward> rewardList;
	Func<string, bool> isItemUnlocked = itemID => true;

	public HolidayEventRewardManager(RewardManager rewardManager, GiftManager giftManager)
	{
		this.rewardManager = rewardManager;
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

	static bool IsGold(HolidayEventRewardAbstract reward)
	{
		return string.Equals(reward.rewardType, RewardType.GOLD.ToString(), StringComparison.OrdinalIgnoreCase);
	}

	bool IsUnlocked(HolidayEventRewardAbstract reward)
	{
		return IsGold(reward) || isItemUnlocked(reward.rewardType);
	}
}

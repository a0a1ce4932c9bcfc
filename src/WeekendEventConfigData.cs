/*
 * Holds the weekend event settings: a cooldown length in hours, the reward packs that can be drawn
 * and the level tags to skip. Both lists are filled from comma-separated config text.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class WeekendEventConfigData : BaseEventConfigData
{
    public WeekendEventConfigData()
    {
        IgnoreLevelList = new HashSet<string>();
        AvaliableRewardList = new List<WeekendEventRewardData>();    
    }

    public float CooldownDurationInHour { get; set; }
    public List<WeekendEventRewardData> AvaliableRewardList { get; private set; }

    public HashSet<string> IgnoreLevelList { get; private set; }

    /// <summary>
    /// Empty text or "none" in any letter case keeps the current set. Any other text replaces the
    /// set with the comma-split entries, which are not trimmed, so each entry must match a level
    /// tag exactly.
    /// </summary>
    public void SetupIgnoreLevelList(string rawData)
    {
        if (string.IsNullOrEmpty(rawData))
        {
            return;
        }

        if (rawData.ToLowerInvariant() == "none")
        {
            return;
        }

        IgnoreLevelList = new HashSet<string>(rawData.Split(',').ToList());
    }

    /// <summary>
    /// Appends to the list rather than replacing it, giving each entry an amount of 1. Listing a
    /// pack twice makes it twice as likely in the manager's uniform random pick.
    /// </summary>
    public void SetRewardData(string rewardString)
    {
        if (!string.IsNullOrEmpty(rewardString) && rewardString.ToLowerInvariant() != "none")
        {
            List<string> rewardList = rewardString.Split(',').ToList();

            foreach (string rd in rewardList)
            {
                SetReward(rd, 1);
            }
        }
        else
        {
            UnityEngine.Debug.LogError("Reward Data for Weekend Event cannot be null!");
        }
    }

    private void SetReward(string rewardType, int amount)
    {
        WeekendEventRewardData reward = new WeekendEventRewardData();
        reward.RewardTypeString = rewardType;
        reward.Amount = amount;
        AvaliableRewardList.Add(reward);
    }

}

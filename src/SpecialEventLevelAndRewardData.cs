/*
 * Describes a special-event reward pack tied to one level, whose number is parsed from a LevelID
 * string made of a prefix, an underscore and a number. GetRewardData and CreateFakeReward both
 * stamp rewards with the first-finish-level action and that parsed number. GetFakeRewardData
 * builds a fixed pair of reward lists from the pack type, and GetRewardOpenPrice maps a level
 * number to a price tier.
 */
using System;
using System.Collections.Generic;

public class SpecialEventLevelAndRewardData : RewardPackData
{
    public string LevelID { get; set; }

    /// <summary>
    /// Takes the text between the first and second underscore, so "Event_12" and "Event_12_b" both
    /// give 12, while null or empty gives 0. A non-numeric segment makes Convert.ToInt32 throw a
    /// FormatException.
    /// </summary>
    public int GetLevelID()
    {
        int levelId = 0;

        if (!string.IsNullOrEmpty(LevelID))
        {
            string[] parts = LevelID.Split('_');
            levelId = Convert.ToInt32(parts[1]);
        }

        return levelId;
    }

    /// <summary>
    /// Starts from the rewards that GetPackData returns and sets the action and level on each of
    /// them, so the returned rewards carry this pack's parsed level number.
    /// </summary>
    public override List<Reward> GetRewardData()
    {
        List<Reward> rewardData = GetPackData();
        foreach (Reward reward in rewardData)
        {
            reward.ActionType = ActionType.FIRST_FINISH_LEVEL;
            reward.Level = GetLevelID();
        }
        return rewardData;
    }

    /// <summary>
    /// Always returns exactly two lists, the first and then the second. A pack with a single entry
    /// leaves the second list empty, and a RewardTypeString that matches no case returns two empty
    /// lists. For example, pack 5 yields [5 GOLD] and [10 GOLD, 1 destroy_object].
    /// </summary>
    public List<List<Reward>> GetFakeRewardData()
    {
        List<List<Reward>> fakeRewardData = new List<List<Reward>>();
        List<Reward> firstRewardList = new List<Reward>();
        List<Reward> secondRewardList = new List<Reward>();

        switch (RewardTypeString)
        {
            case REWARD_BOOSTER_PACK_1:
                firstRewardList.Add(CreateFakeReward(RewardType.destroy_object, 1));
                break;
            case REWARD_BOOSTER_PACK_2:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 10));
                break;
            case REWARD_BOOSTER_PACK_3:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 15));
                break;
            case REWARD_BOOSTER_PACK_4:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 7));
                secondRewardList.Add(CreateFakeReward(RewardType.GOLD, 15));
                break;
            case REWARD_BOOSTER_PACK_5:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 5));
                secondRewardList.Add(CreateFakeReward(RewardType.GOLD, 10));
                secondRewardList.Add(CreateFakeReward(RewardType.destroy_object, 1));
                break;
            case REWARD_BOOSTER_PACK_6:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 5));
                break;
            case REWARD_BOOSTER_PACK_7:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 6));
                secondRewardList.Add(CreateFakeReward(RewardType.destroy_object, 2));
                secondRewardList.Add(CreateFakeReward(RewardType.GOLD, 2));
                break;
            case REWARD_BOOSTER_PACK_8:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 3));
                secondRewardList.Add(CreateFakeReward(RewardType.destroy_object, 2));
                break;
            case REWARD_BOOSTER_PACK_9:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 3));
                secondRewardList.Add(CreateFakeReward(RewardType.destroy_object, 4));
                break;
            case REWARD_BOOSTER_PACK_10:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 9));
                firstRewardList.Add(CreateFakeReward(RewardType.destroy_object, 2));
                secondRewardList.Add(CreateFakeReward(RewardType.GOLD, 8));
                secondRewardList.Add(CreateFakeReward(RewardType.destroy_object, 1));
                break;
            case REWARD_BOOSTER_PACK_13:
                firstRewardList.Add(CreateFakeReward(RewardType.destroy_object, 4));
                secondRewardList.Add(CreateFakeReward(RewardType.GOLD, 3));
                break;
            case REWARD_BOOSTER_PACK_14:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 8));
                secondRewardList.Add(CreateFakeReward(RewardType.destroy_object, 2));
                break;
            case REWARD_BOOSTER_PACK_15:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 7));
                firstRewardList.Add(CreateFakeReward(RewardType.destroy_object, 3));
                secondRewardList.Add(CreateFakeReward(RewardType.GOLD, 7));
                secondRewardList.Add(CreateFakeReward(RewardType.destroy_object, 1));
                break;
            case REWARD_BOOSTER_PACK_16:
                firstRewardList.Add(CreateFakeReward(RewardType.destroy_object, 4));
                secondRewardList.Add(CreateFakeReward(RewardType.GOLD, 3));
                break;
            case REWARD_BOOSTER_PACK_17:
                firstRewardList.Add(CreateFakeReward(RewardType.GOLD, 8));
                firstRewardList.Add(CreateFakeReward(RewardType.destroy_object, 1));
                secondRewardList.Add(CreateFakeReward(RewardType.GOLD, 9));
                secondRewardList.Add(CreateFakeReward(RewardType.destroy_object, 4));
                break;
        }

        fakeRewardData.Add(firstRewardList);
        fakeRewardData.Add(secondRewardList);
        return fakeRewardData;
    }

    /// <summary>
    /// Applies the same action and level stamping as GetRewardData, so fake and real rewards carry
    /// the same level number.
    /// </summary>
    private Reward CreateFakeReward(RewardType rewardType, int value)
    {
        Reward reward = new Reward();
        reward.ActionType = ActionType.FIRST_FINISH_LEVEL;
        reward.Level = GetLevelID();
        reward.RewardType = rewardType;
        reward.Value = value;
        return reward;
    }

    /// <summary>
    /// The checks run from the top, so the exact match on 15 wins before the band for 11 and above.
    /// Level 15 gives 59; 11 to 14 and anything above 15 give 49; 7 to 10 give 39; 4 to 6 give 24;
    /// 1 to 3 give 17; zero or a negative number gives 99.
    /// </summary>
    public int GetRewardOpenPrice(int levelId)
    {
        if (levelId == 15)
        {
            return 59;
        }

        if (levelId >= 11)
        {
            return 49;
        }

        if (levelId >= 7)
        {
            return 39;
        }

        if (levelId >= 4)
        {
            return 24;
        }

        if (levelId >= 1)
        {
            return 17;
        }

        return 99;
    }
}

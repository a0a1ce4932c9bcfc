/*
 * Turns a weekend reward pack into rewards stamped with the weekend-challenge action and a level
 * of -1.
 */
using System.Collections.Generic;

public class WeekendEventRewardData : RewardPackData
{
    public override List<Reward> GetRewardData()
    {
        List<Reward> rewardData = GetPackData();
        foreach (Reward reward in rewardData)
        {
            reward.ActionType = ActionType.WEEKEND_CHALLENGE;
            reward.Level = -1;
        }
        return rewardData;
    }
}

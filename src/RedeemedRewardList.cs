/*
 * Records which rewards were redeemed and for which levels, and merges an older list into this one
 * by reward id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RedeemedRewardList : List<RedeemedReward>, IUserData
{
    public void GenerateDefaultData()
    {
        this.Clear();
    }

    /// <summary>
    /// Example: this list {A:[1,2]} merged with old {A:[2,3], B:[5]} gives A:[1,2,3] and adds the B
    /// object itself; an existing reward keeps its own LastRedeemedTime.
    /// </summary>
    public void MergeWith(RedeemedRewardList old)
    {
        foreach (var oldReward in old)
        {
            var newReward = this.Find(r => r.RewardId == oldReward.RewardId);
            if (newReward != null)
            {
                var levels = newReward.LevelIdList.ToArray<int>();
                var oldLevels = oldReward.LevelIdList.ToArray<int>();
                newReward.LevelIdList = levels.Union(oldLevels).ToList<int>();
            }
            else
            {
                this.Add(oldReward);
            }
        }
    }
}

public class RedeemedReward
{
    public string RewardId;
    public DateTime LastRedeemedTime;
    public List<int> LevelIdList = new List<int>();
}

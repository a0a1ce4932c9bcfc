/*
 * All per-level friend score groups, saved as one user-data list with empty defaults.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendScoreList : List<FriendScoreLevel>, IUserData
{
    public FriendScoreList() : base() { }

    public void GenerateDefaultData() { }
}

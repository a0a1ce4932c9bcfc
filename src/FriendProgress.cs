using UnityEngine;
using System;


public class FriendProgress
{
    #region Public Methods
    /// <summary>
    /// Initializes a new instance of the <see cref="FriendProgress"/> class for xml serialize
    /// </summary>
    public FriendProgress () {}

    public FriendProgress(int levelId, string[] friendSocialIds, DateTime[] lastPlayTimes)
    {
        LevelId = levelId;
        FriendSocialIds = friendSocialIds;
        LastPlayTimes = lastPlayTimes;
    }
    #endregion

    #region Data Serialize
    /// <summary>
    /// Level Id
    /// </summary>
    public int LevelId;
    /// <summary>
    /// Facebook IDs of friends who have played this level. Format string
    /// </summary>
    public string[] FriendSocialIds;
    /// <summary>
    /// Last time user played this level. Same Format as FriendSocialIds
    /// </summary>
    public DateTime[] LastPlayTimes;
    #endregion
}

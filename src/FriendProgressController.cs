/*
 * Keeps the friend progress and score lists it is given and answers level-based queries over them.
 * It also caches friends whose last play on a level is older than an idle threshold. The idle list
 * is built in the constructor and rebuilt only when GenerateIdleFriendDict is called again, which
 * is why FriendProgressHandler calls it after SetFriendProgressList.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class FriendProgressController
{
	private FriendProgressList friendProgressList;
	private FriendScoreList friendScoreList;
	private List<IdleFriend> idleFriendList;        //This cache is needed because checking idlefriend might overload

    public FriendProgressController( FriendProgressList friendProgressList, FriendScoreList friendScoreList)
    {
		this.friendProgressList = friendProgressList;
		this.friendScoreList = friendScoreList;
        GenerateIdleFriendDict();
    }

    public void SetFriendProgressList(FriendProgressList friendProgressList)
    {
        this.friendProgressList = friendProgressList;
    }

    public void SetFriendScoreList(FriendScoreList friendScoreList)
    {
        this.friendScoreList = friendScoreList;
    }

	public List<FriendProgress> GetFriendProgress( int fromLevelId, int toLevelId, int[] gateIds=null)
	{
		// Level ranges are inclusive, and gate ids add levels outside them; for example, 1 to 10
		// with gates {15} returns levels 1 through 10 plus 15.
		var res = friendProgressList.FindAll(m=>
        	(m.LevelId>=fromLevelId && m.LevelId <= toLevelId)||
            (gateIds!=null &&gateIds.Contains(m.LevelId))
		);
        return res;
	}

    public FriendScoreLevel GetFriendScore(int levelId)
    {
        // Returns the first score entry for the level, or null when there is none.
        return friendScoreList.Find(m => m.LevelId == levelId);
    }

    public List<IdleFriend> GetIdleFriendList()
    {
        return idleFriendList;
    }

    public void GenerateIdleFriendDict()
    {
        TimeSpan testSpan;
        double idleDays;
        if (UnityEngine.Debug.isDebugBuild)
        {
            // Debug builds use a 30-minute threshold, about 0.0208 days.
            testSpan = TimeSpan.FromMinutes(30);
            idleDays = testSpan.TotalDays;

        }else
        {
            idleDays = PPLSDKConfig.inst.DaysFriendIdle;
        }

        var idleFriendList1 = new List<IdleFriend>();
        // Entries with no friend ids are skipped.
        var friendProgressList1 = friendProgressList.Where(l => l.FriendSocialIds.Length > 0).ToList();
        foreach(var friendProgress in friendProgressList1)
        {
            // LastPlayTimes and FriendSocialIds are read by the same index, so each time must line
            // up with the id at that position.
            for(int i =0;i<friendProgress.LastPlayTimes.Length;i++)
            {
                double diff = (DateTime.UtcNow - friendProgress.LastPlayTimes[i].ToUniversalTime()).TotalDays;

                if (diff >= idleDays)
                {
                    // IdleDays is truncated: 3.9 days gives 3, and in a debug build 45 minutes
                    // gives 0.
                    idleFriendList1.Add(new IdleFriend
                    {
                        SocialId = friendProgress.FriendSocialIds[i],
                            LevelId = friendProgress.LevelId,
                            IdleDays = (int)diff
                    });
                }
            }
        }

        // The cached list is replaced only after the new one is fully built.
        idleFriendList = idleFriendList1;
    }
}

public class IdleFriend
{
    public string SocialId;
    public int IdleDays;
    public int LevelId;
}

/*
 * Keeps a player's saved progress: each level's score and play count, each gate's map pieces and
 * friend pieces, permanent boosters, and the highest unlocked level. Most mutators create a
 * missing level or gate entry on demand instead of failing. Boosters and friend ids stay unique,
 * and the unlock level, play counts and bought pieces only grow. MergeWith folds server data into
 * this copy by keeping maxima, summing play counts and taking unions.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerProgress : IUserData
{
    protected int lastLevelUnlocked;
    public SerializableDictionary<int, LevelProgressData> AllLevelsData { get; set; }
    public List<string> PermanentBoosterList;
    public List<GateProgressData> AllGateData;

    public int LastLevelUnlocked
    {
        get
        {
            return lastLevelUnlocked;
        }
        set
        {
            // Lower or equal values are ignored, so unlocking level 5 after level 8 leaves 8.
            if (value > lastLevelUnlocked)
            {
                lastLevelUnlocked = value;
            }
        }
    }

    #region Public Methods
    /// <summary>
    /// Collections start empty rather than null, so lookups work on a fresh instance.
    /// </summary>
    public PlayerProgress()
    {
        AllLevelsData = new SerializableDictionary<int, LevelProgressData>();
        AllGateData = new List<GateProgressData>();
        PermanentBoosterList = new List<string>();
    }

    /// <summary>
    /// Generates some default data for Game Details, Stores the data in AllLevelsData and returns the
    /// same to the calling function
    /// </summary>
    public void GenerateDefaultData()
    {
		// Level 1 starts with score 0 and play count 0, and is the only unlocked level.
		AddLevelProgressData(new LevelProgressData(1, 0, 0));
		LastLevelUnlocked = 1;
    }

    /// <summary>
    /// Sets the value of the level progress.
    /// </summary>
    /// <param name="value">Value.</param>
    public void AddLevelProgressData(LevelProgressData levelProgressData)
    {
        // Keyed by LevelID, so a second entry for the same level replaces the first.
        AllLevelsData[levelProgressData.LevelID] = levelProgressData;
    }

    public void AddGateProgressData(GateProgressData gateProgressData)
    {
        AllGateData.Add(gateProgressData);
    }

    /// <summary>
    /// Sets the play count of a level, whenever a level is played.
    /// </summary>
    /// <param name="levelNumber">Level number.</param>
    public void IncreasePlayCount(int levelNumber)
    {
        // An existing entry goes through the grow-only PlayCount setter; a new level starts with
        // play count 1 and score 0.
        if (AllLevelsData.ContainsKey(levelNumber))
        {
            AllLevelsData[levelNumber].PlayCount++;
        }
        else
        {
            AddLevelProgressData(new LevelProgressData(levelNumber, 0, 1));
        }
    }

    public bool AddFriendMapPiece(int gateId, string friendId)
    {
        // A missing gate is created and stored first, so a piece can be recorded before the gate
        // is unlocked.
        var gateData = AllGateData.Find(g => g.GateId == gateId);
        
        if (gateData == null)
        {
            gateData = new GateProgressData(gateId);
            AllGateData.Add(gateData);
        }

        // Returns false for a friend already counted at this gate, leaving the data unchanged.
        if (gateData.FriendList.Contains(friendId))
        {
            return false;
        }

        gateData.AddFriendMapPiece(friendId);
        return true;
    }

    public void UnlockGate(int gateId)
    {
        // Unlocking only ensures a gate entry exists; an existing entry is left as is.
        if (!AllGateData.Exists(g => g.GateId == gateId))
        {
            AllGateData.Add(new GateProgressData(gateId));
        }
    }

    public bool AddPermanentBooster(string pBoosterName)
    {
        if (PermanentBoosterList.Contains(pBoosterName))
        {
            return false;
        }

        PermanentBoosterList.Add(pBoosterName);
        return true;
    }

    public void BuyMapPieces(int gateId, int mapPieces)
    {
        var gateData = AllGateData.Find(g => g.GateId == gateId);
        if (gateData == null)
        {
            gateData = new GateProgressData(gateId);
            AllGateData.Add(gateData);
        }

        // Passes through the grow-only setter: 3 plus 2 stores 5 and marks the gate for sync,
        // while a negative amount is ignored.
        gateData.BoughtMapPieces += mapPieces;
    }

    /// <summary>
    /// Method to submit score inside for particular level
    /// </summary>
    /// <param name="LevelNumber">Level Number</param>
    /// <param name="Score">Score to be submitted</param>
    public bool SubmitScoreForLevel(int levelNumber, int score, bool forceUpdate = false)
    {
        // Returns true when a score was stored. A new level always takes it; an existing level
        // takes it only if it beats the best or forceUpdate is set. For example, with a best of
        // 900, submitting 700 returns false unless forced.
        if (AllLevelsData.ContainsKey(levelNumber))
        {
            if (forceUpdate || AllLevelsData[levelNumber].Score < score)
            {
                AllLevelsData[levelNumber].Score = score;
                return true;
            }
        }
        else
        {
            AddLevelProgressData(new LevelProgressData(levelNumber, score));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Merge saving data from server
    /// Do not call this to merge from itself
    /// </summary>
    /// <param name="playerProgress1">Saving data from server</param>
    public void MergeWith(PlayerProgress playerProgress1)
    {
        LastLevelUnlocked = playerProgress1.LastLevelUnlocked;

        foreach (KeyValuePair<int, LevelProgressData> kp in playerProgress1.AllLevelsData)
        {
            if (AllLevelsData.ContainsKey(kp.Key))
            {
                // Scores keep the maximum while play counts add up; 3 local plays and 4 server
                // plays give 7, which the grow-only setter accepts.
                AllLevelsData[kp.Key].Score = Mathf.Max(AllLevelsData[kp.Key].Score, kp.Value.Score);
                AllLevelsData[kp.Key].PlayCount = kp.Value.PlayCount + AllLevelsData[kp.Key].PlayCount;
            }
            else
            {
                // The server's object itself is inserted, not a copy.
                AddLevelProgressData(kp.Value);

            }
        }
        foreach (GateProgressData gateData in playerProgress1.AllGateData)
        {
            var existingGateData = AllGateData.Find(g => g.GateId == gateData.GateId);

            if (existingGateData != null)
            {
                // Bought pieces take the larger count; friend ids are unioned without duplicates.
                if (existingGateData.BoughtMapPieces < gateData.BoughtMapPieces)
                {
                    existingGateData.BoughtMapPieces = gateData.BoughtMapPieces;
                }

                foreach (var friendId in gateData.FriendList)
                {
                    if (!existingGateData.FriendList.Contains(friendId))
                    {
                        existingGateData.FriendList.Add(friendId);
                    }
                }
            }
            else
            {
                // Unknown gates are added by reference from the server data.
                AddGateProgressData(gateData);
            }
        }

        foreach (var permaBooster in playerProgress1.PermanentBoosterList)
        {
            if (!PermanentBoosterList.Contains(permaBooster))
            {
                PermanentBoosterList.Add(permaBooster);
            }
        }
    }

    /// <summary>
    /// Resets the progress of a level play using level number.
    /// </summary>
    /// <param name="levelNumbner">Level numbner.</param>
    public void ResetScoreForLevel(int levelNumbner)
    {
        // Only the score is cleared; the entry must already exist, and the Score setter marks it
        // for sync.
        this.AllLevelsData[levelNumbner].Score = 0;
    }
    #endregion
}

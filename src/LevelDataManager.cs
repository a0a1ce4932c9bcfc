/*
 * Static store for level and chapter data that the rest of the game queries by id. Init must run
 * first: it fills the level list from a loader the caller supplies, then reads chapter records
 * from a JSON resource, which also sets the coming-soon and last-gate node ids. Lookups map a node
 * id to its chapter, treating ids above 10000 as gates and lower ids as levels. The selected level
 * is kept in one static slot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelDataManager
{
    public static List<LevelData> levelDataPack;
    public static AdventureData adventureData;
    private static LevelData selectedLevelData;

    public delegate List<LevelData> DelegateLoadLevelDataPack();

    /// <summary>
    /// These defaults hold until LoadAdventureData succeeds; they are then overwritten with the
    /// highest chapter's last level and gate.
    /// </summary>
    public static int ComingSoonNodeId = 1;
    public static int LastGateNodeId = 10001;

    #region for use

    public static void Init(DelegateLoadLevelDataPack LoadLevelDataPack)
    {
        levelDataPack = LoadLevelDataPack.Invoke();
        adventureData = LoadAdventureData();
    }

    public static LevelData GetLevelDataById(int levelId)
    {
        // Returns null when no level has the id, and throws NullReferenceException if Init has not
        // run.
        return levelDataPack.Find(m => m.id == levelId);
    }

    public static int levelCount
    {
        get
        {
            // Taken from the last chapter in list order, so it assumes the chapters are stored in
            // ascending order.
            return adventureData == null ? 0 : adventureData[adventureData.Count - 1].LastLevelId;
        }
    }

    public static void SelectLevelById(int id)
    {
        LevelData levelData = LevelDataManager.GetLevelDataById(id);
        selectedLevelData = levelData;
    }

    public static void SelectWeekendLevelByName(string levelname)
    {
        selectedLevelData = WeekendLevelDataManager.GetLevelDataByName(levelname);
    }

    public static LevelData GetSelectedLevelData()
    {
        return selectedLevelData;
    }

    public static void ClearSelectedLevleData()
    {
        selectedLevelData = null;
    }

    #endregion

    #region adventure related

    public static AdventureData LoadAdventureData()
    {
        var json = FileManager.LoadJson<ChapterData[]>("LevelData/AdventureData");

        if (json == null)
        {
            Debug.LogError("AdventureData.json not found. You may need to convert AdventureData.xml to json using PPL Tools->Xml to Json->Typed and convert all type in that menu.");
            return null;
        }

        var advData = new AdventureData();
        advData.AddRange(json);
        setComingSoonByAdventureData(advData);
        return advData;
    }

    static void setComingSoonByAdventureData(AdventureData adv)
    {
        // OrderBy picks the chapter with the highest ChapterId whatever the list order; an empty
        // list makes Last throw.
        var chapterData = adv.OrderBy(m => m.ChapterId).Last();
        ComingSoonNodeId = chapterData.LastLevelId;
        LastGateNodeId = chapterData.GateId;
    }

    public static int GetChapterNo(int nodeId)
    {
        Debug.Log("GetCurrentChapterNo " + nodeId);
        if (adventureData != null)
        {
            if (nodeId > 10000)
            {
                var cpData = adventureData.Find(m => m.GateId == nodeId);
                if (cpData != null)
                {
                    return cpData.ChapterId;
                }
            }
            else
            {
                // Find returns the first chapter whose LastLevelId is at least the id, which is
                // correct only when chapters are ordered by level range: with last levels 20 and
                // 40, node 25 skips the first chapter and lands in the second.
                var cpData = adventureData.Find(m => nodeId <= m.LastLevelId);
                if (cpData != null)
                {
                    return cpData.ChapterId;
                }
            }
        }
        // A result of -1 means there is no data, an unknown gate, or a level past every chapter.
        return -1;
    }

    public static int ChapterCount { get { return adventureData == null ? 0 : adventureData.Count; } }

    public static ChapterData GetChapterData(int nodeId)
    {
        if (adventureData != null)
        {
            if (nodeId > 10000)
            {
                var cpData = adventureData.Find(m => m.GateId == nodeId);
                if (cpData != null)
                {
                    return cpData;
                }
            }
            else
            {
                var cpData = adventureData.Find(m => nodeId <= m.LastLevelId);
                if (cpData != null)
                {
                    return cpData;
                }
            }
        }

        Debug.LogError("Node Not found " + nodeId);
        return null;
    }

    public static int GetWorldIdByLevelId(int levelId)
    {
        // Here too, ids above 10000 are treated as gate ids; a miss yields world 0 after
        // GetChapterData logs an error.
        ChapterData chapterData = GetChapterData(levelId);
        if (chapterData != null) return chapterData.WorldId;
        else return 0;
    }

    public static int GetLastWorldId()
    {
        return adventureData.OrderBy(n => n.WorldId).Last().WorldId;
    }

    public static int[] GetChapterIdsByWorldId(int worldId)
    {
        return adventureData.Where(a => a.WorldId == worldId).Select(c => c.ChapterId).ToArray();
    }

    public static int GetLastChapterIdByWorldId(int worldId)
    {
        // Last with a predicate throws InvalidOperationException when the world has no chapter.
        return adventureData.OrderBy(n => n.ChapterId).Last(m => m.WorldId == worldId).ChapterId;
    }

    public static int GetFirstChapterIdByWorldId(int worldId)
    {
        return adventureData.OrderBy(n => n.ChapterId).First(m => m.WorldId == worldId).ChapterId;
    }

    public static int[] GetGateIdsByWorldId(int worldId)
    {
        return adventureData.FindAll(m => m.WorldId == worldId).Select(n => n.GateId).ToArray();
    }

    public static int GetMaxLevelIdByWorldId(int worldId)
    {
        // Unlike the id-sorted lookups above, these use list order, taking the last and the first
        // matching chapter as stored.
        return adventureData.FindLast(m => m.WorldId == worldId).LastLevelId;
    }

    public static int GetMinLevelIdByWorldId(int worldId)
    {
        return adventureData.Find(m => m.WorldId == worldId).FirstLevelId;
    }

    #endregion
}

/*
 * Remembers, per level, the list of boosters the player selected. LoadData fills the static
 * selectedBoosterData from the user file SelectedBoosterData.xml, or starts empty, and must run
 * before the other two methods. SaveSelectedBooster upserts the level's list and rewrites the
 * whole file. Lookups hand back the stored list, or a new empty list for a level with no entry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameScenes;

public class SelectedBoosterUtil
{
    public static SelectedBriefBoosterDatas selectedBoosterData;
    public static void LoadData()
    {
        string text = FileManager.LoadUserFile("SelectedBoosterData.xml");
        if (text != string.Empty)
        {
            selectedBoosterData = XML.DeserializeObject<SelectedBriefBoosterDatas>(text);
        }
        else
        {
            selectedBoosterData = new SelectedBriefBoosterDatas();
        }
    }

    public static List<BoosterTypeDef> GetSelectedBoosterFromLevelID(int levelID)
    {
        // The list returned is the stored one, not a copy, so changing it changes the in-memory
        // data without saving it.
        return selectedBoosterData.GetBriefBoosterFromLevelID(levelID);
    }

    public static void SaveSelectedBooster(int LevelID, List<BoosterTypeDef> types)
    {
        selectedBoosterData.AddSelectedBriefBoosterData(LevelID, types);

        string text = XML.SerializeObject(selectedBoosterData);
        FileManager.SaveUserFile("SelectedBoosterData.xml", text);
    }
}

public class SelectedBriefBoosterData
{
    public int LevelID;
    public List<BoosterTypeDef> SelectedBoosterList;

    public SelectedBriefBoosterData()
    {
        SelectedBoosterList = new List<BoosterTypeDef>();
    }

    /// <summary>
    /// Copies the given elements, so later changes to the caller's list are not stored. Passing the
    /// stored list itself keeps its elements.
    /// </summary>
    public void SetUpLevel(int level, List<BoosterTypeDef> BoosterList)
    {
        LevelID = level;
        // The copy is taken before Clear because the argument may be SelectedBoosterList itself,
        // which Clear would otherwise empty before AddRange reads it.
        List<BoosterTypeDef> copy = new List<BoosterTypeDef>(BoosterList);
        SelectedBoosterList.Clear();
        SelectedBoosterList.AddRange(copy);
    }
}

public class SelectedBriefBoosterDatas
{
    public List<SelectedBriefBoosterData> SelectedBoosterDataList;

    public SelectedBriefBoosterDatas()
    {
        SelectedBoosterDataList = new List<SelectedBriefBoosterData>();
    }

    public void AddSelectedBriefBoosterData(int levelID, List<BoosterTypeDef> booster)
    {
        // Upsert by LevelID: an existing entry is overwritten, so entries added here never repeat
        // a level.
        SelectedBriefBoosterData data = SelectedBoosterDataList.FirstOrDefault(b => b.LevelID == levelID);

        if (data != null)
        {
            data.SetUpLevel(levelID, booster);
        }
        else
        {
            data = new SelectedBriefBoosterData();
            data.SetUpLevel(levelID, booster);
            SelectedBoosterDataList.Add(data);
        }
    }

    public List<BoosterTypeDef> GetBriefBoosterFromLevelID(int level)
    {
        SelectedBriefBoosterData data = SelectedBoosterDataList.FirstOrDefault(b => b.LevelID == level);
        if (data != null)
        {
            return data.SelectedBoosterList;
        }
        // An unknown level gets a new empty list on every call, so adding to it stores nothing.
        return new List<BoosterTypeDef>();
    }

}

/*
 * Keeps a static weekend level list, filled by the loader passed to Init, and looks levels up by
 * name.
 */
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

public class WeekendLevelDataManager
{
	public delegate List<LevelData> DelegateLoadLevelDataPack();
	public static List<LevelData> weekendLevelDataPack;
    private static LevelData selectedLevelData;

    public static void Init(DelegateLoadLevelDataPack LoadLevelDataPack)
    {
        // Init must run before GetLevelDataByName, which reads this list.
        weekendLevelDataPack = LoadLevelDataPack();
    }

    public static LevelData GetLevelDataByName(string levelname)
    {
        // Returns the first exact name match, or null when none matches.
        return weekendLevelDataPack.Find(m => m.name == levelname);
    }

    public static LevelData GetSelectedLevelData()
    {
        return selectedLevelData;
    }

	public static void ClearSelectedLevleData() 
	{
        selectedLevelData = null;
	}
}

/*
 * Extends the base event with per-level reward rows and looks up reward data, open price and chest
 * order by level id. LevelAndRewardData is the public list the caller fills. levelWithRewardData
 * is a private cache of the rows whose RewardTypeString is not "None", built on first use by
 * GetRewardChestLevel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SpecialEventConfigData : BaseEventConfigData
{
	public const string ICON_EASTER = "Easter";
	public const string ICON_DEFAULT = "Default";

	public List<SpecialEventLevelAndRewardData> LevelAndRewardData;

	List<SpecialEventLevelAndRewardData> levelWithRewardData;

	public SpecialEventConfigData()
	{
        // Starting with an empty list lets lookups on a fresh object return their not-found values
        // instead of throwing.
        IconName = ICON_DEFAULT;
        LevelAndRewardData = new List<SpecialEventLevelAndRewardData>();
    }
    
    public string BackgroundPrefab{
		get { 
			// Every event gets this same background path.
			return "MiniLoaderBg/Seasonal_Background";
		}
	}
    
    public string IconName { get; set;}
    public string SceneName {get;set;}

	/// <summary>
	/// Returns the level's 1-based position among the reward rows, or -1 if it has none. For rows
	/// at levels 3 (None), 5 and 8, level 5 gives 1 and level 8 gives 2. The cache is rebuilt only
	/// while it is empty, so rows added after a non-empty build are not counted.
	/// </summary>
	public int GetRewardChestLevel(int levelID){
		if (levelWithRewardData == null) {
			levelWithRewardData = new List<SpecialEventLevelAndRewardData>();
		}

		if (levelWithRewardData.Count == 0) {
			levelWithRewardData = LevelAndRewardData.Where (x => x.RewardTypeString != "None").ToList ();
		}

		for (int i = 0; i < levelWithRewardData.Count; i++) {
			if (levelWithRewardData [i].GetLevelID () == levelID) {
				return i + 1;
			}
		}
		return -1;
	}
    
    /// <summary>
    /// Returns null for an unknown level, whereas the open-price lookup returns 0.
    /// </summary>
    public List<List<Reward>> GetFakeRewardPackageDataFromLevelID(int levelID){
        var eventData = LevelAndRewardData.FirstOrDefault(x => x.GetLevelID() == levelID);
		if (eventData == null)
			return null;

        return eventData.GetFakeRewardData();
    }

	public int GetOpenRewardPackagePriceFromLevelID(int levelID){
		var eventData = LevelAndRewardData.FirstOrDefault (x => x.GetLevelID () == levelID);

		if (eventData == null) 
			return 0;

		// The row receives the level id again to compute its price.
		return eventData.GetRewardOpenPrice (levelID);
	}
    
    public List<Reward> GetRewardPackageDataFromLevelID(int levelID){
        
        var eventData = LevelAndRewardData.FirstOrDefault(x => x.GetLevelID() == levelID);
		if (eventData == null)
			return null;
        
        return eventData.GetRewardData();
    }




}

/*
 * Holds player progress that still has to be synced. Call MarkForSyncing before a sync is sent and
 * RemovedSyncMarkedItems after it, so that entries whose flag stayed false are dropped and entries
 * flagged again in between are kept.
 */
using System.Collections.Generic;

using JsonFx.Json;

public class PlayerProgressQueue : PlayerProgress
{
	bool lastLevelUnlockedShouldBeSynced = false;

	public int LastLevelUnlocked {
		get {
			return lastLevelUnlocked;
		}
		set {
			// Only increases are stored. For example, at 5, setting 3 is ignored, while setting 7
			// stores 7 and flags it for syncing.
			if( value > lastLevelUnlocked )
			{
				lastLevelUnlocked = value;
				lastLevelUnlockedShouldBeSynced = true;
			}
		}
	}

	public bool SyncPending(){
		return LastLevelUnlocked > 0 || AllLevelsData.Count > 0 || AllGateData.Count > 0;
	}

	public void MarkForSyncing(){
		lastLevelUnlockedShouldBeSynced = false;
		foreach(KeyValuePair<int, LevelProgressData> item in AllLevelsData)
			item.Value.ShouldBeSynced = false;

		foreach (var item in AllGateData)
			item.ShouldBeSynced = false;
	}

	public void RemovedSyncMarkedItems(){
		// Resets the value to 0 unless a higher level was set after MarkForSyncing, so SyncPending
		// no longer counts it.
		if( lastLevelUnlockedShouldBeSynced == false )
			lastLevelUnlocked = 0;

		// Builds new collections rather than removing entries while enumerating the originals.
		var newLevelProgress = new SerializableDictionary<int, LevelProgressData>();
		foreach(KeyValuePair<int, LevelProgressData> item in AllLevelsData)
			if( item.Value.ShouldBeSynced == true )
				newLevelProgress.Add(item.Key, item.Value);

		var newGateList = new List<GateProgressData>();
		foreach (var item in AllGateData)
		{
			if (item.ShouldBeSynced == true)
				newGateList.Add(item);
		}

		AllLevelsData = newLevelProgress;
		AllGateData = newGateList;
	}
}

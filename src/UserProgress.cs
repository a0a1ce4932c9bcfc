/*
 * Holds the user's progress as level, gate and permanent booster lists, and converts it to and
 * from the SDK's PlayerProgress. GenerateFromPlayerProgress replaces levels and gates from a
 * PlayerProgress and merges in its boosters, while ConvertToPlayerProgress builds a new
 * PlayerProgress from these lists. A new instance starts with a single level entry for node 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UserProgress : IUserData
{

    public List<UserLevel> UserLevelList;
    public List<UserGate> UserGateList;
    public List<string> PermanentBoosterList;

    public UserProgress()
    { 
		UserLevelList = new List<UserLevel> ();
		UserGateList = new List<UserGate> ();
        PermanentBoosterList = new List<string>();
		GenerateDefaultData ();
    }

	public void GenerateDefaultData(){
		if (UserLevelList == null) {
			UserLevelList = new List<UserLevel> ();
		}

		// The list is cleared rather than replaced, so any existing level entries are dropped.
		UserLevelList.Clear();
		UserLevelList.Add(new UserLevel(1, true));
	}

	public void GenerateFromPlayerProgress(PlayerProgress playerProgress){
		if (playerProgress == null) {return;}

		UserLevelList = new List<UserLevel> ();
		foreach (KeyValuePair<int, LevelProgressData> lv in playerProgress.AllLevelsData) {
			UserLevel u_lv = new UserLevel (lv.Key, true, lv.Value.Score, lv.Value.PlayCount);
			UserLevelList.Add (u_lv);
		}

		UserGateList = new List<UserGate> ();
		foreach(GateProgressData gateProgressData in playerProgress.AllGateData){
			UserGate u_gate  = new UserGate(gateProgressData.GateId, true);
			u_gate.BoughtMapPieces = gateProgressData.BoughtMapPieces;
			u_gate.FriendMapPieceList = gateProgressData.FriendList.ToList();
			UserGateList.Add(u_gate);
		}

		// Ensures the last unlocked level has an entry even without recorded data, with score and
		// play count of 0.
		if (UserLevelList.Exists(m => { return m.NodeId == playerProgress.LastLevelUnlocked; }) == false) {
			UserLevel u_lv = new UserLevel(playerProgress.LastLevelUnlocked, true, 0, 0);
			UserLevelList.Add (u_lv);
		}


        foreach (string booster in playerProgress.PermanentBoosterList)
        {
            // Boosters are unioned: existing entries are kept and duplicates are skipped.
            if (PermanentBoosterList.Contains(booster) == false)
            {
                PermanentBoosterList.Add(booster);
            }
        }
    }

    public PlayerProgress ConvertToPlayerProgress(){
        PlayerProgress playerProgress = new PlayerProgress();

        int lastNodeUnlock = 0;
        foreach(UserLevel lv in UserLevelList){
            playerProgress.AddLevelProgressData(new LevelProgressData(lv.NodeId, lv.HighScore, lv.PlayCount));
            // LastLevelUnlocked becomes the highest NodeId among unlocked entries, or 0 if there
            // are none; with unlocked nodes 1, 2 and 5 it is 5.
            if(lv.Unlocked && lv.NodeId > lastNodeUnlock){
                lastNodeUnlock = lv.NodeId;
            }
        }

        playerProgress.LastLevelUnlocked = lastNodeUnlock;

        foreach(UserGate gate in UserGateList){
            GateProgressData gateProgressData = new GateProgressData(gate.NodeId);
            gateProgressData.BoughtMapPieces = gate.BoughtMapPieces;
            gateProgressData.FriendList = gate.FriendMapPieceList.ToList();
            playerProgress.AddGateProgressData(gateProgressData);
        }
        // ToList gives the result its own list, so later edits here do not change it.
        playerProgress.PermanentBoosterList = PermanentBoosterList.ToList();

        return playerProgress;
    }

	public static bool IsGateLevel(int levelId){
		// Ids strictly above 10000 count as gate levels; 10000 itself does not.
		return levelId > 10000;
	}

}

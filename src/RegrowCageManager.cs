/*
 * Tracks cage obstacles by board position, keeping an active flag and a count of turns spent
 * inactive. DeactivateRegrowCage switches a cage off and plays its destroy animation.
 * UpdateRegrowCage, run once per turn, raises the count of each inactive cage and reactivates it
 * when the callback reports a normal cube there and more than TURN_BEFORE_REGROW turns have
 * passed. Without a callback set through SetupCheckNormalTileCallback the counts still rise but no
 * cage regrows. The constructor sets the static instance, so GetInstance returns the most recently
 * constructed manager.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class RegrowCageManager {

    /// <summary>
    /// Receives a board position and returns whether that tile holds a normal cube.
    /// </summary>
    public delegate bool CheckTileContainNormalCube(Vector2 positionInboard);

    const string ANIMATION_ACTIVE_CAGE = "Papyrus_Obs_grow";
    const string ANIMATION_INACTIVE_CAGE = "Papyrus_Obs_destroy";
    static RegrowCageManager instance;
    const int TURN_BEFORE_REGROW = 1;

    int currentTurnAfterCageIdle;
    List<GameScenes.Data.GameObject.Cubes.GenericCube> cageList;
    /// <summary>
    /// Both dictionaries are keyed by PositionInBoard, so cages sharing a position share their
    /// state.
    /// </summary>
    Dictionary<Vector2, bool> activeStatus;
    Dictionary<Vector2, int> cageInactiveTurnCount;
    CheckTileContainNormalCube checkNormalTileCallback;

    public RegrowCageManager()
    {
        instance = this;
        cageList = new List<GameScenes.Data.GameObject.Cubes.GenericCube>();
        activeStatus = new Dictionary<Vector2, bool>();
        cageInactiveTurnCount = new Dictionary<Vector2, int>();
        checkNormalTileCallback = null;
    }

    public void SetupCheckNormalTileCallback(CheckTileContainNormalCube callback)
    {
        checkNormalTileCallback = callback;
    }

    public static RegrowCageManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// A cage already in the list is ignored, and a new cage at a known position keeps the existing
    /// state and count.
    /// </summary>
    public void AddCage(GameScenes.Data.GameObject.Cubes.GenericCube cage)
    {
        if (!cageList.Contains(cage))
        {
            cageList.Add(cage);
            if (!activeStatus.ContainsKey(cage.PositionInBoard))
            {
                activeStatus.Add(cage.PositionInBoard, true);
            }
            if (!cageInactiveTurnCount.ContainsKey(cage.PositionInBoard))
            {
                cageInactiveTurnCount.Add(cage.PositionInBoard, 0);
            }
        }
    }

    /// <summary>
    /// Positions with no registered cage count as inactive.
    /// </summary>
    public bool IsRegrowCageIsActive(Vector2 positionInBoard)
    {
        if (!activeStatus.ContainsKey(positionInBoard))
        {
            return false;
        }
        return activeStatus[positionInBoard];
    }

    /// <summary>
    /// Compares x and y exactly and reports any registered cage there, whether active or not.
    /// </summary>
    public bool IsTopLayerIsRegrownCage(Vector2 pos)
    {
        var b = cageList.Where(x => x.PositionInBoard.x == pos.x && x.PositionInBoard.y == pos.y).FirstOrDefault();
        return b != null;
    }

    public void DeactivateRegrowCage(Vector2 pos)
    {
        // Unknown positions are ignored; the turn count resets to 0 even when the cage was already
        // inactive.
        if (isPositionInExistInActiveStatusKey(pos.x,pos.y) && isPositionInExistInTurnCountKey(pos.x,pos.y))
        {
            bool current = activeStatus[pos];
            activeStatus[pos] = false;
            cageInactiveTurnCount[pos] = 0;
            playGrowAnimation(pos, false);
        }
    }

    public void UpdateRegrowCage()
    {
        // The keys are copied first because the loop writes to both dictionaries, which would
        // break enumeration over the live key collection.
        List<Vector2> keyList = activeStatus.Keys.ToList();
        foreach(Vector2 key in keyList)
        {  
            if (activeStatus[key] == true)
            {
                continue;
            }
            int currentTurnCount = cageInactiveTurnCount[key];
            currentTurnCount++;
            cageInactiveTurnCount[key] = currentTurnCount;
            if (checkNormalTileCallback != null)
            {
                bool containsNormalCube = checkNormalTileCallback(key);
                if (containsNormalCube)
                {
                    // With the limit at 1, a cage deactivated this turn gets count 1 on the next
                    // update and stays down, then regrows on the update after if a normal cube is
                    // present; the count resets only on the next deactivation.
                    if (currentTurnCount > TURN_BEFORE_REGROW)
                    {
                        activeStatus[key] = true;
                        playGrowAnimation(key, true);
                    }
                }
            }
    
        }
    }

    void playGrowAnimation(Vector2 pos, bool playActivation)
    {
        // With no cage object at the position no animation plays, though the caller has already
        // changed the state.
        GameScenes.Data.GameObject.Cubes.GenericCube cube = getRegrowObj(pos);
        if (cube == null)
        {
            return;
        }
        if (playActivation)
        {
            cube.animation.Play(ANIMATION_ACTIVE_CAGE);
        }
        else
        {
            cube.animation.Play(ANIMATION_INACTIVE_CAGE);
        }
    }

    private bool isPositionInExistInActiveStatusKey(float x,float y)
    {
        return activeStatus.ContainsKey(new Vector2(x, y));
    }

    private bool isPositionInExistInTurnCountKey(float x, float y)
    {
        return cageInactiveTurnCount.ContainsKey(new Vector2(x, y));
    }

    private GameScenes.Data.GameObject.Cubes.GenericCube getRegrowObj(Vector2 pos)
    {
        return cageList.Where(x => x.PositionInBoard.x == pos.x && x.PositionInBoard.y == pos.y).FirstOrDefault();
    }


}

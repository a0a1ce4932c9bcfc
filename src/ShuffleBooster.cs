/*
 * A booster flow that reshuffles the board. Activate starts the ShuffleBoardOut effect as a
 * coroutine. Resolve first waits while the board reports moveable cubes (phase one) and while
 * ShuffleBoardOut plays. It then counts updates, and every MAXFRAME_BEFORE_SPAWNCUBE of them
 * spawns cubes in a ring whose radius around targetPos grows by one each round, passing along the
 * types still left to place. bindEvent runs once, when the first ring spawns, and unbindEvent runs
 * once, at the end, when no types are left and ShuffleBoardIn has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShuffleBooster : BoosterFlow
{
    public delegate void BindSpawnCube();
    public delegate int CurrentTotalMoveableCubeInBoard();
    public delegate bool IsAllFXAnimationIsDone(BOOSTER_FX_TYPE boosterType);
    public delegate IEnumerator PlayBoosterAnimation(BOOSTER_FX_TYPE boosterType);
    public delegate List<CubeType> SpawnCubeToBoard(BOOSTER_FX_TYPE boosterType, Vector2 targetBoardPosition, List<CubeType> cubeTypeList, int radius);
    public delegate void UnBindBindSpawnCube();

    /// <summary>
    /// Counted in calls to the Resolve update, not in rendered frames.
    /// </summary>
    public const int MAXFRAME_BEFORE_SPAWNCUBE = 7;

    private GameScenes.Data.Board.BoardData boardData;
    private GameBoard<GameScenes.Data.Board.GenericBoardTileData> gameBoard;
    private ShuffleBooster.CurrentTotalMoveableCubeInBoard currentMoveableCube;
	private ShuffleBooster.PlayBoosterAnimation playAnim;
    private ShuffleBooster.SpawnCubeToBoard spawnCube;
    private BindSpawnCube bindEvent;
    private UnBindBindSpawnCube unbindEvent;
    private IsAllFXAnimationIsDone isAllAnimationIsStillPlay;
    private Vector2 targetPos;
    private MonoBehaviour parent;

    private List<CubeType> allMovealbeTypeList;
    private int currentFrame;
    private int currentRadius;

    private bool isInPhaseOne = true; // phase one is "if any cube in the board is moving. booster flow will do nothing"
    private List<global::GameScenes.Data.GameObject.Cubes.GenericCube> movingCubes;
    private global::GameScenes.Data.Board.GenericBoardTileData firstTileToGetShuffled;
    private global::GameScenes.Data.GameObject.Cubes.GenericCube replacedCube;

    public ShuffleBooster(CurrentTotalMoveableCubeInBoard currentMoveableCubeCallBack, UnBindBindSpawnCube unbindEventCallBack, Vector2 targetPosition, PlayBoosterAnimation playAnimCallBack, List<CubeType> allTypeInBoard, SpawnCubeToBoard spawnCubeCallBack, BindSpawnCube bindSpawnCubeCallBack, IsAllFXAnimationIsDone checkIsAnimationStillPlayCallBack, MonoBehaviour parentScene)
    {
        unbindEvent = unbindEventCallBack;
        currentMoveableCube = currentMoveableCubeCallBack;
        targetPos = targetPosition;
        parent = parentScene;
        allMovealbeTypeList = allTypeInBoard;
        playAnim = playAnimCallBack;
        isAllAnimationIsStillPlay = checkIsAnimationStillPlayCallBack;
        currentFrame = 0;
        currentRadius = 0;
        spawnCube = spawnCubeCallBack;
        bindEvent = bindSpawnCubeCallBack;

        isInPhaseOne = true;

        SetUpdateDelegate(updateActivateCallback, ItemState.Activate);
        SetUpdateDelegate(updateResolveCallback, ItemState.Resolve);
    }

    private State updateActivateCallback()
    {
        parent.StartCoroutine(playAnim(BOOSTER_FX_TYPE.ShuffleBoardOut));
        return GetState(ItemState.Resolve);
    }

    private State updateResolveCallback()
    {
        // Phase one waits for the board to report zero moveable cubes; after the first spawn this
        // check is skipped.
        if ((currentMoveableCube() != 0) && isInPhaseOne)
        {
            return GetState(ItemState.Resolve);
        }

        // This check still applies after phase one, so the count below only advances once
        // ShuffleBoardOut has stopped.
        if (isAllAnimationIsStillPlay(BOOSTER_FX_TYPE.ShuffleBoardOut))
        {
            return GetState(ItemState.Resolve);
        }

        // The counter starts at 0, so the first spawn happens on the seventh update that gets past
        // both waits.
        currentFrame++;
        if (currentFrame >= MAXFRAME_BEFORE_SPAWNCUBE)
        {
            if (isInPhaseOne)
            {
                // isInPhaseOne is still true only before the first spawn, so the bind runs exactly
                // once.
                bindEvent();
            }
            isInPhaseOne = false;
            // The types spawnCube returns replace the list, so each round passes on only the
            // leftovers; the radius starts at 0.
            allMovealbeTypeList = spawnCube(BOOSTER_FX_TYPE.ShuffleBoardIn, targetPos, allMovealbeTypeList, currentRadius);
            if (allMovealbeTypeList.Count != 0)
            {
                // The counter resets so the next ring waits another seven updates, and the ring
                // grows by one.
                currentFrame = 0;
                currentRadius++;
                return GetState(ItemState.Resolve);
            }
            // With nothing left to spawn the counter is not reset, so every later update calls
            // spawnCube again with the empty list until ShuffleBoardIn is done.
            if (!isAllAnimationIsStillPlay(BOOSTER_FX_TYPE.ShuffleBoardIn))
            {
                unbindEvent();
                return null;
            }
        }

        // Reached while fewer than seven updates have been counted, or while ShuffleBoardIn is
        // still playing after the last ring.
        return GetState(ItemState.Resolve);
    }
}

/*
 * A booster flow that removes every cube of one type. Activate starts the RemoveColorCube effect
 * as a coroutine on the parent MonoBehaviour. Resolve then polls the board each update for
 * positions still holding that type; when none remain it calls the cleanup callback and returns
 * null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RemoveColorCube : BoosterFlow
{
    public delegate void ClearAllData();
    public delegate List<Vector2> GetAllPositionInBoardThatContainCubeType(CubeType type);
    public delegate IEnumerator PlayBoosterAnimation(BOOSTER_FX_TYPE boosterType, Vector2 targetPosition);

    private ClearAllData clearAllExternalData;
    private GetAllPositionInBoardThatContainCubeType getAllBoardPosition;
    private PlayBoosterAnimation playAnim;

    private Vector2 targetPos;
    private Vector2 targetPosInScene;
    private MonoBehaviour parent;

    private CubeType currentCubeType;

    public RemoveColorCube(ClearAllData clearAllExternalDataCallback, GetAllPositionInBoardThatContainCubeType getAllBoardPositionCallback, PlayBoosterAnimation playAnimCallBack,  Vector2 targetPosition, CubeType type, MonoBehaviour parentScene)
    {
        clearAllExternalData = clearAllExternalDataCallback;
        getAllBoardPosition = getAllBoardPositionCallback;
        playAnim = playAnimCallBack;
        targetPos = targetPosition;
        parent = parentScene;
        currentCubeType = type;

        SetUpdateDelegate(updateActivateCallback, ItemState.Activate);
        SetUpdateDelegate(updateResolveCallback, ItemState.Resolve);
    }

    private State updateActivateCallback()
    {
        // StartCoroutine lets the effect run over later frames while the flow moves to Resolve in
        // this same update.
        parent.StartCoroutine(playAnim(BOOSTER_FX_TYPE.RemoveColorCube, targetPos));
        return GetState(ItemState.Resolve);
    }

    private State updateResolveCallback()
    {
        // Any remaining position keeps the flow in Resolve; the board is asked again on the next
        // update.
        List<Vector2> results = getAllBoardPosition(currentCubeType);
        if (results.Count != 0)
        {
            return GetState(ItemState.Resolve);
        }
        else
        {
            // The cleanup callback runs once, just before the flow returns null.
            clearAllExternalData();
            return null;
        }
    }
}

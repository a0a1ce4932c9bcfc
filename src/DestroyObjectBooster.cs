/*
 * A booster flow that, on Activate, plays the DestroyObject effect at a board position through a
 * caller-supplied callback, then stays in Resolve until a second callback reports that effect at
 * that position done.
 */
using UnityEngine;

public class DestroyObjectBooster : BoosterFlow
{
    public delegate bool CheckIsBoosterAnimationIsDone(Vector2 targetPosition, BOOSTER_FX_TYPE boosterType);
    public delegate void DestroyObjectInBoard(Vector2 targetPosition);
    public delegate Vector2 PlayBoosterAnimation(BOOSTER_FX_TYPE boosterType, Vector2 targetPosition);
    
    private CheckIsBoosterAnimationIsDone checkBoosterAnim;
    private PlayBoosterAnimation playAnim;

    private Vector2 targetPos;
    private Vector2 targetPosInScene;

    public DestroyObjectBooster(CheckIsBoosterAnimationIsDone checkBoosterAnimCallback, PlayBoosterAnimation playAnimCallBack,  Vector2 targetPosition)
    {
        checkBoosterAnim = checkBoosterAnimCallback;
        playAnim = playAnimCallBack;
        targetPos = targetPosition;
        // Each update delegate is tied to one state, so the base flow runs the right callback for
        // the current state.
        SetUpdateDelegate(updateActivateCallback, ItemState.Activate);
        SetUpdateDelegate(updateResolveCallback, ItemState.Resolve);
    }

    private State updateActivateCallback()
    {
        targetPosInScene = playAnim(BOOSTER_FX_TYPE.DestroyObject, targetPos);
        return GetState(ItemState.Resolve);
    }

    private State updateResolveCallback()
    {
        if (!checkBoosterAnim(targetPos, BOOSTER_FX_TYPE.DestroyObject))
        {
            // Returning Resolve runs this check again on the next update; once it passes, null is
            // returned with no next state.
            return GetState(ItemState.Resolve);
        }

        return null;
    }
}

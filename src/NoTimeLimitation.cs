/*
 * A booster flow with no board effect: Activate moves straight to Resolve, and Resolve returns
 * null with no next state. If the flow is ever in WaitForInput, its update keeps returning that
 * same state.
 */
using UnityEngine;

public class NoTimeLimitation : BoosterFlow
{
    public delegate bool CheckIsBoosterAnimationIsDone(Vector2 targetPosition, BOOSTER_FX_TYPE boosterType);
    public delegate void DestroyObjectInBoard(Vector2 targetPosition);
    public delegate Vector2 PlayBoosterAnimation(BOOSTER_FX_TYPE boosterType, Vector2 targetPosition);
    
    private DestroyObjectInBoard destroyObjectCallback;
    private CheckIsBoosterAnimationIsDone checkBoosterAnim;
    private PlayBoosterAnimation playAnim;
    
    private Vector2 targetPos;
    private Vector2 targetPosInScene;

    public NoTimeLimitation()
    {
        SetUpdateDelegate(updateActivateCallback, ItemState.Activate);
        SetUpdateDelegate(updateWaitForInputCallback, ItemState.WaitForInput);
        SetUpdateDelegate(updateResolveCallback, ItemState.Resolve);
    }

    private State updateWaitForInputCallback()
    {
        // Returns its own state, so nothing in this method ever moves the flow out of
        // WaitForInput.
        return GetState(ItemState.WaitForInput);
    }

    private State updateActivateCallback()
    {
        // Activate does no work and goes directly to Resolve.
        return GetState(ItemState.Resolve);
    }

    private State updateResolveCallback()
    {
        return null;
    }
}

/*
 * A tutorial phase that only reports progress through its animation check. It reads the Animator
 * on the given transform and passes when layer 0 is in the state named by the inherited
 * TargetCondition, is not mid-transition, and has the bool parameter named StateName set. The
 * other checks always return false.
 */
using UnityEngine;

public class AnimationControlPhase : TutorialPhase
{
    public string PrefabName;
    public string StateName;

    public AnimationControlPhase()
    {

    }

    public override void Update(Transform prefabTransform)
    {
    }

    public override bool CheckIsAnimationPlay(Transform prefabTransform)
    {
        Animator _animation = prefabTransform.GetComponent<Animator>();
        if (_animation != null)
        {
            if (_animation.GetCurrentAnimatorStateInfo(0).IsName(TargetCondition))
            {
                // Requiring no transition stops a blend into or out of the target state from
                // counting as having reached it.
                if (!_animation.IsInTransition(0))
                {
                    if (_animation.GetBool(StateName))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public override bool IsInputValid(string stageName, string inputName)
    {
        return false;
    }

    public override bool CheckTargetCondition(string stageName, string eventName)
    {
        return false;
    }
}

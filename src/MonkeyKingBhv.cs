/*
 * A boss variant that drops its mask once progress crosses 0.99. It plays LosingTheMask and
 * ignores Damage while the mask comes off, then clears IsWearMask when the state has ended after
 * more than 0.5 s, or after 1 s in any case. Reset puts the mask back on.
 */
using UnityEngine;

public class MonkeyKingBhv : BossBhv {

    float currentProgress;
    float timeSinceLostMask;
    bool isLoosingMask;

	protected override void Start ()
    {
        base.Start();
        animator.SetBool("IsWearMask", true);
        
	}

    public override void Damage()
    {
        if (!isLoosingMask)
        {
            base.Damage();
        }
    }

    public override void SetProgress(float percent)
    {
        // Fires only on the crossing itself, so 0.98 to 1.0 triggers it but 1.0 to 1.0 does not.
        if (currentProgress <= 0.99f && percent > 0.99f)
        {
            LoseMask();
        }
        currentProgress = percent;
        base.SetProgress(percent);
    }

    private void LoseMask()
    {
        timeSinceLostMask = 0;
        isLoosingMask = true;
        // Clears any pending Damaged trigger so it cannot fire after the zero-length crossfade
        // into the mask state.
        animator.ResetTrigger("Damaged");
        animator.CrossFade("LosingTheMask",0);
    }

    protected override void Update()
    {
        base.Update();
        if (!isLoosingMask)
            return;

        timeSinceLostMask += Time.deltaTime;
        // Ending the mask phase needs the state to be left, no transition to be running, and more
        // than 0.5 s to have passed.
        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("LosingTheMask") && !animator.IsInTransition(0) && timeSinceLostMask > 0.5f)
        {
            isLoosingMask = false;
            animator.SetBool("IsWearMask", false);
        }

        // After 1 s the flag is cleared anyway, but isLoosingMask stays true, and Damage stays
        // blocked until the condition above holds.
        if (timeSinceLostMask > 1f)
        {
            animator.SetBool("IsWearMask", false);
        }
    }

    public override void Reset()
    {
        base.Reset();
        animator.SetBool("IsWearMask", true);
    }
}

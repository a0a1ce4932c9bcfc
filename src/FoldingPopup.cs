/*
 * Base class for popups that animate through an Animator on their "Anim" child. It keeps the Init
 * param for subclasses. On despawn it runs the AfterFinishEvent hook and sets toDestroy.
 * Destruction counts as finished once layer 0 of the animator is in the "Destroy" state.
 */
using UnityEngine;

public class FoldingPopup : BasePopup
{
    //------------------------------------------------------------------
    public bool SkipInit = false;
    public bool SkipDestroy = false;
    //------------------------------------------------------------------
    public Animator mainAnimator;
    protected string param;

    //------------------------------------------------------------------
    public override void Init(string param)
    {
        base.Init(param);
        this.param = param;
    }

    //------------------------------------------------------------------
    public virtual void Start()
    {
        // Replaces any Animator assigned in the inspector with the one on the "Anim" child. A
        // missing child throws here.
        mainAnimator = transform.Find("Anim").GetComponent<Animator>();
    }

    //------------------------------------------------------------------
    public override void DespawnPopup()
    {
        base.DespawnPopup();
        AfterFinishEvent();
        toDestroy = true;
    }

    //------------------------ Check Finish Destroy Animation ------------------------
    public override bool IsFinishedDestroy()
    {
        if (toDestroy)
        {
            // This reports finished as soon as layer 0 enters "Destroy", not when that animation
            // ends.
            return mainAnimator.GetCurrentAnimatorStateInfo(0).IsName("Destroy");
        }
        return false;
    }

    /// <summary>
    /// Empty hook for subclasses. DespawnPopup calls it after the base despawn and before toDestroy
    /// is set.
    /// </summary>
    public virtual void AfterFinishEvent()
    {
    }
}

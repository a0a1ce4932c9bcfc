/*
 * Uses the Animator on the transform or its children: PlaySFX fires EntryAnimationTrigger, and the
 * effect counts as playing until layer 0 reaches the Finish state.
 */
using UnityEngine;

public class BlockerBreakFXObject : AbstractGameSFXObject
{
	public BlockerBreakFXObject(Transform xform)
	{
		AnimatorTransformObj = xform.GetComponentInChildren<Animator>();
		SFXObject = xform;

		IsPlayEffectTrigger = false;
		
	}
	
	public override void PlaySFX()
	{
		IsPlayEffectTrigger = true;
		AnimatorTransformObj.SetTrigger("EntryAnimationTrigger");
	}
	
	
	public override bool IsSFXPlaying()
	{
		return !AnimatorTransformObj.GetCurrentAnimatorStateInfo(0).IsName("Finish");
	}
}

/*
 * Runs a one-shot effect through the Animator on the transform or its children: PlaySFX fires
 * EntryAnimationTrigger, and IsSFXPlaying is true until layer 0 enters the Finish state.
 */
using UnityEngine;

public class BlastBlockerFXObject : AbstractGameSFXObject
{
	public BlastBlockerFXObject(Transform xform)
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

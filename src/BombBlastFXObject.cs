/*
 * Plays a blast through the Animator on the given transform itself rather than on a child: PlaySFX
 * fires ShowBlast, and playing lasts until layer 0 reaches Finish.
 */
using UnityEngine;

		
public class BombBlastFXObject : AbstractGameSFXObject
{
	public BombBlastFXObject(Transform sfxTransformObject)
	{
		AnimatorTransformObj = sfxTransformObject.GetComponent<Animator>();
		SFXObject = sfxTransformObject;

		IsPlayEffectTrigger = false;
	}
	
	
	public override void PlaySFX()
	{
		IsPlayEffectTrigger = true;
		AnimatorTransformObj.SetTrigger("ShowBlast");
	}
	
	
	public override bool IsSFXPlaying()
	{
		return !AnimatorTransformObj.GetCurrentAnimatorStateInfo(0).IsName("Finish");
	}
}

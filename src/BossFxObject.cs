/*
 * Drives a boss effect through the Animator on child Anim: PlaySFX fires ShowBlast and, for the
 * DROP type only, also calls PlaySoundEffect; playing lasts until layer 0 is in Finish.
 */
using UnityEngine;

		
public class BossFxObject : AbstractGameSFXObject
{
	public BOSS_FX_TYPE SfxType {get;set;}
	public BossFxObject(Transform sfxTransformObject)
    {
        Transform animTransform = sfxTransformObject.Find("Anim");
        AnimatorTransformObj = animTransform.GetComponent<Animator>();
        SFXObject = sfxTransformObject;
		
		IsPlayEffectTrigger = false;
    }
	
	
	public override void PlaySFX()
	{
      	if(AnimatorTransformObj == null)
		{
			return;
		}
      
		IsPlayEffectTrigger = true;
		AnimatorTransformObj.SetTrigger("ShowBlast");

		// SfxType must be set before PlaySFX; any other type gets the animation without a sound.
		switch(SfxType)
		{
		   case BOSS_FX_TYPE.DROP:
		   PlaySoundEffect(3029);
		   break;
		}
	}
	
	public override bool IsSFXPlaying()
	{     
		return !AnimatorTransformObj.GetCurrentAnimatorStateInfo(0).IsName("Finish");
	}
}

/*
 * Drives a streak effect whose Animator comes from child ExplodeTileblast or, when that child is
 * absent, from Anim. PlaySFX fires ShowBlast and passes one sound id per SfxType to
 * PlaySoundEffect. The effect counts as playing until layer 0 reaches Finish.
 */
using UnityEngine;

		
public class StreakFXObject : AbstractGameSFXObject
{
	public STREAK_FX_TYPE SfxType {get;set;}
	public StreakFXObject(Transform sfxTransformObject)
    {
        Transform animTransform = sfxTransformObject.Find("ExplodeTileblast");
        if(animTransform == null)
        {
            animTransform = sfxTransformObject.Find("Anim");
        }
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
		
		// SfxType must be set before PlaySFX; a type not listed here gets the animation with no
		// sound.
		switch(SfxType)
		{
		   case STREAK_FX_TYPE.HORISONTAL:
		   PlaySoundEffect(3027);
		   break;
		   
		   case STREAK_FX_TYPE.VERTICAL:
		   PlaySoundEffect(3026);
		   break;

		   case STREAK_FX_TYPE.SURROUND:
		   PlaySoundEffect(3029);
		   break;
		   
		   case STREAK_FX_TYPE.COLOR:
		   PlaySoundEffect(3030);
		   break;
		   
		   case STREAK_FX_TYPE.GRANDCROSS:
		   PlaySoundEffect(3028);
		   break;
		}
	}
	
	public override bool IsSFXPlaying()
	{     
		return !AnimatorTransformObj.GetCurrentAnimatorStateInfo(0).IsName("Finish");
	}
}

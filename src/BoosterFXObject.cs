/*
 * Drives a booster effect whose Animator sits on the child named Anim. PlaySFX fires TriggerFX,
 * and IsReachState2 reports whether layer 0 is in State2. The type, key, board position and cube
 * type properties are only carried for callers.
 */
using UnityEngine;

public class BoosterFXObject : AbstractGameSFXObject
{
	public BOOSTER_FX_TYPE SfxType {get;set;}
	public string BoosterKey {get;set;}
	public Vector2 PositionInBoard{get;set;}
	public CubeType AttachCubeType{get;set;}
    
    public BoosterFXObject(Transform sfxTransformObject)
	{
		Transform animTransform = sfxTransformObject.Find("Anim");
		
		AnimatorTransformObj = animTransform.GetComponent<Animator>();
		SFXObject = sfxTransformObject;
		
		IsPlayEffectTrigger = false;
	}
	

	public override void PlaySFX()
	{
      	// GetComponent gives null when Anim has no Animator; then nothing is triggered and
      	// IsPlayEffectTrigger stays false.
      	if(AnimatorTransformObj == null)
		{
			return;
		}
      
		IsPlayEffectTrigger = true;
		AnimatorTransformObj.SetTrigger("TriggerFX");
	}
    
    public bool IsReachState2()
    {
        AnimatorStateInfo stateInfo = AnimatorTransformObj.GetCurrentAnimatorStateInfo(0);
        bool isReachState2 = stateInfo.IsName("State2");
        return isReachState2;
    }
	
	public override bool IsSFXPlaying()
	{
        AnimatorStateInfo stateInfo = AnimatorTransformObj.GetCurrentAnimatorStateInfo(0);
        var animationIsFinished = stateInfo.IsName("Finish");        
        var transitionToIdle = AnimatorTransformObj.IsInTransition(0);
       
		// Still counts as playing after Finish is reached while layer 0 is mid-transition, so
		// callers wait for the transition out as well.
		return !animationIsFinished || transitionToIdle;
	}
}

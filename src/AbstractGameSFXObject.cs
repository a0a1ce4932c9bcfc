/*
 * Base for effect objects that subclasses play and poll, holding a transform, animator and trigger
 * flag.
 */
using UnityEngine;

public abstract class AbstractGameSFXObject  {

	protected AbstractGameSFXObject(){}

	public Transform SFXObject { get; set; }

	public Animator AnimatorTransformObj { get; set; }

	public bool IsPlayEffectTrigger { get; protected set; }

	public abstract void PlaySFX();

	public abstract bool IsSFXPlaying();

	protected void PlaySoundEffect(int type) {
		// Routes the sound through the shared AudioManager instance.
		AudioManager.inst.PlaySound(type, 0.0f);
	}
}

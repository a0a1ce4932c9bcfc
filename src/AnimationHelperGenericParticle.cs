/*
 * Gives single-call play and stop controls for one particle system or an indexed one from an
 * array. It also enables a button's collider and triggers Initialized on its child Anim animator.
 */
using UnityEngine;

public class AnimationHelperGenericParticle : MonoBehaviour 
{
    public ParticleSystem particle;
    public ParticleSystem[] particles;

	public Button2D button;
	
	public void PlayParticle()
	{
	    particle.Play();
	}
	
	public void StopParticle()
	{
	    particle.Stop();
	}
	
	public void PlayParticleArray(int i)
	{
	    particles[i].Play();
	}
	
	public void StopParticleArray(int i)
	{
	    particles[i].Stop();
	}
	

    public void InitButton()
	{
		button.GetComponent<BoxCollider2D>().enabled = true;
		button.transform.Find("Anim").GetComponent<Animator>().SetTrigger("Initialized");
	}
}

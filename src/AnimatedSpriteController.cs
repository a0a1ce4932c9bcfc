/*
 * On start, finds the tk2dAnimatedSprite on this object, then either plays it from StartFrame at
 * FPS with its renderer shown, or stops it and hides the renderer.
 */
using UnityEngine;

public class AnimatedSpriteController : MonoBehaviour 
{
	public bool AutoPlay = true;
	public int StartFrame;
	public float FPS;
	
	private tk2dAnimatedSprite sprite;
	
	void Start () 
	{
		sprite = gameObject.GetComponent<tk2dAnimatedSprite>();
		if (AutoPlay)
			Play();
		else 
			Stop();
	}
	
	public void Play()
	{
		sprite.GetComponent<Renderer>().enabled = true;
		sprite.PlayFromFrame(StartFrame);
		sprite.ClipFps = FPS;
	}
	
	public void Stop()
	{
		sprite.Stop();
		sprite.GetComponent<Renderer>().enabled = false;
	}
}

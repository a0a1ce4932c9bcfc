/*
 * Wraps a tk2d sprite found at the child path Anim/Sprite, plays named button clips on its legacy
 * Animation components, and fades its alpha over time. Init must find the sprite before color,
 * Fade or Update can use it. Fade only records the start alpha, target alpha and speed, and Update
 * then advances the shared t each frame until it reaches 1, destroying the GameObject at the end
 * if FadeOutAndDestroy asked for it.
 */
using UnityEngine;


public class AnimatedSprite : MonoBehaviour{

	
	public tk2dBaseSprite sprite;
	protected bool initialized = false;
	
	void Start(){
		Init();
	}
	
	void OnSpawned(){
		Init();
	}
	
	/// <summary>
	/// initialized is set only once a sprite is found, so a later call from Start or OnSpawned
	/// retries the lookup; making start and target alpha equal leaves nothing to fade.
	/// </summary>
	public virtual void Init(){
		
		if(!initialized){
			sprite = gameObject.transform.Find("Anim").Find("Sprite").GetComponent<tk2dSprite>();
			if(sprite == null ){
				sprite = transform.Find("Anim").Find("Sprite").GetComponent<tk2dSlicedSprite>();
				if(sprite == null ){
					return;
				}
			}
			startAlpha = targetAlpha = sprite.color.a;
			
			initialized = true;
		}
	}
	
	public virtual void Play( string clipName ){
		if( sprite != null ){
			// Exact runtime type names are compared, so subclasses of these sprite types skip
			// playback; "disable" plays only the color clip, and any other name does nothing.
			if(sprite.GetType().ToString() == "tk2dSprite" || sprite.GetType().ToString() == "tk2dSlicedSprite"){
				if(sprite.GetComponent<Animation>() != null){
					if(clipName == "up"){
						sprite.GetComponent<Animation>().Play("buttoncolor_up");
						gameObject.transform.Find("Anim").GetComponent<Animation>().Play ("button_up");
					}
					else if(clipName == "down"){
						sprite.GetComponent<Animation>().Play("buttoncolor_down");
						gameObject.transform.Find("Anim").GetComponent<Animation>().Play ("button_down");
					}
					else if(clipName == "disable"){
						sprite.GetComponent<Animation>().Play("buttoncolor_disable");
					}
				}
			}
		}
	}
	
	public virtual void Stop(){
		if( sprite != null ){
			sprite.GetComponent<Animation>().Stop();
		}
	}
	
	public Color color { 
		get {return sprite.color;}
		set {sprite.color = value; }
	}
	
	public Color colorRGB{
		set
        {	
			sprite.color = new Color( value.r, value.g, value.b, sprite.color.a );
		}
	}
	
	
	/// <summary>
	/// Reads the fade target rather than the current alpha, so it turns false as soon as a fade out
	/// begins.
	/// </summary>
	public bool isVisible{
		get {
			return targetAlpha > 0;
		}
	}
		
	public virtual void FadeIn( float duration = 1f ){
		Fade( 1f, duration );
	}
	
	public virtual void FadeOut( float duration = 1f ){
		Fade( 0f, duration );
	}
	
	public virtual void FadeOutAndDestroy( float duration = 1f ){
		Fade( 0f, duration );
		destroyWhenReady = true;
	}
	
	
	
	/// <summary>
	/// Example: a duration of 2 gives a timeScale of 0.5, so t reaches 1 after 2 seconds of Update
	/// calls. A duration of 0 gives infinite speed, so the next Update jumps straight to the
	/// target.
	/// </summary>
	public virtual void Fade( float alpha, float duration = 1f) {
        t = 0;
        startAlpha = sprite.color.a;
        targetAlpha = alpha;
        timeScale = 1f / duration;
    }
	
	float startAlpha;
	float targetAlpha;
	float timeScale;
	bool destroyWhenReady;
	/// <summary>
	/// Starting at 1 keeps Update idle until Fade resets it to 0.
	/// </summary>
	float t = 1f;
	public virtual void Update() {
        
        if (t < 1f) {
            t += Time.deltaTime * timeScale;
            Color c = sprite.color;
            if (t < 1f) {
                c.a = Mathf.Lerp(startAlpha, targetAlpha, t);
            }
			else{
	            t = 1f;
	            c.a = targetAlpha;
	            if( destroyWhenReady ) {
	                // The final alpha is not written because the object is being destroyed.
	                Destroy(gameObject);
					return;
				}
            }
            sprite.color = c;
        }
    }
	
}

/*
 * A SpriteRenderer counterpart of the tk2d sprite wrapper. It finds Anim/Sprite, fades alpha with
 * the same t/timeScale scheme, and drives button looks through an Animator on Anim instead of
 * legacy clips. It also tracks GUI main and sub states: it requests a change by setting Animator
 * integers and, one frame later, keeps the new state only if layer 0 has entered a transition.
 * Start sets the initial states and caches the Animator; without an Anim child ObjectAnimator
 * stays null and neither state setter starts a check.
 */
using UnityEngine;
using System.Collections;

public class AnimatedSprite2D : MonoBehaviour{

	public SpriteRenderer sprite;
	protected bool initialized = false;

	public GUIMainState MainState { get; private set; }
	public GUISubState SubState { get; private set; }
	public IndependentGUIState IndependentState {get; private set; }

	// Animator Component for this Gameobject
	public Animator ObjectAnimator { get; private set; }

	void Start(){
		Init();

		// default state is ActiveIdle
		MainState = GUIMainState.ActiveIdle;
		SubState = GUISubState.None;

		// Searches the Anim child and its descendants, so the Animator may sit below Anim.
		if(transform.Find("Anim") != null) {
			ObjectAnimator = transform.Find("Anim").GetComponentInChildren<Animator>();
		}
	}
	
	void OnSpawned(){
		Init();
	}
	
	/// <summary>
	/// initialized stays false until a SpriteRenderer is found, so Start or OnSpawned can retry the
	/// lookup.
	/// </summary>
	public virtual void Init(){
		
		if(!initialized){
			sprite = gameObject.transform.Find("Anim").Find("Sprite").GetComponent<SpriteRenderer>();
			if(sprite == null ){
				sprite = transform.Find("Anim").Find("Sprite").GetComponent<SpriteRenderer>();
				if(sprite == null ){
					return;
				}
			}
			startAlpha = targetAlpha = sprite.color.a;
			
			initialized = true;
		}
	}
	
	/// <summary>
	/// Maps "up" and "down" to the Animator integer "Current State"; "disable" and any other name
	/// leave the Animator unchanged. Only the Animator on Anim itself is used here, not
	/// ObjectAnimator.
	/// </summary>
	public virtual void Play( string clipName ){
		if( sprite != null ){
			if(clipName == "up"){

				transform.Find("Anim").GetComponent<Animator>().SetInteger("Current State", (int) GUIAniState.ACTIVE);
			}
			else if(clipName == "down"){

				transform.Find("Anim").GetComponent<Animator>().SetInteger("Current State", (int) GUIAniState.INACTIVE);
			}
			else if(clipName == "disable"){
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
	/// Reflects the fade target, not the current alpha, so it turns false as soon as a fade out
	/// starts.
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
	/// Example: fading from alpha 1 to 0 over 0.5 s gives a timeScale of 2; after 0.25 s t is 0.5
	/// and the alpha is 0.5.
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
	                Destroy(gameObject);
					return;
				}
            }
            sprite.color = c;
        }
    }

	// parameters for GUI state machine transition
	public bool SetGuiMainState(GUIMainState mainState) {
		// Returns true once the check has started, not once the state has changed; MainState
		// updates a frame later, if at all.
		if(ObjectAnimator != null){
			// do Animation gui state switch 
			
			StartCoroutine(CheckTransitionIsAvaliableForMainState(mainState));
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Always returns true, even when there is no Animator and nothing was requested.
	/// </summary>
	public bool SetGuiSubState(GUISubState subState) {
		if(ObjectAnimator != null){
			// do Animation gui state switch 
			
			StartCoroutine(CheckTransitionIsAvaliableForSubState(subState));
		}
		return true;
	}
	
	/// <summary>
	/// After one frame, a transition on layer 0 counts as acceptance: MainState takes the new value
	/// and the sub state resets to None. Otherwise both keep their old values, though the Animator
	/// integer keeps the new one.
	/// </summary>
	IEnumerator CheckTransitionIsAvaliableForMainState(GUIMainState newState) {
		if(ObjectAnimator != null) {
			ObjectAnimator.SetInteger("MainState", (int)newState);
			
			// delay 1 frame and check transition
			yield return 0;
			if(ObjectAnimator.IsInTransition(0)){
				MainState = newState;
				SubState = GUISubState.None;
			}
			
		}
	}
	
	IEnumerator CheckTransitionIsAvaliableForSubState(GUISubState newSubState) {
		if(ObjectAnimator != null) {
			ObjectAnimator.SetInteger("SubState", (int)newSubState);
			// The trigger starts the sub state transition, and the integer selects which one.
			ObjectAnimator.SetTrigger("StarSubState");
			
			// delay 1 frame and check transition
			yield return 0;
			// A rejected sub state clears SubState to None instead of keeping the previous value.
			if(ObjectAnimator.IsInTransition(0)){
				SubState = newSubState;
			} else {
				SubState = GUISubState.None;
			}
			
		}
	}
}

/*
 * Collider2D-based button that passes press and release flags to an Animator and reports a click
 * when a press that began over it is released over it. Update delays Show changes with a timer,
 * and EnableButton switches interaction on or off along with a material swap.
 */
using System;
using UnityEngine;

public class Button2D : Element
{
	public bool _disabled = false;
	
	protected bool initialized = false;
	
	protected CLICK_STATE state = 0;
	
	public bool DoLeadingAnimation=false;

	public Button2D ()
	{
	}
	
	/// <summary>
	/// initialized is set only when an Anim child exists, but Reset runs on every call.
	/// </summary>
	public void Init(){
		if(!initialized){
			Transform anim = gameObject.transform.Find("Anim");
			if(anim == null){
				return;
			}
			
			initialized = true;
		}
		
		Reset();
	}
	
	public override void Start ()
	{
		base.Start();
		Init();
		
		//Set Leading animation
		anim.SetBool("DoLeadingAnimation",DoLeadingAnimation);
		
	}
	
	// reset to default state
	public virtual void Reset(){
		_isIntersectRay = false;
	}
	
	protected float showDelay;
	
	float showTime = -1;

	bool touch = false;
	
	bool show = false;
	
	// comfirm this item has been clicked
	bool clicked = false;
	
	protected bool _isIntersectRay = false;

	// Override for do specific process
	public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray){
		return ProcessInputInt( pressed, hold, released, ray) == 1;
	}
	
	/// <summary>
	/// Returns 1 for a click and 0 otherwise. For example, a press over the collider sets clicked
	/// and returns 0, and a later call with released still over it returns 1. Leaving the collider
	/// clears clicked, so dragging off cancels the click.
	/// </summary>
	public int ProcessInputInt(bool pressed, bool hold, bool released, Ray ray){
		
		if(_disabled){
			return 0;	
		}
		
		// Only the x and y of the ray origin are tested; the ray direction is ignored.
		Vector2 tmpOrigin = (Vector2)ray.origin;
		
		bool _isIntersect = GetComponent<Collider2D>().OverlapPoint(tmpOrigin);
		
		if(_isIntersect)
        {
			if (anim != null && anim.gameObject.activeInHierarchy) {
				anim.SetBool("Pressed", pressed);
				anim.SetBool("Released", !hold);
			}
			
			if(clicked)
            {
				if(released)
				{
					return 1;
				}
			}
			if(pressed)
			{
				clicked = true;
			}
		}
		else
        {
			if( anim && anim.gameObject.activeInHierarchy) {
				anim.SetBool("Pressed", false);
				anim.SetBool("Released", true);
			}
			clicked = false;
		}
		
		return 0;
	}

	private void Update()
    {
		// A showTime of -1 means idle. After SetShow, the timer counts up and, on the frame after
		// it passes showDelay, writes show to the Animator's "Show" bool.
		if(showTime >= 0f && showTime <= showDelay)
        {
			showTime += Time.deltaTime;
		}
		else if ( showTime > showDelay)
        {

			showTime = -1f;
			anim.SetBool( "Show", show);
		}
	}
	
	public void SetShow(bool show, float delay)
	{
		showDelay = delay;
		this.show = show;
		showTime = 0;
	}
	
	public void SetText(string text)
	{
		if(! text.Equals(String.Empty) ){
			var item = transform.Find("Anim").Find("Text");
			TextCtrl txt = item.GetComponent<TextCtrl>();
			if ( txt != null){
				txt.UpdateFontType();
				txt.Text =  text;
			}
		}
	}
	
	public bool IsShown(){
		if(anim == null)
			return false;
		return anim.GetCurrentAnimatorStateInfo(0).IsName("Idle");
	}
	
	public bool IsHidden(){
		return anim.GetCurrentAnimatorStateInfo(0).IsName("Init");
	}
	
	public void EnableButton(bool enable){

		// Does nothing when the button is already in the requested state, so the material is not
		// swapped twice.
		if(_disabled == !(enable))
			return ;
		
		SFXManager.inst.SwitchMaterial( gameObject, !enable);
		_disabled = !(enable);


		if(DoLeadingAnimation)
			transform.Find("Anim").GetComponent<Animator>().SetBool("DoLeadingAnimation",enable);
	}

	/// <summary>
	/// Clears initialized so the next Init checks for the Anim child again, and resets the
	/// Animator's lifecycle bools.
	/// </summary>
	public void ResetInitial(){
		initialized = false;
		if (anim != null){
			anim.SetBool("Initialized", false);
			anim.SetBool("Destroyed", false);
			anim.SetBool("Show", false);
		}
	}

}

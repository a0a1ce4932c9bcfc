/*
 * Click tracking for an AnimatedSprite whose sprite has a 3D Collider: ProcessInputInt tests the
 * ray against the collider bounds and moves a CLICK_STATE between NORMAL, DOWN, UP and DISABLED,
 * calling the OnState hooks that subclasses override. It returns 2 on the press that enters DOWN
 * and 1 on a release over the item while DOWN.
 */
using UnityEngine;

public class ClickItem : AnimatedSprite
{
	protected CLICK_STATE state;
	public bool holdTouch;
	public bool touch;
	protected bool _isIntersectRay;
	
	public override void Init ()
	{
		if(!initialized)
		{
			base.Init();
			
			this.Reset();
		}
	}
	
	public virtual void Reset()
	{
		if(state == CLICK_STATE.DISABLED)
			this.Play("disable");
		
		holdTouch = false;
		_isIntersectRay = false;
	}
	
	public virtual bool disabled
	{
		get
		{
			return state == CLICK_STATE.DISABLED;
		}
		set
		{
			if(value)
				state = CLICK_STATE.DISABLED;
			else
				state = CLICK_STATE.NORMAL;
		}
	}
	
	protected virtual void OnStateUp(){}
	protected virtual void OnStateDown(){}
	protected virtual void OnClicked(){}
	protected virtual void OnStateHold(){}
	
	public bool IntersectRay(UnityEngine.Ray ray)
	{
		return this.sprite.GetComponent<Collider>().bounds.IntersectRay(ray);
	}
	
	// return filse most time
	public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		return ProcessInputInt(pressed, hold, released, ray) == 1;
	}
	
	/*
		return :
		1 if clicked
		2 if pressed
	*/
	public int ProcessInputInt(bool pressed, bool hold, bool released, Ray ray)
	{
		// With no sprite nothing changes and 0 is returned.
		if(sprite!=null)
		if(_isIntersectRay = this.sprite.GetComponent<Collider>().bounds
			.IntersectRay(ray))
		{
			if(state != CLICK_STATE.DOWN)
			{
				// A disabled item never enters DOWN, so it never returns 1 or 2.
				if((pressed || holdTouch) && state != CLICK_STATE.DISABLED)
				{
					touch = true;
					state = CLICK_STATE.DOWN;
					
					OnStateDown();
					
					return 2;
				}
			}
			   else
			{
				if(released)
				{
					holdTouch = false;
					touch = false;
					state = CLICK_STATE.UP;
					
					OnClicked();
					OnStateUp();
					
					return 1;
				}
				else{
					OnStateHold();
				}
				
			}
			
		}
		else
		{
			if(state == CLICK_STATE.DOWN)
			{
				// Dragging off while held keeps holdTouch set unless released, so sliding back
				// over the item re-enters DOWN without a new press.
				holdTouch = !released;
				state = CLICK_STATE.UP;
				
				OnStateUp();
			}
			else if(released)
			{
				touch = false;
				holdTouch = false;
			}
		}
		
		return 0;
	}
	
	public bool isClickHold
	{
		get {return state == CLICK_STATE.DOWN;}
	}
	
	public bool isIntersectRay
	{
		get{return this._isIntersectRay;}
	}
}

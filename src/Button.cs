/*
 * Tap button built on ClickItem that maps its states to the "up", "down" and "disable" clips and
 * ignores input while disabled.
 */
using System;
using UnityEngine;

public class Button : ClickItem
{
	public override bool disabled{
		get{ return state == CLICK_STATE.DISABLED; }
		set{
			state = value ? CLICK_STATE.DISABLED : CLICK_STATE.UP;
			Play (value?"disable":"up");
		}
    }

	public override bool ProcessInput (bool pressed, bool hold, bool released, Ray ray)
	{
		if(disabled){
			return false;	
		}	
		return base.ProcessInput(pressed, hold, released, ray);
	}
	
	protected override void OnStateUp()
	{
		Play("up");
	}
	
	protected override void OnStateDown()
	{
		Play("down");
	}
	
	public void SetText(string text)
	{
		// An empty string leaves the current tk2d text unchanged.
		if(! text.Equals(String.Empty) ){
			tk2dTextMesh txt = transform.Find("Anim").Find("Text").GetComponent<tk2dTextMesh>();
			if ( txt != null ){
				txt.text=text;
				txt.Commit();
			}
		}
	}
}

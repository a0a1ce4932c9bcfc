/*
 * Button2D with a checked flag that each valid click flips; every set of IsChecked fires the
 * animator's goTrue or goFalse trigger.
 */
using UnityEngine;

public class Button2DCheckbox : Button2D
{
	
	private bool isChecked;
	
	public bool IsChecked
	{
		get { return isChecked; }
		set {
			isChecked = value;
			tiggerAnimatorState(value);
		}
	}
	
	public override void Start ()
	{
		base.Start ();
	}
	
	/// <summary>
	/// Declared new rather than override, so calls made through a Button2D reference run only the
	/// base input handling and never toggle.
	/// </summary>
	public new bool ProcessInput(bool pressed, bool hold, bool released, Ray ray, bool isValid = true)
	{
		if(base.ProcessInput(pressed, hold, released, ray))
		{
			if(isValid)
			{
				IsChecked = !IsChecked;
				return true;
			}
		}
		return false;
	}

	private void tiggerAnimatorState(bool on)
	{
		if( on )
			anim.SetTrigger("goTrue");
		else
			anim.SetTrigger("goFalse");
	}

}

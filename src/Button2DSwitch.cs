/*
 * On/off Button2D whose Sign sprite is visible only while off; when Kind names a GameSetting
 * switch, Start loads the state from it and each toggling click writes it back.
 */
using UnityEngine;

public class Button2DSwitch : Button2D
{
	public SpriteRenderer Sign;
	public GameSettingSwtichType Kind;

	private bool isOn = true;
	public bool IsOn
	{
		get{return isOn;}
		set{
			isOn = value;
			UpdateSign(isOn);
		}
	}
	
	public bool IsToggleOnClick = true;

	public override void Start ()
	{
		base.Start ();
		if (Kind != GameSettingSwtichType.None) {
			isOn = GameSetting.GetSwtich (Kind);
		}
		UpdateSign(isOn);
	}
	
	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		if(base.ProcessInput(pressed,hold,released,ray))
		{
			// With IsToggleOnClick false the click is still reported, but the state, sign and
			// setting stay as they are.
			if(!IsToggleOnClick) return true;	
			isOn = !isOn;
			UpdateSign(isOn);
			SwitchIt(isOn);
			return true;
		}
		return false;
	}
	
	private void UpdateSign(bool isOn)
	{
		Sign.gameObject.SetActive(!isOn);
	}

	private void SwitchIt(bool isOn) {
		if (Kind != GameSettingSwtichType.None) {
			GameSetting.SetSwitch (Kind, isOn);
		}
	}
}

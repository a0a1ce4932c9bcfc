/*
 * Two-state sprite icon that plays its "on" or "off" clip and remembers which one it last played.
 */
using UnityEngine;

public class Icon : AnimatedSprite {
    private bool _isOn = true;

	public Icon() {

	}

    public void On() {
        Play("on");
        _isOn = true;
    }

    public void Off() {
        Play("off");
        _isOn = false;
    }

    public bool isOn {
        get { return _isOn; }
        // Setting the property always plays the clip, even when the value is unchanged.
        set { if (value) On(); else Off(); }
    }


}

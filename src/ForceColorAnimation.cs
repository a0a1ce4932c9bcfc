/*
 * Makes a tk2dSprite apply its color again, once now and then once per frame, until stopped.
 */
using UnityEngine;

public class ForceColorAnimation : MonoBehaviour {

	protected tk2dSprite sprite;

	private bool forceUpdate;

	void Start () {
		sprite = GetComponent<tk2dSprite>();
		forceUpdate = false;
	}

	public Color color {
		get { return sprite.color; }
		set { sprite.color = value; }
	}
	
	private void UpdateColor () {
		if(sprite != null) {
			Color newColor = sprite.color;
			// Raising and then restoring alpha writes the color twice, so the setter always sees a
			// real change while the color ends up the same.
			newColor.a += .0001f;
			color = newColor;
			newColor.a -= .0001f;
			color = newColor;
		}
		if(forceUpdate) {
			// The call schedules itself again; setting forceUpdate false stops the chain after at
			// most one more call.
			Invoke("UpdateColor",Time.deltaTime);
		}
	}

	private void StartUpdateColor() {
		UpdateColor();
		forceUpdate = true;
		// forceUpdate is set only after the direct call, so that call does not schedule a second
		// chain.
		Invoke("UpdateColor",Time.deltaTime);
	}

	private void StopUpdateColor() {
		forceUpdate = false;
	}


}

/*
 * Does the same for a tk2dTextMesh as ForceColorAnimation does for a sprite, and calls Commit
 * after each update.
 */
using UnityEngine;

public class ForceColorAnimationText : MonoBehaviour {
	
	protected tk2dTextMesh sprite;
	
	private bool forceUpdate;
	
	void Start () {
		sprite = GetComponent<tk2dTextMesh>();
		forceUpdate = false;
	}
	
	public Color color {
		get { return sprite.color; }
		set { sprite.color = value; }
	}
	
	private void UpdateColor () {
		Color newColor = sprite.color;
		newColor.a += .0001f;
		color = newColor;
		newColor.a -= .0001f;
		color = newColor;
		// Commit rebuilds the text mesh so the new color shows.
		sprite.Commit ();
		if(forceUpdate) {
			Invoke("UpdateColor",Time.deltaTime);
		}
	}
	
	private void StartUpdateColor() {
		UpdateColor();
		forceUpdate = true;
		Invoke("UpdateColor",Time.deltaTime);
	}
	
	private void StopUpdateColor() {
		forceUpdate = false;
	}
	
	
}

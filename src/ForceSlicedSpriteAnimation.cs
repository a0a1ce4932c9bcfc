/*
 * Every frame, nudges the width and alpha of a tk2dSlicedSprite and sets them back.
 */
using UnityEngine;

public class ForceSlicedSpriteAnimation : MonoBehaviour
{

	private tk2dSlicedSprite slice;

	// Use this for initialization
	void Start ()
	{
		slice = GetComponent<tk2dSlicedSprite> ();
	}

	public Color color {
		get { return slice.color; }
		set { slice.color = value; }
	}
	void Update() {
		// Adding and then removing 0.0001 leaves the size unchanged, but the dimensions setter
		// runs twice.
		slice.dimensions = new Vector2 (slice.dimensions.x + 0.0001f, slice.dimensions.y);
		slice.dimensions = new Vector2 (slice.dimensions.x - 0.0001f, slice.dimensions.y);
		Color newColor = slice.color;
		newColor.a += .0001f;
		color = newColor;
		newColor.a -= .0001f;
		color = newColor;
	}
	/// <summary>
	/// Both start and stop are empty, so Update runs every frame no matter what.
	/// </summary>
	private void StartUpdateColor() {
		
	}
	
	private void StopUpdateColor() {
		
	}
}

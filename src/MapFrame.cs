/*
 * Marks a Width by Height rectangle centred on this object with two child markers created at
 * Start; Left, Bottom, Right and Top read the markers' world positions, so they follow later moves
 * and scaling.
 */
using UnityEngine;

public class MapFrame : MonoBehaviour
{
	public float Width;

	public float Height;

	public float MaxWidth;

	public float MaxHeight;

	private Transform UpperRight;

	private Transform LowerLeft;

	public float Left
	{
		get
		{
			return this.LowerLeft.position.x;
		}
	}

	public float Bottom
	{
		get
		{
			return this.LowerLeft.position.y;
		}
	}

	public float Right
	{
		get
		{
			return this.UpperRight.position.x;
		}
	}

	public float Top
	{
		get
		{
			return this.UpperRight.position.y;
		}
	}

	/// <summary>
	/// The edge properties only work after this method has run and created the markers.
	/// </summary>
	public void Start()
	{
		this.UpperRight = new GameObject("UR").transform;
		this.UpperRight.parent = base.transform;
		this.UpperRight.localPosition = new Vector3(this.Width / 2f, this.Height / 2f, 0f);
		this.LowerLeft = new GameObject("LL").transform;
		this.LowerLeft.parent = base.transform;
		this.LowerLeft.localPosition = new Vector3(-this.Width / 2f, -this.Height / 2f, 0f);
	}
}

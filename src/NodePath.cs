/*
 * Draws dotted curves: for each target, the world positions of its active children, in child
 * order, become a Bezier path, and a copy of Dot is placed at each sampled point. Draw runs at
 * Start, in the editor as well, and first destroys every existing child, so all dots are rebuilt
 * from scratch. Nothing happens when Enable is false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class NodePath : MonoBehaviour
{
	public Transform[] TargetObjects;

	public Transform Dot;

	public bool RedrawEveryFrame;

	[Range(0.1f, 1f)]
	public float curve = 0.3f;

	public int SegmentPerCurve = 10;

	public bool Enable = true;

	private int currentResolution;

	private float timeToRedraw;

	private GameObject drawObject;

	private void Start()
	{
		this.Draw();
	}

	private void Draw()
	{
		if (!this.Enable)
		{
			return;
		}
		if (base.transform.childCount > 0)
		{
			for (int i = base.transform.childCount - 1; i >= 0; i--)
			{
				// Looping backwards keeps the remaining child indices valid while children are
				// removed.
				UnityEngine.Object.DestroyImmediate(base.transform.GetChild(i).gameObject);
			}
		}
		this.drawObject = new GameObject("Inner Dot");
		this.drawObject.transform.parent = base.transform;
		this.drawObject.transform.localPosition = Vector3.zero;
		this.drawObject.transform.localScale = Vector3.one;
		int size = this.TargetObjects.Length;
		for (int i = 0; i < size; i++)
		{
			Transform transform = this.TargetObjects[i];
			// Each target is set to the inverse of Main.APP_SCALE before its children's positions
			// are read, which changes those world positions.
			transform.localScale = Vector3.one / Main.APP_SCALE;
			int childCount = transform.childCount;
			List<Vector3> positionOfActiveChildren = new List<Vector3>();
			for (int j = 0; j < childCount; j++)
			{
				Transform child = transform.GetChild(j);
				if (!child.gameObject.activeSelf)
				{
					continue;
				}
				positionOfActiveChildren.Add(child.position);
			}
			this.BezierReduce(positionOfActiveChildren);
		}
		// Scaling the container only after all dots are placed also scales their offsets from it
		// by Main.APP_SCALE, while the 1/APP_SCALE local scale of each dot cancels out for its
		// size.
		this.drawObject.transform.localScale = Vector3.one * Main.APP_SCALE;
	}

	private void BezierReduce(List<Vector3> mainPoints)
	{
		BezierPath bezierPath = new BezierPath();
		bezierPath.SamplePoints(mainPoints, 100f, 1000f, this.curve);
		List<Vector3> drawingPoints = bezierPath.GetDrawingPoints1(this.SegmentPerCurve);
		Vector3 vector = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
		for (int i = 0; i < drawingPoints.Count; i++)
		{
			Vector3 position = drawingPoints[i];
			position.z = base.transform.position.z;
			Transform transform = (Transform)UnityEngine.Object.Instantiate(this.Dot, position, Quaternion.identity);
			transform.parent = this.drawObject.transform;
			transform.localScale = Vector3.one / Main.APP_SCALE;
		}
	}
}

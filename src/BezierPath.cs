using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Smooth path through points, made of cubic Bezier segments. SamplePoints drops points closer than
/// sqrt(minSqrDistance) to the last kept one, splits gaps longer than sqrt(maxSqrDistance), and gives
/// each segment handles of scale times its length along the path's direction at its ends.
/// GetDrawingPoints1 samples every segment evenly.
/// </summary>
public class BezierPath
{
	// Segment i is controlPoints[3i .. 3i+3].
	private List<Vector3> controlPoints = new List<Vector3>();

	public void SamplePoints(List<Vector3> sourcePoints, float minSqrDistance, float maxSqrDistance, float scale)
	{
		controlPoints.Clear();
		if (sourcePoints.Count == 0) return;
		List<Vector3> points = new List<Vector3> { sourcePoints[0] };
		for (int i = 1; i < sourcePoints.Count; i++)
		{
			Vector3 last = points[points.Count - 1];
			float sqr = (sourcePoints[i] - last).sqrMagnitude;
			// The final point is always kept, so the path ends where the source does.
			if (sqr < minSqrDistance && i < sourcePoints.Count - 1) continue;
			int parts = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(sqr / maxSqrDistance)));
			for (int k = 1; k <= parts; k++) points.Add(last + (sourcePoints[i] - last) * ((float)k / parts));
		}

		controlPoints.Add(points[0]);
		for (int i = 0; i < points.Count - 1; i++)
		{
			float length = (points[i + 1] - points[i]).magnitude * scale;
			controlPoints.Add(points[i] + Direction(points, i) * length);
			controlPoints.Add(points[i + 1] - Direction(points, i + 1) * length);
			controlPoints.Add(points[i + 1]);
		}
	}

	public List<Vector3> GetDrawingPoints1(int segmentsPerCurve)
	{
		List<Vector3> drawingPoints = new List<Vector3>();
		for (int i = 0; i + 3 < controlPoints.Count; i += 3)
		{
			for (int j = 0; j < segmentsPerCurve; j++)
			{
				float t = (float)j / segmentsPerCurve, u = 1f - t;
				drawingPoints.Add(u * u * u * controlPoints[i] + 3f * u * u * t * controlPoints[i + 1]
					+ 3f * u * t * t * controlPoints[i + 2] + t * t * t * controlPoints[i + 3]);
			}
		}
		if (controlPoints.Count > 0) drawingPoints.Add(controlPoints[controlPoints.Count - 1]);
		return drawingPoints;
	}

	// Unit direction of the path at point i: towards the next point at the start, from the previous
	// one at the end, from previous to next in between.
	private static Vector3 Direction(List<Vector3> points, int i)
	{
		Vector3 from = points[Mathf.Max(0, i - 1)], to = points[Mathf.Min(points.Count - 1, i + 1)];
		return (to - from).normalized;
	}
}

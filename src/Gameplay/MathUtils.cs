using System;
using System.Globalization;
using UnityEngine;

/// <summary>Easing curves (value from 'from' to 'to' at time t in 0..1), their lookup by name, and distances.</summary>
public static class MathUtils
{
	public delegate float EaseEquation(float from, float to, float t);

	public static float Linear(float from, float to, float t) { return from + (to - from) * t; }

	public static float EaseInSine(float from, float to, float t) { return from + (to - from) * (1f - (float)Math.Cos(t * Math.PI / 2)); }

	public static float EaseOutSine(float from, float to, float t) { return from + (to - from) * (float)Math.Sin(t * Math.PI / 2); }

	public static float EaseInExpo(float from, float to, float t) { return from + (to - from) * (t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1))); }

	public static float EaseInOutQuad(float from, float to, float t)
	{
		return from + (to - from) * (t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2);
	}

	public static float EaseOutQuart(float from, float to, float t) { return from + (to - from) * (1 - (float)Math.Pow(1 - t, 4)); }

	/// <summary>The curve of that method name; Linear for an unknown name.</summary>
	public static EaseEquation GetEaseEquationByName(string name)
	{
		switch (name.Trim())
		{
			case "EaseInSine": return EaseInSine;
			case "EaseOutSine": return EaseOutSine;
			case "EaseInExpo": return EaseInExpo;
			case "EaseInOutQuad": return EaseInOutQuad;
			case "EaseOutQuart": return EaseOutQuart;
			default: return Linear;
		}
	}

	/// <summary>Reads "x,y,z,w" (brackets and missing trailing parts allowed, missing parts are 0).</summary>
	public static Vector4 ParseVector4(string text)
	{
		string[] parts = text.Trim().Trim('(', ')', '[', ']').Split(',');
		float[] v = new float[4];
		for (int i = 0; i < 4 && i < parts.Length; i++)
		{
			v[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
		}
		return new Vector4(v[0], v[1], v[2], v[3]);
	}

	public static float DistanceVector2d(Vector2 a, Vector2 b) { return (a - b).magnitude; }

	public static float GetDistanceBetweenPosition(Vector3 a, Vector3 b) { return Vector3.Distance(a, b); }

	/// <summary>Angle of the line from a to b against the x axis, in degrees.</summary>
	public static float GetAngleBetweenPosition(Vector2 a, Vector2 b)
	{
		return (float)(Math.Atan2(b.y - a.y, b.x - a.x) * 180 / Math.PI);
	}
}

/*
 * Logging wrappers that append a newline, a 0 to 255 color conversion and a forced garbage
 * collection helper.
 */
using System;
using UnityEngine;

public class Utils
{
	private static float colorRatio = 0.003921569f;

	public static void Log(object message)
	{
		UnityEngine.Debug.Log(message + "\n");
	}

	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message + "\n");
	}

	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError(message + "\n");
	}

	public static Color Color32(int r, int g, int b)
	{
		// colorRatio is 1/255, so 255 becomes 1.0 and 128 about 0.502; the values are not clamped.
		return new Color((float)r * Utils.colorRatio, (float)g * Utils.colorRatio, (float)b * Utils.colorRatio);
	}

	public static Color Color32(int r, int g, int b, int a)
	{
		return new Color((float)r * Utils.colorRatio, (float)g * Utils.colorRatio, (float)b * Utils.colorRatio, (float)a * Utils.colorRatio);
	}

	public static void GCCollect()
	{
		// Collects generations 0 up to MaxGeneration - 1, each one forced; the loop stops before
		// the oldest generation.
		for (int i = 0; i < GC.MaxGeneration; i++)
		{
			GC.Collect(i, GCCollectionMode.Forced);
		}
	}

	public static void LogToServer(string logType, string logDetail)
	{
	}
}

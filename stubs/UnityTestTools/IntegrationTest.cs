// Stand-in for Unity Test Tools' IntegrationTest: a failed assert is logged as an error.
using System;
using UnityEngine;

public static class IntegrationTest
{
	public static void Assert(bool condition) { Assert(null, condition, ""); }
	public static void Assert(GameObject go, bool condition, string message)
	{
		if (!condition) Debug.LogError("IntegrationTest Fail " + (go ? go.transform.root.name : "") + ": " + message);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TimeoutAttribute : Attribute
	{
		public TimeoutAttribute(float seconds) { }
	}
}

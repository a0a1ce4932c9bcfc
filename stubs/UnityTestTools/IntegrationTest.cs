// Stand-in for Unity Test Tools' IntegrationTest: asserts are recorded; a failed one is logged as an error.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class IntegrationTest
{
	/// <summary>Every assert made, e.g. "Fail LocalIOTest: expected result to be no booster".</summary>
	public static readonly List<string> Results = new List<string>();

	public static void Assert(bool condition) { Assert(null, condition, ""); }
	public static void Assert(GameObject go, bool condition, string message)
	{
		string result = (condition ? "Pass " : "Fail ") + (go ? go.transform.root.name : "") + ": " + message;
		Results.Add(result);
		if (!condition) Debug.LogError("IntegrationTest " + result);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TimeoutAttribute : Attribute
	{
		public readonly float timeout;
		public TimeoutAttribute(float seconds) { timeout = seconds; }
	}
}

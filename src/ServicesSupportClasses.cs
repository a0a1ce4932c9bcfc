/*
 * Holds four IAnalyticsBridge implementations, each turning the same calls into output for one
 * backend: Unity log messages, the social helper's event logging, Flurry through the Prime31
 * plugin, and Google Analytics hits. They differ in which calls they act on. The Facebook and
 * Google bridges drop timed and dynamic events, Flurry drops only dynamic ones and caps the
 * parameter count, and the debug bridge logs everything. Session handling and timed-event ending
 * are empty in the Facebook and Google bridges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneRel.Analytics;

public class AnalyticsBridge_Debug_Editor : IAnalyticsBridge
{	
	/* interface implementation */
	public void startSession()
	{
		Debug.Log("Analytics session started - Analytics_Bridge_Debug_Editor");
	}
	
	public void setData(Dictionary<string,string> data)
	{
		Debug.Log("Analytics data set start - Analytics_Bridge_Debug_Editor");

		foreach (KeyValuePair<string, string> pair in data)
		{
			Debug.Log("Data pair: " + pair.Key + ", " + pair.Value);				
		}

		Debug.Log("Analytics data set finish - Analytics_Bridge_Debug_Editor");
	}

	public void logEvent(string eventName, bool isTimed)
	{
		Debug.Log("Analytics log event - " + eventName + ", isTimed:" + isTimed);
	}
	
	public void logEventWithParameters(string eventName, Dictionary<string,string> parameters, bool isTimed, bool isDynamic = false)
	{
		Debug.Log("Analytics log event - " + eventName + ", isTimed:" + isTimed);

		// Each pair is appended as ", key:value", so two parameters a=1 and b=2 produce ", a:1,
		// b:2".
		string parametersString = string.Empty;
		foreach (KeyValuePair<string,string> parameter in parameters) {
			parametersString += ", "+parameter.Key+":"+parameter.Value;
		}

		Debug.Log ("Analytics parameters - "+parametersString);
	}

	public void endTimedEvent(string eventName)
	{
		Debug.Log("Analytics end timed event - " + eventName);
	}

	public void endTimedEvent(string eventName,Dictionary<string,string> parameters)
	{
		Debug.Log("Analytics end timed event - " + eventName);

		string parametersString = string.Empty;
		foreach (KeyValuePair<string,string> parameter in parameters) {
			parametersString += ", "+parameter.Key+":"+parameter.Value;
		}

		Debug.Log ("Analytics parameters - "+parametersString);
	}
	
	public void endSession()
	{
		Debug.Log("Analytics session ended - Analytics_Bridge_Debug_Editor");
	}
}

public class AnalyticsBridge_Facebook : IAnalyticsBridge
{	
	public void startSession()
	{
	}

	public void logEvent(string eventName, bool isTimed)
	{
		// Timed events are not forwarded. Untimed ones go out with no parameters and a value of
		// zero.
		if (!isTimed) {
			PPLSDK.SocialHelper.LogEvent(eventName, null, 0f);
		}

	}
	
	public void logEventWithParameters(string eventName, Dictionary<string,string> parameters, bool isTimed, bool isDynamic = false)
	{
		if (isDynamic || isTimed) {
			return;
		}

		Dictionary<string, object> newDict = new Dictionary<string, object>();
		foreach(KeyValuePair<string, string> kv in parameters)
		{
			// The reserved "FenroLin" key is dropped so it never reaches the social SDK;
			// all other pairs are copied across as objects.
			if (kv.Key == "FenroLin") {
				continue;
			}

			newDict.Add(kv.Key, kv.Value);
		}

		PPLSDK.SocialHelper.LogEvent(eventName, newDict, 0f);
	}
	
	public void endTimedEvent(string eventName)
	{
	}

	public void endTimedEvent(string eventName, Dictionary<string,string> parameters)
	{
	}
	
	public void endSession()
	{
	}
}

public class AnalyticsBridge_Flurry_Android : IAnalyticsBridge
{
	string APIKey;
	private bool hasStartedSession;

	/* interface implementation */
	public void startSession()
	{
		// The flag makes repeated calls start Flurry only once. setData must run first so that
		// APIKey holds the key read from the data.
		if (!hasStartedSession) {
			Prime31.FlurryAnalytics.startSession(APIKey, Debug.isDebugBuild);
			hasStartedSession = true;
		}
	}

	public void setData(Dictionary<string,string> data)
	{
		// Indexing the dictionary throws KeyNotFoundException when the data has no APIKey entry.
		this.APIKey = data["APIKey"];
	}

	public void logEvent(string eventName, bool isTimed)
	{
		Debug.Log ("Flurry "+eventName);
		Prime31.FlurryAnalytics.logEvent(eventName, isTimed);
	}
	
	public void logEventWithParameters(string eventName, Dictionary<string,string> parameters, bool isTimed, bool isDynamic = false)
	{
		if (isDynamic) {
			return;
		}

		// Eleven or more parameters raise an exception rather than being truncated, so callers
		// must keep each event to ten parameters at most.
		if (parameters.Count > 10) {
			throw new Exception("Parameters for Flurry Analytics exceeded. Max is 10 parameters.");
		}

		Prime31.FlurryAnalytics.logEvent(eventName, parameters, isTimed);
	}

	public void endTimedEvent(string eventName)
	{
		Prime31.FlurryAnalytics.endTimedEvent(eventName);
	}

	/// <summary>
	/// The parameters are not passed on, and the timed event is ended by name only.
	/// </summary>
	public void endTimedEvent(string eventName,Dictionary<string,string> parameters)
	{
		Prime31.FlurryAnalytics.endTimedEvent(eventName);
	}
	
	public void endSession()
	{
	}
}

public class AnalyticsBridge_Google : IAnalyticsBridge
{
	GoogleAnalyticsV3 googleAnalytic;

	public AnalyticsBridge_Google (GoogleAnalyticsV3 googleAnalytic)
	{
		this.googleAnalytic = googleAnalytic;
		// The bundle version is overwritten on the passed-in Google Analytics object each time a
		// bridge is constructed.
		googleAnalytic.bundleVersion = "1.59.00";
	}

	/* interface implementation */
	public void startSession()
	{
	}

	public void logEvent(string eventName, bool isTimed)
	{
		// Every hit uses the category UserAction with the event name as its action, and isTimed
		// has no effect.
		googleAnalytic.LogEvent (new EventHitBuilder ().SetEventCategory ("UserAction").SetEventAction (eventName));
	}
	
	public void logEventWithParameters(string eventName, Dictionary<string,string> parameters, bool isTimed,bool isDynamic = false)
	{
		if (isDynamic || isTimed) {
			return;
		} else if (eventName.Contains ("Level") && parameters.ContainsKey ("LevelNumber")) {
			googleAnalytic.LogEvent (new EventHitBuilder ().SetEventCategory ("UserAction").SetEventAction (eventName).SetEventLabel ("Level " + parameters ["LevelNumber"]).SetEventValue (long.Parse (parameters ["LevelNumber"])));
		} else {
			googleAnalytic.LogEvent (new EventHitBuilder ().SetEventCategory ("UserAction").SetEventAction (eventName));
		}
	}
	
	public void endTimedEvent(string eventName)
	{
	}

	public void endTimedEvent(string eventName,Dictionary<string,string> parameters)
	{
	}
	
	public void endSession()
	{
	}
}

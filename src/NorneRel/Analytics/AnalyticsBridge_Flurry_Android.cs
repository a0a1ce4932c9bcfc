/*
 * Adapts the IAnalyticsBridge interface to the Prime31 Flurry plugin on Android. setData must run
 * before StartSession, because the session is started with the API key that setData stores. The
 * hasStartedSession flag ensures StartSession starts only one session per instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneRel.Analytics;
using Prime31;

namespace NorneRel.Analytics
{
	public class AnalyticsBridge_Flurry_Android : IAnalyticsBridge {
		private string APIKey;
		private bool hasStartedSession;

		public AnalyticsBridge_Flurry_Android() { }

		public void StartSession()
		{
			if( !hasStartedSession ) {
				FlurryAnalytics.startSession(APIKey, Debug.isDebugBuild);
				hasStartedSession = true;
			}
		}

		public void setData(Dictionary<string, string> data)
		{
			// The Dictionary indexer throws KeyNotFoundException if "APIKey" is missing.
			APIKey = data["APIKey"];
		}

		public void LogEvent(string eventName, bool isTimed)
		{
			Debug.Log("Flurry "+eventName);
			FlurryAnalytics.logEvent(eventName, isTimed);
		}
		
		public void LogEventWithParameters(string eventName, Dictionary<string,string> parameters, bool isTimed, bool isDynamic = false)
		{
			if (isDynamic)
			{
				// Flurry currently dont support HTTPS 
				// which is required for reporting dynamic events
				return;
			}
			
			// Exactly 10 parameters are still accepted; 11 or more throws before anything is
			// logged.
			if (parameters.Count > 10)
				throw new Exception("Parameters for Flurry Analytics exceeded. Max is 10 parameters.");

			FlurryAnalytics.logEvent(eventName, parameters, isTimed);
		}
		
		public void EndTimedEvent(string eventName)
		{
			FlurryAnalytics.endTimedEvent(eventName);
		}

		public void EndTimedEvent(string eventName, Dictionary<string, string> parameters)
		{
			// Only the event name is passed to Flurry here.
			FlurryAnalytics.endTimedEvent(eventName);
		}
			
		public void EndSession()
		{
			
		}
	}
}

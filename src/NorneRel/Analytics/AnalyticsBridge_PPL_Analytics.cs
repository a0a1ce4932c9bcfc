/*
 * Implements IAnalyticsBridge with empty bodies. The constructor ignores its arguments, and the
 * session and event calls do nothing. Only the two EndTimedEvent overloads have any effect: each
 * logs a warning.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneRel.Analytics;

namespace NorneRel.Analytics
{
	public class AnalyticsBridge_PPL_Analytics : IAnalyticsBridge {
		private IBackendHandler backendHandler;

		public AnalyticsBridge_PPL_Analytics( string applicationID, string applicationEnvironment, string applicationVersion, bool debugMode = false ) { }
		public void StartSession() { }
		public void EndSession() { }
		public void LogEvent(string eventName, bool isTimed) { }
		public void LogEventWithParameters(string eventName, Dictionary<string,string> customParameters, bool isTimed, bool isDynamic = false) { }
		
		public void EndTimedEvent(string eventName) {
			// Debug.isDebugBuild is false in release players, so this warning appears only in
			// development builds and the editor.
			if( Debug.isDebugBuild ) { Debug.LogWarning("'endTimedEvent' not implemented for Ixrarex Analytics"); }
		}

		public void EndTimedEvent(string eventName, Dictionary<string, string> parameters) {
			if( Debug.isDebugBuild ) { Debug.LogWarning("'endTimedEvent' not implemented for Ixrarex Analytics"); }
		}
	}
}

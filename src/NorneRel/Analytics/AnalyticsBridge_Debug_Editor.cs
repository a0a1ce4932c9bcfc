/*
 * Implements the analytics bridge by printing every call to the Unity console, wrapped in
 * rich-text magenta tags so analytics lines are easy to spot among other log output; nothing is
 * sent to any analytics service.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Analytics
{
	public class AnalyticsBridge_Debug_Editor : IAnalyticsBridge
	{
		public AnalyticsBridge_Debug_Editor()
		{
		}

		public void StartSession()
		{
			Debug.Log( "<color=magenta>Analytics session started - Analytics_Bridge_Debug_Editor</color>" );
		}

		public void setData( Dictionary<string, string> data )
		{
			Debug.Log( "<color=magenta>Analytics data set start - Analytics_Bridge_Debug_Editor</color>" );

			// Each pair gets its own log line between the start and finish markers.
			foreach( KeyValuePair<string,string> pair in data )
			{
				Debug.Log( "Data pair: " + pair.Key + ", " + pair.Value );
			}

			Debug.Log( "<color=magenta>Analytics data set finish - Analytics_Bridge_Debug_Editor</color>" );
		}

		public void LogEvent( string eventName , bool isTimed )
		{
			Debug.Log( "<color=magenta>Analytics log event - " + eventName + ", isTimed:" + isTimed + "</color>" );
		}

		public void LogEventWithParameters( string eventName , Dictionary<string, string> parameters , bool isTimed, bool isDynamic=false )
		{
			Debug.Log( "<color=magenta>Analytics log event - " + eventName + ", isTimed:" + isTimed + "</color>" );
			
			// Pairs are joined with a leading separator, so a:1 and b:2 print as ", a:1, b:2"; an
			// empty dictionary prints an empty list.
			string parametersStr = string.Empty;
			foreach( KeyValuePair<string, string> eventParameter in parameters )
			{
				parametersStr += ", " + eventParameter.Key + ":" + eventParameter.Value;
			}

			Debug.Log( "<color=magenta>Analytics parameters - " + parametersStr + "</color>" );
		}

		public void EndTimedEvent( string eventName )
		{
			Debug.Log( "<color=magenta>Analytics end timed event - " + eventName + "</color>" );
		}

		public void EndTimedEvent(string eventName , Dictionary<string , string> parameters )
		{
			// Same pair formatting as LogEventWithParameters, logged under the end-timed-event
			// heading.
			Debug.Log( "<color=magenta>Analytics end timed event - " + eventName + "</color>" );
			
			string parametersStr = string.Empty;
			foreach( KeyValuePair<string, string> eventParameter in parameters )
			{
				parametersStr += ", " + eventParameter.Key + ":" + eventParameter.Value;
			}
			
			Debug.Log( "<color=magenta>Analytics parameters - " + parametersStr + "</color>" );
		}

		public void EndSession()
		{
			Debug.Log( "<color=magenta>Analytics session ended - Analytics_Bridge_Debug_Editor</color>" );
		}
	}
}

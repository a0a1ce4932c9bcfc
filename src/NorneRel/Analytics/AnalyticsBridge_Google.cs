/*
 * Sends analytics events to Google Analytics as UserAction events; only LogEvent and
 * LogEventWithParameters produce hits, while session and timed-end calls do nothing.
 */
using System;
using System.Collections.Generic;

namespace NorneRel.Analytics
{
	public class AnalyticsBridge_Google : IAnalyticsBridge
	{
		private GoogleAnalyticsV3 googleAnalytic;

		public AnalyticsBridge_Google( GoogleAnalyticsV3 googleAnalytic )
		{
			this.googleAnalytic = googleAnalytic;
			// Sets a fixed bundle version on the GoogleAnalyticsV3 object passed in, which the
			// caller shares.
			this.googleAnalytic.bundleVersion = "1.59.00";
		}

		public void StartSession()
		{
		}

		/// <summary>
		/// isTimed is not checked here, so timed events are logged as well.
		/// </summary>
		public void LogEvent(string eventName , bool isTimed )
		{
			googleAnalytic.LogEvent( new EventHitBuilder()
			                        .SetEventCategory ("UserAction")
			                        .SetEventAction(eventName)
			                        );
		}

		public void LogEventWithParameters( string eventName , Dictionary<string, string> parameters , bool isTimed , bool isDynamic=false )
		{
			if ( isDynamic || isTimed )
				return;

			// Case-sensitive match on Level: LevelNumber 12 yields label "Level 12" and value 12,
			// while a non-numeric LevelNumber makes long.Parse throw.
			if ( eventName.Contains("Level") && parameters.ContainsKey("LevelNumber"))
			{
				googleAnalytic.LogEvent (new EventHitBuilder ()
				                         .SetEventCategory ("UserAction")
				                         .SetEventAction (eventName)
				                         .SetEventLabel ("Level " + parameters ["LevelNumber"])
				                         .SetEventValue (long.Parse(parameters["LevelNumber"]))
				                         );
			}
			else
			{
				googleAnalytic.LogEvent (new EventHitBuilder ()
				                         .SetEventCategory ("UserAction")
				                         .SetEventAction (eventName)
				                         );
			}
		}

		public void EndTimedEvent(string eventName)
		{
		}

		public void EndTimedEvent(string eventName , Dictionary<string , string> parameters )
		{
		}

		public void EndSession()
		{
		}
	}
}

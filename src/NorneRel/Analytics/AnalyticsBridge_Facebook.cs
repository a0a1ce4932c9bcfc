/*
 * Sends untimed analytics events to Facebook through PPLSDK.SocialHelper; session and timed-event
 * calls are no-ops.
 */
using System.Collections.Generic;

namespace NorneRel.Analytics
{
	public class AnalyticsBridge_Facebook : IAnalyticsBridge
	{
		public AnalyticsBridge_Facebook()
		{
		}

		public void StartSession()
		{
		}

		public void LogEvent( string eventName , bool isTimed )
		{
			// Timed events are skipped; untimed ones go out with no parameters.
			if ( isTimed == false )
			{
				PPLSDK.SocialHelper.LogEvent( eventName , null, 0f );
			}
		}

		public void LogEventWithParameters( string eventName , Dictionary<string, string> parameters , bool isTimed, bool isDynamic = false )
		{
			// Dynamic or timed events are dropped before any parameter is read.
			if ( isDynamic || isTimed )
				return;

			Dictionary<string , object> dictionary = new Dictionary<string , object>();
			
			foreach ( KeyValuePair<string , string> eventParameter in parameters )
			{
				// The nested "FenroLin" JSON is left out. All other pairs are sent as
				// they are.
				if (eventParameter.Key != "FenroLin")
					dictionary.Add( eventParameter.Key , eventParameter.Value);
			}

			// Values stay strings inside the object dictionary, and the third argument is always
			// 0.
			PPLSDK.SocialHelper.LogEvent( eventName , dictionary, 0f );
		}

		public void EndTimedEvent( string eventName )
		{
		}

        public void EndTimedEvent(string eventName, Dictionary<string , string> parameters )
		{
		}

		public void EndSession()
		{
		}
	}
}

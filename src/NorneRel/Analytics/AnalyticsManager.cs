using System.Collections.Generic;

// This class manages all the different analytics features the game supports.
namespace NorneRel.Analytics
{
	/// <summary>
	/// This class is itself an IAnalyticsBridge, so callers use it like a single bridge. Each call
	/// goes to every subscribed bridge in the order they were added. With no bridges, calls do
	/// nothing.
	/// </summary>
	public class AnalyticsManager : IAnalyticsManager, IAnalyticsBridge
	{
		// The analytics management uses a bridge pattern to encapsulate specific analytics source implementation
		// and use them in a source agnostic matter.
		// The current implementation uses a very simple BridgeList, simly testing every analytics
		// source using a list.
		private List<IAnalyticsBridge> analyticsList;

		public AnalyticsManager()
		{
			analyticsList = new List<IAnalyticsBridge>();
		}

		// Subscribe a new analytics bridge to start receiving calls form the analytics manager.
		public void AddAnalyticsBridge( IAnalyticsBridge analyticsBridge )
		{
			// There is no duplicate check. A bridge added twice receives every call twice. Adding
			// while a call is being forwarded throws InvalidOperationException, because the list
			// is modified during enumeration.
			analyticsList.Add( analyticsBridge );
		}

		////////////////////////////////////////////////////////
		// IAnalyticsBridge Implemenation
		////////////////////////////////////////////////////////

		public void StartSession()
		{
			// If one bridge throws, the bridges after it do not receive this call.
			foreach( IAnalyticsBridge analyticsBridge in analyticsList )
			{
				analyticsBridge.StartSession();
			}
		}

		public void EndSession()
		{
			foreach ( IAnalyticsBridge analyticsBridge in analyticsList )
			{
				analyticsBridge.EndSession();
			}
		}

		public void LogEvent( string eventName , bool isTimed )
		{
			foreach ( IAnalyticsBridge analyticsBridge in analyticsList )
			{
				analyticsBridge.LogEvent( eventName , isTimed );
			}
		}

		public void LogEventWithParameters( string eventName , Dictionary<string , string> parameters , bool isTimed , bool isDynamic = false )
		{
			foreach ( IAnalyticsBridge analyticsBridge in analyticsList )
			{
				analyticsBridge.LogEventWithParameters( eventName , parameters , isTimed, isDynamic);
			}
		}

		public void EndTimedEvent( string eventName )
		{
			foreach ( IAnalyticsBridge analyticsBridge in analyticsList )
			{
				analyticsBridge.EndTimedEvent( eventName );
			}
		}

		public void EndTimedEvent(string eventName, Dictionary<string , string> parameters)
		{
			foreach ( IAnalyticsBridge analyticsBridge in analyticsList )
			{
				analyticsBridge.EndTimedEvent(eventName, parameters);
			}
		}
	}
}

/*
 * Holds the install, app, device, session and user identifiers that AnalyticEventLegacy and
 * AnalyticEventV2 copy into each event when constructed. It also implements IAnalyticsRepository
 * over two event queues. Every property has a private setter, so only this class can change them.
 */
using UnityEngine;

namespace FenroLin
{ 
	public class AnalyticsData : IAnalyticsRepository
    {
		private AnalyticsEventQueue newEvents;
		private AnalyticsEventQueue pendingEvents;
		
		/// <summary>
		/// maxEventCount defaults to 700, the same as the default of AnalyticsConfig.MaxEventCount.
		/// </summary>
		public AnalyticsData(string uuID, string appID, string deviceID, string deviceModel, 
			string appEnv, string appVersion, string cacheName, int maxEventCount = 700)
		{

		}
		
		public string UUID { get; private set; }
		public string SessionID { get; private set; }
		public string AppID { get; private set; }
		public string DeviceID { get; private set; } 
		public string DeviceModel { get; private set; } 
		public string AppEnvironment { get; private set; } 
		public string AppVersion { get; private set; } 
		public string UserID { get; private set; }
		
		public int EventLimit { get; private set; }
		
		public void SetUserID(string id)
		{

		}
		
		public void SetSessionID(string id)
		{

		}
		
		public void AddNewEvent(AnalyticEvent e)
		{

		}
		
		public void RemoveEvent(string id) 
		{

		}
		
		public void Load<T>() where T : AnalyticEvent
		{

		}
		
		public void Cache(bool forceFlush = false)
		{

		}
		
		public void ClearLastBatch()
		{

		}
		
		public bool Trim()
		{
			return false;
		}
		
		public string GeneratePayload()
		{
			return string.Empty;
		}

		public bool HasPendingEvents()
		{
			return false;
		}
	}
}

/*
 * Defines the event records that are queued and sent: a base type whose identity is its ID, and
 * two concrete formats. Each format copies identifiers from AnalyticsData and a custom parameter
 * dictionary when it is constructed. Each one flattens its fields into a key/value dictionary
 * through GetDetails, building it on the first call and returning that same dictionary afterwards.
 */
using System;
using System.Collections.Generic;

namespace FenroLin
{
	[Serializable]
	public abstract class AnalyticEvent : IAnalyticEvent
	{
		public abstract string GetID();
		public abstract Dictionary<string, object> GetDetails();
		
		/// <summary>
		/// Two events count as equal when their IDs match, whatever their other fields hold; e must
		/// not be null because its GetID is called.
		/// </summary>
		public virtual bool Compare(IAnalyticEvent e)
		{
			return (e.GetID() == this.GetID());
		}
	}
	
	[Serializable]
    public class AnalyticEventLegacy : AnalyticEvent
	{
		public bool isTimed;
		
		public string event_uuid;
		public string install_uuid;
		public string app_id;
		public string app_env;
		public string app_version;
		public string session_uuid;
		public string device_uuid;
		public string device_model;
		public string user_id;
		public string timestamp;
		public Dictionary<string, object> extra;
		public string event_name;
		
		/// <summary>
		/// Filled by the first GetDetails call and reused after that, so fields changed later do
		/// not show in the returned dictionary.
		/// </summary>
		private Dictionary<string, object> details; // Cached details lookup
		
		public AnalyticEventLegacy() { }
		
		public AnalyticEventLegacy(string eventName, AnalyticsData analyticsData, Dictionary<string, object> customParams) : base()
		{
			this.event_uuid = AnalyticsUtility.GenerateUniqueID();
			this.install_uuid = analyticsData.UUID;
			this.app_id = analyticsData.AppID; 
			this.app_env = analyticsData.AppEnvironment;
			this.app_version = analyticsData.AppVersion;
			this.session_uuid = analyticsData.SessionID;
			this.device_uuid = analyticsData.DeviceID;
			this.device_model = analyticsData.DeviceModel;
			// A null or empty user ID becomes an empty string, so user_id is never null after this
			// constructor.
			this.user_id = !string.IsNullOrEmpty(analyticsData.UserID) ? analyticsData.UserID : string.Empty;
			
			this.event_name = eventName;
			this.extra = customParams;
			// Stored as text, whereas AnalyticEventV2 keeps client_timestamp as a long.
			this.timestamp = AnalyticsUtility.GetUNIXTime().ToString();
		}
		
		public override string GetID() { return this.event_uuid; }
		public override Dictionary<string, object> GetDetails()
        {
			// Returns the cached dictionary itself, so a caller that edits it changes what later
			// calls return.
			if(this.details != null) { return this.details; }
			
			this.details = new Dictionary<string, object>();
			this.details.Add("event_uuid", this.event_uuid);
			this.details.Add("install_uuid", this.install_uuid);
			this.details.Add("app_id", this.app_id);
			this.details.Add("app_env", this.app_env);
			this.details.Add("app_version", this.app_version);
			this.details.Add("session_uuid", this.session_uuid);
			this.details.Add("device_uuid", this.device_uuid);
			this.details.Add("device_model", this.device_model);
			this.details.Add("user_id", this.user_id);
			this.details.Add("timestamp", this.timestamp);
			this.details.Add("event_name", this.event_name);
			
			// Extra
			if(this.extra != null && this.extra.Count > 0)
			{
				this.details.Add("extra", this.extra);
			}
			else
			{
				// An empty or missing extra dictionary is written as an empty string rather than
				// left out, so every event has the same set of keys.
				this.details.Add("extra", string.Empty);
			}
			
			return this.details;
		}
	}
	
	public class AnalyticEventV2 : AnalyticEvent
    {
		public string event_uid;
		public string platform;
		public string store;
		public string session;
		/// <summary>
		/// -1 remains only when the parameterless constructor is used; the other constructor
		/// overwrites it with the current UNIX time.
		/// </summary>
		public long client_timestamp = -1;
		public string client_uid;
		public string sdk_ver;
		public string app_ver;
		public string app_name;
		public string event_name;
		public Dictionary<string, object> event_params;
		public Dictionary<string, object> client_data; 
		
		private Dictionary<string, object> details; // Cached details lookup
		
		public AnalyticEventV2() { }
		
		public AnalyticEventV2(string eventName, AnalyticsData analyticsData, Dictionary<string, object> customParams) : base()
		{
			this.event_uid = AnalyticsUtility.GenerateUniqueID();
			this.platform = GetPlatform();
			this.store = GetStore();
			this.session = analyticsData.SessionID;
			this.client_timestamp = AnalyticsUtility.GetUNIXTime();
			this.client_uid = analyticsData.DeviceID;
			this.sdk_ver = AnalyticsConfig.version;
			this.app_ver = analyticsData.AppVersion;
			this.app_name = analyticsData.AppID;
			this.event_name = eventName;
			// A null or empty parameter dictionary is replaced by a new empty one, so event_params
			// is never null for events built by this constructor.
			this.event_params = customParams != null && customParams.Count > 0
				? customParams : new Dictionary<string, object>();
			this.client_data = AnalyticsUtility.GetClientData();
		}
		
		public override string GetID() { return this.event_uid; }
		public override Dictionary<string, object> GetDetails()
		{
			// Built once; later calls return the same instance, as in AnalyticEventLegacy.
			if(this.details == null)
			{
				this.details = new Dictionary<string, object>();
				this.details.Add("event_uid", this.event_uid);
				this.details.Add("platform", this.platform);
				this.details.Add("store", this.store);
				this.details.Add("session", this.session);
				this.details.Add("client_timestamp", this.client_timestamp);
				this.details.Add("client_uid", this.client_uid);
				this.details.Add("sdk_ver", this.sdk_ver);
				this.details.Add("app_ver", this.app_ver);
				this.details.Add("app_name", this.app_name);
				this.details.Add("event_name", this.event_name);
				this.details.Add("event_params", this.event_params);
				this.details.Add("client_data", this.client_data);
			}
			
			return this.details;
		}
		
		/// <summary>
		/// Both values are fixed, so every AnalyticEventV2 reports the same platform and store
		/// whatever device it runs on.
		/// </summary>
		public string GetPlatform()
		{
			return "android";
		}
		
		public string GetStore()
		{
			return "google-play";
		}
	}
}

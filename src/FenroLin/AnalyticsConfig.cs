/*
 * Holds the analytics settings as a ScriptableObject singleton and resolves server endpoint URLs
 * and cache file names from them. Inst loads the asset from Resources, or creates one in memory
 * when none exists, and on every access merges in default endpoints through ResolveAnomalies.
 * GetURL picks an endpoint for a server and the current Environment, caching the answer until
 * Environment changes. AnalyticsConfigData supplies the enums, the Endpoint type and the default
 * endpoint list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenroLin
{
	public class AnalyticsConfig : ScriptableObject
	{
		private static AnalyticsConfig _inst = null; 
		public static AnalyticsConfig Inst
		{
			get
			{
				if(_inst == null)
				{
					_inst = Resources.Load("AnalyticsConfig") as AnalyticsConfig;
					
					if(_inst == null)
					{
						_inst = ScriptableObject.CreateInstance<AnalyticsConfig>();
						GenerateDefaults();
					}
				}
				
				// Runs on every access, not only on first load, so endpoints that drop out of the
				// list at run time are refilled the next time Inst is read.
				ResolveAnomalies();
				return _inst;
			}
		}

		public static readonly string version = "1.00.00a";
		
		private const string configDataPath = "Assets/Resources/AnalyticsConfig.asset";

		[Tooltip("Events will be trimmed to this number to avoid bloating the cache file on disk")]
		public int MaxEventCount = 700;

		[Tooltip("Max number of allowed successive failed attempts to post events to server")]
		public int MaxConnectRetries = 5;

		[Tooltip("Interval time (seconds) between caching events to disk. Lower value = higher frequency")]
		public int CacheInterval = 5;

		[Tooltip("Interval time (seconds) between attempts to push pending events to server. Lower value = higher frequency")]
		public int ProcessInterval = 20;

		[Tooltip("Time (seconds) after which analytics system will refresh the session ID when game is minimized")]
		public int RefreshSessionTrigger = 15;

		[Tooltip("Version of PL Analytics in effect")]
		public AnalyticsConfigData.Server AnalyticsServer;

		[Tooltip("Server environment in effect")]
		public AnalyticsConfigData.Environment Environment;

		[Tooltip("Enables threaded operations when writing events to disk")]
		public bool ThreadedAnalyticCacheOperation;

		public List<AnalyticsConfigData.Endpoint> Endpoints;

		private Dictionary<AnalyticsConfigData.Server, string> cachedEndpoints;
		private Dictionary<AnalyticsConfigData.Server, string> cachedFileNames;
		
		/// <summary>
		/// Starts at Any. cachedEndpoints is also null at first, so the first GetURL call always
		/// builds a fresh cache.
		/// </summary>
		private AnalyticsConfigData.Environment prevEnvironment = AnalyticsConfigData.Environment.Any;

		public string GetURL(AnalyticsConfigData.Server server)
		{
			// Changing Environment discards every cached URL, so the next lookups follow the new
			// environment.
			if(this.cachedEndpoints == null || this.prevEnvironment != this.Environment)
			{
				this.prevEnvironment = this.Environment;
				this.cachedEndpoints = new Dictionary<AnalyticsConfigData.Server, string>();
			}
			
			if(!this.cachedEndpoints.ContainsKey(server))
			{
				// Use exact match first, otherwise attempt to fallback to any environment
				AnalyticsConfigData.Endpoint endpoint = this.Endpoints.FirstOrDefault(e => e.server == server && e.environment == this.Environment);
				if(endpoint == null)
				{
					endpoint = this.Endpoints.FirstOrDefault(e => e.server == server);
				}
				
				// A server with no endpoint is not cached, so the search repeats on each call and
				// returns null each time.
				if(endpoint == null) { return null; }
				this.cachedEndpoints.Add(server, endpoint.address);
			}
			
			return this.cachedEndpoints[server];
		}
		
		public string GetCacheName(AnalyticsConfigData.Server server)
		{
			string analyticsFilename = string.Empty;
			switch(server)
			{
			case AnalyticsConfigData.Server.AnalyticsV1:
				analyticsFilename = "mitevan.json";
				break;
			// AnalyticsV2 and any other value share the same file name.
			case AnalyticsConfigData.Server.AnalyticsV2:
				analyticsFilename = "mitevan-v2.json";
				break;
			default:
				analyticsFilename = "mitevan-v2.json";
				break;	
			}
			
			return analyticsFilename;
		}
		
		private static void GenerateDefaults()
		{
			ResolveAnomalies();
		}
		
		private static void GenerateAssetFile()
		{
		}
		
		private static void ResolveAnomalies()
		{
			List<AnalyticsConfigData.Endpoint> defaultEndpoints = AnalyticsConfigData.GenerateDefaultEndpoints();
			
			// Config file not found. Use default settings
			if(_inst.Endpoints == null || _inst.Endpoints.Count <= 0)
			{
				_inst.Endpoints = defaultEndpoints; 
			}
			else if(_inst.Endpoints.Count < defaultEndpoints.Count)
			{
				// Server has been updated with new setting. Add new endpoints to pre-existing configurations
				IEnumerable<AnalyticsConfigData.Endpoint> result = defaultEndpoints.Except(_inst.Endpoints);
				// Except compares with Endpoint.Equals, which checks only server and environment,
				// so a configured entry with a different address is kept and its default is not
				// added. Example: a list holding only the two AnalyticsV1 entries has 2 of 4, so
				// both AnalyticsV2 defaults are appended. A list of 4 or more entries is never
				// merged, even if some pairs are missing.
				_inst.Endpoints.AddRange(result);
			}
			
			defaultEndpoints = null;
		}
	}
	
	public class AnalyticsConfigData
	{
		public enum Environment { Staging = 0, Production, Any }
		public enum Server { AnalyticsV1 = 0, AnalyticsV2 }
		
		[Serializable]
		public class Endpoint
		{
			public Server server;
			public Environment environment;
			public string address;
			
			public Endpoint(Server server, Environment environment, string address)
			{
				this.server = server;
				this.environment = environment;
				this.address = address;
			}
			
			public override bool Equals(object obj)
			{
				Endpoint e = obj as Endpoint;
				if(e == null) { return false; }
				
				// The address is ignored, so two endpoints for the same server and environment are
				// equal even when their URLs differ.
				return (this.server == e.server && this.environment == e.environment);
			}
			
			public override int GetHashCode()
			{
				// Uses the same two fields as Equals, which keeps hash-based operations such as
				// Except consistent. Example: AnalyticsV2 with Production gives (1*397)^1 = 396.
				return ((int)this.server * 397) ^ (int)this.environment;
			}
		}
		
		/// <summary>
		/// Returns a new list on each call, ordered V1 Production, V1 Staging, V2 Production, V2
		/// Staging; when these defaults are in use, the GetURL fallback follows this order.
		/// </summary>
		public static List<Endpoint> GenerateDefaultEndpoints()
		{
			List<Endpoint> endpoints = new List<Endpoint>();
			endpoints.Add(CreateEndpoint(Server.AnalyticsV1, 
			                             Environment.Production, 
			                             "https://analytics.example/events"));
			
			endpoints.Add(CreateEndpoint(Server.AnalyticsV1, 
			                             Environment.Staging, 
			                             "https://analytics.example/events?debug"));
			
			endpoints.Add(CreateEndpoint(Server.AnalyticsV2, 
			                             Environment.Production, 
			                             "https://analytics.example/v2/events"));
			
			endpoints.Add(CreateEndpoint(Server.AnalyticsV2, 
			                             Environment.Staging, 
			                             "https://analytics-test.example/v2/events"));
			
			return endpoints;
		}
		
		private static Endpoint CreateEndpoint(Server id, Environment type, string url)
		{
			return new Endpoint(id, type, url);
		}
	}
}

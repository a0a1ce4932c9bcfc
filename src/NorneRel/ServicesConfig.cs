// Class is meant to be used to determine target server to send requests

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorneRel
{
	public class ServicesConfig : ScriptableObject, IServicesConfig
    {
		[Tooltip("Selection for which data server to use")]
		public ServicesConfigData.Environment TargetDataServer;
		[Tooltip("Game ID that will be used in backend calls")]
		public string GameName = "<gamename>";
		[Tooltip("Operations will be pushed to backend endpoint every specified interval (seconds)")]
        public int AutoPushInterval = 3;

        // cached strings when accessing the data-server endpoint.
        // needs to recache if a new environment is selected.
        private string dataServer = string.Empty;
        [System.Obsolete( "Consider using the method GetURL(ServicesConfigData.Server.Datacubes) instead", true )]
        public string DataServer
        {
            get
            {
                if( string.IsNullOrEmpty( dataServer ) || prevEnvironment != TargetDataServer )
                {
                    prevEnvironment = TargetDataServer;
                    dataServer = Endpoints.FirstOrDefault( endpoint => endpoint.server == ServicesConfigData.Server.Datacubes
                                                               && endpoint.environment == TargetDataServer )
                                          .address;
                }
                
                return dataServer;
            }
        }

        /// <summary>
        /// Returns the address for the server in TargetDataServer, falling back to that server's
        /// entry in any environment, or null if the server has no entry at all.
        /// </summary>
        public string GetURL( ServicesConfigData.Server server )
        {
            // Changing TargetDataServer drops every cached address, so lookups restart for the new
            // environment.
            if( cachedEndpoints == null || prevEnvironment != TargetDataServer )
            {
                prevEnvironment = TargetDataServer;
                cachedEndpoints = new Dictionary<ServicesConfigData.Server, string>();
            }
            
            if( !cachedEndpoints.ContainsKey( server ) )
            {
                var endpoint = Endpoints.FirstOrDefault( e => e.server == server && e.environment == TargetDataServer );
                if( endpoint == null )
                {
                    // The fallback takes the first list entry for this server, whatever its
                    // environment, and it stays cached until the environment changes.
                    endpoint = Endpoints.FirstOrDefault( e => e.server == server );
                }
                
                // A server with no entry is not cached, so each call searches the list again.
                if( endpoint == null )
                {
                    return null;
                }
                
                cachedEndpoints.Add( server, endpoint.address );
            }

            return cachedEndpoints[server];
        }
        
        public string GetGameName()
        {
            return GameName;
        }

        #region Asset-Creation Methods

        private static ServicesConfig _inst;
		private const string configDataPath = "Assets/Resources/ServicesConfig.asset";

		public static ServicesConfig inst
		{
			get
			{
				if( _inst == null )
				{
					// Loads by name from a Resources folder, matching the file name in
					// configDataPath.
					_inst = Resources.Load( "ServicesConfig" ) as ServicesConfig;
					if( _inst == null )
					{
						// This instance exists only in memory and its Endpoints list is filled with defaults.
						_inst = CreateInstance<ServicesConfig>();
						GenerateDefaults();
					}
				}
				return _inst;
			}
		}

		public List<ServicesConfigData.Endpoint> Endpoints;
		private Dictionary<ServicesConfigData.Server, string> cachedEndpoints;
		private ServicesConfigData.Environment prevEnvironment;
		
		
		private static void GenerateDefaults()
		{
			// generate endpoints with default data-data and handles anomalies
			ResolveAnomalies();
		}

		private static void GenerateAssetFile()
		{
		}

		/// <summary>
		/// Method addresses issues that can happen with updating this asset overtime when new data-server endpoints are created.
		/// </summary>
		private static void ResolveAnomalies()
		{
			var defaultEnds = ServicesConfigData.GenerateDefaultEndpoints( );

			// Needs _inst to be set; a null or empty list is replaced by the full defaults.
			if( _inst.Endpoints == null || _inst.Endpoints.Count <= 0 )
			{
				// anomaly - endpoints that have been added go missing
				_inst.Endpoints = defaultEnds;
			}
			else if( _inst.Endpoints.Count < defaultEnds.Count )
			{
				// anomaly - new endpoints added in code but not propagated to asset
				var except = defaultEnds.Except( _inst.Endpoints );
				// Reached only when the asset has fewer entries than the defaults, so an asset
				// with as many entries or more gets nothing added.
				_inst.Endpoints.AddRange( except );
			}
		}
		#endregion
	}
}

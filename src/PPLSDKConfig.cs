/*
 * Holds the SDK's settings as a Unity ScriptableObject asset loaded from Resources, and resolves
 * server addresses for the chosen environment. The static inst property loads the asset once and
 * keeps it. GetURL then picks the entry in Endpoints that matches both the requested server and
 * TargetServer, and otherwise falls back to any entry for that server. It caches the result until
 * TargetServer changes. PPLSDKConfigData supplies the Server and Environment keys, the Endpoint
 * record whose equality ignores the address, and the default endpoint list that ResolveAnomalies
 * uses to fill in entries the asset lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Threading;

public class PPLSDKConfig : ScriptableObject
{
    /// <summary>
    /// Platform keys for AdsInfoItem entries.
    /// </summary>
    public enum PlatformType
    {
        IOS,
        ANDROID,
        WINRT,
    }
    /*
     * this class contains various configuration of SDK.
     * it's advisable to put every static number in this class rather than hardcoding it in game code. 
     */

    private static PPLSDKConfig _inst;
    /// <summary>
    /// Server-to-address map filled lazily by GetURL; it is thrown away and rebuilt whenever
    /// TargetServer differs from prevEnvironment.
    /// </summary>
    private Dictionary<PPLSDKConfigData.Server, string> cachedEndpoints = null;
    private const string configDataPath = "Assets/Resources/PPLSDKConfig.asset";
    /// <summary>
    /// Environment that cachedEndpoints was built for; GetURL compares it with TargetServer on
    /// every call.
    /// </summary>
    private PPLSDKConfigData.Environment prevEnvironment = PPLSDKConfigData.Environment.Any;

    [Tooltip("Enable Google AdWords Mobile Apps Conversion Tracking and Remarketing")]
    public bool EnableConversionTracking;

    // ids for production and staging server
    public List<RequestItemConfig> StagingRequestItemConfigList;
    /// <summary>
    /// Production item ids; GetItemIdDict reads this list unless TargetFBApp is Staging, in which
    /// case it reads StagingRequestItemConfigList.
    /// </summary>
    public List<RequestItemConfig> RequestItemConfigList;

    [Tooltip("File save operation will be procesed on a separate thread than Unity's")]
    public bool ThreadedSaveUserFileOperation;
    [Tooltip("Analytics will be cached to disk on a separate thread than Unity's")]
    public bool ThreadedAnalyticCacheOperation;
    [Tooltip("Encryption and decryption of data will use all possibly 'reusable' attributes to complete each operation")]
    public bool OptimizedCryptographicServices;

    public PPLSDKConfigData.Environment TargetServer;
    public List<PPLSDKConfigData.Endpoint> Endpoints;
    [Tooltip("Load asset files from server instead of project files")]
    public bool DebugAssetServer;

#pragma warning disable 0618
    /// <summary>
    /// Marked obsolete without the error flag, so existing references still compile, with a
    /// warning.
    /// </summary>
    [Tooltip("Number of hearts user can use to play game")]
    [System.Obsolete()]
    public int HeartSlot = 5;
#pragma warning restore 0618

    [Tooltip("Default heart slots")]
    public int DefaultHeartSlot = 5;

    [Tooltip("Hearts slot with extra hearts booster")]
    public int ExtraHeartSlot = 8;

    [Tooltip("Id for extra heart booster")]
    public string PlusMaxHeartBoosterName = "plusMaxHeart";

    /// <summary>
    /// Seconds per heart refill; 1800 gives one heart every 30 minutes.
    /// </summary>
    [Tooltip("Time (in second) for one more heart get refiled")]
    public int HeartCooldown = 1800;

    [Tooltip("Google AdWords Conversion ID for Mobile Apps Conversion Tracking and Remarketing SDK")]
    public string ConversionID = "YOUR_CONVERSION_ID";

    [Tooltip("Google AdWords Conversion Label for Mobile Apps Conversion Tracking and Remarketing SDK")]
    public string ConversionLabel = "YOUR_CONVERSION_LABEL";

    [Tooltip("Google AdWords Conversion Value for Mobile Apps Conversion Tracking and Remarketing SDK")]
    public string ConversionValue = "0.50";
    [Tooltip("Id provided in Google Console used for Notification")]
    public string GCMSenderId = string.Empty;

    [Tooltip("Time (in hours) to refresh Facebook profile picture")]
    public int FacebookProfilePicUpdateInterval = 24;

    [Tooltip("Facebook Profile picture size (in pixel)")]
    public int FacebookProfileSize = 150;
    public bool ThreadedFBPictureSave;

    [Tooltip("Number of days friends will be marked as idle (Used for Reengagement)")]
    public double DaysFriendIdle = 3.0;

    public PPLSDKConfigData.Environment TargetFBApp = PPLSDKConfigData.Environment.Production;

    [Tooltip("Version number for webplayer platform only")]
    public string WebplayerVersion = "0.00.00";

    // Ads ids for PLATFAFORM and ENVIROMENT
    public List<AdsInfoItem> AdsInfo;
    public bool AdsTestMode = false;
    public bool OfflineMode = false;

    /// <summary>
    /// Loads the asset named PPLSDKConfig from a Resources folder on first access and keeps it in
    /// _inst. If the asset is absent, an error is logged and null is returned, and the load is
    /// tried again on the next access because _inst stays null.
    /// </summary>
    public static PPLSDKConfig inst
    {
        get 
        {
            if (_inst == null)
            {
                _inst = Resources.Load("PPLSDKConfig") as PPLSDKConfig;
                if (_inst == null)
                {
                    Debug.LogError("PPLSDKConfig.asset file can't be found!");
                }

                // When ThreadedFBPictureSave is on, the process-wide thread pool is capped at one
                // worker thread and one I/O completion thread; this runs only on the access that
                // loads the asset.
                if (_inst != null && _inst.ThreadedFBPictureSave)
                    ThreadPool.SetMaxThreads(1, 1);
            }
            return _inst;
        }
    }
    
    /// <summary>
    /// Returns the address for server in the current TargetServer environment, or null if Endpoints
    /// has no entry for that server at all. Example: with TargetServer Staging and the default
    /// endpoints, Game resolves to the Game/Staging entry, while Asset has no Staging entry and
    /// falls back to the first Asset entry, the one for Any.
    /// </summary>
    public string GetURL(PPLSDKConfigData.Server server)
    {
        // Changing TargetServer at run time drops every cached address, so lookups never mix
        // environments.
        if (cachedEndpoints == null || this.prevEnvironment != this.TargetServer)
        {
            this.prevEnvironment = this.TargetServer;
            cachedEndpoints = new Dictionary<PPLSDKConfigData.Server, string>();
        }

        if (!cachedEndpoints.ContainsKey(server))
        {
            var endpoint = this.Endpoints.FirstOrDefault(e => e.server == server && e.environment == this.TargetServer);
            if (endpoint == null)
            {
                // Fallback: the first entry for this server in list order, whatever its
                // environment.
                endpoint = this.Endpoints.FirstOrDefault(e => e.server == server);    
            }
            if (endpoint == null)
            {
                // A miss is not cached, so every later call for this server searches the list
                // again.
                return null;
            }
            this.cachedEndpoints.Add(server, endpoint.address);
        }

        return this.cachedEndpoints[server];
    }

    /// <summary>
    /// The true flag makes any use of this property a compile error; the Staging address is looked
    /// up once and kept in stagingServer while it is non-empty.
    /// </summary>
    [Obsolete("Consider using the method GetURL(PPLSDKConfigData.Server.Game) instead", true)]
    public string StagingServer
    {
        get
        {
            if (string.IsNullOrEmpty(stagingServer))
            {
                stagingServer = this.GetServerURL(PPLSDKConfigData.Server.Game, PPLSDKConfigData.Environment.Staging);
            }
            return stagingServer;
        }
    }

    private string stagingServer = string.Empty;

    [Obsolete("Consider using the method GetURL(PPLSDKConfigData.Server.Game) instead", true)]
    public string ProductionServer
    {
        get
        {
            if (string.IsNullOrEmpty(productionServer))
            {
                productionServer = this.GetServerURL(PPLSDKConfigData.Server.Game, PPLSDKConfigData.Environment.Production);
            }
            return productionServer;
        }
    }

    private string productionServer = string.Empty;

    [Obsolete("Consider using the method GetURL(PPLSDKConfigData.Server.Asset) instead", true)]
    public string AssetServer
    {
        get
        {
            if (string.IsNullOrEmpty(assetServer))
            {
                // Looked up with environment Any, so only an Asset entry stored for Any matches.
                this.assetServer = this.GetServerURL(PPLSDKConfigData.Server.Asset);
            }
            return assetServer;
        }
    }

    private string assetServer = string.Empty;


    [Serializable]
    public class RequestItemConfig
    {
        public string Key;
        public string ItemId;
    }

    [Serializable]
    public class AdsInfoItem
    {
        public PlatformType platform = PlatformType.IOS;
        public string id;
        public string zoneID;
    }

    /// <summary>
    /// Builds a Key-to-ItemId map from the production or the staging request list, chosen by
    /// TargetFBApp; entries with an empty Key or ItemId are skipped. The lists come from the shared
    /// inst asset rather than from this. A second entry with the same Key makes Dictionary.Add
    /// throw ArgumentException.
    /// </summary>
    public Dictionary<string, string> GetItemIdDict()
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        List<RequestItemConfig> list = (TargetFBApp != PPLSDKConfigData.Environment.Staging) ? inst.RequestItemConfigList : inst.StagingRequestItemConfigList;
        foreach (var item in list)
        {
            if (!string.IsNullOrEmpty(item.Key) && !string.IsNullOrEmpty(item.ItemId))
            {
                d.Add(item.Key, item.ItemId);
            }
        }
        return d;
    }

    /// <summary>
    /// Replaces both request lists with empty ones, then fills in any missing endpoints.
    /// </summary>
    private static void GenerateDefaults()
    {
        _inst.RequestItemConfigList = new List<RequestItemConfig>();
        _inst.StagingRequestItemConfigList = new List<RequestItemConfig>();
        ResolveAnomalies();
    }

    private static void GenerateAssetFile()
    {
    }

    /// <summary>
    /// Brings _inst.Endpoints up to the defaults. A null or empty list is replaced outright. A list
    /// with fewer entries than the defaults gets appended each default whose server and environment
    /// pair it lacks, because Except compares with Endpoint.Equals, which ignores the address.
    /// Example: a list holding only Game/Staging gains Game/Production and Asset/Any, and keeps its
    /// own Game/Staging address. A list already as long as the defaults is left untouched.
    /// </summary>
    private static void ResolveAnomalies()
    {
        List<PPLSDKConfigData.Endpoint> defaultEndpoints = PPLSDKConfigData.GenerateDefaultEndpoints();
        if (_inst.Endpoints == null || _inst.Endpoints.Count <= 0)
        {
            _inst.Endpoints = defaultEndpoints;
        }
        else if (_inst.Endpoints.Count < defaultEndpoints.Count)
        {
            // update the list
            var diff = defaultEndpoints.Except(_inst.Endpoints);
            _inst.Endpoints.AddRange(diff);
        }
        defaultEndpoints = null;
    }

    /// <summary>
    /// Returns the address of the first entry that matches both server and environment exactly,
    /// with no fallback; only the obsolete properties call it.
    /// </summary>
    private string GetServerURL(PPLSDKConfigData.Server server, PPLSDKConfigData.Environment environment = PPLSDKConfigData.Environment.Any)
    {
        return Endpoints.FirstOrDefault(endpoint => endpoint.server == server && endpoint.environment == environment).address;
    }
}


/// <summary>
/// Keys and records that tie a server address to an environment.
/// </summary>
public class PPLSDKConfigData
{
    public enum Server
    {
        Game,   // game backend server
        Asset,  // asset packaged as part of update
        Passport,  //for passport installed games, retrieves user information.
    }


    public enum Environment
    {
        Staging,
        Production,
        /// <summary>
        /// Environment of the default Asset entry; GetURL reaches entries tagged Any only through
        /// its server-only fallback, unless TargetServer is itself Any.
        /// </summary>
        Any,
    }

    /// <summary>
    /// One server address tagged with its server and environment; serializable so it can be edited
    /// in the asset.
    /// </summary>
    [Serializable]
    public class Endpoint
    {
        public Endpoint(Server server, Environment environment, string address)
        {
            this.server = server;
            this.environment = environment;
            this.address = address;
        }

        public Server server;

        public Environment environment;

        public string address;

        /// <summary>
        /// Two endpoints are equal when server and environment match, whatever their addresses;
        /// ResolveAnomalies relies on this to find missing pairs.
        /// </summary>
        public override bool Equals(object obj)
        {
            var e = obj as Endpoint;
            if (e == null) return false;

            return this.server == e.server && this.environment == e.environment;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields as Equals, so equal endpoints hash alike; for
            // example, Game (0) with Production (1) gives 0 * 31 + 1 = 1.
            return server.GetHashCode() * 31 + environment.GetHashCode();
        }
    }

    /// <summary>
    /// Returns a new list on each call with three defaults: Game for Staging, Game for Production,
    /// and Asset for Any.
    /// </summary>
    public static List<Endpoint> GenerateDefaultEndpoints()
    {
        List<Endpoint> defaults = new List<Endpoint>();
        defaults.Add(CreateEndpoint(Server.Game, Environment.Staging, "https://<gamename>-test.gameserver.example"));
        defaults.Add(CreateEndpoint(Server.Game, Environment.Production, "https://<gamename>-prod.gameserver.example"));
        defaults.Add(CreateEndpoint(Server.Asset, Environment.Any, "https://assets.gameserver.example/<gamename>"));
        return defaults;
    }

    private static Endpoint CreateEndpoint(Server id, Environment type, string url)
    {
        return new Endpoint(id, type, url);
    }
}

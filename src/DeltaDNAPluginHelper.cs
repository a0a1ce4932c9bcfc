using System;
using UnityEngine;
using DeltaDNA;


public class DeltaDNAPluginHelper : MonoBehaviour
{

    private const string LIVE_KEY = "YOUR_LIVE_ENVIRONMENT_KEY";
    private const string DEV_KEY = "YOUR_DEV_ENVIRONMENT_KEY";
    private const string COLLECT_URL = "http://collect00000placeholder.deltadna.net/collect/api";
    private const string ENGAGE_URL = "http://engage00000placeholder.deltadna.net";
    private const string ENGAGE_TEST_URL = "http://www.deltadna.net/qa/engage";

    private static DeltaDNAPluginHelper inst;

    private bool isInitialised = false;

    private string inGameCurrencyName = "Gold";
    #pragma warning disable 0414
    private int sessionTimeout = 30; // default session timeout is 30 minutes

    private System.DateTime pauseTime;

    public event Action<System.Collections.Generic.Dictionary<string, System.Object>> OnDDNAPushNotificationDeepLink;

    private DeltaDNAPluginHelper()
    {
        pauseTime = System.DateTime.Now; // start off the pause timer as running for startup purposes
    }

    public static DeltaDNAPluginHelper GetInstance()
    {
        if (inst == null)
        {
            inst = new DeltaDNAPluginHelper();
        }
        return inst;
    }
    #pragma warning restore 0414
    /// <summary>
    /// Init our sdk. This should always be called before sending any analytics event
    /// </summary>
    public void Init(string gameVersion, string userId = null)
    {

        string apiKey = LIVE_KEY;
        if (Debug.isDebugBuild)
        {
            apiKey = DEV_KEY;
            DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.DEBUG);
        }
        DDNA.Instance.ClientVersion = gameVersion;

#if UNITY_ANDROID
        DDNA.Instance.AndroidNotifications.OnDidRegisterForPushNotifications += (n) => Debug.Log("Got an Android registration token: " + n);
        DDNA.Instance.AndroidNotifications.OnDidFailToRegisterForPushNotifications += (n) => Debug.Log("Failed getting an Android registration token: " + n);

        DDNA.Instance.AndroidNotifications.RegisterForPushNotifications();

        DDNA.Instance.AndroidNotifications.OnDidReceivePushNotification += OnNotificationReceived;
        DDNA.Instance.AndroidNotifications.OnDidLaunchWithPushNotification += OnOpenedFromPushNotification;
#endif

        DDNA.Instance.StartSDK(apiKey, COLLECT_URL, ENGAGE_URL, userId);
        isInitialised = true;
    }

    public void OnNotificationReceived(string notificationString)
    {
        System.Collections.Generic.Dictionary<string, object> o = null;
        JsonFx.Json.JsonReaderSettings settings = new JsonFx.Json.JsonReaderSettings() {
            TypeHintName = "__type"
        };
        JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(notificationString, settings);
        o = reader.Deserialize<System.Collections.Generic.Dictionary<string, object>>();
        if (OnDDNAPushNotificationDeepLink != null)
        {
            OnDDNAPushNotificationDeepLink(o);
        }
    }
    public void OnOpenedFromPushNotification(string notificationString)
    {
        System.Collections.Generic.Dictionary<string, object> o = null;
        JsonFx.Json.JsonReaderSettings settings = new JsonFx.Json.JsonReaderSettings()
        {
            TypeHintName = "__type"
        };
        JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(notificationString, settings);
        o = reader.Deserialize<System.Collections.Generic.Dictionary<string, object>>();
        if (OnDDNAPushNotificationDeepLink != null)
        {
            OnDDNAPushNotificationDeepLink(o);
        }
    }

}

// Stand-in for the AppsFlyer attribution SDK: records what it is sent; no conversion data ever arrives.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
	/// <summary>Every call the game made, e.g. "trackEvent(SendMove, )".</summary>
	public static readonly List<string> Calls = new List<string>();

	public static void setAppID(string appleAppId) { Calls.Add("setAppID(" + appleAppId + ")"); }
	public static void setCustomerUserID(string customerUserId) { Calls.Add("setCustomerUserID(" + customerUserId + ")"); }
	public static void setAppsFlyerKey(string key) { Calls.Add("setAppsFlyerKey(" + key + ")"); }
	public static void trackAppLaunch() { Calls.Add("trackAppLaunch()"); }
	public static void trackEvent(string eventName, string eventValue) { Calls.Add("trackEvent(" + eventName + ", " + eventValue + ")"); }
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Calls.Add("trackRichEvent(" + eventName + ", {" + string.Join(", ", eventValues.Select(p => p.Key + ": " + p.Value)) + "})");
	}
	/// <summary>Asks for the install's attribution; with no AppsFlyer server there is no answer.</summary>
	public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
	{
		Calls.Add("loadConversionData(" + callbackObject + ", " + callbackMethod + ", " + callbackFailedMethod + ")");
	}
}

public class AppsFlyerTrackerCallbacks
{
	static readonly AppsFlyerTrackerCallbacks instance = new AppsFlyerTrackerCallbacks();
	public static AppsFlyerTrackerCallbacks GetInstance() { return instance; }
	public event Action<string> DidReceiveConversionDataEvent;
	public event Action<string> DidReceiveConversionDataWithErrorEvent;
}

namespace AppsFlyerSDK
{
	public interface IAppsFlyerConversionData
	{
		void onConversionDataLoaded(string conversionData);
		void onConversionDataFail(string error);
	}
}

/*
 * Registers the app with the Android AdRegistration class through Unity's Java bridge, setting
 * logging and the app key before passing in the current activity.
 */
using UnityEngine;

// To use AmazonAdsConversion, call resigterApp(string appkey, bool enableLogging) 
    public class AmazonAdsConversion
{

	private static AndroidJavaClass plugin;
	private static AndroidJavaClass unityPlayer;
	private static AndroidJavaObject activity;
    
    public static void resigterApp(string appkey,bool enableLogging)
	{
		plugin = new AndroidJavaClass("com.amazon.device.ads.AdRegistration");
		unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// The activity is looked up again on every call and kept in a static field.
		activity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
		plugin.CallStatic("enableLogging",enableLogging);
		plugin.CallStatic("setAppKey",appkey);
		plugin.CallStatic("registerApp",activity);
	}
}

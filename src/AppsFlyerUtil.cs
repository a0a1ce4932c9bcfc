/*
 * Sends analytics events to AppsFlyer through static helpers. Init registers the dev key and
 * reports an app launch. Apart from their log lines, every Track method sends its event only when
 * the app is neither running in the editor nor a development build, so testing sends nothing. For
 * purchases, two private lookup tables turn a product ID into a readable name, which becomes part
 * of the event name, and a price, which becomes the event value. Both tables accept each ID with
 * or without the "jncs." prefix.
 */
using UnityEngine;

public class AppsFlyerUtil
{
	public const string JNCS_DEVKEY_IOS = "YOUR_APPSFLYER_DEV_KEY";

	public const string JNCS_DEVKEY_GP = "YOUR_APPSFLYER_DEV_KEY";

	private const string JNCS_IOS_APPID = "YOUR_IOS_APP_ID";

	/// <summary>
	/// Logs, passes the key to AppsFlyer, then reports the launch, in that order.
	/// </summary>
	public static void Init ()
	{
		Debug.LogWarning ("AppsFlyerUtil:Init GP");
		
		AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.trackAppLaunch ();
	}

	public static void TrackPurchaseEvent (string packageTitle, string goldAmound)
	{
		Debug.LogWarning ("AppsFlyerUtil:TrackPurchaseEvent ID: " + packageTitle);
		
		// The editor and development builds skip the event, but the log line above still runs.
		if (!Application.isEditor && !Debug.isDebugBuild) {
			// Both lookups take the same ID, so a product added to one table must also be added to
			// the other.
			string simpleName = AppsFlyerUtil.convertProductIDToSimpleName (packageTitle);
			Debug.LogWarning ("AppsFlyerUtil:TrackPurchaseEvent Name: " + simpleName);
			
			float pricefromPriductId = AppsFlyerUtil.getPricefromPriductId (packageTitle);
			Debug.LogWarning ("AppsFlyerUtil:TrackPurchaseEvent Price: " + pricefromPriductId);

			// For example, "jncs.hard.currency.50" gives the event "Purchase_Product_50 Gold
			// Pieces" with the value "4.99". InvariantCulture keeps the decimal point as a dot
			// whatever the device locale. An unknown ID is still sent, as "Purchase_Product_" with
			// the value "0".
			AppsFlyer.trackEvent ("Purchase_Product_" + simpleName, pricefromPriductId.ToString (System.Globalization.CultureInfo.InvariantCulture));
		}
	}
	
	public static void TrackSendMove ()
	{
		if (!Application.isEditor && !Debug.isDebugBuild) {
			AppsFlyer.trackEvent ("SendMove", "");
		}
	}
	
	public static void TrackSendHeart ()
	{
		if (!Application.isEditor && !Debug.isDebugBuild) {
			AppsFlyer.trackEvent ("SendHeart", "");
		}
	}
	
	public static void TrackSendGate ()
	{
		if (!Application.isEditor && !Debug.isDebugBuild) {
			AppsFlyer.trackEvent ("SendGate", "");
		}
	}
	
	public static void TrackRequestGate ()
	{
		if (!Application.isEditor && !Debug.isDebugBuild) {
			AppsFlyer.trackEvent ("RequestGate", "");
		}
	}
	
	public static void TrackRecieveGate ()
	{
		if (!Application.isEditor && !Debug.isDebugBuild) {
			AppsFlyer.trackEvent ("RecieveGate", "");
		}
	}
	
	public static void TrackRequestHeart ()
	{
		if (!Application.isEditor && !Debug.isDebugBuild) {
			AppsFlyer.trackEvent ("RequestHeart", "");
		}
	}
	
	public static void TrackFinishTutorial ()
	{
		Debug.LogWarning ("AppsFlyerUtil:TrackFinishTutorial");
		
		if (!Application.isEditor && !Debug.isDebugBuild) {
			AppsFlyer.trackEvent ("FinishTutorial", "");
		}
	}

	/// <summary>
	/// Null or unlisted IDs give an empty string.
	/// </summary>
	private static string convertProductIDToSimpleName (string productID)
	{
		string result = "";
		if (productID != null) {
			switch (productID) {
			case "hard.currency.15":
			case "jncs.hard.currency.15":
				result = "15 Gold Pieces";
				break;
			case "hard.currency.50":
			case "jncs.hard.currency.50":
				result = "50 Gold Pieces";
				break;
			case "hard.currency.210":
			case "jncs.hard.currency.210":
				result = "210 Gold Pieces";
				break;
			case "hard.currency.560":
			case "jncs.hard.currency.560":
				result = "560 Gold Pieces";
				break;
			case "hard.currency.1200":
			case "jncs.hard.currency.1200":
				result = "1200 Gold Pieces";
				break;
			case "hard.currency.starter":
			case "jncs.hard.currency.starter":
				result = "Starter Gold Pack";
				break;
			case "hard.currency.heartbundle":
			case "jncs.hard.currency.heartbundle":
				result = "Heart Pack";
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Null or unlisted IDs give 0.
	/// </summary>
	private static float getPricefromPriductId (string productID)
	{
		float result = 0f;
		if (productID != null) {
			switch (productID) {
			case "hard.currency.15":
			case "jncs.hard.currency.15":
				result = 1.99f;
				break;
			case "hard.currency.50":
			case "jncs.hard.currency.50":
				result = 4.99f;
				break;
			case "hard.currency.210":
			case "jncs.hard.currency.210":
				result = 19.99f;
				break;
			case "hard.currency.560":
			case "jncs.hard.currency.560":
				result = 49.99f;
				break;
			case "hard.currency.1200":
			case "jncs.hard.currency.1200":
				result = 99.99f;
				break;
			case "hard.currency.starter":
			case "jncs.hard.currency.starter":
				result = 1.99f;
				break;
			case "hard.currency.heartbundle":
			case "jncs.hard.currency.heartbundle":
				result = 17.99f;
				break;
			}
		}
		return result;
	}
}

/*
 * Reports game and purchase events to the AppsFlyer SDK. The constructor configures the SDK with
 * the optional app ID, the device identifier as customer user ID and the developer key. It then
 * keeps the product name and default-price tables, subscribes to the conversion-data callbacks and
 * requests the conversion data. Received conversion data is logged and saved in PersistentStorage.
 * Purchase turns a product ID into an af_purchase rich event using those tables, most other
 * tracking methods send a named event with an empty value, and some do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using IAdsEventTracker = NorneRel.AdEvents.IAdEventsTracker;


/**
 * Tracker of AppsFlyer ads service
 */
public class AppsFlyerAdsEventTracker : IAdsEventTracker {

	private Dictionary<string, string> productIdNameDict;
	private Dictionary<string, float> productIdDefaultPriceDict;

    public AppsFlyerAdsEventTracker(string devKey, Dictionary<string, string> productIdNameDict, Dictionary<string, float> productIdDefaultPriceDict, string appId = null)
    {
		// sets the AF application ID.
		if(!string.IsNullOrEmpty(appId))
			AppsFlyer.setAppID (appId);

		//Set a customer user ID for the current user. 
		AppsFlyer.setCustomerUserID(SystemInfo.deviceUniqueIdentifier);
		
		AppsFlyer.setAppsFlyerKey(devKey);

		this.productIdNameDict = productIdNameDict;
		this.productIdDefaultPriceDict = productIdDefaultPriceDict;

		// The handlers are attached before loadConversionData is called, so a reply to that
		// request already has a subscriber.
		AppsFlyerTrackerCallbacks.GetInstance ().DidReceiveConversionDataEvent += OnReceiveConversionData;
		AppsFlyerTrackerCallbacks.GetInstance ().DidReceiveConversionDataWithErrorEvent += OnReceiveConversionDataWithError;

		// The strings name the callbacks object and its handler methods, so they must stay in step
		// with AppsFlyerTrackerCallbacks.
		AppsFlyer.loadConversionData ("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");
    }

	static void OnReceiveConversionData (string conversionData)
	{
		Debug.Log ("AppsFlyer ConversionData :" + conversionData);
		// Each report overwrites the value already stored under this key.
		PersistentStorage.SetString ("AppsFlyerConversionData", conversionData);
	}

	static void OnReceiveConversionDataWithError (string conversionDataWithError)
	{
		Debug.Log ("AppsFlyer ConversionDataWithError :" + conversionDataWithError);
	}

	//Tracking

	public void ActivateApp()
	{
		AppsFlyer.trackAppLaunch();
	}

	public void AchievedLevel(string level)
	{
		//Nothing here
	}

	public void Purchase(string purchaseToken, string productId, double price)
	{
		// Both tables must hold the product ID. Otherwise the purchase is logged as an error and
		// not sent at all, and the same happens if either table is null.
		if (productIdDefaultPriceDict == null || productIdNameDict == null || !productIdDefaultPriceDict.ContainsKey (productId) || !productIdNameDict.ContainsKey (productId)) {
			Debug.LogError (string.Format ("Product ID `{0}` not found in dictionary, will not pass event to AppsFlyer", productId));
			return;
		}

		//Fetching price
		float price_local = productIdDefaultPriceDict [productId];
		// Uses the invariant culture, so the revenue is always written with a dot, e.g.
		// "0.99".
		var price_str = price_local.ToString (System.Globalization.CultureInfo.InvariantCulture);

		string eventName = "af_purchase";
		Dictionary<string, string>	eventValues = new Dictionary<string, string>();
		eventValues.Add("af_revenue", price_str);
		eventValues.Add("af_content_id", productId);
		eventValues.Add("af_currency", "USD");
		eventValues.Add("af_receipt_id", purchaseToken);

		AppsFlyer.trackRichEvent (eventName, eventValues);
	}

	public void UnlockGate(string gateID)
	{
		// The gate ID becomes part of the event name, so gate 3 is sent as Gate_Unlocked_3.
		AppsFlyer.trackEvent (string.Format ("Gate_Unlocked_{0}", gateID), string.Empty);
	}

	public void SpentCredits(float value, string contentType, string contentId = null)
	{
	}

	public void UnlockAchievement(string description)
	{
	}

	public void ViewedScreen(string screenName)
	{
	}

	public void ViewedContent(string contentType, string contentId = null, float? price = null)
	{
	}
		
	public void CompletedTutorial()
	{
		AppsFlyer.trackEvent ("FinishTutorial", string.Empty);
	}

	public void LastLevelRetryCount(int count)
	{
	}

	public void TrackSendMove ()
	{
		AppsFlyer.trackEvent ("SendMove", string.Empty);
	}

	public void TrackSendHeart ()
	{
		AppsFlyer.trackEvent ("SendHeart", string.Empty);
	}

	public void TrackSendGate ()
	{
		AppsFlyer.trackEvent ("SendGate", string.Empty);
	}

	public void TrackRequestGate ()
	{
		AppsFlyer.trackEvent ("RequestGate", string.Empty);
	}

	public void TrackRecieveGate ()
	{
		AppsFlyer.trackEvent ("RecieveGate", string.Empty);
	}

	public void TrackRequestHeart ()
	{
		AppsFlyer.trackEvent ("RequestHeart", string.Empty);
	}

	public void FacebookLogin ()
	{
		AppsFlyer.trackEvent ("FacebookLogin", string.Empty);
	}

	public void CustomEvent(string eventName, string eventValue = "")
	{
		AppsFlyer.trackEvent(eventName, eventValue);
	}
}

/*
 * Forwards game events to the AppsFlyer SDK through the IAdEventsTracker interface. The
 * constructor configures the SDK once. Purchases go out as a rich af_purchase event built from the
 * two product dictionaries. Launch, gate, tutorial, social and custom actions become plain named
 * events, and the remaining interface methods are empty, so those events are not sent to this
 * network.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneRel.AdEvents {
    public class AppsFlyerAdsEventTracker : IAdEventsTracker {
        /// <summary>
        /// Keyed by product ID; Purchase requires the ID here as well as in the price dictionary
        /// before it reports anything.
        /// </summary>
        private Dictionary<string, string> productIdNameDict;
        /// <summary>
        /// Default price per product ID, the source of the revenue value in the purchase event.
        /// </summary>
        private Dictionary<string, float> productIdDefaultPriceDict;

        /// <summary>
        /// The app ID is set only when a non-empty one is given. The customer user ID comes from
        /// the Unity device identifier. Both dictionaries are kept by reference, so later changes
        /// by the caller are seen by Purchase.
        /// </summary>
        public AppsFlyerAdsEventTracker (string devKey, Dictionary<string, string> productIdNameDict, Dictionary<string, float> productIdDefaultPriceDict, string appId = null) {
            if (!string.IsNullOrEmpty(appId))
                AppsFlyer.setAppID(appId);
            AppsFlyer.setCustomerUserID(SystemInfo.deviceUniqueIdentifier);
            AppsFlyer.setAppsFlyerKey(devKey);
            this.productIdNameDict = productIdNameDict;
            this.productIdDefaultPriceDict = productIdDefaultPriceDict;
        }

        public void ActivateApp () {
            AppsFlyer.trackAppLaunch();
        }

        public void AchievedLevel (string level) {
        }

        public void Purchase (string purchaseToken, string productId, double price) {
            // If either dictionary is null or lacks the product ID, the purchase is logged as an
            // error and not reported.
            if (productIdDefaultPriceDict == null || productIdNameDict == null || !productIdDefaultPriceDict.ContainsKey(productId) || !productIdNameDict.ContainsKey(productId)) {
                Debug.LogError(string.Format("Product ID `{0}` not found in dictionary, will not pass event to AppsFlyer", productId));
                return;
            }

            // Revenue comes from the default-price table, formatted with the invariant culture so
            // 0.99 is sent as "0.99" and not "0,99" on a comma-decimal device; currency is fixed
            // to USD and the purchase token becomes the receipt ID.
            string valueStr = productIdDefaultPriceDict[productId].ToString(System.Globalization.CultureInfo.InvariantCulture);
            AppsFlyer.trackRichEvent("af_purchase", new Dictionary<string,string>{
                { "af_revenue", valueStr },
                { "af_content_id", productId },
                { "af_currency", "USD" },
                { "af_receipt_id", purchaseToken }
            });
        }

        public void UnlockGate (string gateID) {
            // The gate ID is folded into the event name, so gate 3 is reported as Gate_Unlocked_3
            // with an empty value.
            AppsFlyer.trackEvent(string.Format("Gate_Unlocked_{0}", gateID), string.Empty);
        }

        public void SpentCredits (float value, string contentType, string contentId = null) {
        }

        public void UnlockAchievement (string description) {
        }

        public void ViewedScreen (string screenName) {
        }

        public void ViewedContent (string contentType, string contentId = null, float? price = null) {
        }

        public void CompletedTutorial () {
            AppsFlyer.trackEvent("FinishTutorial", string.Empty);
        }

        public void LastLevelRetryCount (int count) {
        }

        public void TrackSendMove() {
            AppsFlyer.trackEvent("SendMove", string.Empty);
        }

        public void TrackSendHeart() {
            AppsFlyer.trackEvent("SendHeart", string.Empty);
        }

        public void TrackSendGate() {
            AppsFlyer.trackEvent("SendGate", string.Empty);
        }

        public void TrackRequestGate() {
            AppsFlyer.trackEvent("RequestGate", string.Empty);
        }

        public void TrackRecieveGate() {
            AppsFlyer.trackEvent("RecieveGate", string.Empty);
        }

        public void TrackRequestHeart() {
            AppsFlyer.trackEvent("RequestHeart", string.Empty);
        }

        public void FacebookLogin() {
            AppsFlyer.trackEvent("FacebookLogin", string.Empty);
        }

        public void CustomEvent (string eventName, string eventValue = "") {
            AppsFlyer.trackEvent(eventName, eventValue);
        }
    }
}

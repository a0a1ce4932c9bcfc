/*
 * Reports purchases, credit spending, tutorial completion and retry counts to Google Analytics
 * through a GoogleAnalyticsV3 instance supplied by the caller; the other IAdEventsTracker methods
 * do nothing.
 */
namespace NorneRel.AdEvents {
    public class GoogleAdsEventTracker : IAdEventsTracker {
        private GoogleAnalyticsV3 analytic;

        public GoogleAdsEventTracker (GoogleAnalyticsV3 analytic) {
            this.analytic = analytic;
        }

        public void ActivateApp () {
        }

        public void AchievedLevel (string level) {
        }

        /// <summary>
        /// The purchase token is the transaction ID for both hits, linking one item (quantity 1,
        /// category HardCurrency, product ID as name and SKU) to a transaction with zero tax and
        /// shipping.
        /// </summary>
        public void Purchase (string purchaseToken, string productId, double price) {
            // Create item based on the successful purchase
            analytic.LogItem(purchaseToken, productId, productId, "HardCurrency", price, 1, "USD");
            // Create the transaction hit
            analytic.LogTransaction(purchaseToken, "Gold Shop", price, 0, 0, "USD");
        }

        /// <summary>
        /// The value is cast to int before long, so the fraction is dropped toward zero: 12.9
        /// credits is sent as 12 and -2.7 as -2.
        /// </summary>
        public void SpentCredits (float value, string contentType, string contentId = null) {
            analytic.LogEvent (new EventHitBuilder ()
                .SetEventCategory ("UserAction")
                .SetEventAction ("SpentCredit : " + contentType)
                .SetEventValue ((long)(int)value)
            );
        }

        public void UnlockAchievement (string description) {
        }

        public void ViewedScreen (string screenName) {
        }

        public void ViewedContent (string contentType, string contentId = null, float? price = default(float?)) {
        }

        public void CompletedTutorial () {
            analytic.LogEvent(new EventHitBuilder ()
                .SetEventCategory ("UserAction")
                .SetEventAction ("CompletedTutorial")
                );
        }

        /// <summary>
        /// The retry count is the event value, under the same UserAction category as the other
        /// hits.
        /// </summary>
        public void LastLevelRetryCount (int count) {
            analytic.LogEvent (new EventHitBuilder ()
                .SetEventCategory ("UserAction")
                .SetEventAction ("LastLevelRetryCount")
                .SetEventValue (count)
            );
        }
}
}

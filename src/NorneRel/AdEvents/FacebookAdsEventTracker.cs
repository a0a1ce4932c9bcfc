/*
 * Forwards game events to the Facebook Unity SDK's app event logging. Each method builds a fresh
 * string-to-object parameter dictionary, fills in keys for its event, and logs the event. Most
 * methods skip the SDK call when FB.IsInitialized is false, so those events are not sent if they
 * are raised before the SDK finishes initializing.
 */
using System.Collections.Generic;
using NorneRel.Analytics;
using NorneRel.AdEvents;
using UnityEngine;

namespace NorneRel.AdEvents
{
    public class FacebookAdsEventTracker : IAdEventsTracker
    {
		public FacebookAdsEventTracker()
        {
		}
		
		public void ActivateApp()
		{
			// The activation call is made only once the SDK reports it is initialized; otherwise
			// the call is skipped.
			if( Facebook.Unity.FB.IsInitialized ) {
				Facebook.Unity.FB.ActivateApp();
			}
		}

		public void AchievedLevel( string level )
		{
			var eventParams = createParmeterObject();
			// The level is sent as a string under the "fb_level" key.
			eventParams.Add("fb_level", level);
			if( Facebook.Unity.FB.IsInitialized ) {
				Facebook.Unity.FB.LogAppEvent(Facebook.Unity.AppEventName.AchievedLevel, null, eventParams );
			}
		}
		
		public void Purchase( string purchaseToken, string productId, double price )
		{
            var logParams = createParmeterObject();
			logParams.Add("productId", productId );
			if( Facebook.Unity.FB.IsInitialized ) {
				// The double price is narrowed to float and always reported in "USD". Only
				// productId goes into the parameters; purchaseToken is not sent.
				Facebook.Unity.FB.LogPurchase( (float)price, "USD", logParams );
			}
		}

		public void SpentCredits( float value, string contentType, string contentId = null)
		{
			var eventParams = createParmeterObject();
            eventParams.Add(Facebook.Unity.AppEventParameterName.ContentType,contentType);
            // ContentID is left out of the dictionary when contentId is null, rather than being
            // sent with a null value.
            if (contentId != null) {
                eventParams.Add(Facebook.Unity.AppEventParameterName.ContentID,contentId);
            }
			if( Facebook.Unity.FB.IsInitialized ) {
				// The value is passed as the event's value-to-sum, so the spent amounts can be
				// totalled per event.
				Facebook.Unity.FB.LogAppEvent( Facebook.Unity.AppEventName.SpentCredits, value, eventParams );
			}
		}
		
		public void UnlockAchievement( string description )
		{
			var eventParams = createParmeterObject();
			eventParams.Add("fb_description", description );
			Facebook.Unity.FB.LogAppEvent( Facebook.Unity.AppEventName.UnlockedAchievement, null, eventParams );
		}

		public void ViewedScreen(string screenName)
		{
            var eventParams = createParmeterObject();
            eventParams.Add("ScreenName",screenName);
			if( Facebook.Unity.FB.IsInitialized ) {
                // A custom event name is used here instead of an SDK AppEventName constant.
                Facebook.Unity.FB.LogAppEvent( "ViewScreen", null, eventParams ); 
			}
		}
		
		public void ViewedContent(string contentType, string contentId = null, float? price = null)
		{
            var eventParams = createParmeterObject();
            eventParams.Add(Facebook.Unity.AppEventParameterName.ContentType,contentType);
            if (contentId != null) {
                eventParams.Add(Facebook.Unity.AppEventParameterName.ContentID,contentId);
            }
			if( Facebook.Unity.FB.IsInitialized ) {
                // The nullable price is passed straight through as value-to-sum, so a null price
                // logs the event with no value.
                Facebook.Unity.FB.LogAppEvent( Facebook.Unity.AppEventName.ViewedContent, price, eventParams ); 
			}
		}
		
		public void CompletedTutorial()
		{
			var eventParams = createParmeterObject();
			eventParams.Add(Facebook.Unity.AppEventParameterName.ContentID,"FirstTutorial");
			// Success is stored as the integer 1, not as a bool or string.
			eventParams.Add(Facebook.Unity.AppEventParameterName.Success,1);
			if( Facebook.Unity.FB.IsInitialized ) {
				Facebook.Unity.FB.LogAppEvent( Facebook.Unity.AppEventName.CompletedTutorial, null, eventParams );
			}
		}
		
		public void LastLevelRetryCount(int count)
		{
			if( Facebook.Unity.FB.IsInitialized ) {
				// The count is cast to float and sent as value-to-sum, with no parameter
				// dictionary.
				Facebook.Unity.FB.LogAppEvent( "LastLevelRetryCount", (float)count, null);
			}
		}

		/// <summary>
		/// A new dictionary is returned on every call, so no parameters carry over from one event
		/// to the next.
		/// </summary>
		private Dictionary<string,object> createParmeterObject()
		{
			return new Dictionary<string,object>();
		}		
    }
}

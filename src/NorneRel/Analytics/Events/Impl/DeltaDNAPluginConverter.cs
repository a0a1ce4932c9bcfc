/*
 * Adapts the shared analytics converter to the DeltaDNA SDK by turning custom events, purchases
 * and tutorial start and completion into DDNA.Instance.RecordEvent calls. The tutorial methods
 * share the inherited tutorialId and startTutorialTime, so StartTutorialEvent must run first with
 * the same id for CompleteTutorialEvent to send anything. Finishing a screen or popup only prunes
 * the inherited view stacks, and completing a marketing ad only clears the inherited ad fields.
 */
using DeltaDNA;
using NorneRel.Analytics.Events.Api;
using NorneRel.Analytics.Events.Impl;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Analytics.Events.Impl
{

	public class DeltaDNAPluginConverter : BaseAnalyticsPluginConverter
	{
		public DeltaDNAPluginConverter()
		{
		}

		/// <summary>
		/// Both tutorial events are routed through here, so their name and payload reach the SDK
		/// exactly as built.
		/// </summary>
		public override void SendCustomEvent(CustomEventData eventData)
		{
			DDNA.Instance.RecordEvent(eventData.eventName, eventData.eventPayload);
		}

		public override void SetId(string userId)
		{
		}

		public override void UpdateUserData(UserData userData)
		{
		}

		public override void IapEvent(PurchaseEventData purchaseEventData)
		{
			// Order id, receipt and signature are read from extraData under orderId, originalJson
			// and signature, and a missing key becomes an empty string instead of throwing. For
			// productsSpent, a price whose text contains a dot is multiplied by 100 before
			// Convert.ToInt32: 4.99 becomes "4.99", then 499. A price whose text has no dot, such
			// as 5, is passed as 5.
			var transactionEvent = new GameEvent("transaction")
				.AddParam("transactionName", purchaseEventData.productId)
				.AddParam("transactionID", purchaseEventData.extraData.ContainsKey("orderId") ? purchaseEventData.extraData["orderId"] : string.Empty)
				.AddParam("transactionReceipt", purchaseEventData.extraData.ContainsKey("originalJson") ? purchaseEventData.extraData["originalJson"] : string.Empty)
				.AddParam("transactionReceiptSignature", purchaseEventData.extraData.ContainsKey("signature") ? purchaseEventData.extraData["signature"] : string.Empty)
				.AddParam("productID", purchaseEventData.productId)
				.AddParam("transactionServer", purchaseEventData.storeType.ToString())
				.AddParam("transactionType", "PURCHASE")
				.AddParam("deviceTimestamp", DDNA.GetCurrentTimestamp())
				.AddParam("productsReceived", new Product().AddVirtualCurrency("Gold", "PREMIUM", purchaseEventData.rewardAmount))
				.AddParam("productsSpent", new Product().SetRealCurrency(purchaseEventData.localCurrencyType, Convert.ToInt32(!purchaseEventData.localCurrencyPrice.ToString().Contains(".") ? purchaseEventData.localCurrencyPrice : purchaseEventData.localCurrencyPrice * 100)));

			// All parameters go out as one transaction event, and productsReceived credits
			// rewardAmount of the virtual currency "Gold" as type "PREMIUM".
			DDNA.Instance.RecordEvent(transactionEvent);
		}

		public override void StartTutorialEvent(string tutorialId)
		{
			// A null or empty id sends no event and leaves any pending tutorial untouched.
			if (!string.IsNullOrEmpty(tutorialId))
			{
				// CompleteTutorialEvent needs this id and start time to match the call and measure
				// its length, and a new start replaces any tutorial still pending.
				this.tutorialId = tutorialId;
				startTutorialTime = System.DateTime.Now;

				var eventPayload = new Dictionary<string, object>()
				{
					{ "tutorialId", tutorialId }
				};

				SendCustomEvent(new CustomEventData()
				{
					eventName = "tutorialStart",
					eventPayload = eventPayload
				});
			}
		}

		public override void CompleteTutorialEvent(string tutorialId, int gestureCount = -1)
		{
			// Only a completion whose id equals the pending one is reported, so a stray or
			// repeated completion sends nothing.
			if (!string.IsNullOrEmpty(this.tutorialId) && this.tutorialId.Equals(tutorialId))
			{
				// Elapsed time is rounded up, so 12.3 seconds is reported as 13.
				var eventPayload = new Dictionary<string, object>()
				{
					{ "tutorialId", tutorialId },
					{ "totalSecond", Math.Ceiling(System.DateTime.Now.Subtract(startTutorialTime).TotalSeconds)}
				};

				// With the default of -1, or with 0, the total_gestures key is left out of the
				// payload.
				if (gestureCount > 0)
				{
					eventPayload.Add("total_gestures", gestureCount);
				}

				SendCustomEvent(new CustomEventData()
				{
					eventName = "tutorialComplete",
					eventPayload = eventPayload
				});
				// Clearing the id after sending means a second completion for the same tutorial
				// emits nothing until it is started again.
				this.tutorialId = null;
			}
		}

		/// <summary>
		/// This override and every one down to SendIapSpecialOfferDeclinedEvent have empty bodies,
		/// so those calls record nothing through this converter.
		/// </summary>
		public override void SkipTutorialEvent(string tutorialId, int gestureCount = -1)
		{
		}

		public override void SendSocialLoginEvent(string screenId)
		{
		}

		public override void SendSocialLogoutEvent(string screenId)
		{
		}

		public override void SendSocialShareEvent(string screenId, string storyId)
		{
		}

		public override void SendSocialInviteSentEvent(string screenId, int friendInviteSentCount, string levelId = null)
		{
		}

		public override void SendSocialMessageSentEvent(string screenId, string messageId, int messageSentCount, string messageType, string levelId = null)
		{
		}

		public override void SendSocialMessageAcceptedEvent(string screenId, string messageId, string messageType)
		{
		}

		public override void SendSocialMessageDeclinedEvent(string screenId, string messageId, string messageType)
		{
		}

		public override void SendSocialRateAppPresentedEvent(string screenId, string levelId)
		{
		}

		public override void SendSocialRateAppAcceptedEvent(string screenId)
		{
		}

		public override void SendSocialRateAppDeclinedEvent(string screenId)
		{
		}

		public override void SendVirtualItemSpecialOfferPresentedEvent(string offerId, string screenId, string levelId = null)
		{
		}

		public override void SendVirtualItemSpecialOfferAcceptedEvent(string offerId, string screenId, string levelId = null)
		{
		}

		public override void SendVirtualItemSpecialOfferDeclinedEvent(string offerId, string screenId, string levelId = null)
		{
		}

		public override void SendIapSpecialOfferPresentedEvent(string offerId, string screenId, string levelId = null)
		{
		}

		public override void SendIapSpecialOfferAcceptedEvent(string offerId, int timeRemainingInSeconds = -1)
		{
		}

		public override void SendIapSpecialOfferDeclinedEvent(string offerId, int timeRemainingInSeconds = -1)
		{
		}

		public override void CompleteMarketingAdEvent(string networkId)
		{
			// The networkId argument is not used: the three inherited ad fields are reset and no
			// event is sent.
			this.networkId = null;
			this.adType = null;
			this.publisherId = null;
		}

		public override void SendMarketingPushNotificationAcceptedEvent(string pushId, string pushText = null)
		{
		}

		public override void FinishScreenViewEvent(string screenId, int gestureCount = -1)
		{
			// Find returns the first pair with this key, or the default pair when none matches,
			// and the check below skips the removal in that case.
			var pair = screenViewStack.Find(x => x.Key == screenId);
			if (!pair.Equals(default(KeyValuePair<string, System.DateTime>)))
			{
				// Only that first matching entry is removed, so other entries with the same screen
				// id stay on the stack.
				screenViewStack.Remove(pair);
			}
		}

		public override void SendItemClickedEvent(string itemId, string screenId)
		{
		}

		public override void FinishPopupViewEvent(string popupId, string screenId)
		{
			// Popup entries are matched on the composite key popupId=screenId, so popup "shop" on
			// screen "home" is looked up as "shop=home".
			var pair = popupViewStack.Find(x => x.Key == string.Format("{0}={1}", popupId, screenId));
			if (!pair.Equals(default(KeyValuePair<string, System.DateTime>)))
			{
				popupViewStack.Remove(pair);
			}
		}
	}
}

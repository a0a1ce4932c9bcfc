/*
 * Fans analytics calls out to any number of registered plugins through one process-wide instance
 * obtained from GetInstance. Init must run first: it builds one dispatcher for each event category
 * (payment, virtual economy, social, marketing, tutorial, interaction, user data) and keeps them
 * in a list. AddPlugin subscribes a plugin to the three primitive events that every plugin has. It
 * then lets each dispatcher subscribe those plugin methods that match its category interface.
 * Calls made through the category properties or through SetId, SendCustomEvent and UpdateUserData
 * go to every subscribed plugin in subscription order, and are dropped when no plugin is
 * subscribed.
 */
using NorneRel.Analytics.Events.Api;
using System;
using System.Collections.Generic;

namespace NorneRel.Analytics.Events.Impl
{
	/// <summary>
	/// The constructor is private, so GetInstance is the only way to reach the shared lists,
	/// events, prefix and user id.
	/// </summary>
	public class AnalyticsGenericEventHelper
	{
		/// <summary>
		/// Created on the first GetInstance call and never reset by this class, so every later call
		/// returns this same object.
		/// </summary>
		private static AnalyticsGenericEventHelper inst;

		/// <summary>
		/// Holds every plugin passed to AddPlugin, in call order. Duplicates are not filtered, so
		/// adding the same plugin twice stores it twice.
		/// </summary>
		private List<IAnalyticsPlugin> analyticsPluginList;
		/// <summary>
		/// Filled by Init with the seven category dispatchers and walked by AddPlugin to offer each
		/// new plugin to every category. It stays empty until Init runs.
		/// </summary>
		private List<IAnalyticsPluginEventHandler> analyticsPluginHandlerList;

		/// <summary>
		/// These three primitive events reach every IAnalyticsPlugin whatever categories it
		/// implements. RegisterPrimitiveAnalyticEvents subscribes them.
		/// </summary>
		private event Action<string> OnSetIdEvent;
		private event Action<CustomEventData> OnSendCustomEvent;
		private event Action<UserData> OnUpdateUserDataEvent;



		/// <summary>
		/// Access point for passing in payment event data to any analytics
		/// </summary>
		public IAnalyticsPaymentEvent Payment{ get; private set;}



		/// <summary>
		/// Access point for passing in VE event data to any analytics
		/// </summary>
		public IAnalyticsVirtualEconomyEvents VirtualEconomy{ get; private set;}



		/// <summary>
		/// Access point for passing in social event data to any analytics
		/// </summary>
		public IAnalyticsSocialEvents Social{ get; private set;}



		/// <summary>
		/// Access point for passing in MarketingEvents data to any analytics
		/// </summary>
		public IAnalyticsMarketingEvents Marketing{ get; private set;}



		/// <summary>
		/// Access point for passing in TutorialEvents data to any analytics
		/// </summary>
		public IAnalyticsTutorialEvent Tutorial{ get; private set;}



		/// <summary>
		/// Access point for passing in InteractionEvents data to any analytics
		/// </summary>
		public IAnalyticsInteractionEvent Interaction{ get; private set;}



		/// <summary>
		/// Access point for passing in UserData data to any analytics
		/// </summary>
		public IAnalyticsUserData UserData{ get; private set;}



		/// <summary>
		/// Only the two empty lists are created here. The category properties stay null until Init,
		/// so calling through Payment or any other category property before Init throws
		/// NullReferenceException.
		/// </summary>
		private AnalyticsGenericEventHelper()
		{
			analyticsPluginList = new List<IAnalyticsPlugin>();
			analyticsPluginHandlerList = new List<IAnalyticsPluginEventHandler>();
		}



		public static AnalyticsGenericEventHelper GetInstance()
		{
			if (inst == null)
			{
				inst = new AnalyticsGenericEventHelper();
			}

			return inst;
		}



		/// <summary>
		/// Relays user-profile data to plugins that implement IAnalyticsUserData. Like every
		/// dispatcher here, it keeps one private event per interface method. RegisterPlugin adds
		/// the plugin's matching method to each event, and each public method raises its event.
		/// </summary>
		public class UserDataHandler : IAnalyticsUserData, IAnalyticsPluginEventHandler
		{
			/// <summary>
			/// Each event has the same parameters as one IAnalyticsUserData method, so the plugin's
			/// method group binds to it directly.
			/// </summary>
			private event Action<IAnalyticsIdentifierData> OnSetUserDataIdentity;
			private event Action<IAnalyticsUserPropertesData> OnSetUserPropertiesData;
			private event Action<string, string> OnSetUserDataReferrerId;
			private event Action OnSetUserDataReferrerIdOrganic;
			private event Action<double> OnSetUserDataReferrerCost;
			private event Action<int> OnSetUserDataCurrentLevel;
			private event Action<string[]> OnSetUserDataIxrarexGamesInstalled;
			private event Action<int> OnSetUserAge;
			private event Action<string> OnSetUserLocation;
			private event Action<string> OnSetUserGender;



			/// <summary>
			/// A plugin that does not implement IAnalyticsUserData is skipped silently, so
			/// AddPlugin can offer every plugin to every dispatcher. Registering one plugin twice
			/// subscribes it twice, and it then receives each call twice.
			/// </summary>
			public void RegisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsUserData plugin = analyticsPlugin as IAnalyticsUserData;

				if (plugin == null)
				{
					return;
				}

				OnSetUserDataIdentity += plugin.SetUserDataIdentity;
				OnSetUserPropertiesData += plugin.SetUserPropertiesData;
				OnSetUserDataReferrerId += plugin.SetUserDataReferrerId;
				OnSetUserDataReferrerIdOrganic += plugin.SetUserDataReferrerIdOrganic;
				OnSetUserDataReferrerCost += plugin.SetUserDataReferrerCost;
				// The event and the plugin method carry different names here but take the same
				// single int level.
				OnSetUserDataCurrentLevel += plugin.SetUserCurrentLevel;
				OnSetUserDataIxrarexGamesInstalled += plugin.SetUserDataIxrarexGamesInstalled;
				OnSetUserAge += plugin.SetUserAge;
				OnSetUserLocation += plugin.SetUserLocation;
				OnSetUserGender += plugin.SetUserGender;
			}



			/// <summary>
			/// Removes the same ten handlers RegisterPlugin added. C# delegate removal takes off
			/// the last matching subscription and does nothing when there is no match, so one call
			/// undoes exactly one registration.
			/// </summary>
			public void UnregisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsUserData plugin = analyticsPlugin as IAnalyticsUserData;

				if (plugin == null)
				{
					return;
				}

				OnSetUserDataIdentity -= plugin.SetUserDataIdentity;
				OnSetUserPropertiesData -= plugin.SetUserPropertiesData;
				OnSetUserDataReferrerId -= plugin.SetUserDataReferrerId;
				OnSetUserDataReferrerIdOrganic -= plugin.SetUserDataReferrerIdOrganic;
				OnSetUserDataReferrerCost -= plugin.SetUserDataReferrerCost;
				OnSetUserDataCurrentLevel -= plugin.SetUserCurrentLevel;
				OnSetUserDataIxrarexGamesInstalled -= plugin.SetUserDataIxrarexGamesInstalled;
				OnSetUserAge -= plugin.SetUserAge;
				OnSetUserLocation -= plugin.SetUserLocation;
				OnSetUserGender -= plugin.SetUserGender;
			}



			public void SetUserDataIdentity(IAnalyticsIdentifierData identifierData)
			{
				// Raising an event that has no subscribers would throw NullReferenceException.
				// Every raising method in this file therefore checks for null first and simply
				// drops the call when no plugin is listening.
				if (OnSetUserDataIdentity != null)
				{
					OnSetUserDataIdentity(identifierData);
				}
			}



			public void SetUserPropertiesData(IAnalyticsUserPropertesData userPropertiesData)
			{
				if (OnSetUserPropertiesData != null)
				{
					OnSetUserPropertiesData(userPropertiesData);
				}
			}



			public void SetUserDataReferrerId(string publisherName, string campaignName)
			{
				if (OnSetUserDataReferrerId != null)
				{
					OnSetUserDataReferrerId(publisherName, campaignName);
				}
			}



			public void SetUserDataReferrerIdOrganic()
			{
				if (OnSetUserDataReferrerIdOrganic != null)
				{
					OnSetUserDataReferrerIdOrganic();
				}
			}



			/// <summary>
			/// The default of 0 applies only when a caller uses this class's own type. C# takes
			/// optional values from the compile-time type, so a call through the
			/// IAnalyticsUserData-typed UserData property uses the interface's default, or must
			/// pass a cost if the interface declares none.
			/// </summary>
			public void SetUserDataReferrerCost(double cost = 0)
			{
				if (OnSetUserDataReferrerCost != null)
				{
					OnSetUserDataReferrerCost(cost);
				}
			}



			public void SetUserCurrentLevel(int level)
			{
				if (OnSetUserDataCurrentLevel != null)
				{
					OnSetUserDataCurrentLevel(level);
				}
			}



			/// <summary>
			/// The same array reference is handed to each subscribed plugin in turn, so a change
			/// one plugin makes to its elements is visible to the plugins invoked after it.
			/// </summary>
			public void SetUserDataIxrarexGamesInstalled(string[] bundleId)
			{
				if (OnSetUserDataIxrarexGamesInstalled != null)
				{
					OnSetUserDataIxrarexGamesInstalled(bundleId);
				}
			}



			public void SetUserAge(int age)
			{
				if (OnSetUserAge != null)
				{
					OnSetUserAge(age);
				}
			}



			public void SetUserLocation(string location)
			{
				if (OnSetUserLocation != null)
				{
					OnSetUserLocation(location);
				}
			}



			public void SetUserGender(string gender)
			{
				if (OnSetUserGender != null)
				{
					OnSetUserGender(gender);
				}
			}
		}



		/// <summary>
		/// Relays special-offer events to plugins implementing IAnalyticsVirtualEconomyEvents. The
		/// class is private, so callers reach it only through the VirtualEconomy property.
		/// </summary>
		private class VirtualEconomyEventHandler : IAnalyticsVirtualEconomyEvents, IAnalyticsPluginEventHandler
		{
			private event Action<string, string, string> OnSendVirtualItemSpecialOfferPresentedEvent;
			private event Action<string, string, string> OnSendVirtualItemSpecialOfferAcceptedEvent;
			private event Action<string, string, string> OnSendVirtualItemSpecialOfferDeclinedEvent;
			private event Action<string, string, string> OnSendIapSpecialOfferPresentedEvent;
			private event Action<string, int> OnSendIapSpecialOfferAcceptedEvent;
			private event Action<string, int> OnSendIapSpecialOfferDeclinedEvent;

			/// <summary>
			/// The as cast succeeds only for plugins that implement the whole interface, so the
			/// three virtual-item offer events and the three in-app-purchase offer events are
			/// always subscribed together.
			/// </summary>
			public void RegisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsVirtualEconomyEvents plugin = analyticsPlugin as IAnalyticsVirtualEconomyEvents;

				if (plugin == null)
				{
					return;
				}

				OnSendVirtualItemSpecialOfferPresentedEvent += plugin.SendVirtualItemSpecialOfferPresentedEvent;
				OnSendVirtualItemSpecialOfferAcceptedEvent += plugin.SendVirtualItemSpecialOfferAcceptedEvent;
				OnSendVirtualItemSpecialOfferDeclinedEvent += plugin.SendVirtualItemSpecialOfferDeclinedEvent;

				OnSendIapSpecialOfferPresentedEvent += plugin.SendIapSpecialOfferPresentedEvent;
				OnSendIapSpecialOfferAcceptedEvent += plugin.SendIapSpecialOfferAcceptedEvent;
				OnSendIapSpecialOfferDeclinedEvent += plugin.SendIapSpecialOfferDeclinedEvent;
			}

			public void UnregisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsVirtualEconomyEvents plugin = analyticsPlugin as IAnalyticsVirtualEconomyEvents;

				if (plugin == null)
				{
					return;
				}

				OnSendVirtualItemSpecialOfferPresentedEvent -= plugin.SendVirtualItemSpecialOfferPresentedEvent;
				OnSendVirtualItemSpecialOfferAcceptedEvent -= plugin.SendVirtualItemSpecialOfferAcceptedEvent;
				OnSendVirtualItemSpecialOfferDeclinedEvent -= plugin.SendVirtualItemSpecialOfferDeclinedEvent;

				OnSendIapSpecialOfferPresentedEvent -= plugin.SendIapSpecialOfferPresentedEvent;
				OnSendIapSpecialOfferAcceptedEvent -= plugin.SendIapSpecialOfferAcceptedEvent;
				OnSendIapSpecialOfferDeclinedEvent -= plugin.SendIapSpecialOfferDeclinedEvent;
			}

			/// <summary>
			/// levelId defaults to null and is forwarded as is; no value is substituted here.
			/// </summary>
			public void SendVirtualItemSpecialOfferPresentedEvent(string offerId, string screenId, string levelId = null)
			{
				if (OnSendVirtualItemSpecialOfferPresentedEvent != null)
				{
					OnSendVirtualItemSpecialOfferPresentedEvent(offerId, screenId, levelId);
				}
			}

			public void SendVirtualItemSpecialOfferAcceptedEvent(string offerId, string screenId, string levelId = null)
			{
				if (OnSendVirtualItemSpecialOfferAcceptedEvent != null)
				{
					OnSendVirtualItemSpecialOfferAcceptedEvent(offerId, screenId, levelId);
				}
			}

			public void SendVirtualItemSpecialOfferDeclinedEvent(string offerId, string screenId, string levelId = null)
			{
				if (OnSendVirtualItemSpecialOfferDeclinedEvent != null)
				{
					OnSendVirtualItemSpecialOfferDeclinedEvent(offerId, screenId, levelId);
				}
			}

			public void SendIapSpecialOfferPresentedEvent(string offerId, string screenId, string levelId = null)
			{
				if (OnSendIapSpecialOfferPresentedEvent != null)
				{
					OnSendIapSpecialOfferPresentedEvent(offerId, screenId, levelId);
				}
			}

			/// <summary>
			/// When the caller omits timeRemainingInSeconds, -1 is forwarded unchanged; this class
			/// gives -1 no special handling.
			/// </summary>
			public void SendIapSpecialOfferAcceptedEvent(string offerId, int timeRemainingInSeconds = -1)
			{
				if (OnSendIapSpecialOfferAcceptedEvent != null)
				{
					OnSendIapSpecialOfferAcceptedEvent(offerId, timeRemainingInSeconds);
				}
			}

			public void SendIapSpecialOfferDeclinedEvent(string offerId, int timeRemainingInSeconds = -1)
			{
				if (OnSendIapSpecialOfferDeclinedEvent != null)
				{
					OnSendIapSpecialOfferDeclinedEvent(offerId, timeRemainingInSeconds);
				}
			}
		}



		/// <summary>
		/// Relays screen, item-click and popup events to plugins implementing
		/// IAnalyticsInteractionEvent. Start and finish calls are forwarded independently: nothing
		/// here pairs a finish with an earlier start or measures the time between them.
		/// </summary>
		public class InteractionEventHandler : IAnalyticsInteractionEvent, IAnalyticsPluginEventHandler
		{
			private event Action<string> OnStartScreenViewEvent;
			private event Action<string, int> OnFinishScreenViewEvent;
			private event Action<string, string> OnSendItemClickedEvent;
			private event Action<string, string> OnStartPopupViewEvent;
			private event Action<string, string> OnFinishPopupViewEvent;
			
			public void RegisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsInteractionEvent plugin = analyticsPlugin as IAnalyticsInteractionEvent;

				if (plugin == null)
				{
					return;
				}

				OnStartScreenViewEvent += plugin.StartScreenViewEvent;
				OnFinishScreenViewEvent += plugin.FinishScreenViewEvent;
				OnSendItemClickedEvent += plugin.SendItemClickedEvent;
				OnStartPopupViewEvent += plugin.StartPopupViewEvent;
				OnFinishPopupViewEvent += plugin.FinishPopupViewEvent;
			}



			public void UnregisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsInteractionEvent plugin = analyticsPlugin as IAnalyticsInteractionEvent;

				if (plugin == null)
				{
					return;
				}

				OnStartScreenViewEvent -= plugin.StartScreenViewEvent;
				OnFinishScreenViewEvent -= plugin.FinishScreenViewEvent;
				OnSendItemClickedEvent -= plugin.SendItemClickedEvent;
				OnStartPopupViewEvent -= plugin.StartPopupViewEvent;
				OnFinishPopupViewEvent -= plugin.FinishPopupViewEvent;
			}
			


			public void StartScreenViewEvent(string screenId)
			{
				if (OnStartScreenViewEvent != null)
				{
					OnStartScreenViewEvent(screenId);
				}
			}



			/// <summary>
			/// gestureCount defaults to -1 and passes through unchanged, as in the tutorial
			/// completion and skip events.
			/// </summary>
			public void FinishScreenViewEvent(string screenId, int gestureCount = -1)
			{
				if (OnFinishScreenViewEvent != null)
				{
					OnFinishScreenViewEvent(screenId, gestureCount);
				}
			}



			public void SendItemClickedEvent(string itemId, string screenId)
			{
				if (OnSendItemClickedEvent != null)
				{
					OnSendItemClickedEvent(itemId, screenId);
				}
			}



			public void StartPopupViewEvent(string popupId, string screenId)
			{
				if (OnStartPopupViewEvent != null)
				{
					OnStartPopupViewEvent(popupId, screenId);
				}
			}



			public void FinishPopupViewEvent(string popupId, string screenId)
			{
				if (OnFinishPopupViewEvent != null)
				{
					OnFinishPopupViewEvent(popupId, screenId);
				}
			}
		}



		/// <summary>
		/// Relays tutorial start, completion and skip events to plugins implementing
		/// IAnalyticsTutorialEvent. It is reachable only through the Tutorial property.
		/// </summary>
		private class TutorialEventHandler : IAnalyticsTutorialEvent, IAnalyticsPluginEventHandler
		{
			private event Action<string> OnStartTutorialEvent;
			private event Action<string, int> OnCompleteTutorialEvent;
			private event Action<string, int> OnSkipTutorialEvent;

			public void RegisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsTutorialEvent plugin = analyticsPlugin as IAnalyticsTutorialEvent;

				if (plugin == null)
				{
					return;
				}

				OnStartTutorialEvent += plugin.StartTutorialEvent;
				OnCompleteTutorialEvent += plugin.CompleteTutorialEvent;
				OnSkipTutorialEvent += plugin.SkipTutorialEvent;
			}

			public void UnregisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsTutorialEvent plugin = analyticsPlugin as IAnalyticsTutorialEvent;

				if (plugin == null)
				{
					return;
				}

				OnStartTutorialEvent -= plugin.StartTutorialEvent;
				OnCompleteTutorialEvent -= plugin.CompleteTutorialEvent;
				OnSkipTutorialEvent -= plugin.SkipTutorialEvent;
			}

			public void StartTutorialEvent(string tutorialId)
			{
				if (OnStartTutorialEvent != null)
				{
					OnStartTutorialEvent(tutorialId);
				}
			}

			/// <summary>
			/// The tutorial id and gesture count are forwarded exactly as given; an omitted count
			/// arrives at the plugins as -1.
			/// </summary>
			public void CompleteTutorialEvent(string tutorialId, int gestureCount = -1)
			{
				if (OnCompleteTutorialEvent != null)
				{
					OnCompleteTutorialEvent(tutorialId, gestureCount);
				}
			}

			public void SkipTutorialEvent(string tutorialId, int gestureCount = -1)
			{
				if (OnSkipTutorialEvent != null)
				{
					OnSkipTutorialEvent(tutorialId, gestureCount);
				}
			}
		}



		/// <summary>
		/// Relays ad start, ad completion and push-acceptance events to plugins implementing
		/// IAnalyticsMarketingEvents. publisherId and pushText are forwarded as null when the
		/// caller omits them.
		/// </summary>
		private class MarketingEventHandler : IAnalyticsMarketingEvents, IAnalyticsPluginEventHandler
		{
			private event Action<string, string, string> OnStartMarketingAdEvent;
			private event Action<string> OnCompleteMarketingAdEvent;
			private event Action<string, string> OnSendMarketingPushNotificationAcceptedEvent;

			public void RegisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsMarketingEvents plugin = analyticsPlugin as IAnalyticsMarketingEvents;

				if (plugin == null)
				{
					return;
				}

				OnStartMarketingAdEvent += plugin.StartMarketingAdEvent;
				OnCompleteMarketingAdEvent += plugin.CompleteMarketingAdEvent;
				OnSendMarketingPushNotificationAcceptedEvent += plugin.SendMarketingPushNotificationAcceptedEvent;
			}

			public void UnregisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsMarketingEvents plugin = analyticsPlugin as IAnalyticsMarketingEvents;

				if (plugin == null)
				{
					return;
				}

				OnStartMarketingAdEvent -= plugin.StartMarketingAdEvent;
				OnCompleteMarketingAdEvent -= plugin.CompleteMarketingAdEvent;
				OnSendMarketingPushNotificationAcceptedEvent -= plugin.SendMarketingPushNotificationAcceptedEvent;
			}

			public void StartMarketingAdEvent(string networkId, string adType, string publisherId = null)
			{
				if (OnStartMarketingAdEvent != null)
				{
					OnStartMarketingAdEvent(networkId, adType, publisherId);
				}
			}

			public void CompleteMarketingAdEvent(string networkId)
			{
				if (OnCompleteMarketingAdEvent != null)
				{
					OnCompleteMarketingAdEvent(networkId);
				}
			}

			public void SendMarketingPushNotificationAcceptedEvent(string pushId, string pushText = null)
			{
				if (OnSendMarketingPushNotificationAcceptedEvent != null)
				{
					OnSendMarketingPushNotificationAcceptedEvent(pushId, pushText);
				}
			}
		}



		/// <summary>
		/// Relays social login, logout, sharing, invites, messages and rate-app prompts to plugins
		/// implementing IAnalyticsSocialEvents. It holds eleven events, one per interface method,
		/// all wired and unwired together.
		/// </summary>
		private class SocialEventHandler : IAnalyticsSocialEvents, IAnalyticsPluginEventHandler
		{
			private event Action<IAnalyticsSocialIdentifierData> OnSetSocialInfo;
			private event Action<string> OnSendSocialLoginEvent;
			private event Action<string> OnSendSocialLogoutEvent;
			private event Action<string, string> OnSendSocialShareEvent;
			private event Action<string, int, string> OnSendSocialInviteSentEvent;
			/// <summary>
			/// This named delegate has the five parameters of SendSocialMessageSentEvent, so the
			/// plugin's method can be added to OnSendSocialMessageSentEvent as a method group.
			/// </summary>
			private delegate void SendSocialMessageSentDelegate(string screenId, string messageId, int messageSentCount, string messageType, string levelId);
			private event SendSocialMessageSentDelegate OnSendSocialMessageSentEvent;
			private event Action<string, string, string> OnSendSocialMessageAcceptedEvent;
			private event Action<string, string, string> OnSendSocialMessageDeclinedEvent;
			private event Action<string, string> OnSendSocialRateAppPresentedEvent;
			private event Action<string> OnSendSocialRateAppAcceptedEvent;
			private event Action<string> OnSendSocialRateAppDeclinedEvent;
			
			public void RegisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsSocialEvents plugin = analyticsPlugin as IAnalyticsSocialEvents;
				
				if (plugin == null)
				{
					return;
				}
				OnSetSocialInfo += plugin.SetSocialInfo;
				OnSendSocialLoginEvent += plugin.SendSocialLoginEvent;
				OnSendSocialLogoutEvent += plugin.SendSocialLogoutEvent;
				OnSendSocialShareEvent += plugin.SendSocialShareEvent;
				OnSendSocialInviteSentEvent += plugin.SendSocialInviteSentEvent;
				OnSendSocialMessageSentEvent += plugin.SendSocialMessageSentEvent;
				OnSendSocialMessageAcceptedEvent += plugin.SendSocialMessageAcceptedEvent;
				OnSendSocialMessageDeclinedEvent += plugin.SendSocialMessageDeclinedEvent;
				OnSendSocialRateAppPresentedEvent += plugin.SendSocialRateAppPresentedEvent;
				OnSendSocialRateAppAcceptedEvent += plugin.SendSocialRateAppAcceptedEvent;
				OnSendSocialRateAppDeclinedEvent += plugin.SendSocialRateAppDeclinedEvent;
			}
			
			public void UnregisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsSocialEvents plugin = analyticsPlugin as IAnalyticsSocialEvents;
				
				if (plugin == null)
				{
					return;
				}
				OnSetSocialInfo -= plugin.SetSocialInfo;
				OnSendSocialLoginEvent -= plugin.SendSocialLoginEvent;
				OnSendSocialLogoutEvent -= plugin.SendSocialLogoutEvent;
				OnSendSocialShareEvent -= plugin.SendSocialShareEvent;
				OnSendSocialInviteSentEvent -= plugin.SendSocialInviteSentEvent;
				OnSendSocialMessageSentEvent -= plugin.SendSocialMessageSentEvent;
				OnSendSocialMessageAcceptedEvent -= plugin.SendSocialMessageAcceptedEvent;
				OnSendSocialMessageDeclinedEvent -= plugin.SendSocialMessageDeclinedEvent;
				OnSendSocialRateAppPresentedEvent -= plugin.SendSocialRateAppPresentedEvent;
				OnSendSocialRateAppAcceptedEvent -= plugin.SendSocialRateAppAcceptedEvent;
				OnSendSocialRateAppDeclinedEvent -= plugin.SendSocialRateAppDeclinedEvent;
			}

			public void SetSocialInfo(IAnalyticsSocialIdentifierData socialNetworkInfo)
			{
				if (OnSetSocialInfo != null)
				{
					OnSetSocialInfo(socialNetworkInfo);
				}
			}

			public void SendSocialLoginEvent(string screenId)
			{
				if (OnSendSocialLoginEvent != null)
				{
					OnSendSocialLoginEvent(screenId);
				}
			}

			public void SendSocialLogoutEvent(string screenId)
			{
				if (OnSendSocialLogoutEvent != null)
				{
					OnSendSocialLogoutEvent(screenId);
				}
			}

			public void SendSocialShareEvent(string screenId, string storyId)
			{
				if (OnSendSocialShareEvent != null)
				{
					OnSendSocialShareEvent(screenId, storyId);
				}
			}

			/// <summary>
			/// friendInviteSentCount is not range-checked, so zero or negative counts reach the
			/// plugins exactly as given.
			/// </summary>
			public void SendSocialInviteSentEvent(string screenId, int friendInviteSentCount, string levelId = null)
			{
				if (OnSendSocialInviteSentEvent != null)
				{
					OnSendSocialInviteSentEvent(screenId, friendInviteSentCount, levelId);
				}
			}

			/// <summary>
			/// The optional messageType and levelId travel as null when omitted, and the argument
			/// order is kept exactly as the delegate declares it.
			/// </summary>
			public void SendSocialMessageSentEvent(string screenId, string messageId, int messageSentCount, string messageType = null, string levelId = null)
			{
				if(OnSendSocialMessageSentEvent != null)
				{
					OnSendSocialMessageSentEvent(screenId, messageId, messageSentCount, messageType, levelId);
				}
			}

			public void SendSocialMessageAcceptedEvent(string screenId, string messageId, string messageType = null)
			{
				if (OnSendSocialMessageAcceptedEvent != null)
				{
					OnSendSocialMessageAcceptedEvent(screenId, messageId, messageType);
				}
			}

			public void SendSocialMessageDeclinedEvent(string screenId, string messageId, string messageType = null)
			{
				if (OnSendSocialMessageDeclinedEvent != null)
				{
					OnSendSocialMessageDeclinedEvent(screenId, messageId, messageType);
				}
			}

			public void SendSocialRateAppPresentedEvent(string screenId, string levelId)
			{
				if (OnSendSocialRateAppPresentedEvent != null)
				{
					OnSendSocialRateAppPresentedEvent(screenId, levelId);
				}
			}

			public void SendSocialRateAppAcceptedEvent(string screenId)
			{
				if (OnSendSocialRateAppAcceptedEvent != null)
				{
					OnSendSocialRateAppAcceptedEvent(screenId);
				}
			}

			public void SendSocialRateAppDeclinedEvent(string screenId)
			{
				if (OnSendSocialRateAppDeclinedEvent != null)
				{
					OnSendSocialRateAppDeclinedEvent(screenId);
				}
			}
		}



		/// <summary>
		/// Relays purchase events to plugins implementing IAnalyticsPaymentEvent, normalising the
		/// local price before forwarding it.
		/// </summary>
		private class PaymentEventHandler : IAnalyticsPaymentEvent, IAnalyticsPluginEventHandler
		{
			private event Action<PurchaseEventData> OnIapEvent;

			public void RegisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsPaymentEvent plugin = analyticsPlugin as IAnalyticsPaymentEvent;

				if (plugin == null)
				{
					return;
				}

				OnIapEvent += plugin.IapEvent;
			}



			public void UnregisterPlugin(IAnalyticsPlugin analyticsPlugin)
			{
				IAnalyticsPaymentEvent plugin = analyticsPlugin as IAnalyticsPaymentEvent;

				if (plugin == null)
				{
					return;
				}

				OnIapEvent -= plugin.IapEvent;
			}

			public void IapEvent(PurchaseEventData purchaseEventData)
			{
				// Rounding runs before the subscriber check, so purchaseEventData is updated even
				// when no payment plugin is registered. AwayFromZero moves midpoints away from
				// zero: 2.125 becomes 2.13 (ToEven would give 2.12), and -2.125 becomes -2.13.
				// Every plugin then receives the same two-decimal price.
				purchaseEventData.localCurrencyPrice = Math.Round(purchaseEventData.localCurrencyPrice, 2, MidpointRounding.AwayFromZero);

				if (OnIapEvent != null)
				{
					OnIapEvent(purchaseEventData);
				}
			}
		}

		/// <summary>
		/// Must run before AddPlugin and before any category property is used. It stores the prefix
		/// for custom event names, creates fresh dispatchers and appends them to
		/// analyticsPluginHandlerList. Plugins added before Init are not offered to these
		/// dispatchers, so they receive only the primitive events.
		/// </summary>
		public void Init(string gamePrefix)
		{
			this.gamePrefix = gamePrefix;

			Payment = new PaymentEventHandler();
			VirtualEconomy = new VirtualEconomyEventHandler();
			Social = new SocialEventHandler();
			Marketing = new MarketingEventHandler();
			Tutorial = new TutorialEventHandler();
			Interaction = new InteractionEventHandler();
			UserData = new UserDataHandler();

			// These as casts cannot yield null, because every dispatcher class implements
			// IAnalyticsPluginEventHandler. The list order here sets the order in which AddPlugin
			// offers a plugin to the categories.
			analyticsPluginHandlerList.Add(Payment as IAnalyticsPluginEventHandler);
			analyticsPluginHandlerList.Add(VirtualEconomy as IAnalyticsPluginEventHandler);
			analyticsPluginHandlerList.Add(Marketing as IAnalyticsPluginEventHandler);
			analyticsPluginHandlerList.Add(Social as IAnalyticsPluginEventHandler);
			analyticsPluginHandlerList.Add(Tutorial as IAnalyticsPluginEventHandler);
			analyticsPluginHandlerList.Add(Interaction as IAnalyticsPluginEventHandler);
			analyticsPluginHandlerList.Add(UserData as IAnalyticsPluginEventHandler);
		}



		/// <summary>
		/// The steps run in this order: the plugin joins the primitive events, then it gets the
		/// stored user id directly if SetId has already run, then each category dispatcher is
		/// offered it. The direct SetId call reaches only this plugin and not the ones already
		/// registered.
		/// </summary>
		public void AddPlugin(IAnalyticsPlugin analyticsPlugin)
		{
			analyticsPluginList.Add(analyticsPlugin);

			RegisterPrimitiveAnalyticEvents(analyticsPlugin);

			// userId is null until SetId runs, and SetId(null) also leaves it null; in either case
			// nothing is replayed.
			if (userId != null)
			{
				analyticsPlugin.SetId(userId);
			}

			//Register custom event plugin data
			for (int i=0; i<analyticsPluginHandlerList.Count; i++)
			{
				// Each dispatcher casts the plugin to its own interface and ignores it when the
				// cast fails, so a plugin that implements only some categories receives only
				// those.
				analyticsPluginHandlerList[i].RegisterPlugin(analyticsPlugin);
			}
		}



		/// <summary>
		/// These subscriptions are separate from the dispatchers, and no dispatcher's
		/// UnregisterPlugin removes them; that method only touches category events.
		/// </summary>
		private void RegisterPrimitiveAnalyticEvents(IAnalyticsPlugin analyticsPlugin)
		{
			OnSetIdEvent += analyticsPlugin.SetId;
			OnSendCustomEvent += analyticsPlugin.SendCustomEvent;
			OnUpdateUserDataEvent += analyticsPlugin.UpdateUserData;
		}



		/// <summary>
		/// Set by Init and placed in front of every custom event name. It stays null before Init.
		/// </summary>
		private string gamePrefix;
		/// <summary>
		/// Holds the last id passed to SetId, which AddPlugin replays to plugins added later.
		/// </summary>
		private string userId;

		/// <summary>
		/// The id is stored before it is broadcast so that later plugins get it too. For example,
		/// SetId("u1") with plugins A and B registered calls A.SetId and B.SetId, and a plugin C
		/// added afterwards gets C.SetId("u1") from AddPlugin.
		/// </summary>
		public void SetId(string userId)
		{
			this.userId = userId;

			if (OnSetIdEvent != null)
			{
				OnSetIdEvent(userId);
			}
		}



		/// <summary>
		/// Builds a new CustomEventData rather than changing the caller's, and sets only eventName
		/// and eventPayload on it. The payload entries are copied into a new Dictionary, so plugins
		/// and caller hold separate dictionaries but share the value objects. A null payload makes
		/// the Dictionary constructor throw ArgumentNullException, and a null eventData throws
		/// before any plugin is called.
		/// </summary>
		public void SendCustomEvent(CustomEventData eventData)
		{
			CustomEventData newEventData = new CustomEventData();
			// The name is the prefix, a dot, then the event name: prefix "tower" and name
			// "level_up" give "tower.level_up". If Init has not run, the null prefix formats as
			// empty and the result is ".level_up".
			newEventData.eventName = string.Format("{0}.{1}", this.gamePrefix, eventData.eventName);
			newEventData.eventPayload = new Dictionary<string, object>(eventData.eventPayload);

			if (OnSendCustomEvent != null)
			{
				OnSendCustomEvent(newEventData);
			}
		}



		/// <summary>
		/// userData is forwarded as given, with no prefixing or payload copy such as
		/// SendCustomEvent performs.
		/// </summary>
		public void UpdateUserData(UserData userData)
		{
			if (OnUpdateUserDataEvent != null)
			{
				OnUpdateUserDataEvent(userData);
			}
		}
	}
}

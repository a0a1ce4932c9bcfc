/*
 * Turns typed game analytics calls into two abstract outputs: named events with a key/value
 * payload passed to SendCustomEvent, and user profile records passed to UpdateUserData. Event
 * names are built as dotted lowercase paths from fixed prefixes and caller ids, while payloads
 * keep the ids as given. Some calls depend on state from earlier calls. Social info must be set
 * before most social events are sent. An ad completion pairs with the last ad start by network id,
 * and a tutorial completion or skip pairs with the last tutorial start. Screen and popup view ends
 * are matched to their starts through lists of start times.
 */
using System;
using System.Collections.Generic;
using NorneRel.Analytics.Events.Api;
using System.Text.RegularExpressions;

namespace NorneRel.Analytics.Events.Impl
{
    /// <summary>
    /// Subclasses supply SetId, SendCustomEvent and UpdateUserData. All the event methods here end
    /// in SendCustomEvent, and all the user data setters end in UpdateUserData, so a subclass can
    /// forward both to a concrete analytics backend and override only the conversions it needs to
    /// change.
    /// </summary>
    public abstract class BaseAnalyticsPluginConverter : IAnalyticsPlugin, IAnalyticsPaymentEvent, IAnalyticsSocialEvents, IAnalyticsVirtualEconomyEvents, IAnalyticsMarketingEvents, IAnalyticsTutorialEvent, IAnalyticsInteractionEvent, IAnalyticsUserData
    {
        /// <summary>
        /// Set only by SetSocialInfo. Login and logout events need both the name and socialId to be
        /// non-empty. Share, invite and message events need only the name, and rate-app events need
        /// neither.
        /// </summary>
        protected string socialNetworkName;
        protected string socialId;
        /// <summary>
        /// The pending ad, written by StartMarketingAdEvent and set back to null at the end of each
        /// CompleteMarketingAdEvent call.
        /// </summary>
        protected string networkId;
        protected string adType;
        protected string publisherId;
        /// <summary>
        /// Moment the pending ad started, used to work out total_sec when the ad completes.
        /// </summary>
        protected DateTime startViewAdTime;
        /// <summary>
        /// The tutorial in progress. It stays null until a non-empty id is started and again after
        /// a matching completion or skip.
        /// </summary>
        protected string tutorialId;
        protected DateTime startTutorialTime;

        /// <summary>
        /// Not called anywhere in this class; subclasses decide how the user id is applied.
        /// </summary>
        public abstract void SetId(string userId);

        /// <summary>
        /// Every event method below passes a newly built CustomEventData here.
        /// </summary>
        public abstract void SendCustomEvent(CustomEventData eventData);

        /// <summary>
        /// Each user data setter passes a new UserData holding only the keys it sets, so a call
        /// adds or replaces just those keys and never a whole profile.
        /// </summary>
        public abstract void UpdateUserData(UserData userData);

        /////////////////////////////////////////
        // IAnalyticsPaymentEvent
        /////////////////////////////////////////

        public virtual void IapEvent(PurchaseEventData purchaseEventData)
        { 
            // The store type's text form is lowercased for the "store" value. Price, currency and
            // reward values are copied from the purchase data unchanged.
            var eventData = new CustomEventData() { eventName = "pl.iap.currency.purchase",
                                                    eventPayload = new Dictionary<string, object>()
                                                    {
                                                        { "store", purchaseEventData.storeType.ToString().ToLower() },
                                                        { "product_id", purchaseEventData.productId },
                                                        { "local_currency", purchaseEventData.localCurrencyType },
                                                        { "local_price", purchaseEventData.localCurrencyPrice },
                                                        { "game_currency", purchaseEventData.rewardType },
                                                        { "game_currency_amount", purchaseEventData.rewardAmount }
                                                    }
                                                };
            SendCustomEvent(eventData);
        }

        /////////////////////////////////////////
        // IAnalyticsSocialEvents
        /////////////////////////////////////////

        public void SetSocialInfo(IAnalyticsSocialIdentifierData socialNetworkInfo)
        {
            // Overwrites any earlier identity. If the source returns an empty name or id, the
            // social events guarded below stop sending until valid info is set.
            socialNetworkName = socialNetworkInfo.GetSocialNetworkName();
            socialId = socialNetworkInfo.GetSocialNetworkId();
        }

        public virtual void SendSocialLoginEvent(string screenId)
        {
            // Login needs both a network name and a social id. Otherwise the call returns without
            // sending anything.
            if (string.IsNullOrEmpty(socialNetworkName) || string.IsNullOrEmpty(socialId))
                return;

            // The network name is lowercased only in the event name, so "Facebook" gives
            // "pl.social.facebook.login".
            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.social.{0}.login", socialNetworkName.ToLower()),
                eventPayload = new Dictionary<string, object>()
                {
                    { "social_id", socialId },
                    { "screen_id", screenId }
                }
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialLogoutEvent(string screenId)
        {
            // Same guard as login. Logout is skipped unless both the name and the id are present.
            if (string.IsNullOrEmpty(socialNetworkName) || string.IsNullOrEmpty(socialId))
                return;

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.social.{0}.logout", socialNetworkName.ToLower()),
                eventPayload = new Dictionary<string, object>()
                {
                    { "social_id", socialId },
                    { "screen_id", screenId }
                }
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialShareEvent(string screenId, string storyId)
        {
            // Share needs only the network name. storyId must be non-null because it is lowercased
            // into the event name, while the payload keeps its original case.
            if (string.IsNullOrEmpty(socialNetworkName))
                return;

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.social.{0}.{1}.share", socialNetworkName.ToLower(), storyId.ToLower()),
                eventPayload = new Dictionary<string, object>()
                {
                    { "screen_id", screenId },
                    { "story_id", storyId }
                }
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialInviteSentEvent(string screenId, int friendInviteSentCount, string levelId = null)
        {
            if (string.IsNullOrEmpty(socialNetworkName))
                return;

            // level_id is added only when it is non-empty. A null or empty level leaves the key
            // out entirely.
            var eventPayload = new Dictionary<string, object>()
            {
                { "screen_id", screenId },
                { "friend_count", friendInviteSentCount }
            };
            if (!string.IsNullOrEmpty(levelId))
                eventPayload.Add("level_id", levelId);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.social.{0}.invite.sent", socialNetworkName.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialMessageSentEvent(string screenId, string messageId, int messageSentCount, string messageType, string levelId = null)
        {
            if (string.IsNullOrEmpty(socialNetworkName))
                return;

            var eventPayload = new Dictionary<string, object>()
            {
                { "screen_id", screenId },
                { "message_id", messageId },
                { "message_count", messageSentCount },
                { "type", messageType }
            };
            if (!string.IsNullOrEmpty(levelId))
                eventPayload.Add("level_id", levelId);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.social.{0}.message.{1}.sent", socialNetworkName.ToLower(), messageType.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialMessageAcceptedEvent(string screenId, string messageId, string messageType)
        {
            // Same structure as the sent event, but with no count or level, and the outcome word
            // is "accepted".
            if (string.IsNullOrEmpty(socialNetworkName))
                return;

            var eventPayload = new Dictionary<string, object>()
            {
                { "screen_id", screenId },
                { "message_id", messageId },
                { "type", messageType }
            };

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.social.{0}.message.{1}.accepted", socialNetworkName.ToLower(), messageType.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialMessageDeclinedEvent(string screenId, string messageId, string messageType)
        {
            // Mirrors the accepted event except for the final "declined" segment.
            if (string.IsNullOrEmpty(socialNetworkName))
                return;

            var eventPayload = new Dictionary<string, object>()
            {
                { "screen_id", screenId },
                { "message_id", messageId },
                { "type", messageType }
            };

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.social.{0}.message.{1}.declined", socialNetworkName.ToLower(), messageType.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialRateAppPresentedEvent(string screenId, string levelId)
        {
            // Rate-app events have fixed names and do not check social info. Here level_id is
            // always included, even when it is null.
            var eventData = new CustomEventData()
            { 
                eventName = "pl.social.rate_app.presented",
                eventPayload = new Dictionary<string, object>()
                {
                    { "screen_id", screenId },
                    { "level_id", levelId }
                }
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialRateAppAcceptedEvent(string screenId)
        {
            var eventData = new CustomEventData() { eventName = "pl.social.rate_app.accepted",
                                                    eventPayload = new Dictionary<string, object>()
                                                    {
                                                        { "screen_id", screenId }
                                                    }
                                                  };
            SendCustomEvent(eventData);
        }

        public virtual void SendSocialRateAppDeclinedEvent(string screenId)
        {
            var eventData = new CustomEventData() { eventName = "pl.social.rate_app.declined",
                                                    eventPayload = new Dictionary<string, object>()
                                                    {
                                                        { "screen_id", screenId }
                                                    }
                                                  };
            SendCustomEvent(eventData);
        }

        /////////////////////////////////////////
        // IAnalyticsVirtualEconomyEvents
        /////////////////////////////////////////

        public virtual void SendVirtualItemSpecialOfferPresentedEvent(string offerId, string screenId, string levelId = null)
        {
            // The offer id is lowercased into the event name and kept raw as offer_id. levelId is
            // optional, as in the social events.
            var eventPayload = new Dictionary<string, object>()
            {
                { "offer_id", offerId },
                { "screen_id", screenId }
            };
            if (!string.IsNullOrEmpty(levelId))
                eventPayload.Add("level_id", levelId);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.virtual.special_offer.{0}.presented", offerId.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        /// <summary>
        /// Same payload as the presented event, with "accepted" as the final name segment.
        /// </summary>
        public virtual void SendVirtualItemSpecialOfferAcceptedEvent(string offerId, string screenId, string levelId = null)
        {
            var eventPayload = new Dictionary<string, object>()
            {
                { "offer_id", offerId },
                { "screen_id", screenId }
            };
            if (!string.IsNullOrEmpty(levelId))
                eventPayload.Add("level_id", levelId);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.virtual.special_offer.{0}.accepted", offerId.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        /// <summary>
        /// Same payload as the presented event, with "declined" as the final name segment.
        /// </summary>
        public virtual void SendVirtualItemSpecialOfferDeclinedEvent(string offerId, string screenId, string levelId = null)
        {
            var eventPayload = new Dictionary<string, object>()
            {
                { "offer_id", offerId },
                { "screen_id", screenId }
            };
            if (!string.IsNullOrEmpty(levelId))
                eventPayload.Add("level_id", levelId);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.virtual.special_offer.{0}.declined", offerId.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        /// <summary>
        /// Same shape as the virtual item offer, but under the "pl.iap" prefix.
        /// </summary>
        public virtual void SendIapSpecialOfferPresentedEvent(string offerId, string screenId, string levelId = null)
        {
            var eventPayload = new Dictionary<string, object>()
            {
                { "offer_id", offerId },
                { "screen_id", screenId }
            };
            if (!string.IsNullOrEmpty(levelId))
                eventPayload.Add("level_id", levelId);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.iap.special_offer.{0}.presented", offerId.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendIapSpecialOfferAcceptedEvent(string offerId, int timeRemainingInSeconds = -1)
        {
            var eventPayload = new Dictionary<string, object>()
            {
                { "offer_id", offerId }
            };
            // time_remaining is sent only when it is positive. The default -1, and also 0, leave
            // the key out.
            if (timeRemainingInSeconds > 0)
                eventPayload.Add("time_remaining", timeRemainingInSeconds);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.iap.special_offer.{0}.accepted", offerId.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        public virtual void SendIapSpecialOfferDeclinedEvent(string offerId, int timeRemainingInSeconds = -1)
        {
            var eventPayload = new Dictionary<string, object>()
            {
                { "offer_id", offerId }
            };
            // Same rule as the accepted event: only positive remaining seconds are reported.
            if (timeRemainingInSeconds > 0)
                eventPayload.Add("time_remaining", timeRemainingInSeconds);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.iap.special_offer.{0}.declined", offerId.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        /////////////////////////////////////////
        // IAnalyticsMarketingEvents
        /////////////////////////////////////////

        public virtual void StartMarketingAdEvent(string networkId, string adType, string publisherId = null)
        {
            // Starting a new ad replaces any pending one, so only the most recent start can be
            // completed.
            startViewAdTime = DateTime.Now;
            this.networkId = networkId;
            this.adType = adType;
            this.publisherId = publisherId;
        }

        public virtual void CompleteMarketingAdEvent(string networkId)
        {
            // Needs a prior StartMarketingAdEvent. The stored id is dereferenced here, and it is
            // null before any start and after each completion. The comparison is ordinal and
            // case-sensitive.
            if (this.networkId.Equals(networkId))
            {
                var eventPayload = new Dictionary<string, object>()
                {
                    { "network_id", this.networkId },
                    { "total_sec", Math.Ceiling(DateTime.Now.Subtract(startViewAdTime).TotalSeconds) },
                    { "type", adType }
                };
                if (!string.IsNullOrEmpty(publisherId))
                    eventPayload.Add("publisher_id", publisherId);

                var eventData = new CustomEventData()
                {
                    eventName = "pl.marketing.ad.presented",
                    eventPayload = eventPayload
                };
                SendCustomEvent(eventData);
            }

            // Cleared whether or not the ids matched, so a completion with a different network id
            // throws away the pending ad without sending an event.
            this.networkId = null;
            adType = null;
            publisherId = null;
        }

        public virtual void SendMarketingPushNotificationAcceptedEvent(string pushId, string pushText = null)
        {
            var eventPayload = new Dictionary<string, object>()
            {
                { "push_id", pushId }
            };
            // push_text is included only when it is non-empty. pushId must be non-null because it
            // is lowercased into the name.
            if (!string.IsNullOrEmpty(pushText))
                eventPayload.Add("push_text", pushText);

            var eventData = new CustomEventData()
            {
                eventName = string.Format("pl.marketing.push_notification.{0}.accepted", pushId.ToLower()),
                eventPayload = eventPayload
            };
            SendCustomEvent(eventData);
        }

        /////////////////////////////////////////
        // IAnalyticsTutorialEvent
        /////////////////////////////////////////

        public virtual void StartTutorialEvent(string tutorialId)
        {
            // A null or empty id is ignored. Otherwise the start event is sent, and this becomes
            // the only tutorial tracked, replacing any unfinished one.
            if (!string.IsNullOrEmpty(tutorialId))
            {
                this.tutorialId = tutorialId;
                startTutorialTime = DateTime.Now;
                var eventData = new CustomEventData()
                {
                    eventName = string.Format("pl.tutorial.{0}.start", tutorialId.ToLower()),
                    eventPayload = new Dictionary<string, object>()
                    {
                        { "tutorial_id", tutorialId }
                    }
                };
                SendCustomEvent(eventData);
            }
        }

        public virtual void CompleteTutorialEvent(string tutorialId, int gestureCount = -1)
        {
            // Only the tutorial currently tracked can complete. A mismatched id does nothing and
            // leaves the started tutorial pending, unlike the ad flow, which clears its state on
            // any completion.
            if (!string.IsNullOrEmpty(this.tutorialId) && this.tutorialId.Equals(tutorialId))
            {
                var eventPayload = new Dictionary<string, object>()
                {
                    { "tutorial_id", tutorialId },
                    { "total_sec", Math.Ceiling(DateTime.Now.Subtract(startTutorialTime).TotalSeconds) }
                };
                // A gesture count of 0 or below, including the default -1, leaves total_gestures
                // out.
                if (gestureCount > 0)
                    eventPayload.Add("total_gestures", gestureCount);

                var eventData = new CustomEventData()
                {
                    eventName = string.Format("pl.tutorial.{0}.complete", tutorialId.ToLower()),
                    eventPayload = eventPayload
                };
                SendCustomEvent(eventData);
                // Clearing the id means a second completion or skip for the same tutorial sends
                // nothing.
                this.tutorialId = null;
            }
        }

        public virtual void SkipTutorialEvent(string tutorialId, int gestureCount = -1)
        {
            // Same matching and timing as completion. It differs only in the "skip" name segment.
            if (!string.IsNullOrEmpty(this.tutorialId) && this.tutorialId.Equals(tutorialId))
            {
                var eventPayload = new Dictionary<string, object>()
                {
                    { "tutorial_id", tutorialId },
                    { "total_sec", Math.Ceiling(DateTime.Now.Subtract(startTutorialTime).TotalSeconds) }
                };
                if (gestureCount > 0)
                    eventPayload.Add("total_gestures", gestureCount);

                var eventData = new CustomEventData()
                {
                    eventName = string.Format("pl.tutorial.{0}.skip", tutorialId.ToLower()),
                    eventPayload = eventPayload
                };
                SendCustomEvent(eventData);
                this.tutorialId = null;
            }
        }

        /////////////////////////////////////////
        // IAnalyticsInteractionEvent
        /////////////////////////////////////////

        protected List<KeyValuePair<string, DateTime>> screenViewStack = new List<KeyValuePair<string, DateTime>>();
        /// <summary>
        /// New entries are inserted at the front, so List.Find returns the most recent start for a
        /// screen id. Starting the same screen twice therefore nests, and the first finish closes
        /// the later start.
        /// </summary>
        public virtual void StartScreenViewEvent(string screenId)
        {
            screenViewStack.Insert(0, new KeyValuePair<string, DateTime>(screenId, DateTime.Now));
        }

        public virtual void FinishScreenViewEvent(string screenId, int gestureCount = -1)
        {
            var viewData = screenViewStack.Find(x => x.Key == screenId);
            // Find returns the default pair when nothing matches. If the screen was never started,
            // or its start was already consumed, nothing is sent.
            if (!viewData.Equals(default(KeyValuePair<string, DateTime>)))
            {
                var eventPayload = new Dictionary<string, object>()
                {
                    { "screen_id", viewData.Key },
                    { "total_sec", Math.Ceiling(DateTime.Now.Subtract(viewData.Value).TotalSeconds) }
                };
                if (gestureCount > 0)
                    eventPayload.Add("total_gestures", gestureCount);

                var eventData = new CustomEventData()
                {
                    eventName = string.Format("pl.screen.{0}.viewed", screenId.ToLower()),
                    eventPayload = eventPayload
                };
                SendCustomEvent(eventData);
                // Removes the first entry equal in both key and timestamp, which is the same entry
                // that was just reported, so older starts of the same screen stay for later
                // finishes.
                screenViewStack.Remove(viewData);
            }
        }

        public virtual void SendItemClickedEvent(string itemId, string screenId)
        {
            // Not timed and not gated. itemId is lowercased into the name and must be non-null.
            var eventData = new CustomEventData()
            { 
                eventName = string.Format("pl.item.{0}.clicked", itemId.ToLower()),
                eventPayload = new Dictionary<string, object>()
                {
                    { "item_id", itemId },
                    { "screen_id", screenId }
                }
            };
            SendCustomEvent(eventData);
        }

        /// <summary>
        /// Popups are keyed by "popupId=screenId", so "shop" on "main" is stored as "shop=main".
        /// Each pair is tracked separately, and the newest start comes first, as with screens.
        /// </summary>
        protected List<KeyValuePair<string, DateTime>> popupViewStack = new List<KeyValuePair<string, DateTime>>();
        public virtual void StartPopupViewEvent(string popupId, string screenId)
        {
            popupViewStack.Insert(0, new KeyValuePair<string, DateTime>(string.Format("{0}={1}", popupId, screenId), DateTime.Now));
        }

        public virtual void FinishPopupViewEvent(string popupId, string screenId)
        {
            // The same composite key is rebuilt here, so the finish must give both the same popup
            // id and the same screen id as the start.
            var viewData = popupViewStack.Find(x => x.Key == string.Format("{0}={1}", popupId, screenId));
            if (!viewData.Equals(default(KeyValuePair<string, DateTime>)))
            {
                var eventPayload = new Dictionary<string, object>()
                {
                    { "popup_id", popupId },
                    { "screen_id", screenId },
                    { "total_sec", Math.Ceiling(DateTime.Now.Subtract(viewData.Value).TotalSeconds) }
                };

                var eventData = new CustomEventData()
                {
                    eventName = string.Format("pl.popup.{0}.viewed", popupId.ToLower()),
                    eventPayload = eventPayload
                };
                SendCustomEvent(eventData);
                // Only the entry just reported is removed. Other open popups keep their start
                // times.
                popupViewStack.Remove(viewData);
            }
        }

        /////////////////////////////////////////
        // IAnalyticsUserData
        /////////////////////////////////////////

        public virtual void SetUserDataIdentity(IAnalyticsIdentifierData identifierData)
        {
            // The key is "identifiers." followed by the identifier name, so a name of "email"
            // gives the key "identifiers.email".
            var userData = new UserData();
            userData.Add(string.Format("identifiers.{0}",
                                       identifierData.GetIdentifierName()),
                                       identifierData.GetIdentifierValue());
            UpdateUserData(userData);
        }

        public virtual void SetUserPropertiesData(IAnalyticsUserPropertesData userPropertiesData)
        {
            var userData = new UserData();
            // Each property key is prefixed with the provider and a dot, and all of them go out in
            // one UpdateUserData call. An empty property set still sends an empty UserData.
            var propertiesData = userPropertiesData.GetUserPropertiesData();
            foreach (var property in propertiesData)
            {
                userData.Add(string.Format("{0}.{1}",
                                           userPropertiesData.GetUserDataProvider(),
                                           property.Key),
                                           property.Value);
            }
            UpdateUserData(userData);
        }

        /// <summary>
        /// Matches any character that is not an ASCII letter, digit or underscore. Replace swaps
        /// each such character for "_".
        /// </summary>
        Regex validCharacters = new Regex("[^a-zA-Z0-9_]");
        public virtual void SetUserDataReferrerId(string publisherName, string campaignName)
        {
            // Nothing is sent unless both parts are non-empty. Each part is cleaned before the
            // parts are joined with a dot, so "Ad Net" and "Spring-1" become "Ad_Net.Spring_1".
            if (!string.IsNullOrEmpty(publisherName) && !string.IsNullOrEmpty(campaignName))
            {
                var userData = new UserData();
                userData.Add("referrer_id",
                             string.Format("{0}.{1}",
                                           validCharacters.Replace(publisherName, "_"),
                                           validCharacters.Replace(campaignName, "_")));
                UpdateUserData(userData);
            }
        }

        public virtual void SetUserDataReferrerIdOrganic()
        {
            var userData = new UserData();
            // A fixed referrer value for installs with no publisher or campaign, stored under the
            // same key as SetUserDataReferrerId.
            userData.Add("referrer_id", "Organic");
            UpdateUserData(userData);
        }

        /// <summary>
        /// The float default converts to a double 0, so calling this with no argument still sends
        /// referrer_cost = 0.
        /// </summary>
        public virtual void SetUserDataReferrerCost(double cost = 0.0f)
        {
            var userData = new UserData();
            userData.Add("referrer_cost", cost);
            UpdateUserData(userData);
        }

        public virtual void SetUserCurrentLevel(int level)
        {
            var userData = new UserData();
            userData.Add("level", level);
            UpdateUserData(userData);
        }

        public virtual void SetUserDataIxrarexGamesInstalled(string[] bundleId)
        {
            var userData = new UserData();
            // The ids are comma-joined into one string, so ["a.b", "c.d"] gives "a.b,c.d" and an
            // empty array gives "". The array must be non-null for string.Join.
            userData.Add("ixrarex.games_installed", string.Join(",", bundleId));
            UpdateUserData(userData);
        }

        /// <summary>
        /// Like the level, location and gender setters, this sends a single key in its own
        /// UpdateUserData call, with no validation of the value.
        /// </summary>
        public virtual void SetUserAge(int age)
        {
            var userData = new UserData();
            userData.Add("age", age);
            UpdateUserData(userData);
        }

        public virtual void SetUserLocation(string location)
        {
            var userData = new UserData();
            userData.Add("location", location);
            UpdateUserData(userData);
        }

        public virtual void SetUserGender(string gender)
        {
            var userData = new UserData();
            userData.Add("gender", gender);
            UpdateUserData(userData);
        }
    }
}

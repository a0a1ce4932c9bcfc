/*
 * Translates game events into calls on AnalyticsGenericEventHelper and logs each one. The
 * constructor registers the instance that GetInstance returns, sets up the helper with a DeltaDNA
 * plugin and the backend user id, and sets the referrer from stored AppsFlyer data. SceneID is the
 * shared state: most events are tagged with it, and setting it finishes the screen view for the
 * old value and starts one for the new. Facebook profile data arrives asynchronously:
 * SetSocialInfo sends the Graph request, and fbPropertiesResult fills in identity, gender, age and
 * the login event when the reply comes.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneRel.Analytics.Events.Impl;
using NorneRel.Analytics.Events.Api;
using JsonFx.Json;
using System;
using Soomla.Store;
using System.Globalization;

public class StandardEventWrapper
{
    /// <summary>
    /// Created in SetSocialInfo before the Graph request and read again in fbPropertiesResult, so
    /// the callback uses the id from the latest SetSocialInfo call.
    /// </summary>
    private FacebookIdentifierData identifierData;
    /// <summary>
    /// Set by every constructor call, so GetInstance returns the last wrapper created, or null
    /// before any exists.
    /// </summary>
    private static StandardEventWrapper instance;

    /// <summary>
    /// Invite count sent by SendInvite for an invite button: one friend, or 0 for "invite all",
    /// where the invite dialog picks the friends.
    /// </summary>
    public enum InviteAction
    {
        INVITE_ALLFRIENDS = 0,
        INVITE_ONEFRIEND = 1
    }

    public StandardEventWrapper()
    {
        instance = this;

        AnalyticsGenericEventHelper.GetInstance().Init(Main.GAME_PREFIX);
        AnalyticsGenericEventHelper.GetInstance().AddPlugin(new DeltaDNAPluginConverter());
        // The backend user id is read once, when the wrapper is built.
        AnalyticsGenericEventHelper.GetInstance().SetId(PPLSDK.BackendHandler.GetUserID());

        setAppFlyersData();
    }

    private const string SOCIAL_NETWORK_TYPE = "facebook";
    private const string TOTAL_SPENT_KEY = "TotalMoneySpent";

    /// <summary>
    /// Starts empty, so the first assignment to SceneID starts a view without finishing one.
    /// </summary>
    private string sceneID = string.Empty;
    public string SceneID 
    {
        get { return sceneID; }
        set { 
			// Assigning the same value again still finishes and restarts the view for it.
			if(sceneID!=string.Empty) FinishScreenView(sceneID);
			sceneID = value;
            StartScreenView(sceneID);
        }
    }

    void setAppFlyersData() {
    
        Debug.LogWarning("StandardEventWrapper:setAppFlyersData Start");

        string afData = PersistentStorage.GetString(AppsFlyerDataHelper.STRING_CONVERSION_DATA_KEY);
        // Missing data, or JSON that is not an object, leaves afDataObj null and leads to the
        // organic branch.
        Dictionary<string, object> afDataObj = string.IsNullOrEmpty(afData) ? null : JsonReader.Deserialize(afData) as Dictionary<string, object>;

        UserData userData = new UserData();
        // The referrer comes from media_source and campaign only when af_status is "Non-Organic"
        // and both keys are present. The first copy stored by AppsFlyerPlugin has af_status
        // "Organic", so it takes the organic branch unless SetAppsflyerData later stores a
        // non-organic payload.
        if (afDataObj != null
            && afDataObj.ContainsKey(AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_AF_STATUS)
            && afDataObj[AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_AF_STATUS].Equals("Non-Organic")
            && afDataObj.ContainsKey(AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_CAMPAIGN)
            && afDataObj.ContainsKey(AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_MEDIA_SOURCE))
        {
            Debug.LogWarning("StandardEventWrapper:setAppFlyersData media_source: " + afDataObj[AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_MEDIA_SOURCE]);
            Debug.LogWarning("StandardEventWrapper:setAppFlyersData campaign: " + afDataObj[AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_CAMPAIGN]);

            AnalyticsGenericEventHelper.GetInstance().UserData.SetUserDataReferrerId(afDataObj[AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_MEDIA_SOURCE].ToString(), afDataObj[AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_CAMPAIGN].ToString());
        }
        else {
            Debug.LogWarning("StandardEventWrapper:setAppFlyersData SetUserDataReferrerIdOrganic");
            AnalyticsGenericEventHelper.GetInstance().UserData.SetUserDataReferrerIdOrganic();
        }
       
    }


    public void SetSocialInfo()
    {
        identifierData = new FacebookIdentifierData(PPLSDK.SocialUserId);
        // The reply is handled later in fbPropertiesResult; the social info below is sent without
        // waiting for it.
        Facebook.Unity.FB.API(FacebookUserProperties.GetAPIUserPropertyQuery(), Facebook.Unity.HttpMethod.GET, fbPropertiesResult);

        AnalyticsGenericEventHelper.GetInstance().Social.SetSocialInfo(identifierData);
        Debug.LogWarning("StandardEventWrapper:SetSocialInfo");
    }

    private void fbPropertiesResult(Facebook.Unity.IGraphResult result)
    {
        // On a Graph error nothing is set and no login event is sent; only the final log line
        // runs.
        if (result.Error == null)
        {
            FacebookUserProperties userProperties = new FacebookUserProperties(result.RawResult);
            AnalyticsGenericEventHelper.GetInstance().UserData.SetUserPropertiesData(userProperties);

            foreach (var pair in userProperties.GetUserPropertiesData())
            {
                Debug.LogWarning("StandardEventWrapper:fbPropertiesResult Key[" + pair.Key + "] : " + pair.Value);
            }

            // If the profile has no "birthday" key or the date is not in yyyy-MM-dd form, the age
            // is not set; the identity, gender and login event below are still sent.
            var props = userProperties.GetUserPropertiesData();
            DateTime dt = DateTime.MinValue;
            bool hasBirthday = props.ContainsKey("birthday") && props["birthday"] != null
                && DateTime.TryParseExact(props["birthday"].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            Debug.LogWarning("StandardEventWrapper:fbPropertiesResult Birth Date (d/m/y) :" + dt.ToString("dd/MM//yyyy"));
            Debug.LogWarning("StandardEventWrapper:fbPropertiesResult Current Year :" + System.DateTime.Now.Year);

            // Age is counted in whole years of 365.25 days, rounded down. Example: 3652.5 days
            // gives 10, and 3652 days gives 9. Without a birthday, dt stays DateTime.MinValue and
            // the age is computed but not used.
            System.TimeSpan diff = System.DateTime.Now.Subtract(dt);
            var days = System.Math.Floor(diff.TotalDays / 365.25);
            Debug.LogWarning("StandardEventWrapper:fbPropertiesResult Age :" + days);

            AnalyticsGenericEventHelper.GetInstance().UserData.SetUserDataIdentity(identifierData);
            AnalyticsGenericEventHelper.GetInstance().UserData.SetUserGender(userProperties.GetGender());
            if (hasBirthday) AnalyticsGenericEventHelper.GetInstance().UserData.SetUserAge((int)days);
            // The social login event is sent here, so LoginEvent produces one only after a
            // successful profile fetch.
            AnalyticsGenericEventHelper.GetInstance().Social.SendSocialLoginEvent(SceneID);

            Debug.LogWarning("StandardEventWrapper:fbPropertiesResult Get FB Profile");
        }
        Debug.LogWarning("StandardEventWrapper:fbPropertiesResult");
    }

    public static StandardEventWrapper GetInstance() {
        return instance;
    }

    public void SetFurthestLevel() {
        Debug.LogWarning("StandardEventWrapper:SetFurthestLevel : " + SceneID);

        // Reports the last unlocked node id as the current level; SceneID is only logged.
        AnalyticsGenericEventHelper.GetInstance().UserData.SetUserCurrentLevel(UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
    }

    public void LoginEvent()
    {
        SetSocialInfo();
        Debug.LogWarning("StandardEventWrapper:LoginEvent : " + SceneID);
    }

    public void LogoutEvent()
    {
        // Logout sends its event at once, unlike login, which waits for the Graph reply.
        AnalyticsGenericEventHelper.GetInstance().Social.SendSocialLogoutEvent(SceneID);
        Debug.LogWarning("StandardEventWrapper:LogoutEvent : " + SceneID);
    }

    public void FacebookShare(string story)
    {
        AnalyticsGenericEventHelper.GetInstance().Social.SendSocialShareEvent(SceneID, story);
        Debug.LogWarning("StandardEventWrapper:FacebookShare : " + SceneID + " Story : " + story);
    }

    public void SendInvite(int friendInviteCount, string levelID)
    {
        // An empty levelID is sent as null; any other value, including null, is passed on as
        // given.
        if (levelID == string.Empty) AnalyticsGenericEventHelper.GetInstance().Social.SendSocialInviteSentEvent(SceneID, friendInviteCount, null);
        else AnalyticsGenericEventHelper.GetInstance().Social.SendSocialInviteSentEvent(SceneID, friendInviteCount, levelID);
        Debug.LogWarning("StandardEventWrapper:friendInviteCount : " + SceneID + " LevelID : " + levelID);
    }

    public void SendMessage(String[] messageIdList, string type)
    {
        Debug.LogWarning("StandardEventWrapper:SendMessage SceneID: " + SceneID + " MessageIdList Count: "+ messageIdList.Length);

        // Sends one message-sent event per id, each with a count of 1 and the social user id
        // rather than SceneID; a null array throws at Length above.
        foreach (var messageId in messageIdList) { 
            AnalyticsGenericEventHelper.GetInstance().Social.SendSocialMessageSentEvent(PPLSDK.SocialUserId, messageId, 1, type, null);
        }
    }

    public void AcceptMessages(String[] messageIdList, string type)
    {
        Debug.LogWarning("StandardEventWrapper:AcceptMessages SceneID: " + SceneID + " MessageIdList Count: "+ messageIdList.Length);

        // Sends one accepted event per id, so an empty array sends nothing.
        foreach (var messageId in messageIdList) {
            AnalyticsGenericEventHelper.GetInstance().Social.SendSocialMessageAcceptedEvent(PPLSDK.SocialUserId, messageId, type);
        }
    }

    public void RateAppPresent(string levelID)
    {
        // levelID is forwarded as given; unlike in SendInvite, an empty one is not turned into
        // null.
        AnalyticsGenericEventHelper.GetInstance().Social.SendSocialRateAppPresentedEvent(SceneID, levelID);
        Debug.LogWarning("StandardEventWrapper:RateAppPresnet : " + SceneID + " LevelID : " + levelID);
    }

    public void RateUsAccept()
    {
        AnalyticsGenericEventHelper.GetInstance().Social.SendSocialRateAppAcceptedEvent(SceneID);
        Debug.LogWarning("StandardEventWrapper:RateUsAccept : " + SceneID);
    }

    public void RateUsDecline()
    {
        AnalyticsGenericEventHelper.GetInstance().Social.SendSocialRateAppDeclinedEvent(SceneID);
        Debug.LogWarning("StandardEventWrapper:RateUsDecline : " + SceneID);
    }

    public void TutorialStart(string tutorialID)
    {
        AnalyticsGenericEventHelper.GetInstance().Tutorial.StartTutorialEvent(tutorialID);
        Debug.LogWarning("StandardEventWrapper:TutorialStart : " + SceneID + " TutorialID : " + tutorialID);
    }

    public void TutorialComplete(string tutorialID)
    {
        AnalyticsGenericEventHelper.GetInstance().Tutorial.CompleteTutorialEvent(tutorialID, -1);
        Debug.LogWarning("StandardEventWrapper:TutorialComplete : " + SceneID + " TutorialID : " + tutorialID);
    }

    public void TutorialSkip(string tutorialID)
    {
        AnalyticsGenericEventHelper.GetInstance().Tutorial.SkipTutorialEvent(tutorialID, -1);
        Debug.LogWarning("StandardEventWrapper:TutorialSkip : " + SceneID + " TutorialID : " + tutorialID);
    }

    public void SpecialOfferPresent(string offerId)
    {
        AnalyticsGenericEventHelper.GetInstance().VirtualEconomy.SendIapSpecialOfferPresentedEvent(offerId, SceneID, null);
        Debug.LogWarning("StandardEventWrapper:SpecialOfferPresent : " + SceneID + " OfferID : " + offerId);
    }

    public void SpecialOfferAccept(string offerId, int timeRemain)
    {
        // The offer id and remaining time are passed through unchanged; SceneID is only logged.
        AnalyticsGenericEventHelper.GetInstance().VirtualEconomy.SendIapSpecialOfferAcceptedEvent(offerId, timeRemain);
        Debug.LogWarning("StandardEventWrapper:SpecialOfferAccept : " + SceneID + " Time Remain : " + timeRemain);
    }

    public void SpecialOfferDecline(string offerId, int timeRemain)
    {
        AnalyticsGenericEventHelper.GetInstance().VirtualEconomy.SendIapSpecialOfferDeclinedEvent(offerId, timeRemain);
        Debug.LogWarning("StandardEventWrapper:SpecialOfferDecline : " + SceneID + " Time Remain : " + timeRemain);
    }

    public void SpeciaVirtuallOfferPresent(string offerId)
    {
        // Virtual-item offers carry SceneID on present, accept and decline, while the IAP accept
        // and decline above carry the remaining time instead.
        AnalyticsGenericEventHelper.GetInstance().VirtualEconomy.SendVirtualItemSpecialOfferPresentedEvent(offerId, SceneID, null);
        Debug.LogWarning("StandardEventWrapper:SpeciaVirtuallOfferPresent : " + SceneID + " OfferID : " + offerId);
    }

    public void SpecialVirtualOfferAccept(string offerId)
    {
        AnalyticsGenericEventHelper.GetInstance().VirtualEconomy.SendVirtualItemSpecialOfferAcceptedEvent(offerId, SceneID, null);
        Debug.LogWarning("StandardEventWrapper:SpecialVirtualOfferAccept : " + SceneID + " OfferID : " + offerId);
    }

    public void SpecialVirtualOfferDecline(string offerId)
    {
        AnalyticsGenericEventHelper.GetInstance().VirtualEconomy.SendVirtualItemSpecialOfferDeclinedEvent(offerId, SceneID, null);
        Debug.LogWarning("StandardEventWrapper:SpecialVirtualOfferDecline : " + SceneID + " OfferID : " + offerId);
    }

    public void MarketingStaticAdsPresentStart(string networkID)
    {
        // Static and video ads share one start event and differ only in the type string: "graphic"
        // here and "video" below.
        AnalyticsGenericEventHelper.GetInstance().Marketing.StartMarketingAdEvent(networkID, "graphic", null);
        Debug.LogWarning("StandardEventWrapper:MarketingStaticAdsPresentStart : " + SceneID + " NetworkID : " + networkID);
    }

    public void MarketingVideoAdsPresentStart(string networkID)
    {
        AnalyticsGenericEventHelper.GetInstance().Marketing.StartMarketingAdEvent(networkID, "video", null);
        Debug.LogWarning("StandardEventWrapper:MarketingVideoAdsPresentStart : " + SceneID + " NetworkID : " + networkID);
    }

    public void MarketingAdsPresentComplete(string networkID)
    {
        // One completion event serves both ad types.
        AnalyticsGenericEventHelper.GetInstance().Marketing.CompleteMarketingAdEvent(networkID);
        Debug.LogWarning("StandardEventWrapper:MarketingAdsPresentComplete : " + SceneID + " NetworkID : " + networkID);
    }

    public void StartScreenView(string screenID)
    {
        // Both view methods report the value held in sceneID. The setter calls them around its
        // assignment, so FinishScreenView sees the old id and StartScreenView sees the new one.
        AnalyticsGenericEventHelper.GetInstance().Interaction.StartScreenViewEvent(sceneID);
        Debug.LogWarning("StandardEventWrapper:StartScreenView : " + SceneID);
    }

    public void FinishScreenView(string screenID)
    {
        AnalyticsGenericEventHelper.GetInstance().Interaction.FinishScreenViewEvent(sceneID, -1);
        Debug.LogWarning("StandardEventWrapper:FinishScreenView : " + SceneID);
    }

    public void PurchaseGold(int amount, string productId, string currencyType, double currencyPrice, Dictionary<string, string> extraData)
    {
        // Values are copied into an object dictionary because the event data takes object values;
        // a null extraData throws in this loop.
        Dictionary<string, object> extraObjData = new Dictionary<string, object>();
        foreach (KeyValuePair<string, string> pair in extraData)
        {
            extraObjData.Add(pair.Key, pair.Value);
        }
        IAnalyticsPaymentEvent paymentEvent = AnalyticsGenericEventHelper.GetInstance().Payment;

        PurchaseEventData data = new PurchaseEventData();
        // The store type is fixed to GOOGLE and the reward type to "Gold" for every purchase
        // reported here.
        data.storeType = PurchaseEventData.StoreType.GOOGLE;
        data.productId = productId;
        data.localCurrencyType = currencyType;
        data.localCurrencyPrice = currencyPrice;
        data.rewardType = "Gold";
        data.rewardAmount = amount;
        data.extraData = extraObjData;

        paymentEvent.IapEvent(data);
    }

    public void TrackPurchase(string item, int amount)
    {
    }

    public void LevelWeeklyEventStart(string levelName, int prevHighScore)
    {
        // Nothing is sent unless isUserInWeeklyEvent confirms that the user is in an active event.
        if (!isUserInWeeklyEvent())
        {
            return;
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("object1", 1);
        dict.Add("object2", 2.01f);
        dict.Add("object3", 3.1);
        string eventName = "jc.weekly." + levelName + ".level.{0}.start";

        CustomEventData customEventData = new CustomEventData();
        customEventData.eventName = eventName;
        customEventData.eventPayload = dict;
        // The event goes through the helper's generic custom-event path rather than a typed event
        // method.
        AnalyticsGenericEventHelper.GetInstance().SendCustomEvent(customEventData);
    }

    private bool isUserInWeeklyEvent()
    {
        // A missing WeekendEventManager counts as not being in the event, so the property is never
        // read on null.
        if (WeekendEventManager.GetInstance() == null || !WeekendEventManager.GetInstance().IsUserInEvent)
        {
            return false;
        }
        
        return true;
    }

}

/*
 * Turns game and app happenings into named analytics events and sends them through the
 * AnalyticsCenter singleton. Each event method starts from getDefaultParameters, which packs the
 * social user id, install date, furthest unlocked level and device id into one JSON string under a
 * single key, then adds its own entries. Persisted keys mark one-time milestones so that the
 * "First" variants fire once per install. PlayLevel must run before the level-end, heart-out and
 * board-action methods, because they read the level number and type it stores. A timed event is
 * opened by one method and closed by its partner, which must build the same event name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JsonFx.Json;
using UnityEngine;

public class Analytics
{
    /// <summary>
    /// Level number from the latest PlayLevel call, 0 until then; HeartOut, LevelSuccess,
    /// LevelFailed and GameBoardAction report it.
    /// </summary>
    protected int _lastLevelStarted;

    /// <summary>
    /// Level type from the latest PlayLevel call, null until then; it is written into the level
    /// success and failure events.
    /// </summary>
    protected string _lastLevelType;

    public Analytics()
    {
    }

    /// <summary>
    /// Falls back to level 1 when no progress controller exists yet; the id is zero-padded to at
    /// least three digits, so 7 becomes "007" while 1234 stays "1234".
    /// </summary>
    protected static string getFurthestLevel()
    {
        if (UserProgressHandler.GetInstance().Controller == null)
        {
            return 1.ToString("D3");
        }
        return UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false).ToString("D3");
    }

    protected static string getDeviceModel()
    {
        return SystemInfo.deviceModel;
    }

    public static string getInstallDate()
    {
        // The install date is read from storage first, so after the first call every later call
        // returns that same stored date.
        var installDate = PersistentStorage.GetString("InstallDate");
        if (string.IsNullOrEmpty(installDate))
        {
            // When nothing is stored, today's UTC date is formatted as year/month/day and
            // persisted without overwriting a value that already exists.
            installDate = DateTime.UtcNow.ToString("yyyy/MM/dd");
            PersistentStorage.SetStringIfNotExist("InstallDate", installDate);
        }

        return installDate;
    }

    protected static string getFacebookID()
    {
        // Returns an empty string when not logged in, so the default parameters always carry this
        // key.
        return !PPLSDK.IsLoggedIn ? string.Empty : PPLSDK.SocialUserId;
    }

    protected static string getDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    public static Dictionary<string, string> getDefaultParamForJson()
    {
        var temp = new Dictionary<string, string>
        {
            {"FacebookID", getFacebookID()},
            {"InstallDate", getInstallDate()},
            {"FurthestLevel", getFurthestLevel()},
            {"UnityDeviceId", getDeviceId()}
        };
        return temp;
    }

    protected Dictionary<string, string> getDefaultParameters()
    {
        // Serializes the default values with JsonWriter into a single "FenroLin" entry; a new
        // dictionary is returned on each call, so event methods can add and remove keys freely.
        var toReturn = getDefaultParamForJson();
        var dataString = JsonWriter.Serialize(toReturn);
        return new Dictionary<string, string> {{"FenroLin", dataString}};
    }

    /// <summary>
    /// Logs the generic play event and a per-level variant such as "901_PlayLevel_007", then the
    /// retry and first-play events when they apply. One parameter map is reused and edited between
    /// the logs.
    /// </summary>
    public void PlayLevel(int levelnumber, string levelType, int goal, bool retrying = false, ScreenType fromscreen = ScreenType.MapScreen)
    {
        // The first-time flag comes from writing a per-level key that stays set, so a level counts
        // as first played once per install.
        var isFirstTime = PersistentStorage.SetStringIfNotExist("001_PlayLevel" + levelnumber, string.Empty);
        var parameters = getDefaultParameters();
        parameters.Add("LevelNumber", padZeroes(levelnumber));
        parameters.Add("IsFirstTime", isFirstTime.ToString());

        AnalyticsCenter.getInstance().logEventWithParameters("001_PlayLevel", parameters);
        AnalyticsCenter.getInstance().logEventWithParameters("901_PlayLevel_" + padZeroes(levelnumber), parameters, false, true);

        if (retrying)
        {
            parameters.Remove("IsFirstTime");
            // Any fromscreen other than MapScreen is reported as LevelEndScreen.
            parameters.Add("FromScreen", fromscreen == ScreenType.MapScreen ? "MapScreen" : "LevelEndScreen");
            AnalyticsCenter.getInstance().logEventWithParameters("002_RetryLevel", parameters);
            AnalyticsCenter.getInstance().logEventWithParameters("902_RetryLevel_" + padZeroes(levelnumber), parameters, false, true);
        }
        if (isFirstTime)
        {
            // Remove also succeeds when the retry branch has already taken the key out.
            parameters.Remove("IsFirstTime");
            AnalyticsCenter.getInstance().logEventWithParameters("104_LevelPlayFirst", parameters);
        }

        //used for level end screens:
        _lastLevelStarted = levelnumber;
        _lastLevelType = levelType;
    }

    public void VisitLink(ScreenType fromScreen)
    {
        var parameters = getDefaultParameters();
        // FromScreen is added only for the settings and coming-soon screens; any other screen logs
        // the event with the default parameters alone.
        if (fromScreen == ScreenType.SettingsScreen)
        {
            parameters.Add("FromScreen", "SettingsScreen");
        }
        else if (fromScreen == ScreenType.ComingSoonScreen)
        {
            parameters.Add("FromScreen", "ComingSoonScreen");
        }
        AnalyticsCenter.getInstance().logEventWithParameters("003_VisitFacebook", parameters);
    }

    public void HeartOut()
    {
        var parameters = getDefaultParameters();
        parameters.Add("LevelNumber", padZeroes(_lastLevelStarted));

        // The first heart-out event fires once per install, and the helper notification runs
        // before the general heart-out event is logged.
        var isFirstTime = PersistentStorage.SetStringIfNotExist("HeartOut", string.Empty);
        if (isFirstTime)
        {
            AnalyticsCenter.getInstance().logEventWithParameters("004_HeartOutFirst", parameters);
        }

        AnalyticsHelper.getInstance().OutOfHearts();

        AnalyticsCenter.getInstance().logEventWithParameters("005_HeartOut", parameters);
    }

    /// <summary>
    /// Logs the daily-active event at most once per UTC day by comparing today with the stored
    /// last-session date; a stored date of today or later leaves isNewDay false.
    /// </summary>
    public void OpenApp()
    {
        var isNewDay = true;
        var dateNow = DateTime.UtcNow.Date;
        //check if the analytics system has already launched once this day
        var lastSessionDateTemp = PersistentStorage.GetString("Analytics_LastSessionDate");
        try
        {
            // A stored value that cannot be parsed throws FormatException; the catch stores
            // today's date, isNewDay stays true, and so the event is logged and today is written
            // again below.
            var lastSessionDate = DateTime.Parse(lastSessionDateTemp);
            if (dateNow.CompareTo(lastSessionDate.Date) <= 0)
            {
                isNewDay = false;
            }
        }
        catch (FormatException)
        {
            lastSessionDateTemp = dateNow.ToString();
            PersistentStorage.SetString("Analytics_LastSessionDate", lastSessionDateTemp);
        }

        if (isNewDay)
        {
            AnalyticsCenter.getInstance().logEventWithParameters("006_DailyActive", getDefaultParameters());
            PersistentStorage.SetString("Analytics_LastSessionDate", dateNow.ToString());
        }
    }

    /// <summary>
    /// Opens the timed start-up events that FirstAction closes; the first-ever variant is opened
    /// only while the FirstInteract key is absent.
    /// </summary>
    public void OpenAppFresh()
    {
        if (!PersistentStorage.Exists("FirstInteract"))
        {
            AnalyticsCenter.getInstance().logEventWithParameters("007_InitTimeToInteractFirst", getDefaultParameters(), true);
        }
        AnalyticsCenter.getInstance().logEventWithParameters("008_InitTimeToInteract", getDefaultParameters(), true);
    }

    public void FirstAction()
    {
        // Writing FirstInteract here stops OpenAppFresh from opening the first-ever timer on later
        // launches, and the result of the write decides whether that timer is closed.
        if (PersistentStorage.SetStringIfNotExist("FirstInteract", string.Empty))
        {
            AnalyticsCenter.getInstance().endTimedEvent("007_InitTimeToInteractFirst", getDefaultParameters());
        }
        AnalyticsCenter.getInstance().endTimedEvent("008_InitTimeToInteract", getDefaultParameters());
    }

    /// <summary>
    /// removes the numbers that alter from hashes and removes the parameters of the url post '?'
    /// It then appends the method
    /// </summary>
    /// <param name="CallID">url</param>
    /// <param name="method">I.E., GET, POST, PUT, etc</param>
    /// <returns></returns>
    protected string extractURLForEventNaming(string CallID, string method)
    {
        // Numeric path segments are emptied: "/users/123/items/45?x=1" becomes
        // "/users//items/45?x=1" after the first pass and "/users//items/?x=1" after the second,
        // then the query is cut and "_GET" appended, giving "/users//items/_GET".
        var returnVal = Regex.Replace(Regex.Replace(CallID, @"/\d+/", @"//"), @"/\d+", @"/");
        var trimIdx = returnVal.IndexOf('?');
        if( trimIdx != -1 )
        {
            returnVal = returnVal.Remove( trimIdx );
        }
        returnVal = returnVal + "_" + method;
        return returnVal;
    }

    public void StartBackendAPICall(string CallID, string method = "GET")
    {
        // EndBackendAPICall reduces the URL and method in the same way, so the timed event opened
        // here can be closed only with matching arguments.
        var reducedCallID = extractURLForEventNaming(CallID, method);
        var defaultparams = getDefaultParameters();
        AnalyticsCenter.getInstance().logEventWithParameters("020_ServerAPICall_" + reducedCallID, defaultparams, true);
    }

    public void EndBackendAPICall(string CallID, string method = "GET")
    {
        var reducedCallID = extractURLForEventNaming(CallID, method);
        var defaultparams = getDefaultParameters();
        AnalyticsCenter.getInstance().endTimedEvent("020_ServerAPICall_" + reducedCallID, defaultparams);
    }

    public void Start3rdPartyCall(string CallID)
    {
        // The raw CallID goes into the event name, so the start and end calls must pass identical
        // ids.
        AnalyticsCenter.getInstance().logEventWithParameters("021_ThirdPartyAPICall_" + CallID, getDefaultParameters(), true);
    }

    public void End3rdPartyCall(string CallID)
    {
        AnalyticsCenter.getInstance().endTimedEvent("021_ThirdPartyAPICall_" + CallID, getDefaultParameters());
    }

    /// <summary>
    /// Logs a combined played event with Result, then replaces Result with level details for the
    /// success event. PlayCount is added only on the first success of the level, and because the
    /// map is shared the per-level "903_" event then carries it too.
    /// </summary>
    public void LevelSuccess(int score, int movesUsed, string moveConstraint, int playCount = 0)
    {
        var parameters = getDefaultParameters();
        parameters.Add("LevelNumber", padZeroes(_lastLevelStarted));
        parameters.Add("Result", "Success");
        AnalyticsCenter.getInstance().logEventWithParameters("103_LevelPlayed", parameters);
        parameters.Remove("Result");
        parameters.Add("LevelType", _lastLevelType);
        parameters.Add("Score", score.ToString());
        parameters.Add("MovesUsed", movesUsed.ToString());
        parameters.Add("MoveConstraint", moveConstraint);
        AnalyticsCenter.getInstance().logEventWithParameters("101_LevelSuccess", parameters);

        var isFirstTime = PersistentStorage.SetStringIfNotExist("LevelSuccessFirst_" + padZeroes(_lastLevelStarted), string.Empty);
        if (isFirstTime)
        {
            parameters.Add("PlayCount", playCount.ToString());
            AnalyticsCenter.getInstance().logEventWithParameters("105_LevelSuccessFirst", parameters);
        }
        AnalyticsCenter.getInstance().logEventWithParameters("903_LevelSuccess_" + padZeroes(_lastLevelStarted), parameters, false, true);
    }

    /// <summary>
    /// Mirrors LevelSuccess with a Failure result and PercentComplete in place of the move fields,
    /// and it has no first-time event; percentComplete is taken as a fraction and scaled by 100.
    /// </summary>
    public void LevelFailed(int score, float percentComplete)
    {
        var parameters = getDefaultParameters();
        parameters.Add("LevelNumber", padZeroes(_lastLevelStarted));
        parameters.Add("Result", "Failure");
        AnalyticsCenter.getInstance().logEventWithParameters("103_LevelPlayed", parameters);
        parameters.Remove("Result");
        parameters.Add("LevelType", _lastLevelType);
        parameters.Add("Score", score.ToString());
        parameters.Add("PercentComplete", (percentComplete*100).ToString());
        AnalyticsCenter.getInstance().logEventWithParameters("102_LevelFailed", parameters);

        AnalyticsCenter.getInstance().logEventWithParameters("904_LevelFailed_" + padZeroes(_lastLevelStarted), parameters, false, true);
    }

    public void ViewScreen(ScreenType type, ScreenType fromScreen)
    {
        // Only five screen types log anything, and only the gold shop view records where it was
        // opened from, by enum name.
        var parameters = getDefaultParameters();
        if (type == ScreenType.PermaShopScreen)
        {
            AnalyticsCenter.getInstance().logEventWithParameters("201_ViewPermaShop", parameters);
        }
        else if (type == ScreenType.GoldScreen)
        {
            parameters.Add("FromScreen", fromScreen.ToString());
            AnalyticsCenter.getInstance().logEventWithParameters("202_ViewGoldShop", parameters);
        }
        else if (type == ScreenType.CreditsScreen)
        {
            AnalyticsCenter.getInstance().logEventWithParameters("401_ViewCredits", parameters);
        }
        else if (type == ScreenType.EULAScreen)
        {
            AnalyticsCenter.getInstance().logEventWithParameters("402_ViewEULA", parameters);
        }
        else if (type == ScreenType.SupportScreen)
        {
            AnalyticsCenter.getInstance().logEventWithParameters("403_ViewSupport", parameters);
        }
    }

    public void GetGold(int goldamount, ScreenType fromScreen)
    {
        var parameters = getDefaultParameters();
        // goldamount serves both as the product id and as the suffix of the per-pack event name,
        // for example "208_GetGold_Pack_500".
        parameters.Add("ProductID", goldamount.ToString());
        parameters.Add("FromScreen", fromScreen.ToString());
        AnalyticsCenter.getInstance().logEventWithParameters("203_GetGold", parameters);
        AnalyticsCenter.getInstance().logEventWithParameters("208_GetGold_Pack_" + goldamount, parameters);

        // The first gold purchase is flagged once per install through a persisted key.
        var isFirstTime = PersistentStorage.SetStringIfNotExist("FirstGoldPurchaseDone", string.Empty);
        if (isFirstTime)
        {
            AnalyticsCenter.getInstance().logEventWithParameters("206_GetGoldFirst", parameters);
        }
    }

    public void GameBoardAction(string type)
    {
        var parameters = getDefaultParameters();
        // Tags the action with the level stored by the last PlayLevel call.
        parameters.Add("LevelNumber", padZeroes(_lastLevelStarted));
        parameters.Add("ActionID", type);
        AnalyticsCenter.getInstance().logEventWithParameters("120_GameBoardAction", parameters);
    }

    public void SelectItem(string itemName)
    {
        var parameters = getDefaultParameters();
        parameters.Add("ItemID", itemName);
        AnalyticsCenter.getInstance().logEventWithParameters("255_SelectItem", parameters);
    }
    public void SelectGold(int goldamount)
    {
        var parameters = getDefaultParameters();
        parameters.Add("ProductID", goldamount.ToString());
        // The per-pack event name uses the amount unpadded.
        AnalyticsCenter.getInstance().logEventWithParameters("207_SelectGold_Pack_" + goldamount, parameters);
    }
    public void GetItem(string itemName)
    {
        var parameters = getDefaultParameters();
        parameters.Add("ItemID", itemName);
        AnalyticsCenter.getInstance().logEventWithParameters("256_GetItem", parameters);
    }

    public void ViewMessage()
    {
        AnalyticsCenter.getInstance().logEventWithParameters("301_ViewMessages", getDefaultParameters());
    }

    public void AcceptMessage(bool allOfThem)
    {
        if (allOfThem)
        {
            AnalyticsCenter.getInstance().logEventWithParameters("302_AcceptMessageAll", getDefaultParameters());
        }
        else
        {
            AnalyticsCenter.getInstance().logEventWithParameters("303_AcceptMessageSome", getDefaultParameters());
        }
    }

    public void FBLogin()
    {
        // The first-login event is opened only while its key is absent, and both events pass true
        // in the third argument.
        if (!PersistentStorage.Exists("FBFirstTimeEver"))
        {
            AnalyticsCenter.getInstance().logEventWithParameters("307_FBLoginFirst", getDefaultParameters(), true);
        }
        AnalyticsCenter.getInstance().logEventWithParameters("308_FBLogin", getDefaultParameters(), true);
    }

    public void FBLogout()
    {
        AnalyticsCenter.getInstance().logEventWithParameters("309_FBLogout", getDefaultParameters(), true);
    }

    public void ViralAction(ViralActionType type)
    {
        // Strips the "Action_" prefix from the enum name, so Action_304_RequestHeart is logged as
        // "304_RequestHeart".
        var actiontypeStr = type.ToString().Replace("Action_", string.Empty);
        AnalyticsCenter.getInstance().logEventWithParameters(actiontypeStr, getDefaultParameters());
    }

    public void FirstFlurryInited()
    {
        // Fires once per install, guarded by a persisted key with the same name as the event.
        if (PersistentStorage.SetStringIfNotExist("PT_FirstFlurryInited", string.Empty))
        {
            AnalyticsCenter.getInstance().logEvent("PT_FirstFlurryInited", false);
        }
    }

    public void FirstFlurryInitedWithParams(Dictionary<string, string> customDefaultParams = null)
    {
        // Parameters passed in by the caller replace the defaults; the event still fires only once
        // per install.
        Dictionary<string, string> parameters = customDefaultParams != null ? customDefaultParams : getDefaultParameters();
        if (PersistentStorage.SetStringIfNotExist("PT_FirstFlurryInitedWithParams", string.Empty))
        {
            AnalyticsCenter.getInstance().logEventWithParameters("PT_FirstFlurryInitedWithParams", parameters);
        }
    }

    public void FirstPLAInited()
    {
        // Once-per-install guard, keyed by the event name.
        if (PersistentStorage.SetStringIfNotExist("PT_FirstPLAInited", string.Empty))
        {
            AnalyticsCenter.getInstance().logEvent("PT_FirstPLAInited", false);
        }
    }

    public void FirstPLAInitedWithParams(Dictionary<string, string> customDefaultParams = null)
    {
        // Parameters passed in by the caller replace the defaults; the once-per-install guard
        // still applies.
        Dictionary<string, string> parameters = customDefaultParams != null ? customDefaultParams : getDefaultParameters();
        if (PersistentStorage.SetStringIfNotExist("PT_FirstPLAInitedWithParams", string.Empty))
        {
            AnalyticsCenter.getInstance().logEventWithParameters("PT_FirstPLAInitedWithParams", parameters);
        }
    }

    public void Level1StartFromMain()
    {
        // Logs on every call, with no once-per-install guard.
        AnalyticsCenter.getInstance().logEvent("PT_Level1StartFromMain", false);
    }

    public void Level1StartFromMainWithParams(Dictionary<string, string> customDefaultParams = null)
    {
        Dictionary<string, string> parameters = customDefaultParams != null ? customDefaultParams : getDefaultParameters();
        AnalyticsCenter.getInstance().logEventWithParameters("PT_Level1StartFromMainWithParams", parameters);
    }
    
    protected string padZeroes(int value)
    {
        // The same three-digit padding as getFurthestLevel; it is used for level numbers in keys
        // and event names.
        return value.ToString("D3");
    }

    /// <summary>
    /// Some events log these members through ToString, so renaming a member changes the logged
    /// value.
    /// </summary>
    public enum ScreenType
    {
        GoldScreen,
        CreditsScreen,
        EULAScreen,
        SupportScreen,
        PermaShopScreen,
        LevelEndScreen,
        MapScreen,
        SettingsScreen,
        ComingSoonScreen,
        GameScreen,
        PauseScreen,
        LoadingScreen,
        HeartRefillScreen,
        GateUnlockScreen,
        BriefScreen,
    }
    
    /// <summary>
    /// The member names carry the event codes, because ViralAction logs each name without its
    /// prefix; renaming a member changes the logged event.
    /// </summary>
    public enum ViralActionType
    {
        Action_304_RequestHeart,
        Action_305_SendMove,
        Action_306_SendHeart,
        Action_310_RequestPassport
    }
}

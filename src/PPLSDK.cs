/*
 * Connects a Unity game to its account, progress, friend, currency, gift and ad services, and
 * exposes them through static members. Init builds the account manager and waits for its
 * InitComplete event, which runs initUserData to create the per-account stores and then fires the
 * init callback. Login, logout and relogin all go through the same account manager, and each
 * success rebuilds the stores through initUserData. When a guest logs in, the guest's local
 * storage is kept and merged into the new account. The login callback fires only after user data,
 * friends and the gold store all report success.
 */
#pragma warning disable 0618

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using NorneRel;
using NorneRel.Account;
using NorneRel.Data;
using NorneRel.Request;
using JsonFx.Json;
using Core.Utilities;

/// <summary>
/// Main module that handles data syncing	
/// </summary>
public class PPLSDK
{
    private static IPlayerProgressStore playerProgressStore;
    private static IFriendStore friendScoreAndProgressStore;
    private static IAccountManager accountManager;
    private static RequestCenter requestCenter;
    private static PushNotificationManager pushNotificationManager;
	private static MonoBehaviour engine;
	
    /// <summary>
    /// One-shot completion handlers: each is cleared when it is invoked, so a caller is told the
    /// result at most once per Init or Login.
    /// </summary>
    private static Action<bool> initCallback, loginCallback;
    private static ISocialHelper socialHelper;
    private static IFriendStore friendStore;
    /// <summary>
    /// Login resets all four flags. The three Init flags are set by their store callbacks and
    /// checked together in onLoginCallback. isLoggingIn blocks a second Login until a result
    /// arrives.
    /// </summary>
    private static bool isUserDataInit = false, isFriendDataInit = false, isLoggingIn = false, isGoldStoreInit = false;
    private static GoldStore goldStore;
    private static GiftManager giftManager;
    private static HolidayEventRewardManager holidayRewardManager;
	
	#region Support for Custom Modules
	/// <summary>
	/// Raised at the end of each initUserData pass with the new local storage, the backend, and the
	/// guest storage being merged. The backend is null when there is no token, and the guest
	/// storage is null when there is nothing to merge.
	/// </summary>
	private static event Action<ILocalStorage, IBackendHandler, ILocalStorage> initModuleEvent;
	#endregion
	
	public PPLSDK() {}
	
	private static string gameId, gameToken, gameVersion;
    private static string hostName;

    /// <summary>
    /// Matches a version such as 2.05.13: one digit, a dot, two digits, a dot, two digits.
    /// </summary>
    private const string VersionRegex = @"[0-9]\.[0-9]{2}\.[0-9]{2}";

	
    public static string GameVersion { get { return gameVersion; } }
    public static string GameId { get { return gameId; } }

    public static string AssetFilesVersion
    {
        get
        {
            // Takes the first version match and keeps its first three digits, so 2.05.13 becomes
            // 20513 and then 205. With no match, Value is empty and Substring throws
            // ArgumentOutOfRangeException.
            Match match = Regex.Match(PPLSDKConfig.inst.WebplayerVersion, VersionRegex);
            string version = match.Value;

            return version.Replace(".", string.Empty).Substring(0, 3);
        }
    }

    public static string AssetServerURL
    {
        get
        {
            // With the version above, this gives the asset server URL followed by
            // /StreamingAssets205/.
            return string.Format("{0}/StreamingAssets{1}/", PPLSDKConfig.inst.GetURL(PPLSDKConfigData.Server.Asset), AssetFilesVersion);
        }
    }

    #region Deprecated for Backward Compability
    /// <summary>
    /// Account ID recorded each time guest storage is stashed for merging.
    /// </summary>
    private static string prevAccountId;
    #endregion

    #region New Backend Interface
    /// <summary>
    /// Rebuilt by initUserData for each account that has a token and IDs, and null while there is
    /// none.
    /// </summary>
    private static IBackendHandler backendHandler;
    private static IAdvertisingHandler advertisingHandler;

    public static IBackendHandler BackendHandler { get { return backendHandler; } }

	/// <summary>
    /// Checks if the user is already logged in.
    /// </summary>
    public static bool IsLoggedIn
    {
        // False before Init, because accountManager is still null; only an online social login
        // counts.
        get { return accountManager != null && accountManager.LogStatus == LoginType.OnlineSocial; }
    }
	
    /// <summary>
    /// Check if the user is already logged in and the session still valid. 
    /// If the user logged in previously but the session expired, IsLoggedIn will return true but, IsLoggedInWithValidSession will return false.
    /// </summary>
    public static bool IsLoggedInWithValidSession { get { return IsLoggedIn && socialHelper.IsSessionValid; } }

    /// <summary>
    /// Checks if the current logged in user is a guest.
    /// </summary>
    public static bool IsNoId { get { return AccountId == "NoId" || string.IsNullOrEmpty(AccountId); } }
    /// <summary>
    /// Current User's Account ID
    /// </summary>
    public static string AccountId { get { return accountManager.AccountId; } }
    /// <summary>
    /// Current User data's ID
    /// </summary>
    public static string UserItemId { get { return accountManager.UserItemId; } }
    /// <summary>
    /// Current User's First and Last Name on their social media account
    /// </summary>
    public static string SocialName { get { return accountManager.SocialUserName; } }
    /// <summary>
    /// Current User's item ID assigned by their social media account
    /// </summary>
    public static string SocialUserId { get { return accountManager.SocialId; } }
    public static ISocialHelper SocialHelper { get { return socialHelper; } }
    /// <summary>
    /// Current User's Progress
    /// </summary>
    public static IPlayerProgressStore PlayerProgressStore { get { return playerProgressStore; } }
    /// <summary>
    /// Current User's Friends
    /// </summary>
    public static IFriendStore FriendStore { get { return friendStore; } }
    /// <summary>
    /// Accessing and Sending Scores, etc. to the server
    /// </summary>
    public static RequestCenter RequestCenter { get { return requestCenter; } }
    /// <summary>
    /// Current User's Game Currency store
    /// </summary>
    public static GoldStore GoldStore { get { return goldStore; } }
    public static GiftManager GiftManager { get { return giftManager; } }
    public static HolidayEventRewardManager HolidayRewardManager { get { return holidayRewardManager; } }

    /// <summary>
    /// Raised when a server request starts and when it ends.
    /// </summary>
    public static event RequestNotification ServerCallStarted, ServerCallEnded;
    #endregion

    public static string HostName { get { return hostName; } }

    /// <summary>
    /// Whether the user's data is also saved locally.
    /// </summary>
    public static bool SaveUserDataLocally { get { return true; } }

    public static event Action PlayerProgressStoreChangedEvent;

    public static event Action<bool> OnServerLoginEvent;

    /// <summary>
    /// Passed to FileManager as a callback, so the social user ID is read each time FileManager
    /// calls it rather than fixed at Init.
    /// </summary>
    private static string GetSocialUserIdCallback()
    {
        return SocialHelper.SocialUserId;
    }

    /// <summary>
    /// Initializes PPLSDK using the game server URL from the SDK config.
    /// </summary>
    public static void Init(string gameId, string gameToken, string gameVersion, Action<bool> initCallback, string[] extraPermission = null)
    {
        // Resolves the game server URL from the config, then hands off to the obsolete overload,
        // whose warning is disabled at the top of the file.
        string gameServerUrl = PPLSDKConfig.inst.GetURL(PPLSDKConfigData.Server.Game);
        Init(gameId, gameToken, gameVersion, gameServerUrl, initCallback, extraPermission);
    }
	
	/// <summary>
    /// Initializes PPLSDK.
    /// </summary>
    /// <param name="gameId">This will set the game's unique ID.</param>
    /// <param name="gameToken">The game's access token.</param>
    /// <param name="gameVersion">The current version of the game.</param>
    /// <param name="hostName">URL of the server to get and send data to.</param>
    /// <param name="initCallback">Called with the result of the initialization.</param>
    [Obsolete]
	public static void Init(string gameId, string gameToken, string gameVersion, string hostName, Action<bool> initCallback, string[] extraPermission = null)
	{
        // This batch is closed in onInitCallback once user data is ready.
        BenchmarkTimeGatherer.StartBatch("PPLSDK Init");

        Services.Init(gameId, gameToken, gameVersion);

        PPLSDK.hostName = hostName;
        PPLSDK.gameId = gameId;
        PPLSDK.gameToken = gameToken;
        PPLSDK.gameVersion = gameVersion;
		
        FileManager.SetSaveGameFolderName(gameId);
        FileManager.SetCallbacks(GetSocialUserIdCallback);
        FileManager.SetDebugMode(PPLSDKConfig.inst.DebugAssetServer);
		
        // The SDKEngine host object is created only once and survives scene loads. Later Init
        // calls reuse it, and coroutines started through StartCoroutine keep running.
        if (engine == null)
        {
            var enginego = new GameObject("PPLSDK");
            engine = enginego.AddComponent<SDKEngine>();
            MonoBehaviour.DontDestroyOnLoad(engine);
        }
        PPLSDK.initCallback = initCallback;
		
        BackendURL.SetHostName(hostName);

        socialHelper = new FacebookHelper();

        advertisingHandler = new AdvertisingHandler();
        advertisingHandler.Initialize();
		
        //Data saving and loading through HTTP connection to the back-end server.
        NorneRel.BackendHandler backendHandler = new NorneRel.BackendHandler();

        // Requests made through this handler raise ServerCallStarted and ServerCallEnded, and an
        // unauthorized response triggers Relogin.
        backendHandler.RequestStarted += BackendCallStarted;
        backendHandler.RequestStopped += BackendCallEnded;
        backendHandler.OnUnauthorizedRequest += Relogin;

        //Checks user's ID, logging status, and communicates it to the back-end.
        accountManager = new AccountManager(engine, socialHelper, new LocalStorage("Shared"), backendHandler, extraPermission);
        Services.RegisterService(typeof(IAccountManager), accountManager);

        // Handlers are attached before accountManager.Init so a completion raised during Init is
        // not missed. Logout is reported as a successful login result, so it also rebuilds the
        // stores.
        accountManager.InitComplete += () => onAccountInit(true);
        accountManager.LoginComplete += () => onAccountLogin(true, accountManager.LogStatus.ToString());
        accountManager.LoginFailed += () => onAccountLogin(false, accountManager.LogStatus.ToString());
        accountManager.LogoutComplete += () => onAccountLogin(true, accountManager.LogStatus.ToString());

        accountManager.Init(gameId, gameToken, gameVersion, Application.isWebPlayer, PPLSDKConfig.inst.OfflineMode);
    }

	public static void Login(Action<bool> callback)
	{
        // A second Login while one is running is ignored, and its callback is never invoked.
        if (isLoggingIn) { return; }
        BenchmarkTimeGatherer.StartBatch("PPLSDK Login");
        
        isLoggingIn = true;
        // Clearing these flags makes onLoginCallback wait for fresh results from all three stores
        // of the new account.
        isUserDataInit = false;
        isFriendDataInit = false;
        isGoldStoreInit = false;
        loginCallback = callback;
        
		//Keeps the current local data so it can be merged into the logged in account.
		if (!IsLoggedIn && playerProgressStore != null)
        {
            previousOBRAVOLocalStroage = playerProgressStore.GetLocalStorage();
            prevAccountId = accountManager.AccountId;
        }

        //Logs in with the user's FB account and transfers FB login information into the SDK
        accountManager.Login();
    }

    //If the user's backend token is expired, they can log back in without losing login data
    public static void Relogin()
    {
        // Relogin needs an earlier account, so it is refused for guests, including when an
        // unauthorized response arrives for one.
        if (accountManager.LogStatus == LoginType.NoId)
        {
            UnityEngine.Debug.LogWarning("[PPLSDK]You cannot relogin if you have not logged in before");
            return;
        }

        accountManager.Relogin();
    }
	
    public static void Logout()
    {
        // Dropping the stash means the initUserData pass triggered by LogoutComplete builds fresh
        // stores instead of merging.
        previousOBRAVOLocalStroage = null;
        accountManager.Logout();
    }

    public static void Reset()
    {
        // Resets the stored progress first, then rebuilds the model held by UserProgressHandler's
        // controller from the reset progress so both agree.
        playerProgressStore.Reset();
		
        var model = new UserProgress();
        model.GenerateFromPlayerProgress(PlayerProgressStore.GetPlayerProgress());
        UserProgressHandler.GetInstance().Controller.SetUserDataModel(model);
    }
	
	/// <summary>
    /// Sends a feedback email with the basic device information.
    /// </summary>
    /// <param name="email">The recipient's email address.</param>
	/// <param name="subject">The feedback subject.</param>
	public static void SendFeedbackViaEmail( string email, string subject )
	{
		StringBuilder messageBuilder = new StringBuilder();
		messageBuilder.AppendLine( "User Info" );
		messageBuilder.AppendLine( "Social Network Id: " + SocialUserId );
		messageBuilder.AppendLine( "Device: " + SystemInfo.deviceModel + " " + accountManager.GetDeviceId() + ";" + accountManager.GetDeviceIdAlias() );
		messageBuilder.AppendLine( "OS: " + SystemInfo.operatingSystem );
		messageBuilder.AppendLine( "Game: " + GameId + " Version: " + gameVersion );
        messageBuilder.AppendLine();

        messageBuilder.AppendLine();
		messageBuilder.AppendLine( "Message:" );
		
		string body = messageBuilder.ToString();
		// EscapeURL encodes spaces as +, which mailto URIs do not read as a space, so ToEscapeURL
		// turns them into %20. For example, "Hi there" becomes "Hi%20there".
		body = ToEscapeURL( messageBuilder.ToString() ).Replace( "+", "%2B" ); ;
		subject = ToEscapeURL( subject ).Replace( "+", "%2B" );

		Application.OpenURL( "mailto:" + email + "?subject=" + subject + "&body=" + body );
        UnityEngine.Debug.LogWarning("Mail Body: mailto:" + email + "?subject=" + subject + "&body=" + body);
	}
	
    private static string ToEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    #region Custom Modules
    /// <summary>
    /// Add a custom module into the SDK. The module is initialized with the user's local storage and backend
    /// every time the user's data is initialized.
    /// </summary>
    /// <param name="customModule">The module instance to add</param>
    public static void AddCustomModule(IModule customModule)
    {
        // Each call adds another handler, so adding one module twice makes its Init run twice per
        // initUserData pass; modules cannot be removed.
        initModuleEvent += customModule.Init;
    }
	#endregion

    #region Advertising

    public static void StartCoroutine(IEnumerator routine)
    {
        // Runs on the SDKEngine object, so Init must be called first. Before that, engine is null
        // and this throws NullReferenceException.
        engine.StartCoroutine(routine);
    }

    public static void RegisterAdService(IAdvertisingService adService)
    {
        // Before Init the handler is null, and the service is not registered and no error is
        // raised.
        if (advertisingHandler != null)
        {
            advertisingHandler.RegisterService(adService);
            // Each service is initialized right after registration, in test mode when the config
            // asks for it.
            advertisingHandler.InitAdService(adService.GetType(), PPLSDKConfig.inst.AdsTestMode);
        }
    }

    public static void ShowAd(Action<AdvertisingHandler.AdShowResult> onComplete)
    {
        if (advertisingHandler != null)
        {
            advertisingHandler.Show(onComplete);
        }
    }
    #endregion

    #region EventHandlers
    private static void BackendCallStarted(string url, string method)
    {
        DebugEx.Print(Channel.PPLSDKCallbacks, "BEGAN: " + url + ", method : " + method);
        if (ServerCallStarted != null)
        {
            ServerCallStarted(url, method);
        }
    }

    private static void BackendCallEnded(string url, string method)
    {
        DebugEx.Print(Channel.PPLSDKCallbacks, "ENDED: " + url + ", method : " + method);
        if (ServerCallEnded != null)
        {
            ServerCallEnded(url, method);
        }
    }

    private static void SendAdvertisingId()
    {
        if (advertisingHandler != null)
        {
            advertisingHandler.SendAdvertisingToken();
        }
    }

    /// <summary>
    /// Detaches from the current per-account backend before it is replaced, so the old handler no
    /// longer forwards notifications or relogins.
    /// </summary>
    private static void removeBackendHandlerEventListeners()
    {
        if (backendHandler != null)
        {
            backendHandler.RequestStarted -= BackendCallStarted;
            backendHandler.RequestStopped -= BackendCallEnded;
            backendHandler.OnUnauthorizedRequest -= Relogin;
        }
    }
    #endregion

    #region Initialization
    /// <summary>
    /// previousOBRAVOLocalStroage holds guest data waiting to be merged; localStorage is the
    /// current account's storage, shared by all stores.
    /// </summary>
    private static ILocalStorage previousOBRAVOLocalStroage, localStorage;

    /// <summary>
    /// Rebuilds every per-account store. With a token and both IDs it creates a fresh backend and
    /// RequestCenter; otherwise the stores run on local storage with a null backend. With no stash,
    /// everything is built at once and the init callback fires. With a stash, progress is merged
    /// first, and the gold store waits for that merge.
    /// </summary>
    private static void initUserData()
    {
        BenchmarkTimeGatherer.TagTime("Init User Data", null);

        //Caches user data into the device memory
        localStorage = new LocalStorage(AccountId);
		
        //Initializes the Backend Module to save and get user's data over the internet.
        if (!string.IsNullOrEmpty(accountManager.AccessToken) && UserItemId != null && AccountId != null)
        {
            removeBackendHandlerEventListeners();

            backendHandler = new NorneRel.BackendHandler();

            backendHandler.RequestStarted += BackendCallStarted;
            backendHandler.RequestStopped += BackendCallEnded;
            backendHandler.OnUnauthorizedRequest += Relogin;

            backendHandler.Init(engine, gameId, gameToken, gameVersion, AccountId, UserItemId, accountManager.AccessToken);

            requestCenter = new RequestCenter(socialHelper, backendHandler);

            requestCenter.SetItemIds(PPLSDKConfig.inst.GetItemIdDict());
            advertisingHandler.SetBackendHandler(backendHandler);
        }
        else if (backendHandler != null)
        {
            removeBackendHandlerEventListeners();
            backendHandler = null;
            if (advertisingHandler != null)
                advertisingHandler.SetBackendHandler(null);
        }
		
        // The old gold store is destroyed before any replacement. In the merge path the new one is
        // created only after the merge succeeds.
        if (goldStore != null)
        {
            goldStore.Destroy();
        }
		
        if (previousOBRAVOLocalStroage == null)
        {
            //No login information to transfer
            playerProgressStore = new PlayerProgressStore(localStorage, backendHandler, true, SaveUserDataLocally);
			
            // Only social logins get a friend store; otherwise friendStore keeps whatever it
            // already held.
            if (IsLoggedIn)
                friendStore = new FriendStore(localStorage, backendHandler, null);
			
            goldStore = new GoldStore();
            goldStore.UseLocalData = SaveUserDataLocally;
            goldStore.InitStore(localStorage, backendHandler, null, null);

            giftManager = new GiftManager(localStorage, backendHandler, null);
            // Built after the gold store because it takes that store's RewardManager.
            holidayRewardManager = new HolidayEventRewardManager(goldStore.RewardManager, giftManager);
            if (initModuleEvent != null)
            {
                initModuleEvent(localStorage, backendHandler, null);
            }

            // Fires the pending init callback, or the login callback if init has already
            // completed.
            onInitCallback(true);

            if (PlayerProgressStoreChangedEvent != null)
            {
                PlayerProgressStoreChangedEvent();
            }
        }
        else
        {
            playerProgressStore = new PlayerProgressStore(localStorage, backendHandler, false, SaveUserDataLocally);
            // The merge reports through onUserDataInitCallback, which also creates the gold store
            // and holiday manager once the merge succeeds.
            playerProgressStore.MergePlayerProgress(previousOBRAVOLocalStroage, onUserDataInitCallback);

            // Its callback supplies the third flag that onLoginCallback waits for.
            if (IsLoggedIn)
                friendStore = new FriendStore(localStorage, backendHandler, onFriendInitCallback);

            giftManager = new GiftManager(localStorage, backendHandler, previousOBRAVOLocalStroage);
            if (initModuleEvent != null)
            {
                initModuleEvent(localStorage, backendHandler, previousOBRAVOLocalStroage);
            }
        }
    }
    #endregion

    #region Event Callbacks
    private static void onAccountInit(bool success)
    {
        initUserData();

        // After init as a guest, the guest storage is stashed at once so a later Login merges it
        // into the account.
        if (accountManager.LogStatus == LoginType.NoId)
        {
            previousOBRAVOLocalStroage = playerProgressStore.GetLocalStorage();
            prevAccountId = accountManager.AccountId;
        }
    }

    /// <summary>
    /// Handles login results and also logout, since LogoutComplete is wired here with success set
    /// to true. A failure ends the login without touching the stores.
    /// </summary>
    private static void onAccountLogin(bool success, string message)
    {
        if (success)
        {
            initUserData();
            if (OnServerLoginEvent != null) { OnServerLoginEvent(success); }

            // Sent after initUserData has given the advertising handler the new backend.
            SendAdvertisingId();
        }
        else
        {
            isLoggingIn = false;

            if (loginCallback != null)
            {
                // The field is cleared before the call, so a Login started from inside the
                // callback does not have its new callback wiped.
                Action<bool> callback = loginCallback;
                loginCallback = null;
                callback(false);
            }
        }
    }

    /// <summary>
    /// initCallback takes priority and is cleared after use. Later no-merge passes therefore notify
    /// loginCallback instead.
    /// </summary>
    private static void onInitCallback(bool success)
    {
        BenchmarkTimeGatherer.TagTime("Init User Data - Complete", "PPLSDK Init");
        isLoggingIn = false;

        if (initCallback != null)
        {
            BenchmarkTimeGatherer.EndBatch("PPLSDK Init");
            initCallback(success);
            initCallback = null;
        }
        else if (loginCallback != null)
        {
            Action<bool> callback = loginCallback;
            loginCallback = null;
            callback(success);
        }
    }

    /// <summary>
    /// Called by each of the three store callbacks. Any failure logs out and reports false at once.
    /// Success is reported only when user data, gold store and friends have all succeeded, so
    /// earlier calls only clear isLoggingIn.
    /// </summary>
    private static void onLoginCallback(bool success)
    {
        isLoggingIn = false;

        if (loginCallback != null)
        {
            if (!success)
            {
                Logout();

                Action<bool> callback = loginCallback;
                loginCallback = null;
                callback(false);
            }
            else
            {
                //Login Complete event is dispatched when all data is initialized
                if (isUserDataInit && isGoldStoreInit && isFriendDataInit)
                {
                    BenchmarkTimeGatherer.TagTime("OnLogin Complete", "PPLSDK Login");
                    BenchmarkTimeGatherer.EndBatch("PPLSDK Login");
                    Action<bool> callback = loginCallback;
                    loginCallback = null;
                    callback(true);
                }
            }
        }
    }

    private static void onUserDataInitCallback(bool success)
    {
        BenchmarkTimeGatherer.TagTime("OnUserDataInit Complete", null);

        // The flag is set and reported before the gold store exists, so the gold store's own
        // callback supplies the last missing flag.
        isUserDataInit = success;
        onLoginCallback(success);

        if (success)
        {
            goldStore = new GoldStore();
            goldStore.UseLocalData = SaveUserDataLocally;
            // The gold store receives the stashed guest storage. The stash is then cleared,
            // because progress, gifts, modules and gold have all received it.
            goldStore.InitStore(localStorage, backendHandler, onGoldStoreInitCallback, previousOBRAVOLocalStroage);
            holidayRewardManager = new HolidayEventRewardManager(goldStore.RewardManager, giftManager);
            previousOBRAVOLocalStroage = null;
        }

        if (PlayerProgressStoreChangedEvent != null) PlayerProgressStoreChangedEvent();
    }

    private static void onFriendInitCallback(bool success)
    {
        BenchmarkTimeGatherer.TagTime("OnFriendInit Complete", null);

        isFriendDataInit = success;
        onLoginCallback(success);
    }

    private static void onGoldStoreInitCallback(bool success)
    {
        BenchmarkTimeGatherer.TagTime("OnGoldStoreInit Complete", null);

        isGoldStoreInit = success;
        onLoginCallback(success);
    }
    #endregion
	
}

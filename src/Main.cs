/*
 * Bootstraps the game from a single persistent object and tracks its screen layout. Awake computes
 * the layout scales that other code reads from the static fields. Start converts old saves and
 * then runs the initialize coroutine. That coroutine waits for the SDK callback, sets up the
 * managers and analytics in a fixed order, waits for the play signal unless the title screen is
 * skipped, and then loads the scene chosen for the player's progress. The pause and quit handlers
 * save the same group of manager states, and resuming restarts the analytics session.
 */
using UnityEngine;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using NorneRel.AdEvents;
using System.Resources;

public class Main : MonoBehaviour
{
    /// <summary>
    /// API level read by GetAndroidVersion below which the permission popup is never shown.
    /// </summary>
    public const int ANDROID_6_VERSION = 23;
    /// <summary>
    /// PlayerPrefs key storing 1 once the permission popup has been closed, so it is not shown
    /// again.
    /// </summary>
    public const string IS_REQUEST_PERMISSTION_ALREADY = "IsRequestPermissionAlready";
    /// <summary>
    /// Set first thing in Awake, so other code can reach this instance before Start runs.
    /// </summary>
    public static Main inst;

	public static bool debugGenerateAllData = false;

	public static string GAME_PREFIX = "TALRORA";
	
	//normal scale display resolution
	public static float BASE_WIDTH = 768;
	/// <summary>
	/// Reference height for APP_HEIGHT_SCALE, paired with BASE_WIDTH for APP_SCALE.
	/// </summary>
	public static float BASE_HEIGHT = 1024;
	public static float BASE_DPI = 132;
	/// <summary>
	/// Written by UpdateLayout: screen width times UI_COMPENSATE_RATIO over BASE_WIDTH, so a
	/// 1536-wide portrait screen gives 2.
	/// </summary>
	public static float APP_SCALE = 1;
    public static float APP_HEIGHT_SCALE = 1;
    /// <summary>
    /// APP_SCALE with the compensation divided back out, equal to Screen.width / BASE_WIDTH.
    /// </summary>
    public static float APP_SCALE_NOCOMPENSATE = 1;

    public const string JNCS_APPFLERY_DEVKEY_IOS = "YOUR_APPSFLYER_DEV_KEY";
    public const string JNCS_APPFLYER_DEVKEY_GP = "YOUR_APPSFLYER_DEV_KEY";
	public const string IOS_APPID = "YOUR_IOS_APP_ID";
	/// <summary>
	/// Also written to PlayerPrefs in Awake and passed to the SDK and DeltaDNA init.
	/// </summary>
	public const string APP_VERSION_STRING = "1.59.00";


    /// <summary>
    /// 1 on small screens and in portrait; on landscape tablets it shrinks toward 0.6 as the
    /// diagonal grows.
    /// </summary>
    public static float UI_COMPENSATE_RATIO = 1f;

    public static bool IS_TABLET = false;
    public static bool ShouldShowAds;
    public static bool IsGoToBriefPopupExist;
    public static bool SkipTitleScreen = true;
    public static bool IsFromLoaderScene;

    /// <summary>
    /// Set only after analytics setup in initialize; OnApplicationPause checks it before sending
    /// OpenApp on resume.
    /// </summary>
    private bool isInit = false;

	public bool ForceTabletInEditor = false;

	public static bool doUpdateLayout = false;

	public GoogleAnalyticsV3 GoogleAnalytics;

	/// <summary>
	/// True at once when SkipTitleScreen is set, otherwise only after PlayButtonPressed; initialize
	/// waits on it before loading a scene.
	/// </summary>
	public bool CanStartMiniLoader  { get; private set; }
	/// <summary>
	/// Raised just before initialize starts waiting for the play signal.
	/// </summary>
	public bool CanShowPlayButton { get; private set; }
	/// <summary>
	/// Set only by PlayButtonPressed, so it stays false when the title screen is skipped.
	/// </summary>
	public bool IsHaveBundle { get; private set; }

	public static float BOARD_SCALE = 1.4f;
	public static float BOARD_SCALE_LANDSCAPE = 1.51f;
	public static float BOARD_TILESIZE = 80;
	public static float BOARD_OBJECTIMAGESIZE = 128;
	/// <summary>
	/// 80 / 128 = 0.625, the scale that fits a 128-pixel object image into an 80-pixel tile.
	/// </summary>
	public static float BOARD_OBJECTSCALE = BOARD_TILESIZE/BOARD_OBJECTIMAGESIZE;
	public static int BOARD_STARTLOCATION_X = 40;
	public static int BOARD_STARTLOCATION_Y = 680;
	
	public HolidayEventRewardManager HolidayEventtRewardManager;
    /// <summary>
    /// Minimum last unlocked level for forwarding to the "Holloween" advent scene.
    /// </summary>
    public static int START_CAMPAIGN_LV = 17;
	/// <summary>
	/// True when the "FirstLaunch" PlayerPrefs key has never been written; OnApplicationPause
	/// writes it on the first resume.
	/// </summary>
	private bool isFirstLaunch;
    /// <summary>
    /// Raised by the SDK init callback whether or not init succeeded; initialize polls it each
    /// frame.
    /// </summary>
    private bool isInited;
    TALRORAHolidayItemChecker itemUnlockedChecker;

    void Awake()
    {
        inst = this;
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
        UpdateLayout();
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
        Application.targetFrameRate = 60;
		PlayerPrefs.SetString("APP_VERSION_STRING", APP_VERSION_STRING);
        // The key is written only on resume, so this run and every later run until then count as a
        // first launch.
        isFirstLaunch = !PlayerPrefs.HasKey("FirstLaunch");
    }
	
	// Use this for initialization
	void Start ()
    {
		// Keeps this object, and the initialize coroutine running on it, alive across the scene
		// loads that forwardToScene starts.
		DontDestroyOnLoad(this);
        // Runs before initialize starts the loaders that read saved data.
        OldFormatConverter.checkAndConvertOldSaveData();
        StartCoroutine(initialize());
	}
	
	/// <summary>
	/// Measures the screen diagonal in inches to pick the UI compensation, then derives the scale
	/// fields from it.
	/// </summary>
	void UpdateLayout()
    {
        float dpi = Screen.dpi;
        float widthInInch = Screen.width / dpi;
        float heightInInch = Screen.height / dpi;
        // Example: a 2048x1536 screen at 264 dpi is 7.76 by 5.82 inches, a diagonal of about 9.7.
        float screenDiagonalInInch = Mathf.Sqrt(Mathf.Pow(widthInInch, 2f) + Mathf.Pow(heightInInch, 2f));
        if (screenDiagonalInInch < 6f)
        {
            IS_TABLET = false;
            UI_COMPENSATE_RATIO = 1;
        }
        else
        {
            IS_TABLET = true;
            // Mathf.Lerp clamps t to 0..1, so the ratio falls from 1 at 6 inches to 0.5 at 6.75
            // inches and stays at 0.6 from 7.5 inches up; the 9.7-inch example gives 0.6.
            float inchValue = (screenDiagonalInInch - 6) / 1.5f;
            UI_COMPENSATE_RATIO = Mathf.Lerp(1f, 0.6f, inchValue);
        }


        if (!Main.IsLandscape())
        {
            // Portrait screens never shrink the UI, even on tablets.
            UI_COMPENSATE_RATIO = 1;
        }
        // For the landscape 2048x1536 example: 2048 x 0.6 / 768 is about 1.6, and APP_HEIGHT_SCALE
        // is 1536 x 0.6 / 1024 = 0.9.
        APP_SCALE = (Screen.width*UI_COMPENSATE_RATIO) / BASE_WIDTH;
        APP_HEIGHT_SCALE = Screen.height*UI_COMPENSATE_RATIO / BASE_HEIGHT;
        APP_SCALE_NOCOMPENSATE = APP_SCALE / UI_COMPENSATE_RATIO;
    }

    public static bool IsLandscape()
    {
        // A square screen counts as landscape.
        return (float)Screen.width / (float)Screen.height >= 1;
    }

	void Update ()
    {
        // While this static flag stays true, the layout is recomputed every frame.
        if (doUpdateLayout)
        {
            UpdateLayout();
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            // Pressing G on a keyboard grants 500 gold through the SDK gold store.
            PPLSDK.GoldStore.GiveGold(500);
        }
	}
	
	IEnumerator initialize()
    {
        // The callback installs the store assets that ConvertStoreAssetsToDictionary reads later.
        // It then raises isInited, which ends the wait loop below.
        PPLSDK.Init("JungleCubes", "YOUR_APP_SECRET", APP_VERSION_STRING, (bool success) =>
            {
                PPLSDK.GoldStore.SetStoreAssets(new TALRORAStoreAssets());
                isInited = true;
            }, new string[]{ "user_birthday" });       
        
        while (!isInited)
        {
            yield return null;
        }
        AdsPromoManager adsPromoManager = new AdsPromoManager();
        GoldStoreManager.Instance.Init();
        // Level data must be loaded here, because UserProgressHandler is later initialised from
        // LevelDataManager's adventure data and level pack.
        LevelDataManager.Init(TALRORALevelDataLoaderDelegate.LoadLevelDataPack);
		SceneStateManager.Init();
        BoosterManager.inst.Init();
        SelectedBoosterUtil.LoadData();//must be after BoosterManager init
        BoosterChestUtil.LoadData();
        GameConfig.LoadGameConfig();
		// Settings load before Localization, which is initialised with their language code.
		GameSetting.LoadGameSetting();
        AudioManager.inst.PlayBGM(BGM.WELCOME_SCENE, true);
        Localization.inst.Init(GameSetting.inst.languageCode);
        SequenceManager.Init();
		BundlePackagemanager.Init();
        HolidayVisitRecordManager.Init();
        PopupDisplayRecordManager.Init();
        Input.multiTouchEnabled = false;
        // Needs LevelDataManager to be initialised above.
        UserProgressHandler.GetInstance().Initialize(LevelDataManager.adventureData, LevelDataManager.levelDataPack);
        UserItemHandler.GetInstance().Initialize();
		SceneBundleManager.inst.Init();// must after userprogress, for dictionary hero info
        initDeltaDNA();
        initHolidayEventSystem();
        WeekendEventManager weekendManager = new WeekendEventManager();

        // Friend progress is set up only for a logged-in SDK user.
        if (PPLSDK.IsLoggedIn)
        {
            FriendProgressHandler.GetInstance().Initialize();
        }

        #region Analytics
        // Records the first-run UTC date only once, because later runs leave the existing value
        // alone.
        PersistentStorage.SetStringIfNotExist("InstallDate", DateTime.UtcNow.ToString("yyyy/MM/dd"));
        NorneRel.Analytics.AnalyticsBridge_DeltaDNA ddnaAnalytic = new NorneRel.Analytics.AnalyticsBridge_DeltaDNA();
        // Each bridge is added to the analytics manager obtained from the service locator, and the
        // debug bridge only in debug builds.
        NorneRel.Services.GetService<NorneRel.Analytics.IAnalyticsManager>().AddAnalyticsBridge(ddnaAnalytic);
        if (Debug.isDebugBuild)
        {
            NorneRel.Analytics.AnalyticsBridge_Debug_Editor debugging = new NorneRel.Analytics.AnalyticsBridge_Debug_Editor();
            NorneRel.Services.GetService<NorneRel.Analytics.IAnalyticsManager>().AddAnalyticsBridge(debugging);
        }

        NorneRel.Analytics.AnalyticsBridge_Google googleV3 = new NorneRel.Analytics.AnalyticsBridge_Google(GoogleAnalytics);
        NorneRel.Services.GetService<NorneRel.Analytics.IAnalyticsManager>().AddAnalyticsBridge(googleV3);

        NorneRel.Analytics.AnalyticsBridge_Facebook facebookAnalytic = new NorneRel.Analytics.AnalyticsBridge_Facebook();
        NorneRel.Services.GetService<NorneRel.Analytics.IAnalyticsManager>().AddAnalyticsBridge(facebookAnalytic);

        NorneRel.Analytics.AnalyticsBridge_Flurry_Android flurryAndroid = new NorneRel.Analytics.AnalyticsBridge_Flurry_Android();
        Dictionary<string, string> flurryData = new Dictionary<string, string>();
        flurryData["APIKey"] = "YOUR_FLURRY_API_KEY";
        flurryAndroid.setData(flurryData);
        NorneRel.Services.GetService<NorneRel.Analytics.IAnalyticsManager>().AddAnalyticsBridge(flurryAndroid);

        AnalyticsCenter.getInstance().startSession();

        FacebookAdsEventTracker facebookEventTracker = new FacebookAdsEventTracker();
        AdsEventCenter.GetInstance().AddTracker(facebookEventTracker);

        GoogleAdsEventTracker googleAnalyticTracker = new GoogleAdsEventTracker(GoogleAnalytics);
        AdsEventCenter.GetInstance().AddTracker(googleAnalyticTracker);

        // appId stays empty here and goes as is to the AppsFlyer tracker.
        string appId = string.Empty;
			Dictionary<string, string> appFlyerProductNameDic = new Dictionary<string, string>();
            Dictionary<string, float> appFlyerProductPriceDic = new Dictionary<string, float>();
			// Builds product-id-to-name and product-id-to-price maps from the store assets
			// installed in the SDK callback.
			ConvertStoreAssetsToDictionary(GoldStore.StoreAssets, appFlyerProductNameDic, appFlyerProductPriceDic);
			AppsFlyerAdsEventTracker appFlyers = new AppsFlyerAdsEventTracker(JNCS_APPFLERY_DEVKEY_IOS, appFlyerProductNameDic, appFlyerProductPriceDic, appId);
			AdsEventCenter.GetInstance().AddTracker(appFlyers);

        // Called after every tracker has been added to the ads event center.
        AdsEventCenter.GetInstance().ActivateApp();

        Debug.LogWarning("Amazon build won't get pass loading screen if you build directly from editor, please check CIBuilder.cs and see RemoveGPS() and CopyGPSAmazon() for require library, or just comment out AmazonAdsConversion.registerApp");

        #endregion

        isInit = true;

		//Backend API Call notifications.
		PPLSDK.ServerCallStarted += (url, method) => AnalyticsHelper.getInstance().StartBackendAPICall(url, method);
		PPLSDK.ServerCallEnded += (url, method) => AnalyticsHelper.getInstance().EndBackendAPICall(url, method);

		AnalyticsHelper.getInstance().OpenAppFresh();
        AnalyticsHelper.getInstance().OpenApp();

        initAchievementManager();

        // Runs as its own coroutine, so the permission popup does not hold up the scene decision
        // below.
        StartCoroutine(showPermissionPopup());

        #region FORWARD DECISION
        // The last unlocked level decides which scene to return to, and forwardToScene uses it
        // again to select the level.
        int lastUnlockLVId = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false);
        ComebackSequenceTo forwardScene = SequenceManager.GetSceneToLoadWhenComeback(lastUnlockLVId);

        if (Main.SkipTitleScreen)
        {
            CanStartMiniLoader = true;
        }

        CanShowPlayButton = true;
        // Waits frame by frame until PlayButtonPressed raises the flag when the title screen is
        // not skipped.
        while (!CanStartMiniLoader)
        {
            yield return null;
        }

        forwardToScene(lastUnlockLVId, forwardScene);

        #endregion

        if(PPLSDK.HostName.Contains("test"))
        {
            HUDFPS.GetInstance().ShowStagingWarning();  
        }
        // Seeds from the current millisecond, so only 1000 seeds (0 to 999) are possible.
        UnityEngine.Random.seed = System.DateTime.UtcNow.Millisecond;
        VideoAdsController.GetInstance().InitData();

        //Weekend event - Daily Login
        StandardEventWrapper standardEventWrapper = new StandardEventWrapper();
        if (PPLSDK.IsLoggedIn)
        {
            StandardEventWrapper.GetInstance().LoginEvent();
        }
        // Both campaign requests go out after the scene load has started.
        CampaignController.RequestCampaign(DecisionPoint.checkWeekendEvent);

        //Promotion Event
        CampaignController.RequestCampaign(DecisionPoint.checkPromotionData);
    }

	public int GetAndroidVersion()
	{
		// Starts at -1 and is replaced by the SDK_INT static read from android.os.Build.VERSION.
		int androidVersion = -1;
		using (AndroidJavaClass version = new AndroidJavaClass ("android.os.Build$VERSION"))
		{
			androidVersion = version.GetStatic<int>("SDK_INT");
			Debug.LogWarning("Main.GetAndroidVersion: " + androidVersion);
		}
		return androidVersion;
	}

    IEnumerator showPermissionPopup()
    {
        // GetInt returns 0 for a missing key, which converts to false, so the popup is allowed on
        // first run.
        bool isAlreadyShow = Convert.ToBoolean(PlayerPrefs.GetInt(IS_REQUEST_PERMISSTION_ALREADY));
        if (GetAndroidVersion() < ANDROID_6_VERSION || isAlreadyShow)
            yield break;

        // The popup appears 2.5 seconds after initialize starts this coroutine.
        yield return new WaitForSeconds(2.5f);

        //Open popup for accepting permission request
        GenericMessagePopup popup = (GenericMessagePopup)PopupInSceneManager.inst.SpawnPopup(PopupType.GenericMessagePopup, string.Empty, null);
        popup.SetDescriptionText("AccessPhoneAskingPermission");
        popup.SetupCloseButtonCallback(closePermissionPopup);
    }

    /// <summary>
    /// Close callback for the permission popup. It subscribes OnPermissionAccepted to the
    /// permission check result and stores the asked flag, so the popup never reappears.
    /// </summary>
    bool closePermissionPopup()
    {
        //Assign a callback so when permission dialog close, take action
        PermissionCheck.GetInstance().OnPermissionCheck += OnPermissionAccepted;
        PlayerPrefs.SetInt(IS_REQUEST_PERMISSTION_ALREADY, 1);
        return true;
    }

    void OnPermissionAccepted(string permission, bool isPermitted)
    {
        Debug.LogWarning("Main:OnPermissionAccepted Permission: " + permission + " Permitted: " + isPermitted);
        // Unsubscribes itself, so each subscription handles one permission result.
        PermissionCheck.GetInstance().OnPermissionCheck -= OnPermissionAccepted;
    }

    private void initDeltaDNA()
    {
        DeltaDNAPluginHelper.GetInstance().Init(APP_VERSION_STRING, UniqueIdentifiers.Inst.GetDeviceID());
    }

    /// <summary>
    /// Releases initialize from its wait loop and records whether the bundle was already loaded,
    /// which forwardToScene reads in the AssetBundleWarning case.
    /// </summary>
    public void PlayButtonPressed(bool isBundleLoaded)
    {
        CanStartMiniLoader = true;
        IsHaveBundle = isBundleLoaded;
    }

    /// <summary>
    /// Loads the scene picked by SequenceManager. IsGoToBriefPopupExist tells the level select
    /// scene whether to open the brief popup for the selected level. Any other enum value loads no
    /// scene.
    /// </summary>
    void forwardToScene(int lastUnlockLevel, ComebackSequenceTo forwardScene)
    {
        switch (forwardScene)
        {
            case ComebackSequenceTo.BriefPopup:
                SceneManager.inst.LoadScene("LevelSelect", false, true);
                IsGoToBriefPopupExist = true;
                LevelDataManager.SelectLevelById(lastUnlockLevel);
                break;
            case ComebackSequenceTo.GameScene:
                //NEED TO CALL this when going to level play screen directly from loader screen.
                UserProgressHandler.GetInstance().Controller.IncreaseLevelPlayCount(1);
                // The level is selected before its data is read for the PlayLevel event, which
                // reports the first score target.
                LevelDataManager.SelectLevelById(lastUnlockLevel);
                TALRORALevelData data = (TALRORALevelData)LevelDataManager.GetSelectedLevelData();
                AnalyticsHelper.getInstance().PlayLevel(data.id, data.objective.ToString(), data.scoreTarget[0], false, Analytics.ScreenType.LoadingScreen);
                SceneManager.inst.LoadScene("GameScreen", false, true);
                IsGoToBriefPopupExist = false;
                break;
            case ComebackSequenceTo.AssetBundleWarning:
                // The advent scene comes first; otherwise the player goes to level select if the
                // bundle is loaded, or sees a warning popup that leads to the bundle loader scene.
                if (shouldForwardToAdCalendayScene())
                {
                    SceneManager.inst.LoadScene("HalloweenAdvent", false, true);
                }
                else if(IsHaveBundle)
                {
                    SceneManager.inst.LoadScene("LevelSelect", false, true);
                }
                else
                {
                    PopupInSceneManager.inst.SpawnPopup(PopupType.AssetBundleWarningPopup, string.Empty,
                        (result) => { SceneManager.inst.LoadScene("AssetBundleLoaderScene", false, true); });
                }
                IsGoToBriefPopupExist = false;
                break;
        }
        
        
    }

    void initHolidayEventSystem()
    {
        // Built from the SDK's reward and gift managers; shouldForwardToAdCalendayScene queries it
        // later.
        HolidayEventtRewardManager = new HolidayEventRewardManager(PPLSDK.GoldStore.RewardManager, PPLSDK.GiftManager);

        //Set Datetime allowServerChecks will be false if its Debug Build.
        //Debug Builds are a lot slower and check will simply time out
        if (Debug.isDebugBuild)
        {
            DateTimeUtil.Inst.AllowServerChecks = false;
        }
        else
        {
            DateTimeUtil.Inst.AllowServerChecks = true;
        }   

        itemUnlockedChecker = new TALRORAHolidayItemChecker();
        // Registered after the manager exists, so it can ask the checker whether an item is
        // unlocked.
        HolidayEventtRewardManager.RegisterItemStatusChecker(itemUnlockedChecker.IsItemUnlocked);
    }

    /// <summary>
    /// True only when the "Holloween" campaign is active, the last unlocked level is at least
    /// START_CAMPAIGN_LV and the event has not been visited. For example, level 16 returns false,
    /// and level 20 with the event already visited also returns false.
    /// </summary>
    bool shouldForwardToAdCalendayScene()
    {
        int lastUnlockLevel = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false);
		if (HolidayEventtRewardManager.IsCampaignActive("Holloween") && lastUnlockLevel >= START_CAMPAIGN_LV)
        {
            if (HolidayVisitRecordManager.IsEventAlreadyVisit("Holloween"))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    void initAchievementManager()
    {
        AchievementManager.Init();
    }

    /// <summary>
    /// Pausing ends the analytics session, schedules local notifications and saves manager state.
    /// Resuming restarts the session.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        Debug.LogWarning("Main.OnApplicationPause Pause:" + pause);

        //First, we would like to clean data need to refresh the base on Paused status
        if (pause)
        {
            AnalyticsCenter.getInstance().endSession();
            TALRORALocalNotificationManager.GetInstance().StartNotification();
            BundlePackagemanager.SaveStatusDataWhenQuit();
            AdsPromoManager.GetInstance().SaveStatusDataWhenQuit();
            HolidayVisitRecordManager.SaveAllStatusToFile();
            PopupDisplayRecordManager.SaveData();
            VideoAdsController.GetInstance().SaveStatusDataWhenQuit();
        }
        else
        {
            AnalyticsCenter.getInstance().startSession();
            //Init app in OnApplication Resume instead (it will create a lot of events, and will goes outdate sometimes)
			if (isInit)
			{
                AnalyticsHelper.getInstance().OpenApp();
			}
            
            // Queued notifications are cancelled on every resume after the first launch.
            if (!isFirstLaunch)
            {
                //Delete all queued notifications
                TALRORALocalNotificationManager.GetInstance().CancelAllNotification();
            }

            PlayerPrefs.SetInt("FirstLaunch", 1);
            isFirstLaunch = false;
        }


        if (pause)
        {
            if (GameScenes.GameSceneManager.inst != null)
            {
                // A pause popup is shown only during gameplay or an active booster, and only when
                // no tutorial, running check or in-game booster blocks it.
                if (SceneStateManager.CurrentScene == SceneStateManager.SceneStateType.GamePlayScene || SceneStateManager.CurrentScene == SceneStateManager.SceneStateType.BoosterActive)//use to check is pause button avaliable
                {
                    if (PopupInSceneManager.inst != null && TutorialManager.inst.IsOn() == false && GameScenes.GameSceneManager.IsRunning && GUIManager.inst != null && BoosterManager.inst.CurrentActiveIngameBooster == null)
                    {
                        GUIManager.inst.ShowPausePopup();
                    }
                }
            }

            // The weekend event state is saved on every pause, even outside gameplay.
            WeekendEventManager.GetInstance().SaveStatus();
        }
    }
    
    /// <summary>
    /// Ends the analytics session and saves the same state as pausing, but schedules no
    /// notifications.
    /// </summary>
    void OnApplicationQuit()
    {
        Debug.LogWarning("Main.OnApplicationQuit Pause");

        Debug.LogWarning("Main.OnApplicationQuit : FlurryAndroid.onEndSession()");
        AnalyticsCenter.getInstance().endSession();
        BundlePackagemanager.SaveStatusDataWhenQuit();
        AdsPromoManager.GetInstance().SaveStatusDataWhenQuit();
        HolidayVisitRecordManager.SaveAllStatusToFile();
        PopupDisplayRecordManager.SaveData();
        VideoAdsController.GetInstance().SaveStatusDataWhenQuit();
        WeekendEventManager.GetInstance().SaveStatus();
    }

    void ConvertStoreAssetsToDictionary(Soomla.Store.IStoreAssets storeAsset, Dictionary<string, string> outCurrencyNames, Dictionary<string, float> outCurrencyValue)
    {
        // With either output map null, nothing is cleared or filled.
        if (outCurrencyNames == null || outCurrencyValue == null)
            return;

        outCurrencyNames.Clear();
        outCurrencyValue.Clear();

        Soomla.Store.VirtualCurrencyPack[] currencies = storeAsset.GetCurrencyPacks();
        for (int i = 0; i < currencies.Length; i++)
        {
            // Both maps are keyed by market product id. Dictionary.Add throws on a repeated id,
            // and a pack that is not bought through the market gives a null purchaseType here.
            Soomla.Store.PurchaseWithMarket purchaseType = currencies[i].PurchaseType as Soomla.Store.PurchaseWithMarket;
            outCurrencyNames.Add(purchaseType.MarketItem.ProductId, currencies[i].Name);
            // The market price is converted to float for the AppsFlyer price map.
            outCurrencyValue.Add(purchaseType.MarketItem.ProductId, (float)purchaseType.MarketItem.Price);
        }
    }
}

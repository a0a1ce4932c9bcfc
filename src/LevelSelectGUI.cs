/*
 * Drives the level-select map overlay. It places the top, left and right panels against the screen
 * size and routes raw press, hold and release rays to its buttons in a fixed priority order. It
 * also keeps the gold, mail, bundle and promotion countdown, and weekend-event labels current.
 * Start stores the static instance, plays the sequence-driven panel entrances, subscribes to gold
 * changes and then calls Initialize, which collapses the side bar and builds the left-panel icons.
 * Bundle and promotion icons share numbered slots under LeftPanel named Anim/Package_N. Each kind
 * is tracked by three parallel dictionaries (button, countdown label, last drawn second) that the
 * show, hide and activate methods keep in step.
 */
using ChartboostSDK;
using NorneRel.Request;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Update only relays layout and polls Google Play messages; the countdown labels advance only when
/// the public UpdateTimeForIcon is called.
/// </summary>
public class LevelSelectGUI : MonoBehaviour {
    private const int TOTAL_LEFTSIDE_ICON = 4;
    public Transform TopPanel;
    public Transform RightPanel;
    public Transform LeftPanel;
    /// <summary>
    /// NormalHeartBar and ExtraHearBar are alternatives: UpdateSwitchHeartBar keeps exactly one of
    /// them active, depending on whether the extra-heart permanent booster was bought.
    /// </summary>
    public Transform NormalHeartBar;
    public Transform ExtraHearBar;

    /// <summary>
    /// Buttons that fan out below BtnOption when the side bar opens; index order sets both their
    /// vertical slot and their animation delay. Initialize appends BtnGooglePlaySignout, so it
    /// takes the last slot.
    /// </summary>
    public List<Button2D> sideBarBtns;
    public Button2D BtnMail;
    public Button2D BtnOption;
    public Button2D BtnSound;
    public Button2D BtnMusic;
    public Button2D BtnTrophy;
    public Button2D BtnHow;
    public Button2D BtnShop;
    public Button2D BtnGold;
    public Button2D BtnMailToSupport;
    public Button2D BtnGPAchievement;
    public Button2D BtnGooglePlaySignout;
    public Button2D BtnWeekend;
    /// <summary>
    /// Its IsOn state is set to the opposite of the SDK login state each time the side bar opens.
    /// </summary>
    public Button2DSwitch BtnFacebook;
    public HeartBar HeartBarUI;
    public HeartBarExtra HeartBarExtraUI;
    public TextCtrl TxtGoldCount;
    public TextCtrl TxtMessageCount;
    public TextCtrl TxtWeekendTimeCount;
    public Transform ShowGoldTutorialPerfab;
    public Transform MailDisplay;
    /// <summary>
    /// True only during the one-second wait inside startShowGold, before the chapter gate popup
    /// appears.
    /// </summary>
    public bool IsOnTutorial = false;
    /// <summary>
    /// Set by showHeartBar when the top panel was force-hidden for a sequence event;
    /// ShowHeartBarWithDelay consumes it and clears it.
    /// </summary>
    public bool IsWaitForHeartBarSequence = false;

    public Button2D ChartBoostMoreAppButton;
    /// <summary>
    /// Starts true so that the ToggleOption call in Initialize flips it and the side bar begins
    /// collapsed.
    /// </summary>
    private bool isSideBarShowing = true;
    private bool isGUIShowing = false;


    /// <summary>
    /// Last instance to run Start wins; GetInstance returns null until some instance has started.
    /// </summary>
    private static LevelSelectGUI instance;
    /// <summary>
    /// Static so a newly loaded level-select screen can show the last known mail count (already
    /// clamped to 99) at once, while a fresh message request is still pending.
    /// </summary>
    private static int mailCountCache = 0;
    private FinishShowDelayHeartBar showHeartBarCallback;
    private int lastBundleSecondTime = -1;
    /// <summary>
    /// Gate for the bundle and promotion countdowns in UpdateTimeForIcon. Any shown icon sets it
    /// true; ShowBundleIcon and ShowPromoIcon set it false when the map they just removed from
    /// becomes empty.
    /// </summary>
    private bool isUpdateTimeForBundleIcon = false;
    private bool isAlreadyShowMoreApp = false;
    /// <summary>
    /// True while a Facebook login started from this screen is in flight, so further taps on the
    /// Facebook button are ignored until the callback runs.
    /// </summary>
    private bool isLogginIn = false;
    /// <summary>
    /// Both start at -1 so the first weekend update always writes the label; afterwards the label
    /// is rewritten only when the day count or the minute component changes.
    /// </summary>
    private int previousDayLeftForWeekend = -1;
    private int previousMinLeftForWeekend = -1;

    //Promotion Icon 
    public Transform IconPackParent1;
    public Transform IconPackParent2;
    public Transform IconPackParent3;

    public Transform StarterBundleIcon;
    public Transform HeartBucketBundleIcon;
    public Transform FirstTimeBuyBundleIcon;
    public Transform PromoPackageIcon;

    /// <summary>
    /// Keyed by bundle type. bundleLastTime holds the TimeSpan.Seconds value last written to the
    /// label, with -1 meaning the next update must redraw.
    /// </summary>
    private Dictionary<BundleEventData.BundleType, Button2D> bundleIconMap;
    private Dictionary<BundleEventData.BundleType, TextCtrl> bundleTimeCountMap;
    private Dictionary<BundleEventData.BundleType, int> bundleLastTime;

    /// <summary>
    /// Same three-way bookkeeping as the bundle maps, but keyed by promotion name.
    /// </summary>
    private Dictionary<string, Button2D> promoIconMap;
    private Dictionary<string, TextCtrl> promoTimeCountMap;
    private Dictionary<string, int> promoLastTime;

    private bool showDebugButtons;

    // Use this for initialization
    void Start () {
        // Set before the layout and sequence steps so that GetInstance already returns this object
        // while they and Initialize run.
        instance = this;
        UpdateLayout();
        showHeartBar();
        showGUI();
        SubscribeGoldChangedEvent();
        // Initialize runs last because it relies on the panels already being positioned and the
        // gold subscription being in place.
        Initialize();
    }

    private void UpdateLayout()
    {
        // Screen pixels are divided by Main.APP_SCALE to get local units, putting RightPanel at
        // the top-right corner. For example, a 1080 x 1920 screen with an APP_SCALE of 2 gives
        // (540, 960).
        RightPanel.localPosition = new Vector3(
            Screen.width / Main.APP_SCALE,
            Screen.height / Main.APP_SCALE,
            RightPanel.transform.localPosition.z);

        // Half the scaled width puts TopPanel at the top centre; with the same example it lands at
        // (270, 960).
        TopPanel.localPosition = new Vector3(
            Screen.width/ 2 / Main.APP_SCALE,
            Screen.height / Main.APP_SCALE,
            TopPanel.localPosition.z);

        // Top-left corner: x is 0 and y is the scaled screen height.
        LeftPanel.localPosition = new Vector3(
            0f,
            Screen.height / Main.APP_SCALE,
            RightPanel.transform.localPosition.z);

        // Anchors the more-apps button to the bottom-right corner while keeping its own depth.
        ChartBoostMoreAppButton.transform.localPosition = new Vector3(Screen.width / Main.APP_SCALE, 0f, ChartBoostMoreAppButton.transform.localPosition.z);
    }
    private void OnGUI()
    {
        
    }
    // Update is called once per frame
    void Update () {
        // Relays out every frame for as long as Main.doUpdateLayout stays set.
        if (Main.doUpdateLayout)
        {
            UpdateLayout();
        }
        // Polled every frame, because Google Play sign-in results arrive as queued messages rather
        // than callbacks into this class.
        checkPlayServiceMessage();
    }

    public void Initialize()
    {
        updateGold();
        // When logged in, the cached count is shown at once and then replaced by the size of the
        // list returned by GetMessage through setupMessage.
        if (PPLSDK.IsLoggedIn)
        {
            setupMailCount(mailCountCache);
            PPLSDK.RequestCenter.GetMessage(setupMessage);
        }
        else
        {
            // When logged out, the badge is hidden and mailCountCache is reset to 0 by
            // setupMailCount.
            setupMailCount(0);
        }
        // On the first call isSideBarShowing is true, so this collapses the side bar. A later call
        // while the bar is already collapsed leaves it collapsed.
        if (isSideBarShowing)
        {
            ToggleOption();
        }

        UpdateMaxHeartNumber();

        UpdateSwitchHeartBar();

        // Replaces all three bundle maps and all three promotion maps, so ProcessInput and
        // UpdateTimeForIcon need this to have run before they touch the maps.
        setupBundleAndPromotionIcon();

        enableWeekendButton(WeekendEventManager.GetInstance().IsActive());

        // The check is delayed by 0.3 s before the shop button's idle animation is set; see
        // stopBasket.
        StartCoroutine(stopBasket());

        StandardEventWrapper.GetInstance().SetFurthestLevel();

        BtnGPAchievement.gameObject.SetActive(true);
        // Appended after the scene-assigned side bar buttons, so it opens into the lowest slot and
        // animates last.
        sideBarBtns.Add(BtnGooglePlaySignout);

        Sprite loginSprite;
        // The achievement icon and the visibility of the sign-out button follow the current
        // sign-in state. checkPlayServiceMessage applies the same two states later when sign-in or
        // sign-out finishes.
        if (GooglePlayServiceManager.IsSignIn())
        {
            Debug.LogWarning("LevelSelectGUI:Initialize GooglePlay is SignIN");
            loginSprite = SpriteManager.GetSpriteByKey("AchievementShow", SpriteManager.Category.Generic);
            BtnGooglePlaySignout.gameObject.SetActive(true);
        }
        else
        {
            loginSprite = SpriteManager.GetSpriteByKey("AchievementLogin", SpriteManager.Category.Generic);
            Debug.LogWarning("LevelSelectGUI:Initialize GooglePlay is SignIN");
            BtnGooglePlaySignout.gameObject.SetActive(false);
        }

        // The icon is found by the fixed child path Anim/Sprite/icon, which the achievement button
        // prefab must contain.
        SpriteRenderer spriteRenderer = BtnGPAchievement.transform.Find("Anim/Sprite/icon").GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = loginSprite;
    }

    /// <summary>
    /// Only the number of returned requests is used; it becomes the mail badge count.
    /// </summary>
    private void setupMessage(List<RequestData> requestList)
    {
        setupMailCount(requestList.Count);
    }

    /// <summary>
    /// After 0.3 s, stops the shop button's idle animation when every available permanent booster
    /// is already owned.
    /// </summary>
    private IEnumerator stopBasket()
    {
        yield return new WaitForSeconds(.3f);
        StopShopButtonAnimation(isAllBoosterPurchase());
    }

    /// <summary>
    /// BtnShop must actually be a Button2DMultiIdle, otherwise the cast throws
    /// InvalidCastException.
    /// </summary>
    public void StopShopButtonAnimation(bool shouldStop)
    {
        Debug.LogWarning("LevelSelectGUI:StopShopButtonAnimation shouldStop: "+shouldStop);
        ((Button2DMultiIdle)BtnShop).SetPlayStopIdle(shouldStop);
    }

    /// <summary>
    /// Returns true when the key from BoosterData.PermanentBoosterDict for each available permanent
    /// booster appears in the bought list. It also returns true when no permanent boosters are
    /// available. For example, two available boosters with only one bought returns false.
    /// </summary>
    private bool isAllBoosterPurchase()
    {
        bool isAllPurchase = true;
        List<string> boughtBoosterList = UserProgressHandler.GetInstance().Controller.GetPermanentBoosters().ToList();
        List<BoosterTypeDef> availableBooster = BoosterManager.inst.GetAvaliableBoosterByType(BoosterUsageTypeDef.PermanantBooster);
        foreach (var currentBooster in availableBooster)
        {
            var isPurchased = boughtBoosterList.Contains(BoosterData.PermanentBoosterDict[currentBooster]);
            // The loop keeps going after the first miss; the result is only the AND of all checks.
            if(!isPurchased)
            {
                isAllPurchase = false;
            }
        }
        return isAllPurchase;
    }

    /// <summary>
    /// Paired with UnsubscribeGoldChangedEvent. The Facebook login path drops the subscription
    /// during login and restores it in the login callback.
    /// </summary>
    public void SubscribeGoldChangedEvent()
    {
        PPLSDK.GoldStore.OnGoldChanged += onCurrencyBalanceChanged;
    }
    
    public void UnsubscribeGoldChangedEvent()
    {
        PPLSDK.GoldStore.OnGoldChanged -= onCurrencyBalanceChanged;
    }

    /// <summary>
    /// Removes the handler so the gold store no longer calls updateGold on this destroyed
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        UnsubscribeGoldChangedEvent();
    }

    /// <summary>
    /// Returns true when a control consumed the input, checking controls in a fixed order where the
    /// first hit returns. All input is refused with false while LoginHelper reports a login in
    /// progress. The gold button with an inactive market, the achievement button and the sign-out
    /// button handle the press but fall through to the later checks.
    /// </summary>
    public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {

        if (LoginHelper.GetInstance().IsLoggingIn())
        {
            return false;
        }

        if (BtnOption != null && BtnOption.ProcessInput(pressed, hold, released, ray))
        {
            // ToggleOption flips isSideBarShowing before this check, so the analytics event
            // reports the new state; a bar that just closed logs ButtonOptionClose.
            ToggleOption();

            if (!isSideBarShowing)
            {
                AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonOptionClose");
            }
            else
            {
                AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonOptionOpen");
            }
            return true;
        }


        if (BtnMail != null && BtnMail.ProcessInput(pressed, hold, released, ray))
        {
            // Logged-in players get the message center, whose callback refreshes the badge count.
            // Others get the Facebook prompt with a MessageCenter argument.
            if (PPLSDK.IsLoggedIn)
            {
                PopupInSceneManager.inst.SpawnPopup(PopupType.MessageCenterPopup, string.Empty, messageCenterCallback);
            }
            else
            {
                PopupInSceneManager.inst.SpawnPopup(PopupType.FirstFacebookPromptPopup, "MessageCenter");
            }
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonMail");
            return true;
        }
        if (BtnSound != null && BtnSound.ProcessInput(pressed, hold, released, ray))
        {
            // The switch is read after the button has processed the input, and the analytics name
            // is chosen from that value.
            var soundOn = GameSetting.GetSwtich(GameSettingSwtichType.Sound);
            if (!soundOn)
            {
                AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonSoundOff");
            }
            else
            {
                AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonSoundOn");
            }
            return true;
        }
        if (BtnMusic != null && BtnMusic.ProcessInput(pressed, hold, released, ray))
        {
            var musicOn = GameSetting.GetSwtich(GameSettingSwtichType.Music);
            if (!musicOn)
            {
                AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonMusicOff");
            }
            else
            {
                AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonMusicOn");
            }
            return true;
        }
        // The trophy button consumes the input here without any further action.
        if (BtnTrophy != null && BtnTrophy.ProcessInput(pressed, hold, released, ray))
        {
            return true;
        }
        if (BtnHow != null && BtnHow.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.SpawnPopup(PopupType.HowToPlayPopup, string.Empty);
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonHowToPlay");
            return true;
        }
        if (BtnShop != null && BtnShop.ProcessInput(pressed, hold, released, ray))
        {
            AnalyticsHelper.getInstance().ViewScreen(Analytics.ScreenType.PermaShopScreen, Analytics.ScreenType.MapScreen);
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonShop");
            // The component's GameObject name is passed as the popup argument.
            PopupInSceneManager.inst.SpawnPopup(PopupType.ShopPopup, name, null);
            return true;
        }
        if (BtnGold != null && BtnGold.ProcessInput(pressed, hold, released, ray))
        {
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonGoldStore");
            // The gold shop opens only when the market is active. The purchase listener added here
            // removes itself in onPurchaseSuccessCallback after the first reported purchase.
            if (PPLSDK.GoldStore != null && PPLSDK.GoldStore.IsGoldMarketActive)
            {
                AnalyticsHelper.getInstance().ViewScreen(Analytics.ScreenType.GoldScreen, Analytics.ScreenType.MapScreen);
                GoldStoreManager.Instance.OnGoldAdded.AddListener(onPurchaseSuccessCallback);
                PopupInSceneManager.inst.SpawnPopup(PopupType.GoldShopPopup, string.Empty);
                return true;
            }
        }
        // BtnFacebook.ProcessInput is evaluated before the isLogginIn test, so the button still
        // receives the ray during a login, but the tap is ignored.
        if (BtnFacebook != null && BtnFacebook.ProcessInput(pressed, hold, released, ray) && !isLogginIn)
        {
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonFacebook");
            if (PPLSDK.IsLoggedIn)
            {

                PopupInSceneManager.inst.SpawnPopup(PopupType.LogoutPopup, string.Empty);
                // Logging out also clears the booster status held by BoosterManager for the
                // current game start.
                BoosterManager.inst.ClearCurrentStarGameBoosterStatueToList();
            }
            else
            {
                // The gold subscription is dropped for the duration of the login and restored in
                // the callback whether the login succeeded or not.
                UnsubscribeGoldChangedEvent();
                isLogginIn = true;
                LoginHelper.GetInstance().Login((bool success) =>
                {
                    isLogginIn = false;
                    SubscribeGoldChangedEvent();
                    if (success)
                    {
                        StandardEventWrapper.GetInstance().LoginEvent();
                        // The old icons are destroyed without the automatic rebuild, then rebuilt
                        // once from save data, which may differ after login.
                        hideAllBundleAndPromoIcon(false);
                        setupBundleAndPromotionIcon();
                    }
                    else
                    {
                        PopupInSceneManager.inst.SpawnPopup(PopupType.ErrorPopup, string.Empty);
                    }
                });
            }
            return true;
        }
        // Both heart bars report under the same analytics name.
        if (HeartBarUI != null && HeartBarUI.ProcessInput(pressed, hold, released, ray))
        {
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonHearts");
            return true;
        }
        if (HeartBarExtraUI != null && HeartBarExtraUI.ProcessInput(pressed, hold, released, ray))
        {
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonHearts");
            return true;
        }
        if (BtnMailToSupport != null && BtnMailToSupport.ProcessInput(pressed, hold, released, ray))
        {
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonMailToSupoort");
            string url = GameConfig.inst.GetSupportURL();
            //Escape the url and put a escaped version of the + into the body text
            url = WWW.EscapeURL(url).Replace("+", "%2B");
            PPLSDK.SendFeedbackViaEmail(url, "Feedback");
            return true;
        }

        // When not signed in, Init is called; the icon only changes once checkPlayServiceMessage
        // later sees the connect-finish message.
        if (BtnGPAchievement != null && BtnGPAchievement.ProcessInput(pressed, hold, released, ray))
        {
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonGooglePlayAchievements");
            if(GooglePlayServiceManager.IsSignIn())
            {
                GooglePlayServiceManager.ShowAchievement();
            }
            else
            {
                GooglePlayServiceManager.Init();
            }
        }

        // Checked only while the sign-out button is active, which it is only when signed in.
        if (BtnGooglePlaySignout != null && BtnGooglePlaySignout.gameObject.activeSelf && BtnGooglePlaySignout.ProcessInput(pressed, hold, released, ray))
        {
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonGooglePlaySignout");
            if (GooglePlayServiceManager.IsSignIn())
            {
                GooglePlayServiceManager.SignOut();
            }
        }


        //Handle Bundle Button
        foreach (var bundleType in bundleIconMap.Keys)
        {
            // A press on a bundle icon opens the popup named by the bundle data, with the bundle
            // type as its argument. The input is consumed even when no bundle data exists for that
            // type.
            if (bundleIconMap[bundleType] != null && bundleIconMap[bundleType].ProcessInput(pressed, hold, released, ray))
            {
                Debug.LogWarning("BundleType Press: " + bundleIconMap[bundleType].name);
                BundleEventData currentPackageData = BundlePackagemanager.GetExistBundleFromType(bundleType);
                if (currentPackageData == null)
                {
                    return true;
                }

                PopupInSceneManager.inst.SpawnPopup(currentPackageData.PopupName, currentPackageData.BundlePackageType.ToString());
                return true;
            }
        }

        //Handle Promotion Button
        foreach (var promoName in promoIconMap.Keys)
        {
            // The spawned popup must carry an AdsPromotionPopup component, which receives the
            // promotion data after spawning.
            if (promoIconMap[promoName] != null && promoIconMap[promoName].ProcessInput(pressed, hold, released, ray))
            {
                PromopackageData currentPromoData = AdsPromoManager.GetInstance().GetExistPromotionDataFromType(promoName);
                if( currentPromoData == null)
                {
                    return true;
                }
                GameObject promoPopup = PopupInSceneManager.inst.SpawnPopup(currentPromoData.PopupType, string.Empty).transform.gameObject;
                AdsPromotionPopup popupLogic = promoPopup.GetComponent<AdsPromotionPopup>();
                popupLogic.SetupPromoData(currentPromoData);
                return true;
            }
        }

        //Handle Weekend Event Button
        if (BtnWeekend != null && BtnWeekend.ProcessInput(pressed, hold, released, ray))
        {
            // A completed weekend event is given a chance to reset its status before the entry
            // popup opens.
            AnalyticsHelper.getInstance().FrontScreenButtonClicked("ButtonWeekendEvent");
            //Handle Event Complete Issue Condition
            if (WeekendEventManager.GetInstance().IsEventComplete)
            {
                WeekendEventManager.GetInstance().CheckResetEventCompleteStatus();
            }
            PopupInSceneManager.inst.SpawnPopup(PopupType.EntryWeeklyChallengePopup, string.Empty);
            return true;
        }

        // False tells the caller that no control here took the input.
        return false;
    }

    private void setEnableForAllRightPanelButton(bool enable)
    {
        Debug.LogWarning("LevelSelectGUI:setEnableForAllRightPanelButton :" + enable);
    }

    private void moreAppCloseCallBack(CBLocation location)
    {
        Debug.LogWarning("LevelSelectGUI:moreAppCloseCallBack");
        setEnableForAllRightPanelButton(true);
    }

    /// <summary>
    /// Checks only the two heart bars and sends no analytics, unlike the same checks in
    /// ProcessInput.
    /// </summary>
    public bool ProcessInputForHeartBar(bool pressed, bool hold, bool released, Ray ray)
    {
        if (HeartBarUI != null && HeartBarUI.ProcessInput(pressed, hold, released, ray))
        {            
            return true;
        }
        if (HeartBarExtraUI != null && HeartBarExtraUI.ProcessInput(pressed, hold, released, ray))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Acts only on a change of state. Showing activates TopPanel and then either hands RightPanel
    /// to SequenceManager, when a sequence event applies at the last unlocked node, or simply
    /// activates it. Hiding only clears the flag and leaves the panels as they are.
    /// </summary>
    public void SetShowGUI(bool show)
    {
        if (show)
        {
            if (!isGUIShowing)
            {
                isGUIShowing = true;
                TopPanel.gameObject.SetActive(true);
                if (SequenceManager.IsAssetShouldPlayFromSequenceEvent(RightPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false)))
                {
                    SequenceManager.SetDisplayForAsset(RightPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
                }
                else
                {
                    RightPanel.gameObject.SetActive(true);
                }
            }
        
        }
        else
        {
            if (isGUIShowing)
            {
                isGUIShowing = false;
            }
        }
    }

    public static LevelSelectGUI GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Changes the label only, showing the store balance plus amount; for example, a balance of 120
    /// and an amount of 30 display 150. ClearFakeGold, or any gold-changed event through
    /// updateGold, puts back the real balance.
    /// </summary>
    public void AddFakeGold(int amount)
    {
        TxtGoldCount.Text = (PPLSDK.GoldStore.GetGoldLeft() + amount).ToString();
    }

    public void ClearFakeGold()
    {
        TxtGoldCount.Text = PPLSDK.GoldStore.GetGoldLeft().ToString();
    }

    public void StartShowGoldTutorial()
    {
        StartCoroutine(startShowGold());
    }

    /// <summary>
    /// Both bars are refreshed even though only one of them is active at a time.
    /// </summary>
    public void UpdateMaxHeartNumber()
    {
        HeartBarUI.UpdateMaxHeartNumber();
        HeartBarExtraUI.UpdateMaxHeartNumber();
        
    }

    /// <summary>
    /// Chooses the extra heart bar when the PlusMaxHeart permanent booster has been bought, and the
    /// normal bar otherwise.
    /// </summary>
    public void UpdateSwitchHeartBar()
    {
        List<string> boughtBoosterList = UserProgressHandler.GetInstance().Controller.GetPermanentBoosters().ToList();
        if (boughtBoosterList.Contains(BoosterData.PermanentBoosterDict[BoosterTypeDef.PlusMaxHeart]))
        {
            ExtraHearBar.gameObject.SetActive(true);
            NormalHeartBar.gameObject.SetActive(false);
        }
        else
        {
            ExtraHearBar.gameObject.SetActive(false);
            NormalHeartBar.gameObject.SetActive(true);
        }     
    }

    /// <summary>
    /// The weekend label is always updated. Bundle and promotion countdowns run only while the gate
    /// flag is set. Each label is redrawn only when the TimeSpan's Seconds component changes, as
    /// HH:MM:SS; for example, 1 h 5 m 9 s shows 01:05:09.
    /// </summary>
    public void UpdateTimeForIcon()
    {
        updateTimeCountForWeekendEvent();

        if ( isUpdateTimeForBundleIcon && bundleTimeCountMap != null && bundleLastTime != null)
        {
            foreach (var packageType in bundleTimeCountMap.Keys.ToList())
            {
                if (bundleTimeCountMap.ContainsKey(packageType) && bundleLastTime.ContainsKey(packageType)) {

                    TimeSpan timeDiffer = BundlePackagemanager.GetTimeDifferentFromStartTime(packageType);
                    // -1 in the last-time map forces the first draw. When the span reaches exactly
                    // zero, the first frame draws 00:00:00 and stores 0. The next frame then fails
                    // the inequality and falls to the expiry check below, as does any negative
                    // span.
                    if (bundleLastTime[packageType] != timeDiffer.Seconds && timeDiffer.TotalSeconds >= 0)
                    {

                        if (bundleTimeCountMap[packageType] != null)
                        {
                            bundleTimeCountMap[packageType].Text = timeDiffer.Hours.ToString("D2") + ":" + timeDiffer.Minutes.ToString("D2") + ":" + timeDiffer.Seconds.ToString("D2");
                        }
                        bundleLastTime[packageType] = timeDiffer.Seconds;
                    }
                    else if (timeDiffer.TotalSeconds <= 0)
                    {
                        // May call back into ShowBundleIcon(type, false), which removes keys from
                        // these dictionaries, so the loop walks a copy of the keys.
                        BundlePackagemanager.CheckTimeAndUpdateStatus(packageType, false);
                    }
                }
            }

            // Same redraw-and-expiry logic as the bundle loop, applied to promotions by name.
            foreach (var promoName in promoTimeCountMap.Keys)
            {
                if (promoTimeCountMap.ContainsKey(promoName) && promoLastTime.ContainsKey(promoName))
                {

                    TimeSpan timeDiffer = AdsPromoManager.GetInstance().GetTimeDifferentFromStartTime(promoName);
                    if (promoLastTime[promoName] != timeDiffer.Seconds && timeDiffer.TotalSeconds >= 0)
                    {

                        if (promoTimeCountMap[promoName] != null)
                        {
                            promoTimeCountMap[promoName].Text = timeDiffer.Hours.ToString("D2") + ":" + timeDiffer.Minutes.ToString("D2") + ":" + timeDiffer.Seconds.ToString("D2");
                        }
                        promoLastTime[promoName] = timeDiffer.Seconds;

                    }
                    else if( timeDiffer.TotalSeconds <= 0)
                    {
                        AdsPromoManager.GetInstance().CheckTimeAndUpdateStatus(promoName, false);
                    }   
                }
            }
        }   
    }

    /// <summary>
    /// Hides the weekend button once the event is no longer active. With more than a day left, it
    /// shows whole days, plural only when the fractional day count is at least 2: 1.5 days reads 1
    /// DAY and 2.3 days reads 2 DAYS. Otherwise it shows hours or minutes, redrawn when the minute
    /// component changes.
    /// </summary>
    private void updateTimeCountForWeekendEvent()
    {
        bool isEventActive = WeekendEventManager.GetInstance().IsActive(DateTime.Now);
        if( !isEventActive)
        {
            enableWeekendButton(false);
            return;
        }

        bool isExpireLagerThenDay = WeekendEventManager.GetInstance().CurrentWeekendEvent.IsExpireDatePeriodLogerThanDay(DateTime.Now);
        if (isExpireLagerThenDay)
        {
            int dayLeft = WeekendEventManager.GetInstance().CurrentWeekendEvent.GetTotalDateUntilExpire(DateTime.Now);
            double dayLeftFloat = WeekendEventManager.GetInstance().CurrentWeekendEvent.GetTotalDateUntilExpireFloat(DateTime.Now);
            if (previousDayLeftForWeekend != dayLeft)
            {
                string dayString = " DAY";
                if (dayLeftFloat >= 2)
                {
                    dayString += "S";
                }
                TxtWeekendTimeCount.Text = dayLeft.ToString() + dayString;
                previousDayLeftForWeekend = dayLeft;
            }
        }
        else {
            TimeSpan banDuration = WeekendEventManager.GetInstance().CurrentWeekendEvent.GetTimeSpanUntilSeasonExpire(DateTime.Now);
            if( previousMinLeftForWeekend != banDuration.Minutes)
            {
                // For example, 3 h 15 m reads 3 HOURS, 45 m reads 45 MINS and 1 m reads 1 MIN.
                if (banDuration.Hours > 1)
                {
                    // Hours
                    TxtWeekendTimeCount.Text = banDuration.Hours.ToString() + " HOURS";
                }
                else
                {
                    string timeString = " MIN";
                    if( banDuration.Minutes != 1)
                    {
                        timeString += "S";
                    }
                    TxtWeekendTimeCount.Text = banDuration.Minutes.ToString() + timeString;
                }

                previousMinLeftForWeekend = banDuration.Minutes;
            }
        }
    }

    /// <summary>
    /// Both disables input and deactivates the object, so a hidden weekend button cannot be hit.
    /// </summary>
    private void enableWeekendButton(bool enable)
    {
        BtnWeekend.EnableButton(enable);
        BtnWeekend.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Deactivates the object referenced by StarterBundleIcon, the template that initialBundleIcon
    /// clones for starter packs, and only while countdowns are being run.
    /// </summary>
    public void HideBundleIconDuringAdventureSceneSequence()
    {
        if (isUpdateTimeForBundleIcon)
        {
            StarterBundleIcon.transform.gameObject.SetActive(false);
        }
        
    }

    private void selectHaloweenIconAnimation()
    {

    }

    /// <summary>
    /// IsOnTutorial stays true for the one-second wait before the chapter gate popup is spawned
    /// with its fixed argument.
    /// </summary>
    IEnumerator startShowGold()
    {
        IsOnTutorial = true;
        yield return new WaitForSeconds(1f);
        PopupInSceneManager.inst.SpawnPopup(PopupType.ChapterGatePopup, "10001");
        IsOnTutorial = false;
    }

    /// <summary>
    /// The passed balance is ignored; updateGold reads the store again.
    /// </summary>
    private void onCurrencyBalanceChanged(int goldLeft)
    {
        updateGold();
    }

    private void updateGold()
    {
        // A NullReferenceException from a missing label or store is logged instead of thrown,
        // since gold events can still reach this handler.
        try
        {
            TxtGoldCount.Text = PPLSDK.GoldStore.GetGoldLeft().ToString();
        }
        catch (NullReferenceException)
        {
            Debug.Log("Trying to access deleted Level Select GUI");
        }
    }

    /// <summary>
    /// An empty or null result leaves the badge unchanged; a non-numeric string makes int.Parse
    /// throw FormatException.
    /// </summary>
    private void messageCenterCallback(string countString)
    {
        if (!string.IsNullOrEmpty(countString))
        {
            setupMailCount(int.Parse(countString));
        }
    }

    private void setupMailCount(int count)
    {
        // Badge visibility is decided before clamping, so any positive count shows it.
        MailDisplay.gameObject.SetActive(count > 0);
        if (count > 99)
        {
            // Counts above 99 display as 99, and the clamped value is what gets cached; for
            // example, 150 shows and caches 99.
            count = 99;
        }
        TxtMessageCount.Text = count.ToString();
        mailCountCache = count;
    }

    private void ToggleOption()
    {

        // Each button is placed 80 units below BtnOption per slot, so index 0 sits 80 below and
        // index 2 sits 240 below. Every side bar button needs a BoxCollider2D, which is enabled
        // only while the bar is open.
        isSideBarShowing = !isSideBarShowing;
        if (isSideBarShowing)
        {
            BtnFacebook.IsOn = !PPLSDK.IsLoggedIn;
            for (int i = 0; i < sideBarBtns.Count; i++)
            {
                
                // Opening staggers the buttons top-down by 0.1 s each: index 0 starts at once and
                // index 3 after 0.3 s.
                sideBarBtns[i].SetShow(true, i * 0.1f);
                sideBarBtns[i].GetComponent<BoxCollider2D>().enabled = true;
                sideBarBtns[i].transform.localPosition = new Vector3(sideBarBtns[i].transform.localPosition.x, BtnOption.transform.localPosition.y - 80 * (i + 1), sideBarBtns[i].transform.localPosition.z);
            }
        }
        else
        {
            for (int i = 0; i < sideBarBtns.Count; i++)
            {
                // Closing reverses the stagger. With four buttons the delays are 0.3, 0.2, 0.1 and
                // 0 s, so the lowest button leaves first.
                sideBarBtns[i].SetShow(false, (sideBarBtns.Count - i - 1) * 0.1f);
                sideBarBtns[i].GetComponent<BoxCollider2D>().enabled = false;
                sideBarBtns[i].transform.localPosition = new Vector3(sideBarBtns[i].transform.localPosition.x, BtnOption.transform.localPosition.y - 80 * (i + 1), sideBarBtns[i].transform.localPosition.z);
            }
        }
    }

    public void HeartBarShowCallBack()
    {
    }

    /// <summary>
    /// Returns false unless showHeartBar deferred the top panel. The flag is cleared once the
    /// coroutine starts, so a second call returns false.
    /// </summary>
    public bool ShowHeartBarWithDelay()
    {
        if (!IsWaitForHeartBarSequence)
        {
            return false;
        }
        StartCoroutine(startShowHeartbarWithDelay());
        IsWaitForHeartBarSequence = false;
        return true;
    }

    IEnumerator startShowHeartbarWithDelay()
    {
        // After 1.3 s the top panel is shown through SequenceManager, and only if the sequence
        // event still applies at the last unlocked node.
        yield return new WaitForSeconds(1.3f);
        if (SequenceManager.IsAssetShouldPlayFromSequenceEvent(TopPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false)))
        {
            SequenceManager.SetDisplayForAsset(TopPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
        }
    }

    /// <summary>
    /// There are three outcomes. If a sequence event applies but the asset should not display yet,
    /// it is set for display now. If the event applies and the asset should display, the panel is
    /// forced hidden and left for ShowHeartBarWithDelay. With no event, the bar slides in.
    /// </summary>
    private void showHeartBar()
    {  
        if (SequenceManager.IsAssetShouldPlayFromSequenceEvent(TopPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false)))
        {
            if (!SequenceManager.IsAssetShouldDisplay(TopPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false)))
            {
                SequenceManager.SetDisplayForAsset(TopPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
            }
            else
            {
                SequenceManager.ForceHideAsset(TopPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
                IsWaitForHeartBarSequence = true;
            }
            return;
        }
        IsWaitForHeartBarSequence = false;

        // The Anim child is moved 400 units up before the BARtop-In animation plays.
        TopPanel.Find("Anim").Translate(0, 400, 0);
        TopPanel.Find("Anim").GetComponent<Animation>().Play("BARtop-In");
    }

    /// <summary>
    /// Right and left panels are handed to SequenceManager only when a sequence event applies to
    /// them; otherwise they keep their scene state.
    /// </summary>
    private void showGUI()
    {
        if (SequenceManager.IsAssetShouldPlayFromSequenceEvent(RightPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false)))
        {
            SequenceManager.SetDisplayForAsset(RightPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
        }


        if (SequenceManager.IsAssetShouldPlayFromSequenceEvent(LeftPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false)))
        {
            SequenceManager.SetDisplayForAsset(LeftPanel.transform, "LevelSelectGUI", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
        }
    }


    private void checkPlayServiceMessage()
    {
        //if Logout/Login Success
        List<MessageData> messageList = GooglePlayServiceManager.GetMessageDataListFromDestination((int)MessageData.MessageDestination.MapScene);
        // Returns early when no message is queued for the map scene.
        if (messageList == null || messageList.Count <= 0)
        {
            return;
        }

        Debug.LogWarning("LevelSelectGUI:checkPlayServiceMessage Have GooglePlayService Message");
        
        // Messages are acted on only while the scene state is Normal. The queue is cleared below
        // in every case, so messages that arrive in another state are dropped.
        if(SceneManager.inst.state == SceneManager.ScenceState.Normal)
        {
            foreach( var msg in messageList)
            {
                if(msg.EventType == (int)MessageData.MessageEventType.GooglePlayAPIConnectFinish)
                {
                    Debug.LogWarning("LevelSelectGUI:checkPlayServiceMessage Have GooglePlayService Message: Login Success");
                    Sprite loginSprite = SpriteManager.GetSpriteByKey("AchievementShow", SpriteManager.Category.Generic);

                    SpriteRenderer spriteRenderer = BtnGPAchievement.transform.Find("Anim/Sprite/icon").GetComponent<SpriteRenderer>();
                    spriteRenderer.sprite = loginSprite;
                    BtnGooglePlaySignout.gameObject.SetActive(true);
                }
                else if (msg.EventType == (int)MessageData.MessageEventType.GooglePlaySignOutFinish)
                {
                    // A finished sign-out restores the login icon and hides the sign-out button,
                    // mirroring the signed-out branch of Initialize.
                    Debug.LogWarning("LevelSelectGUI:checkPlayServiceMessage Have GooglePlayService Message: Logout Success");
                    Sprite loginSprite = SpriteManager.GetSpriteByKey("AchievementLogin", SpriteManager.Category.Generic);

                    SpriteRenderer spriteRenderer = BtnGPAchievement.transform.Find("Anim/Sprite/icon").GetComponent<SpriteRenderer>();
                    spriteRenderer.sprite = loginSprite;
                    BtnGooglePlaySignout.gameObject.SetActive(false);
                }
            }
        }

        GooglePlayServiceManager.ClearMessageDataFromDestination((int)MessageData.MessageDestination.MapScene);
    }

    /// <summary>
    /// Starts from fresh maps. Slot numbers begin at 1 and advance once per listed bundle, even
    /// when no icon is created, so slots follow list order. Promotions continue from the next free
    /// number; two bundles put the first promotion at Package_3.
    /// </summary>
    private void setupBundleAndPromotionIcon()
    {
        bundleIconMap = new Dictionary<BundleEventData.BundleType, Button2D>();
        bundleTimeCountMap = new Dictionary<BundleEventData.BundleType, TextCtrl>();
        bundleLastTime = new Dictionary<BundleEventData.BundleType, int>();
        List<BundleEventData.BundleType> exposeBundleList = BundlePackagemanager.GetAllAvaliableBundleInSaveData();

        int indexOfIcon = 1;
        foreach (BundleEventData.BundleType completeBundleData in exposeBundleList)
        {
            // A repeated bundle type is skipped but still uses up a slot number.
            if (!bundleIconMap.ContainsKey(completeBundleData)) {

                Vector3 initialPosition = new Vector3(0f, 0f, 0f);
                Transform iconObject = initialBundleIcon(completeBundleData);
                string parentName = "Anim/Package_" + indexOfIcon;
                Transform parentTransform = LeftPanel.Find(parentName);

                //Clear Old Type Label
                if (parentTransform != null && parentTransform.childCount > 0)
                {
                    Transform oldIcon = parentTransform.GetChild(0);
                    if (oldIcon != null)
                    {
                        Destroy(oldIcon.gameObject);
                    }
                }

                if (parentTransform != null && iconObject != null)
                {
                    iconObject.parent = parentTransform;
                    // Zero local position and unit scale make the clone sit at the slot's origin,
                    // whatever the parent's transform.
                    iconObject.localPosition = new Vector3(initialPosition.x, initialPosition.y, initialPosition.z);
                    iconObject.localScale = Vector3.one;

                    Button2D iconButton = iconObject.GetComponent<Button2D>();
                    bundleIconMap.Add(completeBundleData, iconButton);
                    // ShowBundleIcon ignores types not in the map, so the button is added first.
                    // This call also turns on the countdown gate.
                    ShowBundleIcon(completeBundleData, true);

                    // The first TextCtrl under the icon serves as its countdown label.
                    TextCtrl timeCountLabel = iconObject.GetComponentInChildren<TextCtrl>();
                    bundleTimeCountMap.Add(completeBundleData, timeCountLabel);
                    bundleLastTime.Add(completeBundleData, -1);
                }

            }
            indexOfIcon++;
        }

        setupPromotionIcon(indexOfIcon);
        
    }

    /// <summary>
    /// Builds promotion icons into the slots that start at indexOfIcon. A repeated promotion name
    /// is skipped without using a slot number.
    /// </summary>
    private void setupPromotionIcon(int indexOfIcon)
    {       
        promoIconMap = new Dictionary<string, Button2D>();
        promoLastTime = new Dictionary<string, int>();
        promoTimeCountMap = new Dictionary<string, TextCtrl>();

        List<PromoPackageStatusData> exposePackageList = AdsPromoManager.GetInstance().GetAllAvaliableBundleInSaveData();
        
        foreach (PromoPackageStatusData packageDataItem in exposePackageList)
        {
            if (promoIconMap.ContainsKey(packageDataItem.PromotionName))
            {
                continue;
            }

            Vector3 initialPosition = new Vector3(0f, 0f, 0f);
            PromopackageData completeBundle = AdsPromoManager.GetInstance().GetExistPromotionDataFromType(packageDataItem.PromotionName);
            Transform iconObject = initialPromoIcon(completeBundle.IconType);
            string parentName = "Anim/Package_" + indexOfIcon;
            Transform parentTransform = LeftPanel.Find(parentName);

            if (parentTransform != null && iconObject != null)
            {
                iconObject.parent = parentTransform;
                iconObject.localPosition = new Vector3(initialPosition.x, initialPosition.y, initialPosition.z);
                iconObject.localScale = Vector3.one;

                Button2D iconButton = iconObject.GetComponent<Button2D>();
                promoIconMap.Add(packageDataItem.PromotionName, iconButton);
                ShowPromoIcon(packageDataItem.PromotionName, true);

                TextCtrl timeCountLabel = iconObject.GetComponentInChildren<TextCtrl>();
                promoTimeCountMap.Add(packageDataItem.PromotionName, timeCountLabel);
                promoLastTime.Add(packageDataItem.PromotionName, -1);
            }

            indexOfIcon++;
        }
    }

    /// <summary>
    /// Unknown types are ignored. Showing activates, initialises and enables the icon at once.
    /// Hiding removes it from the button and label maps and destroys it. Then
    /// hideAllBundleAndPromoIcon tears down every icon and rebuilds from save data, so the
    /// remaining icons repack from Package_1.
    /// </summary>
    public void ShowBundleIcon(BundleEventData.BundleType type, bool isShow)
    {
        if (!bundleIconMap.ContainsKey(type))
        {
            return;
        }

        bool needHideAll = false;
        Button2D iconButton = bundleIconMap[type];
        if ( isShow)
        {
            iconButton.transform.gameObject.SetActive(true);
            iconButton.Initialize();
            iconButton.EnableButton(true);
            iconButton.SetShow(true, 0f);
            isUpdateTimeForBundleIcon = true;
        }
        else
        {
            iconButton.SetShow(false, 0f);
            iconButton.EnableButton(false);
            bundleIconMap.Remove(type);
            bundleTimeCountMap.Remove(type);
            Destroy(iconButton.gameObject);
            // Writing through the indexer keeps the type in bundleLastTime with -1, so a later
            // rebuild can add it again only after setupBundleAndPromotionIcon replaces the map.
            bundleLastTime[type] = -1;
            
            if ( bundleIconMap.Count == 0)
            {
                isUpdateTimeForBundleIcon = false;
            }

            needHideAll = true;
        }

        if (needHideAll)
        {
            hideAllBundleAndPromoIcon(true);
        }
        
    }

    /// <summary>
    /// Same show and hide rules as ShowBundleIcon, applied to the promotion maps by name.
    /// </summary>
    public void ShowPromoIcon(string promoName, bool isShow)
    {
        if (!promoIconMap.ContainsKey(promoName))
        {
            return;
        }

        bool needHideAll = false;
        Button2D iconButton = promoIconMap[promoName];
        if (isShow)
        {
            iconButton.transform.gameObject.SetActive(true);
            iconButton.Initialize();
            iconButton.EnableButton(true);
            iconButton.SetShow(true, 0.0f);
            isUpdateTimeForBundleIcon = true;
        }
        else
        {
            iconButton.SetShow(false, 0f);
            iconButton.EnableButton(false);
            promoIconMap.Remove(promoName);
            promoTimeCountMap.Remove(promoName);
            Destroy(iconButton.gameObject);
            promoLastTime[promoName] = -1;
            
            if (promoIconMap.Count == 0)
            {
                isUpdateTimeForBundleIcon = false;
            }

            needHideAll = true;
        }

        if (needHideAll)
        {
            hideAllBundleAndPromoIcon(true);
        }

    }

    /// <summary>
    /// Destroys every icon in both maps and drops their labels, resetting their last times to -1.
    /// The icon maps themselves keep their keys until setupBundleAndPromotionIcon replaces them.
    /// With false, as on the login path, the caller must rebuild.
    /// </summary>
    private void hideAllBundleAndPromoIcon( bool setupNewBundle = true)
    {
        foreach (var bundleType in bundleIconMap.Keys)
        {
            Button2D iconButton = bundleIconMap[bundleType];
            iconButton.SetShow(false, 0f);
            iconButton.EnableButton(false);
            Destroy(iconButton.gameObject);
            bundleTimeCountMap.Remove(bundleType);
            bundleLastTime[bundleType] = -1;
        }

        foreach (var promoType in promoIconMap.Keys)
        {
            Button2D iconButton = promoIconMap[promoType];
            iconButton.SetShow(false, 0f);
            iconButton.EnableButton(false);
            Destroy(iconButton.gameObject);
            promoTimeCountMap.Remove(promoType);
            promoLastTime[promoType] = -1;
        }

        if (setupNewBundle)
        {
            setupBundleAndPromotionIcon();
        }
    }

    /// <summary>
    /// Does nothing before setupBundleAndPromotionIcon has created the maps, or when the type
    /// already has an icon.
    /// </summary>
    public void ActivateNewBundleIcon(BundleEventData.BundleType type)
    {
        if (bundleIconMap == null)
        {
            return;
        }

        if (!bundleIconMap.ContainsKey(type))
        {
            Vector3 initialPosition = new Vector3(0f, 0f, 0f);
            Transform iconObject = initialBundleIcon(type);
            // The slot is the total number of icons plus one, so the new bundle follows any promo
            // icons. For example, 2 bundles and 1 promo give Package_4.
            string parentName = "Anim/Package_" + (promoIconMap.Keys.Count + bundleIconMap.Keys.Count + 1);
            Transform parentTransform = LeftPanel.Find(parentName);
            if (parentTransform != null && iconObject != null)
            {
                iconObject.parent = parentTransform;
                iconObject.localPosition = new Vector3(initialPosition.x, initialPosition.y, initialPosition.z);
                iconObject.localScale = Vector3.one;

                Button2D iconButton = iconObject.GetComponent<Button2D>();
                bundleIconMap.Add(type, iconObject.GetComponent<Button2D>());
                // Added to the map first so ShowBundleIcon finds it and starts the countdown gate.
                ShowBundleIcon(type, true);

                TextCtrl timeCountLabel = iconObject.GetComponentInChildren<TextCtrl>();
                bundleTimeCountMap.Add(type, timeCountLabel);
                bundleLastTime.Add(type, -1);
            }
        }
    }

    /// <summary>
    /// Also does nothing when no promotion data exists for the name; otherwise it fills the next
    /// slot after all current icons.
    /// </summary>
    public void ActivateNewPromoIcon(string promoName)
    {
        if (promoIconMap == null)
        {
            return;
        }

        if (!promoIconMap.ContainsKey(promoName))
        {
            Vector3 initialPosition = new Vector3(0f, 0f, 0f);
            PromopackageData promoData = AdsPromoManager.GetInstance().GetExistPromotionDataFromType(promoName);
            if( promoData == null)
            {
                return;
            }

            Transform iconObject = initialPromoIcon(promoData.IconType);
            string parentName = "Anim/Package_" + (promoIconMap.Keys.Count + bundleIconMap.Keys.Count + 1);
            Transform parentTransform = LeftPanel.Find(parentName);
            if (parentTransform != null && iconObject != null)
            {
                iconObject.parent = parentTransform;
                iconObject.localPosition = new Vector3(initialPosition.x, initialPosition.y, initialPosition.z);
                iconObject.localScale = Vector3.one;

                Button2D iconButton = iconObject.GetComponent<Button2D>();
                promoIconMap.Add(promoName, iconObject.GetComponent<Button2D>());
                ShowPromoIcon(promoName, true);

                TextCtrl timeCountLabel = iconObject.GetComponentInChildren<TextCtrl>();
                promoTimeCountMap.Add(promoName, timeCountLabel);
                promoLastTime.Add(promoName, -1);
            }
        }
    }

    /// <summary>
    /// Clones the template matching the bundle type; any other type returns null, and callers then
    /// skip placing an icon.
    /// </summary>
    private Transform initialBundleIcon( BundleEventData.BundleType type)
    {
        Vector3 initialPosition = new Vector3(0f, 0f, 0f);
        Transform iconObject = null;

        switch (type)
        {
            case BundleEventData.BundleType.StarterPack:
                iconObject = Instantiate(StarterBundleIcon, initialPosition, Quaternion.identity) as Transform;
                break;
            case BundleEventData.BundleType.HeartPack:
                iconObject = Instantiate(HeartBucketBundleIcon, initialPosition, Quaternion.identity) as Transform;
                break;
            case BundleEventData.BundleType.FirstTimeBuyerPack:
                iconObject = Instantiate(FirstTimeBuyBundleIcon, initialPosition, Quaternion.identity) as Transform;
                break;
        }

        return iconObject;

    }

    /// <summary>
    /// Every promotion uses the same PromoPackageIcon template. Only the sprite at
    /// Anim/Sprite/Icon/IconSprite differs, looked up by iconType in the Generic category.
    /// </summary>
    private Transform initialPromoIcon(string iconType)
    {
        Vector3 initialPosition = new Vector3(0f, 0f, 0f);
        Transform iconObject = null;

        iconObject = Instantiate(PromoPackageIcon, initialPosition, Quaternion.identity) as Transform;

        //Set Sprite
        SpriteRenderer spriteRender = iconObject.Find("Anim/Sprite/Icon/IconSprite").GetComponent<SpriteRenderer>();
        Sprite promoIcon = SpriteManager.GetSpriteByKey(iconType, SpriteManager.Category.Generic);
        spriteRender.sprite = promoIcon;
        return iconObject;
    }

    /// <summary>
    /// Reports the gold purchase for the map screen and then unhooks itself, so one gold-shop visit
    /// reports one purchase.
    /// </summary>
    private void onPurchaseSuccessCallback(string productId, int amount)
    {
        AnalyticsHelper.getInstance().GetGold(productId, Analytics.ScreenType.MapScreen.ToString());
        GoldStoreManager.Instance.OnGoldAdded.RemoveListener(onPurchaseSuccessCallback);
    }

    /// <summary>
    /// Delegate type of the showHeartBarCallback field.
    /// </summary>
    public delegate void FinishShowDelayHeartBar();
}

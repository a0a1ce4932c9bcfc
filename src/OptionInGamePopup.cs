/*
 * Pause-style options popup that slides in a side bar of buttons and routes touches to close,
 * help, quit, language, ads, gold shop, music and sound. Init must run before Start, because Start
 * splits the stored param as x|y|flag to place the side bar and to read the ads flag. Start
 * subscribes to gold balance changes and shows the buttons in a staggered order; DespawnPopup
 * unsubscribes, hides them in reverse order and marks the popup for destruction, and
 * IsFinishedDestroy waits until every button is hidden. Each Update refreshes the layout when
 * asked and handles queued close messages for the option scene.
 */
using UnityEngine;
using GameScenes;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class OptionInGamePopup : BasePopup
{
    /// <summary>
    /// Seconds between one side-bar button's slide and the next; with 0.1 the buttons start at 0,
    /// 0.1, 0.2 seconds and so on.
    /// </summary>
    public float ButtonMovingDelayGap = 0.1f;

    public Button2D buttonClose;
    public Button2D buttonMore;
    public Button2D buttonQuit;
    public Button2D buttonLanguage;
    public Button2D buttonMusic;
    public Button2D buttonSound;
    public Button2D buttonAds;
    public Button2D buttonHow;
    public Button2D buttonGold;
    public TextCtrl TxtGoldCount;
    [SerializeField]
    private Transform AdsGrp;
    private TextCtrl titleText;
    private TextCtrl musicText;
    private TextCtrl soundText;
    private TextCtrl followUsText;
    private TextCtrl versionText;
    private Vector3 closeOrigin;
    private string param;
    public List<Button2D> sideBarBtns;
    private Transform sideBar;
    /// <summary>
    /// Read from the third param field; while true, ProcessInput handles no touches at all.
    /// </summary>
    private bool isAdsShow = false;
    private RuntimePlatform hideAdsPlatform = RuntimePlatform.IPhonePlayer;

	void Start ()
    {

        // node comes from the base popup; IsReady later reads the Animator on it.
        node = transform.Find("MainAdsGrp/TransformNode");
        if (Application.platform == hideAdsPlatform)
        {
            node.Find("superAdvertisment").gameObject.SetActive(false);
        }
        sideBar = transform.Find("Bottom");
        versionText = sideBar.Find("Version").GetComponent<TextCtrl>();
        versionText.Text = "v 1.59.00";
        SetAllText();

        Debug.LogWarning("OptionInGamePopup:Start");
        // At least two fields are needed, because p[0] and p[1] are parsed as the side bar's x and
        // y below and float.Parse throws on a missing or non-numeric value.
        string[] p = param.Split('|');
        if (p.Length > 2)
        {
            // Convert.ToBoolean accepts only "True" or "False", ignoring case, and throws on other
            // text.
            isAdsShow = System.Convert.ToBoolean(p[2]);
        }

        Debug.LogWarning("OptionInGamePopup:Start isAdsShow:" + isAdsShow);

        closeOrigin = new Vector3(float.Parse(p[0]), float.Parse(p[1]),  buttonClose.transform.position.z);
        sideBar.transform.position = closeOrigin;

        // Subscribed here and removed in DespawnPopup through UnsubscribeGoldChangedEvent, so the
        // label stops updating once the popup goes.
        PPLSDK.GoldStore.OnGoldChanged += this.onCurrencyBalanceChanged;

        for (int c = 0; c < sideBarBtns.Count; c++)
        {
            sideBarBtns[c].SetShow(true, c * ButtonMovingDelayGap);
        }
        updateGold();
        UpdateLayout();

        toShow = true;

        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.OptionScene);
        showQuitButton();
    }

	public override void Init( string param )
    {
		base.Init (param);
        this.param = param;
	}

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        // Touches are ignored while the popup is closing or its open animation and buttons have
        // not finished.
        if (toDestroy || !IsReady() || isAdsShow)
        {
            return false;
        }

        if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray))
        {
            // The popup despawns first, then a close event goes to the game screen and the scene
            // state steps back.
            PopupInSceneManager.inst.DespawnPopup(this);

            MessageData msgData = new MessageData();
            msgData.To = (int)SceneType.GameScreen;
            msgData.From = (int)SceneType.OptionScene;
            msgData.EventType = (int)SceneEvent.Close;
            SceneManager.inst.PushMessageData(msgData);
            SceneStateManager.SwitchToPreviousScene();
            return true;
        }

        if (buttonHow != null && buttonHow.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.DespawnPopup(this);
            SceneStateManager.SwitchToPreviousScene();
            PopupInSceneManager.inst.SpawnPopup(PopupType.HowToPlayPopup);
        }
        if (buttonMore != null && buttonMore.ProcessInput(pressed, hold, released, ray))
        {
            return true;
        }

        if (buttonQuit != null && buttonQuit.ProcessInput(pressed, hold, released, ray))
        {
            // During a level, quitting first asks for confirmation; anywhere else it loads the
            // welcome screen directly.
            if(SceneManager.inst.currentSceneName == "GameScreen")
            {
                PopupInSceneManager.inst.SpawnSpecialPopup(PopupType.GiveupConfirmPopup, PopupType.OptionPopup, null);
            }
            else
            {
                SceneManager.inst.LoadScene("WelcomeScreen", false, true);
            }
            return true;
        }

        if (buttonLanguage != null && buttonLanguage.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.SpawnPopup("LanguagePopup");
        }

        if (buttonAds != null && buttonAds.ProcessInput(pressed, hold, released, ray))
        {
            if (!isAdsShow)
            {
                // The link opens only when the config has a non-empty URL, and the ad view is
                // counted only then.
                var adsUrl = GameConfig.inst.GetStaticAdsURL();
                if (!string.IsNullOrEmpty(adsUrl))
                {
                    AnalyticsHelper.getInstance().ViewAdvertisement("PauseScreenAds");
                    ApplicationHelper.OpenURL(adsUrl, true);
                }
            }
        }

        // The button's ProcessInput runs before the store checks, so a tap is taken even when the
        // gold market is inactive.
        if (buttonGold != null && buttonGold.ProcessInput(pressed, hold, released, ray) && PPLSDK.GoldStore != null && PPLSDK.GoldStore.IsGoldMarketActive == true)
        {
            AnalyticsHelper.getInstance().ViewScreen(Analytics.ScreenType.GoldScreen , Analytics.ScreenType.MapScreen);
            // The listener removes itself in onPurchaseSuccessCallback, so it fires for one
            // purchase only.
            GoldStoreManager.Instance.OnGoldAdded.AddListener(onPurchaseSuccessCallback);
            PopupInSceneManager.inst.SpawnPopup(PopupType.GoldShopPopup);
            return true;
        }
        // Music and sound taps are processed but never end the input chain.
        if (buttonMusic != null)
        {
            buttonMusic.ProcessInput(pressed, hold, released, ray);
        }
        
        if (buttonSound != null)
        {
            buttonSound.ProcessInput(pressed, hold, released, ray);
        }

        return false;
    }


    public override void DespawnPopup()
    {
        base.DespawnPopup();

        UnsubscribeGoldChangedEvent();

        // Reverse order with reversed delays: the last button hides at once and the first hides
        // last.
        for (int c = sideBarBtns.Count - 1; c >= 0; c--)
        {
            sideBarBtns[c].SetShow(false, (sideBarBtns.Count - c - 1) * ButtonMovingDelayGap);
        }

        toDestroy = true;
    }

	public override void SetAllText() 
	{
    }

    public override bool IsFinishedDestroy()
    {
        if (!base.IsFinishedDestroy())
        {
            return false;
        }

        // Destruction finishes only after the base finishes and every side-bar button reports
        // hidden.
        for (int c = sideBarBtns.Count - 1; c >= 0; c--)
        {
            if (!sideBarBtns[c].IsHidden())
            {
                return false;
            }
        }

        return true;
    }

    private bool IsReady()
    {
        Animator animator = node.GetComponent<Animator>();
        // Layer 0 must be in the state named Open; the variable name says the opposite of what is
        // tested.
        bool isAnimatorClosed = animator.GetCurrentAnimatorStateInfo(0).IsName("Open");
        if (!isAnimatorClosed)
        {
            return false;
        }

        for (int c = 0; c < sideBarBtns.Count; c++)
        {
            // A hidden quit button is exempt, since showQuitButton may leave its display to the
            // sequence manager.
            if (sideBarBtns[c].IsHidden() && sideBarBtns[c].transform != buttonQuit.transform)
            {
                return false;
            }
        }

        return true;
    }

    private void CheckSceneStateMessage()
    {
        List<MessageData> MSGList = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.OptionScene);
        if (MSGList != null && MSGList.Count > 0)
        {
            Utils.LogWarning("OptionPopup.CheckSceneStateMessage() MSG.Count: " + MSGList.Count);
            //Handle Event
            foreach (MessageData msg in MSGList)
            {
                // Only Close events act: the game resumes when a game scene manager exists, and
                // the popup despawns and steps the scene state back.
                if (msg.EventType == (int)SceneEvent.Close)
                {
                    Utils.LogWarning("OptionPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    if (GameSceneManager.inst != null)
                    {
                        GameSceneManager.inst.Resume();
                    }
                    PopupInSceneManager.inst.DespawnPopup(this, false, true);
                    SceneStateManager.SwitchToPreviousScene();
                }
            }
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.OptionScene);
        }
    }

    private void UpdateLayout()
    {
        Vector3 boardCenter = GameSceneManager.boardManager.GetCenterBoardPosition();

        // The ads group is centred horizontally on the game board.
        AdsGrp.position = new Vector3(boardCenter.x, AdsGrp.position.y, AdsGrp.position.z);

        // The gold button sits 10 scaled units left of the side bar and 70 scaled units below the
        // top of the screen.
        buttonGold.transform.position = new Vector3(sideBar.transform.position.x - 10 * Main.APP_SCALE, Screen.height - 70 * Main.APP_SCALE, buttonGold.transform.position.z);

        Vector3 versionTextLocalPos = versionText.transform.localPosition;
        // Version text x is -45 in portrait and 122 in landscape.
        versionTextLocalPos.x = !Main.IsLandscape() ? -45 : 122;
        versionText.transform.localPosition = versionTextLocalPos;
    }

    public override void Update()
    {
        base.Update();
        if (Main.doUpdateLayout == true)
        {
            UpdateLayout();
        }
        CheckSceneStateMessage();
    }
    
    void updateGold()
    {
        try
        {
            // A null reference while reading the store or label is logged rather than thrown,
            // which covers callbacks that arrive after the popup's objects are gone.
            TxtGoldCount.Text = PPLSDK.GoldStore.GetGoldLeft().ToString();
        }
        catch (NullReferenceException)
        {
            Debug.Log("Trying to access deleted Level Select GUI");
        }
    }

    private void onCurrencyBalanceChanged(int goldLeft)
    {
        updateGold();
    }

    public void UnsubscribeGoldChangedEvent()
    {
        PPLSDK.GoldStore.OnGoldChanged -= this.onCurrencyBalanceChanged;
    }
    
    private void showQuitButton()
    {
        // When a sequence event covers the quit button for the last unlocked node, the sequence
        // manager decides how it is shown; otherwise it is simply enabled.
        if (SequenceManager.IsAssetShouldPlayFromSequenceEvent(buttonQuit.transform, "OptionInGamePopup", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId()))
        {
            SequenceManager.SetDisplayForAsset(buttonQuit.transform, "OptionInGamePopup", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId());
        }
        else
        {
            buttonQuit.EnableButton(true);
        }
    }

    private void onPurchaseSuccessCallback(string productId, int amount)
    {
        // Analytics
        AnalyticsHelper.getInstance().GetGold(productId, Analytics.ScreenType.MapScreen.ToString());
        GoldStoreManager.Instance.OnGoldAdded.RemoveListener(onPurchaseSuccessCallback);
    }
}

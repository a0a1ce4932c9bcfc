/*
 * Runs the briefing popup shown before a level. Start reads the selected level and fills in the
 * title, the objective text and icons, the star gauge and the gold-reward marker, then sets up the
 * start-game booster buttons through BoosterManager. Booster taps go through BoosterManager, which
 * calls back here to move a temporary gold balance. When that balance cannot cover a booster and
 * the gold market is active, a gold shop popup opens, and the balance is synced again after a
 * purchase. Play spends a heart, buys the selected boosters, saves the selection for the level and
 * loads or restarts the game scene; Close goes back to the previous scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Linq;
using Soomla.Store;

public class BriefPopup : SnapCenterPopup
{
    public const float SHOWPLAYBUTTON_DELAY = 2f;
    /// <summary>
    /// Set from the Init parameter; Start adds buttonPlay to ToShowList only when this equals
    /// "LevelSelectGUI", so it has effect only if Init ran before Start.
    /// </summary>
    private string openFrom = string.Empty;
    /// <summary>
    /// Cleared on the first accepted Play tap that has a heart, so repeat taps are ignored during
    /// the 1.4 s scene load and delayed despawn.
    /// </summary>
    private bool validClick = true;
    public Button2D buttonClose, buttonPlay;
    public TextCtrl titleText, objectiveText, goldText;
    public Transform GoldIndicator;
    /// <summary>
    /// Start value of the gold running-text animation; refreshed from the temporary gold before
    /// each booster cost change and after a gold purchase.
    /// </summary>
    private int currentActualGold;
    /// <summary>
    /// Captured in Start; closePopup uses it to load LevelSelect from the game scene, or only to
    /// turn multi-touch back on elsewhere.
    /// </summary>
    private bool isInGame;

    public StarGauge starGauge;
    public Transform objectiveSprite;

    #region OBRAVO SDK PARAM
    /// <summary>
    /// Passed with the level id to the reward manager; if no such reward is available, the gold
    /// indicator is hidden.
    /// </summary>
    const string REWARD_EVENT_NAME = "threeStars";
    #endregion


    #region Select Booster setup
    private UserProgressController userDataController = null;
    /// <summary>
    /// Start-game boosters; entry i is bound to the i-th ButtonBooster child in setupBoosterIcon.
    /// </summary>
    private List<BoosterTypeDef> boosterList;
    /// <summary>
    /// Every ButtonBooster under this popup, searched by booster type when BoosterManager reports
    /// state changes and polled for input.
    /// </summary>
    private List<ButtonBooster> gameBoosterButtonList;
    private TALRORALevelData selectedLevelData;

    #endregion
	
	/// <summary>
	/// LoginSuccess calls this again, so every step here, including sprite cloning and listener
	/// setup, runs once per call.
	/// </summary>
	public override void Start()
	{
		base.Start();
		friendPanel.ParentPopup = "BriefPopup";

        // Input is cleared on both sides of disabling multi-touch, so a touch still held from the
        // previous screen does not press a button here.
        Input.ResetInputAxes();
        Debug.LogWarning("BriefPopup.Start() : ResetInput");

        Input.multiTouchEnabled = false;

        Input.ResetInputAxes();
		
		
        isInGame = SceneManager.inst.currentSceneName == "GameScreen";
		
		AnalyticsHelper.getInstance().ResetFriendsInvited ();

        // The cast assumes the selected level data is a TALRORALevelData; any other type throws.
        selectedLevelData = (TALRORALevelData)LevelDataManager.GetSelectedLevelData();
        titleText.Text = Localization.T("Level").ToUpper() + " " + selectedLevelData.id;

        #region Objective Setup
        var objective = selectedLevelData.objective;
        string scoreTargetFormatted;
        switch (objective)
        {
            case TALRORALevelData.OBJECTIVE.ReachScore:
                // The first score target is formatted with group separators (N0), e.g. 12500
                // becomes "12,500" in an en-US culture, and replaces "{0}" in the localized text.
                scoreTargetFormatted = selectedLevelData.scoreTarget[0].ToString("N0");
                objectiveSprite.GetComponent<SwitchSprite>().ChangeSprite("ObjSmall_score");
                objectiveText.Text = Localization.T("InfoMoveScoreBriefing").Replace("{0}", scoreTargetFormatted);
                break;
            case TALRORALevelData.OBJECTIVE.DestroyGel:
                objectiveSprite.GetComponent<SwitchSprite>().ChangeSprite("ObjSmall_mud");
                objectiveText.Text = Localization.T("InfoSandBriefing");
                break;
            case TALRORALevelData.OBJECTIVE.DropToBottom:
            case TALRORALevelData.OBJECTIVE.DestroyCube:
            case TALRORALevelData.OBJECTIVE.DefeatBoss:
                // The template sprite is hidden but stays the source for clones;
                // CloneObjectiveSprite activates each copy.
                objectiveSprite.gameObject.SetActive(false);
                if (selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
                    objectiveText.Text = Localization.T("InfoBossBriefing");
                else if (selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyCube)
                    objectiveText.Text = Localization.T("InfoOrderBriefing");
                else if (selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DropToBottom)
                    objectiveText.Text = Localization.T("InfoBringDownBriefing");
                // Icon layout by target count: one is centred at scale 1.1; two sit side by side
                // at x ±23; three form a triangle (one at y 23, two at y -16); four form a 2x2
                // grid. Any other count shows no icons. targetType must have at least as many
                // entries as targetNumber.
                int objectiveTargetLength = selectedLevelData.targetNumber.Count;

                if (objectiveTargetLength == 1)
                {
                    CloneObjectiveSprite(posX: 0f, posY: 0f,
                                         scale: 1.1f, 
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[0].ToString());
                }
                else if (objectiveTargetLength == 2)
                {
                    CloneObjectiveSprite(posX: -23f, posY: 0f,
                                         scale: .8f, 
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[0].ToString());
                    CloneObjectiveSprite(posX: 23f, posY: 0f,
                                         scale: .8f, 
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[1].ToString());
                }
                else if (objectiveTargetLength == 3)
                {
                    CloneObjectiveSprite(posX: 0, posY: 23f,
                                         scale: .8f,
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[0].ToString());
                    CloneObjectiveSprite(posX: -23f, posY: -16f,
                                         scale: .8f,
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[1].ToString());
                    CloneObjectiveSprite(posX: 23f, posY: -16f,
                                         scale: .8f,
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[2].ToString());
                }
                else if (objectiveTargetLength == 4)
                {
                    CloneObjectiveSprite(posX: -23f, posY: 23f,
                                         scale: .8f,
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[0].ToString());
                    CloneObjectiveSprite(posX: 23f, posY: 23f,
                                         scale: .8f,
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[1].ToString());
                    CloneObjectiveSprite(posX: -23f, posY: -16f,
                                         scale: .8f,
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[2].ToString());
                    CloneObjectiveSprite(posX: 23f, posY: -16f,
                                         scale: .8f,
                                         spriteName: "ObjSmall_" + selectedLevelData.targetType[3].ToString());
                }
                break;
            default:
                break;
        }
        #endregion 

        userDataController = UserProgressHandler.GetInstance().Controller;

        // Treated as a star count; at zero the gauge is left uninitialised, so no stars show.
        int currentStars = userDataController.GetLevelHighScore(selectedLevelData.id);

        if(currentStars > 0)
        {
            // The score targets act as the gauge thresholds before the earned star count is
            // applied.
            starGauge.Init(selectedLevelData.scoreTarget.ToArray());
            starGauge.BriefPopupSetStar(currentStars);
        }

		if(friendPanel != null)
			friendPanel.SetLevelId (selectedLevelData.id);

        UpdateCost();

        #region GoldReward
        bool isGoldRewardAvailable = false;

        // Without a reward manager the flag stays false and the indicator is hidden.
        if (PPLSDK.GoldStore.RewardManager != null)
            isGoldRewardAvailable = PPLSDK.GoldStore.RewardManager.IsRewardAvailable(REWARD_EVENT_NAME, selectedLevelData.id);
        
        if(!isGoldRewardAvailable)
            GoldIndicator.gameObject.SetActive(false);
       
        #endregion


        toShow = true;

        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.BriefingScene);

        AudioManager.inst.PlaySound(1005);

        // This must run first: it builds the booster list, resets the temporary gold and registers
        // the callbacks that the restore step below works against.
        UpdateBoosterDataAndGui();

        alreadySelectedBoosters();

        showCloseButton();
		
		if (openFrom == "LevelSelectGUI"){
			ToShowList.Add(buttonPlay);
		}

    }

    #region New Booster Setup
    public void UpdateBoosterDataAndGui()
    {
        boosterList = new List<BoosterTypeDef>();
        // Only boosters usable at game start are listed; BoosterManager keeps their statuses and
        // reports changes through updateBoosterButtonGUI.
        boosterList = BoosterManager.inst.GetAvaliableBoosterByType(BoosterUsageTypeDef.StartGame);
        BoosterManager.inst.CreateBoosterStatusList(boosterList);
        BoosterManager.inst.SetupBoosterGuiUpdater(updateBoosterButtonGUI);

        //update gold
        BoosterManager.inst.SetupTemporaryGoldAndResetMinMaxLimit(PPLSDK.GoldStore.GetGoldLeft());
        currentActualGold = PPLSDK.GoldStore.GetGoldLeft();

        AnimationDriver.SetupRunningTextForTextCtrl(goldText.gameObject, BoosterManager.inst.CurrentTemporaryGold, BoosterManager.inst.CurrentTemporaryGold,
        0.3f, "0");

        setupBoosterIcon();

        //callback handling
        BoosterManager.inst.SetupSelectedInGameBoosterCallBack(triggerSelectedBoosterCallBack, triggerDeSelectedBoosterCallBack);
    }

    /// <summary>
    /// Check manualy alredy selected item from player
    /// </summary>
    private void alreadySelectedBoosters()
    {
        // Restores the saved selection for this level in saved order, subtracting each cost from
        // the real gold. A booster is selected again only if it is unlocked and the running total
        // is still at least zero. Example: gold 100, saved A costing 60 then B costing 50 gives 40
        // then -10, so only A comes back. Locked boosters still reduce the total.
        List<BoosterTypeDef> currentSelectedBooster = new List<BoosterTypeDef>();
        currentSelectedBooster = SelectedBoosterUtil.GetSelectedBoosterFromLevelID(this.selectedLevelData.id);

        //setup temporary gold
        int tempGold = PPLSDK.GoldStore.GetGoldLeft();
        foreach (var item in currentSelectedBooster)
        {
            int itemCost = BoosterManager.inst.GetCostFromBoosterType(item);
            tempGold -= itemCost;

            bool isUnlockBooster = (BoosterManager.inst.GetBooster(item) != null 
                && BoosterManager.inst.GetBooster(item).UnlockBooster);

            if (isUnlockBooster && tempGold >= 0)
            {
                BoosterManager.inst.SetSelectedStartGameBooster(item);
            }
        }
    }
    #endregion



    /// <summary>
    /// Stores the parameter as openFrom for Start to read.
    /// </summary>
    public override void Init(string param)
    {
        base.Init(param);

        openFrom = param;
    }

    /// <summary>
    /// Runs the whole setup again after a login.
    /// </summary>
    public void LoginSuccess(string message)
    {
        Start();
    }

    private void UpdateCost(string param = "") { }

    /// <summary>
    /// Called by name 1.4 s after Play, matching the LoadScene delay; back in the game scene it
    /// also shows the heart panel again.
    /// </summary>
    private void DespawnPopup()
    {
        PopupInSceneManager.inst.DespawnPopup(this);
		if (SceneManager.inst.currentSceneName == "GameScreen" && GameScenes.GameSceneManager.inst != null && GameScenes.GameSceneManager.inst.HeartPanel != null) {
            GameScenes.GameSceneManager.inst.HeartPanel.HidePanel(false);
        }
    }

    /// <summary>
    /// Input is checked in priority order: nothing while destroying or logging in, then Play,
    /// Close, the friend panel and the unlocked booster buttons. The first control that handles the
    /// input returns true.
    /// </summary>
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (toDestroy)
            return false;

        if (LoginHelper.GetInstance().IsLoggingIn())
            return false;
        
		if (buttonPlay != null && validClick && buttonPlay.ProcessInput(pressed, hold, released, ray))
        {
			friendPanel.BlockInput();
            LevelSelect.levelResultSwrveMessage = null;


            // With a heart, the boosters are bought and play starts. Without one, this popup is
            // replaced by the heart refill popup.
            if (UserItemHandler.GetInstance().Controller.Hearts > 0)
            {
                validClick = false;

                // Booster status is saved before SpendGoldToBuySelectedBooster reads the selection
                // from BoosterManager.
                BoosterManager.inst.SaveCurrentStarGameBoosterStatueToList();

                SpendGoldToBuySelectedBooster();
				// The play count is read before IncreaseLevelPlayCount below, so it excludes this
				// attempt.
				AdsEventCenter.GetInstance ().LastLevelRetryCount (userDataController.GetLevelPlayCount (selectedLevelData.id));
                if (SceneManager.inst.currentSceneName != "GameScreen")
                {
                    SceneManager.inst.LoadScene(1.4f, "GameScreen", false, true);

                    AnalyticsHelper.getInstance()
                        .PlayLevel(selectedLevelData.id,
                                    selectedLevelData.objective.ToString(),
                                    selectedLevelData.scoreTarget[0],
                                    userDataController.GetLevelPlayCount(selectedLevelData.id) > 0, //updated for swrve value
            						Analytics.ScreenType.MapScreen);
                    Invoke("DespawnPopup", 1.4f);
                }
                else
                {
                    AnalyticsHelper.getInstance()
                        .PlayLevel(selectedLevelData.id,
                                    selectedLevelData.objective.ToString(),
                                    selectedLevelData.scoreTarget[0],
                                    true, //updated for swrve value
            						Analytics.ScreenType.GameScreen);

                    // Already in the game scene: the current scene is re-initialised in place
                    // instead of loaded.
                    SceneManager.inst.currentScene.GetComponent<BaseScene>().Init();
                    Invoke("DespawnPopup", 1.4f);
                }

                AudioManager.inst.PlaySound(1006);
				// One heart is used and the play count goes up only after the scene change has
				// been scheduled.
				UserItemHandler.GetInstance().Controller.UseHeart(1);
                userDataController.IncreaseLevelPlayCount(selectedLevelData.id);

                Debug.Log("Ticket :" + UserItemHandler.GetInstance().Controller.Hearts);
            }
            else
            {
                PopupInSceneManager.inst.DespawnPopup(this);
                PopupInSceneManager.inst.SpawnPopup(PopupType.HeartRefillPopup, "BriefPopup");
            }

            //save selected booster to disk
            SelectedBoosterUtil.SaveSelectedBooster(selectedLevelData.id, BoosterManager.inst.GetStartGameBooster());

            // log which pre-game items were purchased
            foreach (var item in BoosterManager.inst.GetStartGameBooster()) 
            {
                AnalyticsHelper.getInstance().AddStartPowerUpBought(item.ToString() );
                AnalyticsHelper.getInstance().GetItem(item.ToString());
            }
			
            return true;
        }

        if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray))
        {
            closePopup();
            return true;
        }

		if (friendPanel != null && friendPanel.ProcessInput (pressed, hold, released, ray))
            return true;

        // Locked boosters get no input; the first unlocked button that handles the input ends the
        // loop and logs the choice.
        foreach (var booster in gameBoosterButtonList)
        {
            bool isUnlockBooster = (BoosterManager.inst.GetBooster(booster.BoosterType) != null
                && BoosterManager.inst.GetBooster(booster.BoosterType).UnlockBooster);

            if (booster != null )
            {
                if (isUnlockBooster && booster.ProcessInput(pressed, hold, released, ray))
                {
                    AnalyticsHelper.getInstance().SelectItem( booster.BoosterType.ToString() );
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Polled every Update. Any Close message aimed at the briefing scene closes the popup. The
    /// list is cleared afterwards, so each message acts only once.
    /// </summary>
    private void CheckSceneStateMessage()
    {
        List<MessageData> msgDataList = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.BriefingScene);

        if (msgDataList != null)
        {
            if (msgDataList.Count > 0)
            {
                Utils.LogWarning("BriefPopup.CheckSceneStateMessage() MSG.Count: " + msgDataList.Count);

                foreach (MessageData msgData in msgDataList)
                {
                    if (msgData.EventType == (int)SceneStateManager.SceneEvent.Close)
                    {
                        Utils.LogWarning("BriefPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                        closePopup();
                    }
                }

                SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.BriefingScene);
            }
        }

    }

    /// <summary>
    /// The scene state goes back first, then the popup is despawned; in the game scene the player
    /// is sent back to LevelSelect.
    /// </summary>
    void closePopup()
    {
        SceneStateManager.SwitchToPreviousScene();
        PopupInSceneManager.inst.DespawnPopup(this);

        if (isInGame)
        {
            SceneManager.inst.LoadScene("LevelSelect", true, true);
            Main.ShouldShowAds = true;
        }
        else
        {
            Input.multiTouchEnabled = true;
        }

        AudioManager.inst.PlaySound(1006);
    }

    public override void Update()
    {
        base.Update();

        CheckSceneStateMessage();
    }

    /// <summary>
    /// The popup above has closed. When that was the gold shop a booster tap opened, bought from
    /// or not, the listener added for it goes too.
    /// </summary>
    public override void DidBecomeActive()
    {
        base.DidBecomeActive();

        GoldStoreManager.Instance.OnGoldAdded.RemoveListener(onPurchaseSuccessCallback);
    }
    
    /// <summary>
    /// Waits the given seconds on a coroutine, then initialises the Play button.
    /// </summary>
    public void ShowPlayButtonWithDelay(float delay)
    {
        StartCoroutine(showPlayButtonWithDelay(delay));
    }
    IEnumerator showPlayButtonWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        buttonPlay.Initialize();
    }

    /// <summary>
    /// Copies the template under the same parent and multiplies its scale, so 0.8 on a scale of 1
    /// gives 0.8. It sets x and y but keeps the template z, then sets the sprite on the first
    /// SwitchSprite found in the copy.
    /// </summary>
    void CloneObjectiveSprite(float posX, float posY, float scale, string spriteName)
    {
        var newSprite = Object.Instantiate<Transform>(objectiveSprite);
        newSprite.parent = objectiveSprite.parent;
        newSprite.localScale = objectiveSprite.localScale * scale;
        newSprite.localPosition = new Vector3(posX,posY, objectiveSprite.localPosition.z);
        newSprite.gameObject.SetActive(true);

        newSprite.GetComponentInChildren<SwitchSprite>().ChangeSprite(spriteName);
    }

    /// <summary>
    /// The close button starts disabled. If the sequence manager says it plays from a sequence
    /// event at the last unlocked node, display is handed over; otherwise it is enabled at once.
    /// </summary>
    void showCloseButton()
    {
        buttonClose.EnableButton(false);
        buttonClose.Start();

        if(SequenceManager.IsAssetShouldPlayFromSequenceEvent(buttonClose.transform,
        "BriefPopup",
        UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId()))
        {
            SequenceManager.SetDisplayForAsset(buttonClose.transform,
            "BriefPopup",
            UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId());
        }
        else
        {
            buttonClose.EnableButton(true);
            buttonClose.Initialize();
        }
    }

    /// <summary>
    /// Binds by index, so there must be at least as many ButtonBooster children as boosters or
    /// indexing throws. Every button, bound or not, then has its animation reset.
    /// </summary>
    void setupBoosterIcon()
    {
        gameBoosterButtonList = GetComponentsInChildren<ButtonBooster>().ToList();

        for (int i = 0; i < boosterList.Count; i++)
        {
            var booster = boosterList[i];
            gameBoosterButtonList[i].BoosterType = booster;
            gameBoosterButtonList[i].SetupSprite();
        }

        // reset all booster state to default state
        foreach(var btn in gameBoosterButtonList)
        {
            btn.PlayInitialAnimation(false);
        }
    }

    /// <summary>
    /// Each status is matched to a button by booster type; statuses with no matching button are
    /// ignored.
    /// </summary>
    void updateBoosterButtonGUI(List<BoosterStatus> boosterStatusList)
    {
        foreach (var boosterStatus in boosterStatusList)
        {
            var btn = gameBoosterButtonList.FirstOrDefault(b => b.BoosterType == boosterStatus.BoosterType);           
            if (btn != null)
            {
                btn.CurrentState = boosterStatus.CurrentState;
                btn.DisplayAnimationfromBoosterState();
            }
        }
    }

    /// <summary>
    /// Re-enables every booster and resets the temporary gold to the real balance. The gold text
    /// animates from that balance to the new temporary value.
    /// </summary>
    public void ResetAllSelectedBoosterAndGold()
    {
        //reset state
        BoosterManager.inst.EnableAllBooster();

        //reset gold
        int goldLeft = PPLSDK.GoldStore.GetGoldLeft();
        BoosterManager.inst.SetupTemporaryGoldAndResetMinMaxLimit(goldLeft);
        AnimationDriver.SetupRunningTextForTextCtrl(goldText.gameObject, goldLeft, BoosterManager.inst.CurrentTemporaryGold,
            0.3f, "0");

        //wait but not need to reset selected booster, because it already store in BoosterManager already
    }

    /// <summary>
    /// The cost is positive for a booster not yet selected and negated for one already selected, so
    /// a deselect returns gold. AddTemporaryGold gets the signed cost. If it accepts, the text
    /// animates from the previous temporary value. If it refuses and the market is active, the
    /// booster is marked selected without a callback and the gold shop opens.
    /// </summary>
    private void triggerSelectedBoosterCallBack(BoosterStatus selectedBooster)
    {
        bool isPurchaseGold = false;
        Debug.Log("BriefPopup:TriggerSelectedBoosterCallBack Type: " + selectedBooster.BoosterType);

        int cost = BoosterManager.inst.GetCostFromBoosterType(selectedBooster.BoosterType);
        if (selectedBooster.CurrentState == BoosterState.Selected)
        {
            //deselected item so give player a gold back
            cost *= -1;
        }
        currentActualGold = BoosterManager.inst.CurrentTemporaryGold;
        if (BoosterManager.inst.AddTemporaryGold(cost))
        {
            Debug.Log("currentActualGold : " + currentActualGold);
            Debug.Log("Cost : " + cost);
            Debug.Log("CurrentTemporaryGold : " + BoosterManager.inst.CurrentTemporaryGold);

            AnimationDriver.SetupRunningTextForTextCtrl(goldText.gameObject, currentActualGold, BoosterManager.inst.CurrentTemporaryGold,
                0.3f, "0");
        }
        else
        {
            if(PPLSDK.GoldStore != null && PPLSDK.GoldStore.IsGoldMarketActive)
            {
                BoosterManager.inst.SetSelectedStartGameBoosterWithoutCallBack(selectedBooster.BoosterType);

                // The listener stays until a purchase runs it or DidBecomeActive removes it when
                // the shop closes.
                GoldStoreManager.Instance.OnGoldAdded.AddListener(onPurchaseSuccessCallback);

                PopupInSceneManager.inst.SpawnPopup(PopupType.GoldShopPopup, PopupType.BriefPopup,
                    delegate(string _StrCloseBy)
                        {
                            // The close string is matched against pack product ids; a null string
                            // means the shop closed without a purchase.
                            if(_StrCloseBy != null)
                            {
                                //update data 
                                int newGold = 0;
                                List<VirtualCurrencyPack> currencyPackList = GoldStore.StoreAssets.GetCurrencyPacks().ToList();
                                
                                
                                foreach (VirtualCurrencyPack currencyPack in currencyPackList)
                                {
                                    var _packMarketItem = (currencyPack.PurchaseType as PurchaseWithMarket).MarketItem;
                                    if (_packMarketItem.ProductId == _StrCloseBy)
                                    {
                                        newGold = currencyPack.CurrencyAmount;
                                        break;
                                    }
                                    else if (_StrCloseBy == "DEBUG_PURCHASE_PACKAGE")
                                    {
                                        newGold = 99;
                                        break;
                                    }
                                }         
						// newGold is the pack amount plus the temporary gold before this tap.
						// goldDif is the real balance minus newGold. Temporary gold is reset to
						// the real balance, then set to balance minus goldDif, which equals
						// newGold. Example: temp 20, pack 100 and balance 120 give newGold 120,
						// goldDif 0 and temp 120.
						newGold = newGold + currentActualGold;
					    int goldDif = PPLSDK.GoldStore.GetGoldLeft() - newGold;
                        int currentTempBeforeUpdate = BoosterManager.inst.CurrentTemporaryGold;
                        int goldBeforeBuyMore = PPLSDK.GoldStore.GetGoldLeft();
								
                        Debug.Log("newGold :" + newGold);
                        Debug.Log("goldDif :" + goldDif);
                        Debug.Log("GetGoldLeft :" + goldBeforeBuyMore);
                        Debug.Log("BoosterManager.inst.CurrentTemporaryGold :" + currentTempBeforeUpdate);


                        BoosterManager.inst.SetupTemporaryGoldAndResetMinMaxLimit(goldBeforeBuyMore);
                        BoosterManager.inst.SetupTemporaryGoldOlny(goldBeforeBuyMore - goldDif);

                        AnimationDriver.SetupRunningTextForTextCtrl(goldText.gameObject, currentActualGold, newGold,
                            0.3f, "0");
                        currentActualGold = BoosterManager.inst.CurrentTemporaryGold;

                        isPurchaseGold = true;
                    }
                    else
                    {
                        Debug.Log("Close GoldShopPopup");
                    }
                });
            }
        }
    }
    /// <summary>
    /// Runs once per registration when gold is added, because it removes itself at the end.
    /// </summary>
    private void onPurchaseSuccessCallback(string productId, int amount)
    {
        //update data 
        int newGold = 0;
        List<VirtualCurrencyPack> currencyPackList = GoldStore.StoreAssets.GetCurrencyPacks().ToList();
        
        foreach (VirtualCurrencyPack currencyPack in currencyPackList)
        {
            var _packMarketItem = (currencyPack.PurchaseType as PurchaseWithMarket).MarketItem;
            if (_packMarketItem.ProductId == productId)
            {
                newGold = currencyPack.CurrencyAmount;
                break;
            }
            else if (productId == "DEBUG_PURCHASE_PACKAGE")
            {
                newGold = 10;
                break;
            }
        }
        // The amount passed in replaces whatever the pack lookup found, so the same arithmetic as
        // the shop-close path uses it: temporary gold ends at amount plus the prior temporary
        // value.
        newGold = amount;
        AnalyticsHelper.getInstance().GetGold(productId, Analytics.ScreenType.MapScreen.ToString());
        newGold = newGold + currentActualGold;
        int goldDif = PPLSDK.GoldStore.GetGoldLeft() - newGold;
        int currentTempBeforeUpdate = BoosterManager.inst.CurrentTemporaryGold;
        int goldBeforeBuyMore = PPLSDK.GoldStore.GetGoldLeft();
        
        Debug.Log("newGold :" + newGold);
        Debug.Log("goldDif :" + goldDif);
        Debug.Log("GetGoldLeft :" + goldBeforeBuyMore);
        Debug.Log("BoosterManager.inst.CurrentTemporaryGold :" + currentTempBeforeUpdate);
        
        
        BoosterManager.inst.SetupTemporaryGoldAndResetMinMaxLimit(goldBeforeBuyMore);
        BoosterManager.inst.SetupTemporaryGoldOlny(goldBeforeBuyMore - goldDif);
        
        AnimationDriver.SetupRunningTextForTextCtrl(goldText.gameObject, currentActualGold, newGold,
                                                    0.3f, "0");
        currentActualGold = BoosterManager.inst.CurrentTemporaryGold;

        GoldStoreManager.Instance.OnGoldAdded.RemoveListener(onPurchaseSuccessCallback);
    }

    private void triggerDeSelectedBoosterCallBack()
    {
        Debug.Log("BriefPopup:DeSelectedBoosterCallBack Type");
    }

    /// <summary>
    /// Hands the current start-game selection, as an array, to GoldBuyHelper with the briefing
    /// screen type for the purchase.
    /// </summary>
    void SpendGoldToBuySelectedBooster()
    {
        List<BoosterTypeDef> currentSelectedItem = BoosterManager.inst.GetStartGameBooster();

        bool isSelectedMoreThanBalance = false;
        GoldBuyHelper.BuyInGameBooster(currentSelectedItem.ToArray(), delegate(bool purchaseSuccessful)
        {
            if (purchaseSuccessful)
            {
                    
            }
        }, Analytics.ScreenType.BriefScreen);
    }

}

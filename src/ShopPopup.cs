/*
 * Lists the purchasable boosters on child panels, marks the ones already owned and keeps playing a
 * short animation on one random panel at a time. Tapping a panel's tutorial icon opens an
 * information popup. Tapping its purchase icon opens ShopConfirmPopup for that booster and passes
 * the opener name and the panel's ShowAlreadyPurchaseIcon, so a purchase updates the panel. The
 * popup closes through its close button or a Close message addressed to ShopPopup. On despawn it
 * refreshes the level select heart display if it was opened from there.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ShopPopup : SnapCenterPopup
{
    #region Variable

    public Button2D ButtonClose;
    /// <summary>
    /// Set from the Init param, forwarded to ShopConfirmPopup and checked on despawn.
    /// </summary>
    private string openFrom = string.Empty;
    /// <summary>
    /// Seconds counted from the end of one random panel animation before the next one may start.
    /// </summary>
    private const float RANDOM_INTERVAL = 0.5f;
    private float randomAnimationCurrentCountTime;
    private bool isCurrentlyPlayRandomAnim = false;
    private List<BoosterTypeDef> boosterList;
    private List<PanelPermanantBooster> panelBoosterButtonList;
    /// <summary>
    /// Holds -1 while no random animation is playing.
    /// </summary>
    private int currentPlayRandomAnimationIndex = -1;
    /// <summary>
    /// Panel indices already animated in the current round, so every panel plays once before any
    /// panel repeats.
    /// </summary>
    private List<int> randomAnimationThatAlreadyPlayed;
    private bool allBoosterPurchase = true;

    #endregion


    #region Unity's methods

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        UpdateBoosterDataAndGui();
        AudioManager.inst.PlaySound((int)SfxSoundEvents.SND.POPUP_SHOP, 0.0f);

        AdsEventCenter.GetInstance().ViewedScreen("ShopScreen");
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.ShopPopup);
    }

    public override void Init(string param)
    {
        base.Init(param);
        openFrom = param;
        toShow = true;
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (ButtonClose != null)
        {
            if (ButtonClose.ProcessInput(pressed, hold, released, ray))
            {
                closePopup();

                return true;
            }
        }

        // Panels are checked in child order, and the first icon that reports a hit handles the
        // tap. The panel list is only filled once UpdateBoosterDataAndGui has run.
        foreach (PanelPermanantBooster panelPermanentBooster in panelBoosterButtonList)
        {
            if (panelPermanentBooster.TutorialIcon != null)
            {
                if (panelPermanentBooster.TutorialIcon.ProcessInput(pressed, hold, released, ray))
                {
                    PopupInSceneManager.inst.SpawnPopup(PopupType.BoosterInformationPopUp, panelPermanentBooster.BoosterType.ToString());
                    return true;
                }
            }

            if (panelPermanentBooster.PurchaseIcon != null)
            {
                if (panelPermanentBooster.PurchaseIcon.ProcessInput(pressed, hold, released, ray))
                {
                    AnalyticsHelper.getInstance().SelectItem(panelPermanentBooster.BoosterType.ToString());
                    // The booster name is passed as the popup param, which ShopConfirmPopup.Init
                    // matches against enum names.
                    ShopConfirmPopup confirmPopup = (ShopConfirmPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.ShopConfirmPopup, panelPermanentBooster.BoosterType.ToString());
                    confirmPopup.SetupWhereThisPopupOpenFrom(openFrom);
                    confirmPopup.SetupUpdatePurchaseIconCallBack(panelPermanentBooster.ShowAlreadyPurchaseIcon);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reloads the available permanent boosters, registers updateBoosterButtonGUI with
    /// BoosterManager, rebuilds the panels and restarts the random animation cycle with an empty
    /// round.
    /// </summary>
    public void UpdateBoosterDataAndGui()
    {
        boosterList = new List<BoosterTypeDef>();

        boosterList = BoosterManager.inst.GetAvaliableBoosterByType(BoosterUsageTypeDef.PermanantBooster);

        BoosterManager.inst.CreateBoosterStatusList(boosterList);
        BoosterManager.inst.SetupBoosterGuiUpdater(updateBoosterButtonGUI);

        setupBoosterIcon();

        randomAnimationCurrentCountTime = 0.0f;
        isCurrentlyPlayRandomAnim = false;
        currentPlayRandomAnimationIndex = -1;
        randomAnimationThatAlreadyPlayed = new List<int>();
    }

    public override void DespawnPopup()
    {
        base.DespawnPopup();

        // Only a shop opened from level select refreshes the heart count, the heart bar and the
        // shop button animation there, telling the button whether every booster is now owned, and
        // requests a store-exit campaign.
        if (openFrom == "LevelSelectGUI")
        {
            LevelSelectGUI.GetInstance().UpdateMaxHeartNumber();
            LevelSelectGUI.GetInstance().UpdateSwitchHeartBar();
            LevelSelectGUI.GetInstance().StopShopButtonAnimation(isAllBoosterPurchase());
            CampaignController.RequestCampaign(DecisionPoint.storeExit);
        }

        AudioManager.inst.PlaySound((int)SfxSoundEvents.SND.POPUP_SHOP_OFF, 0.0f);
    }
    #endregion


    private void setupBoosterIcon()
    {
        // Boosters are paired with panels by index in child order, so there must be at least as
        // many panels as boosters. Panels beyond the list keep their previous type.
        panelBoosterButtonList = GetComponentsInChildren<PanelPermanantBooster>().ToList();
        for (int i = 0; i < boosterList.Count; i++)
        {
            BoosterTypeDef boosterTypeDef = boosterList[i];
            panelBoosterButtonList[i].BoosterType = boosterTypeDef;
            panelBoosterButtonList[i].SetupSprite();
        }

        List<string> purchaseBoosterList = ((System.Collections.Generic.IEnumerable<string>)UserProgressHandler.GetInstance().Controller.GetPermanentBoosters()).ToList<string>();

        foreach (PanelPermanantBooster panelPermanantBooster in panelBoosterButtonList)
        {
            // Ownership is checked by mapping each panel's type to its stored id and looking that
            // id up in the player's permanent boosters.
            bool containsPurchaseBooster = purchaseBoosterList.Contains(BoosterData.PermanentBoosterDict[panelPermanantBooster.BoosterType]);
            if (containsPurchaseBooster)
            {
                panelPermanantBooster.ShowAlreadyPurchaseIcon();
            }
            else
            {
                panelPermanantBooster.PlayInitialAnimation(false);
                allBoosterPurchase = false;
            }
        }
    }

    /// <summary>
    /// Re-reads purchases when the popup despawns, so boosters bought while the shop was open
    /// count. Returns true when every panel's booster is owned, and also when there are no panels.
    /// </summary>
    private bool isAllBoosterPurchase()
    {
        bool isAllPurchase = true;

        List<string> purchaseBoosterList = ((System.Collections.Generic.IEnumerable<string>)UserProgressHandler.GetInstance().Controller.GetPermanentBoosters()).ToList<string>();
        foreach (PanelPermanantBooster panelPermanantBooster in panelBoosterButtonList)
        {
            bool containsPurchaseBooster = purchaseBoosterList.Contains(BoosterData.PermanentBoosterDict[panelPermanantBooster.BoosterType]);
            if (!containsPurchaseBooster)
            {
                isAllPurchase = false;
            }
        }

        return isAllPurchase;
    }

    private void updateBoosterButtonGUI(List<BoosterStatus> boosterStatusList)
    {
        foreach (BoosterStatus boosterStatus in boosterStatusList)
        {
            PanelPermanantBooster panelPermanantBooster = null; ;

            panelPermanantBooster = panelBoosterButtonList.FirstOrDefault(b => b.BoosterType == boosterStatus.BoosterType);

            if (panelPermanantBooster != null)
            {
            }
        }
    }

    /// <summary>
    /// Adds frame time to the timer. Once at least RANDOM_INTERVAL has passed and no animation is
    /// running, it triggers StartAnim on a random panel not yet played this round, redrawing until
    /// it finds one.
    /// </summary>
    private void updateTimeInterval()
    {
        randomAnimationCurrentCountTime += Time.deltaTime;
        if (randomAnimationCurrentCountTime >= RANDOM_INTERVAL && !isCurrentlyPlayRandomAnim && panelBoosterButtonList.Count > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, panelBoosterButtonList.Count);
            // With 3 panels, three picks fill the round, and the list is cleared when the third
            // animation finishes, so a free index remains for each pick.
            while (randomAnimationThatAlreadyPlayed.Contains(randomIndex))
            {
                randomIndex = UnityEngine.Random.Range(0, panelBoosterButtonList.Count);
            }

            randomAnimationThatAlreadyPlayed.Add(randomIndex);

            panelBoosterButtonList[randomIndex].BoosterIconAnimator.SetTrigger("StartAnim");
            isCurrentlyPlayRandomAnim = true;
            currentPlayRandomAnimationIndex = randomIndex;
        }
    }

    /// <summary>
    /// When the running panel's animator reaches Finish, the timer restarts from zero. After the
    /// last panel of a round, the round list is cleared.
    /// </summary>
    private void checkIfRandomAnimationIsFinish()
    {
        if (isCurrentlyPlayRandomAnim)
        {
            if (panelBoosterButtonList[currentPlayRandomAnimationIndex].BoosterIconAnimator.GetCurrentAnimatorStateInfo(0).IsName("Finish"))
            {
                isCurrentlyPlayRandomAnim = false;
                randomAnimationCurrentCountTime = 0;
                currentPlayRandomAnimationIndex = -1;

                if (randomAnimationThatAlreadyPlayed.Count == panelBoosterButtonList.Count)
                {
                    randomAnimationThatAlreadyPlayed.Clear();
                }
            }
        }
    }

    public override void Update()
    {
        base.Update();
        updateTimeInterval();
        checkIfRandomAnimationIsFinish();

        CheckSceneStateMessage();
    }

    /// <summary>
    /// Runs the close steps for every Close message addressed to ShopPopup, then clears that queue
    /// so each message is handled once.
    /// </summary>
    private void CheckSceneStateMessage()
    {
        List<MessageData> datas = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.ShopPopup);
        if (datas != null && datas.Count > 0)
        {
            Utils.LogWarning("ShopPopup.CheckSceneStateMessage() MSG.Count: " + datas.Count);
            foreach (MessageData msg in datas)
            {
                if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
                {
                    Utils.LogWarning("ShopPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    closePopup();
                }
            }
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.ShopPopup);
        }

    }

    /// <summary>
    /// Restores the previous scene state before despawning; DespawnPopup then does the level select
    /// refresh.
    /// </summary>
    private void closePopup()
    {
        SceneStateManager.SwitchToPreviousScene();
        PopupInSceneManager.inst.DespawnPopup(this, false);
    }
}

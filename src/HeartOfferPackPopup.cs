/*
 * Shows a time-limited heart bundle offer. Init turns its parameter into a bundle type and looks
 * up the bundle. Start subscribes to store events and fills in the buy button's price. Buying goes
 * through a reconnect popup and then the gold store. After a successful gold purchase, a coroutine
 * either spends part of the gold on the PlusMaxHeart permanent booster or shows a gold reward
 * popup; both paths despawn the popup and pass the leftover gold to the callback. Each frame the
 * countdown is refreshed and Close messages from SceneStateManager are handled. OnDestroy removes
 * the event subscriptions.
 */
using Soomla.Store;
using static Analytics;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class HeartOfferPackPopup : SnapCenterPopup
{
    #region public vars
    public Button2D ButtonClose;
    public Button2D ButtonBuy;
    public Button2D BoosterInfoText;
	public TextCtrl TimeCountText;
    public TextCtrl BuyButtonText;
    #endregion
    
    /// <summary>
    /// Null until Init finds a bundle; updatePrices, updateTimeInterval, setupUI and the buy button
    /// all do nothing while it is null.
    /// </summary>
    private BundleEventData bundleData;
    private string paramData = string.Empty;
    /// <summary>
    /// Gold left over after the booster cost is taken off; this is the value handed to the
    /// callback.
    /// </summary>
    private int amount;
    /// <summary>
    /// Filled by updatePrices; tryPurchaseGold does nothing while it is null.
    /// </summary>
    private VirtualCurrencyPack virtualProduct;
    /// <summary>
    /// Starts at -1, which is outside the 0 to 59 range of TimeSpan.Seconds, so the first Update
    /// with a non-negative span always writes the countdown.
    /// </summary>
    private int lastSecondTime = -1;

    public override void Start()
    {
        base.Start();

        // The three handlers must match those removed in OnDestroy; the updateGold overloads exist
        // to fit each event's delegate signature.
        StoreEvents.OnSoomlaStoreInitialized += updatePrices;
        StoreEvents.OnMarketPurchase += updateGold;
        PPLSDK.GoldStore.OnGoldChanged += updateGold;

        // Does nothing unless bundleData is already set; the OnSoomlaStoreInitialized subscription
        // fills the price later if the store finishes initializing after this point.
        updatePrices(); // Fill out price tags from the start
        updateGold(null, null, null);

        AudioManager.inst.PlaySound(AudioTypeDef.StarterPackPopup);

        AdsEventCenter.GetInstance().ViewedScreen("StarterPackagePopupScreen");
        
        setupUI();

        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.StarterPackagePopup);
    }
    
    private void OnDestroy()
    {
        StoreEvents.OnSoomlaStoreInitialized -= updatePrices;
        StoreEvents.OnMarketPurchase -= updateGold;
        PPLSDK.GoldStore.OnGoldChanged -= updateGold;
    }

    public override void Init(string param)
    {
        UnityEngine.Debug.LogWarning("StarterPackagePopup Init");
        base.Init(param);

        paramData = param;
        // Case-insensitive parse; a parameter that is not a BundleType name throws here, before
        // bundleData is assigned.
        BundleEventData.BundleType type = (BundleEventData.BundleType)System.Enum.Parse(typeof(BundleEventData.BundleType), paramData, true);
        bundleData = BundlePackagemanager.GetExistBundleFromType(type);
        
        toShow = true;

        StandardEventWrapper.GetInstance().SpecialOfferPresent("hard.currency.heartbundle");
    }

    /// <summary>
    /// Buttons are tested in a fixed order (close, info, buy); the first one that reports the input
    /// returns true, so one input never reaches two buttons.
    /// </summary>
    public override bool ProcessInput(bool pressed, bool hold, bool released, UnityEngine.Ray ray)
    {
        if (ButtonClose != null && ButtonClose.ProcessInput(pressed, hold, released, ray))
        {
            // The decline event carries the whole number of seconds since the bundle started.
            System.TimeSpan ts = BundlePackagemanager.GetTimeDifferentFromStartTime(bundleData.BundlePackageType);
            StandardEventWrapper.GetInstance().SpecialOfferDecline("hard.currency.heartbundle", (int)ts.TotalSeconds);
            
            BundlePackagemanager.SaveStatusDataWhenQuit();

            PopupInSceneManager.inst.DespawnPopup(this, false);

            return true;
        }
        else if (BoosterInfoText != null && BoosterInfoText.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.SpawnPopup(PopupType.BoosterInformationPopUp, BoosterTypeDef.PlusMaxHeart.ToString(), null);

            return true;
        }
        else if (ButtonBuy != null && bundleData != null && ButtonBuy.ProcessInput(pressed, hold, released, ray))
        {
            // The purchase starts only when the reconnect popup reports "connected"; any other
            // status leaves the offer open and buys nothing.
            PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldReconnectPopup, string.Empty, (string status) =>
            {
                // connect
                if (status == "connected")
                {
                    tryPurchaseGold();            
                    AudioManager.inst.PlaySound(1010);
                }
            });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Refreshes the heart display, re-checks the bundle timing, and hides the bundle icon once its
    /// last-visit status reports done.
    /// </summary>
    public override void DespawnPopup()
    {
        base.DespawnPopup();
        LevelSelectGUI.GetInstance().UpdateMaxHeartNumber();
        LevelSelectGUI.GetInstance().UpdateSwitchHeartBar();

        AudioManager.inst.PlaySound(AudioTypeDef.StarterPackCancel);

        // Check and update the status one more time in case the player spent a lot of time in this popup
        if (bundleData != null)
        {
            BundlePackagemanager.CheckTimeAndUpdateStatus(bundleData.BundlePackageType, true);
            if (BundlePackagemanager.GetLastVisitIsDoneStatus(bundleData.BundlePackageType))
            {
                LevelSelectGUI.GetInstance().ShowBundleIcon(bundleData.BundlePackageType, false);
            }
        }
    }

    /// <summary>
    /// Rewrites the label only when the seconds component changes, so the text is rebuilt about
    /// once a second. Negative spans are skipped. The format is HH:MM:SS, e.g. 1h 5m 9s gives
    /// "01:05:09". TimeSpan.Hours leaves out whole days, so 26 hours shows as "02".
    /// </summary>
    private void updateTimeInterval()
    {
        if (bundleData == null)
        {
            return;
        }
        System.TimeSpan ts = BundlePackagemanager.GetTimeDifferentFromStartTime(bundleData.BundlePackageType);
        if (lastSecondTime != ts.Seconds && ts.TotalSeconds >= 0)
        {
            TimeCountText.Text = ts.Hours.ToString("D2") + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
            lastSecondTime = ts.Seconds;
        }
    }

    private void setupUI()
    {
        if (bundleData == null)
        {
            return;
        }
    }

    /// <summary>
    /// Requires the pack that updatePrices found. Its PurchaseType is cast to PurchaseWithMarket,
    /// and the store is given goldPurchaseSuccessful and goldVerfy as its callbacks.
    /// </summary>
    private void tryPurchaseGold()
    {
        if (bundleData != null && virtualProduct != null)
        {
            AnalyticsHelper.getInstance().SelectGold((((PurchaseWithMarket)virtualProduct.PurchaseType).MarketItem.ProductId));
            UnityEngine.Debug.LogWarning("StarterPackagePopup Item LocalID: " + virtualProduct.ItemId);
            AdsEventCenter.GetInstance().ViewedContent("Gold", virtualProduct.ItemId, (float?)((PurchaseWithMarket)virtualProduct.PurchaseType).MarketItem.Price);
            PPLSDK.GoldStore.BuyItem(virtualProduct.ItemId, goldPurchaseSuccessful, goldVerfy);
        }
    }

    private void tryPurchaseForEditor()
    {
        PPLSDK.GoldStore.GoldSyncController.reportAddGold(226, "Editor Test");
        SoomlaGoldItem item = new SoomlaGoldItem(226, "hard.currency.heartbundle", 0, null);
        PurchaseResult result = PurchaseResultFactory.CreateSuccess(item);
        goldPurchaseSuccessful(result);
    }

    /// <summary>
    /// True when the player's permanent booster list already holds the id mapped to PlusMaxHeart.
    /// </summary>
    private bool isHeartCoolDownIsAlreadyPurchare()
    {
        List<string> permanentUpgradesList = UserProgressHandler.GetInstance().Controller.GetPermanentBoosters().ToList();
        bool result = permanentUpgradesList.Contains(BoosterData.PermanentBoosterDict[BoosterTypeDef.PlusMaxHeart]);
        return result;
    }

    /// <summary>
    /// A purchase event is reported only for a positive price, and it needs a "token" entry in
    /// extraData.
    /// </summary>
    private void goldVerfy(int amount, string productId, double price, Dictionary<string, string> extraData)
    {
        AnalyticsHelper.getInstance().GetGold(bundleData.ProductId, AnalyticsHelper.FromScreen.HeartPackPopup);
        UnityEngine.Debug.LogWarning("HeartOfferPackPopup:GoldVerify");
        if (price > 0)
        {
            AdsEventCenter.GetInstance().Purchase(extraData["token"], productId, price);
        }
    }

    /// <summary>
    /// Any status other than SUCCESS is ignored. Otherwise it reports the accept with the elapsed
    /// offer seconds, starts the booster step, and reports the gold purchase with the market
    /// currency code.
    /// </summary>
    private void goldPurchaseSuccessful(PurchaseResult result)
    {
        if (result.status != PurchaseStatus.SUCCESS) return;
        System.TimeSpan ts = BundlePackagemanager.GetTimeDifferentFromStartTime(bundleData.BundlePackageType);
        StandardEventWrapper.GetInstance().SpecialOfferAccept(result.goldItem.ProductId, (int)ts.TotalSeconds);
        StartCoroutine(startPurchaseBooster(result));

        MarketItem marketItem = PPLSDK.GoldStore.GetMarketItemForProductId(result.goldItem.ProductId);
        StandardEventWrapper.GetInstance().PurchaseGold(result.goldItem.CurrencyAmount, result.goldItem.ProductId, marketItem.MarketCurrencyCode, result.goldItem.Price, result.goldItem.ExtraData);
    }

    /// <summary>
    /// If the booster is not owned yet, its cost comes off the gold, e.g. 500 gold and a cost of
    /// 200 leave 300 for the callback. If it is already owned, the reward popup shows the full
    /// amount and the callback gets it unchanged. Either way the bundle is marked purchased.
    /// </summary>
    private IEnumerator startPurchaseBooster(PurchaseResult result)
    {
        // wait until GoldStore do preprocess for providing gold
        yield return new UnityEngine.WaitForSeconds(0.3f);
        // for the amount left 
        amount = result.goldItem.CurrencyAmount;

        if (!isHeartCoolDownIsAlreadyPurchare())
        {
            amount -= BoosterManager.inst.GetBooster(BoosterTypeDef.PlusMaxHeart).Cost;

            purchaseBooster();
        }
        else
        {
            PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldRewardPopup, result.goldItem.CurrencyAmount.ToString(), (string x) =>
            {
                PopupInSceneManager.inst.DespawnPopup(this, false);

                // should be call only once
                if (callback != null)
                {
                    callback(amount.ToString());
                }

                LevelSelectGUI.GetInstance().ShowBundleIcon(bundleData.BundlePackageType, false);
            });

            BundlePackagemanager.PurchaseBundle(bundleData.BundlePackageType);
        }
    }

    /// <summary>
    /// On success it refreshes the heart display, tops hearts up to the slot count, shows the
    /// confirm popup and marks the bundle purchased. On failure nothing changes and this popup
    /// stays open.
    /// </summary>
    private void purchaseBooster()
    {
        GoldBuyHelper.BuyPermanentBooster(BoosterTypeDef.PlusMaxHeart, (bool purchaseSuccessful) =>
        {
            if (purchaseSuccessful)
            {
                AnalyticsHelper.getInstance().GetItem(BoosterTypeDef.PlusMaxHeart.ToString());                
                LevelSelectGUI.GetInstance().UpdateMaxHeartNumber();
                LevelSelectGUI.GetInstance().UpdateSwitchHeartBar();

                if (UserItemHandler.GetInstance().Controller.GetHeartSlotCount() > UserItemHandler.GetInstance().Controller.Hearts)
                {
                    // Fills hearts up to the slot count, e.g. 5 slots and 3 hearts adds 2; it is
                    // skipped when hearts already reach the slot count.
                    int addCountTopUp = (int)UserItemHandler.GetInstance().Controller.GetHeartSlotCount() - UserItemHandler.GetInstance().Controller.Hearts;
                    UserItemHandler.GetInstance().Controller.AddHeart((uint)addCountTopUp);
                }

                ShopConfirmPopup boosterPopup = PopupInSceneManager.inst.SpawnPopup(PopupType.ShopConfirmPopup, BoosterTypeDef.PlusMaxHeart.ToString(), (string x) =>
                {
                    PopupInSceneManager.inst.DespawnPopup(this, false);

                    // should be call only once
                    if (callback != null)
                    {
                        callback(amount.ToString());
                    }

                    LevelSelectGUI.GetInstance().ShowBundleIcon(bundleData.BundlePackageType, false);
                }) as ShopConfirmPopup;
                boosterPopup.ShouldProcessPurchaseBooster = false;

                BundlePackagemanager.PurchaseBundle(bundleData.BundlePackageType);
            }
        }, ScreenType.PermaShopScreen);
    }

    /// <summary>
    /// Packs are first filtered by the bundle's virtual item id and then matched on market product
    /// id; if several match, the last one is kept. A market item found for the product id then
    /// overwrites the button label.
    /// </summary>
    private void updatePrices()
    {
        UnityEngine.Debug.LogWarning("HeartPackagePopup updatePrices");
        if (bundleData != null)
        {
            string bundleProductID = string.Empty;
            bundleProductID = bundleData.ProductId;              
            UnityEngine.Debug.LogWarning("HeartOfferPackPopup:updatePrices bundleProductID: " + bundleProductID);
            var virtualPacks = PPLSDK.GoldStore.GetVirtualCurrencyPacks().Where(p => p.ItemId == bundleData.ItemVirtualId).ToList();
            foreach (VirtualCurrencyPack pack in virtualPacks)
            {
                if (((PurchaseWithMarket)pack.PurchaseType).MarketItem.ProductId == bundleProductID)
                {
                    virtualProduct = pack;
                    BuyButtonText.Text = "Buy now!! " + ((PurchaseWithMarket)virtualProduct.PurchaseType).MarketItem.MarketPriceAndCurrency;
                    UnityEngine.Debug.LogWarning("HeartPackagePopup Virtual Product Item ID: " + virtualProduct.ItemId + " ProductId: " + bundleData.ProductId + " market ProductID: " + ((PurchaseWithMarket)pack.PurchaseType).MarketItem.ProductId + " market Price: " + ((PurchaseWithMarket)pack.PurchaseType).MarketItem.MarketPriceAndCurrency);
                }
            }

            MarketItem marketItem = PPLSDK.GoldStore.GetMarketItemForProductId(bundleProductID);
            if (marketItem != null)
            {
                UnityEngine.Debug.LogWarning("HeartPackagePopup marketItem Price: " + marketItem.MarketPriceAndCurrency + " ID: " + marketItem.ProductId);
                BuyButtonText.Text = "Buy now!! " + marketItem.MarketPriceAndCurrency;
            }
        }
    }

    /// <summary>
    /// Adapts the purchase event's signature to the shared parameterless refresh.
    /// </summary>
    private void updateGold(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
    {
        updateGold();
    }
    /// <summary>
    /// Adapts the gold-changed event's signature to the same refresh.
    /// </summary>
    private void updateGold(int gold)
    {
        updateGold();
    }
    private void updateGold()
    {
    }

    /// <summary>
    /// Runs every frame, so the countdown and the close messages are polled rather than pushed.
    /// </summary>
    private void Update()
    {
        updateTimeInterval();
        CheckSceneStateMessage();
    }

    /// <summary>
    /// Reads the messages addressed to this popup's target. A Close message is handled like the
    /// close button: decline event, status save, despawn. The list is then cleared, so each message
    /// is handled only once.
    /// </summary>
    private void CheckSceneStateMessage()
    {
        List<MessageData> msgDataList = SceneStateManager.GetMessageDataListFromDestination((int)Target.StarterPackagePopup);
        if (msgDataList != null && msgDataList.Count > 0)
        {
            Utils.LogWarning("HeartOfferPackPopup.CheckSceneStateMessage() MSG.Count: " + msgDataList.Count);
            foreach (MessageData msg in msgDataList)
            {
                if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
                {
                    Utils.LogWarning("HeartOfferPackPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    System.TimeSpan ts = BundlePackagemanager.GetTimeDifferentFromStartTime(bundleData.BundlePackageType);
                    StandardEventWrapper.GetInstance().SpecialOfferDecline("hard.currency.heartbundle", (int)ts.TotalSeconds);   
                    BundlePackagemanager.SaveStatusDataWhenQuit();
                    PopupInSceneManager.inst.DespawnPopup(this, false);
                }
            }

            SceneStateManager.ClearMessageDataFromDestination((int)Target.StarterPackagePopup);
        }
    }
}

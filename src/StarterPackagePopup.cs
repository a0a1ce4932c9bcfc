/*
 * Shows a timed bundle offer chosen by the Init parameter, prices its buy button from the store,
 * and runs the purchase flow. Init parses the bundle type into bundleData, which updatePrices
 * needs in order to find virtualProduct and the market price. Pressing buy opens a reconnect
 * popup, and only a "connected" status starts tryPurchaseGold. A successful purchase reports the
 * accept and, after 0.3 seconds, either spends part of the gold on the fast heart cooldown booster
 * or, if it is already owned, shows the reward with the full amount. Store and gold events are
 * subscribed in Start and removed in OnDestroy, and Update refreshes the countdown and watches
 * scene-state messages for destination 40.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;
using System.Linq;

public class StarterPackagePopup : SnapCenterPopup
{
    public Button2D ButtonClose;
    public Button2D ButtonBuy;
    public Button2D BoosterInfoText;
    public TextCtrl TimeCountText;
    public TextCtrl BuyButtonText;

    /// <summary>
    /// Null until Init finds a bundle for the parsed type; most paths check it before use.
    /// </summary>
    private BundleEventData bundleData;
    /// <summary>
    /// Set by updatePrices; tryPurchaseGold does nothing while it is null.
    /// </summary>
    private VirtualCurrencyPack virtualProduct;

    /// <summary>
    /// Gold shown in the reward popup: the purchased amount, minus the booster cost when the
    /// booster is bought.
    /// </summary>
    private int amount;
    private string paramData = string.Empty;
    /// <summary>
    /// Starts at -1 so the first valid countdown tick always draws.
    /// </summary>
    private int lastSecondTime = -1;
    
    public override void Start()
    {
        base.Start();
        // Repricing on store initialization covers a store that was not ready at Start; each
        // subscription here is removed in OnDestroy.
        StoreEvents.OnSoomlaStoreInitialized += updatePrices;
        StoreEvents.OnMarketPurchase += updateGold;
        PPLSDK.GoldStore.OnGoldChanged += updateGold;

        updatePrices();
        // Called directly with nulls to match the event signature for an initial refresh.
        updateGold(null, null, null);
        AudioManager.inst.PlaySound(AudioTypeDef.StarterPackPopup);
        AdsEventCenter.GetInstance().ViewedScreen("StarterPackagePopupScreen");        
        this.setupUI();

        StandardEventWrapper.GetInstance().SpecialOfferPresent("hard.currency.starter");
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

        this.paramData = param;
        // Parsing ignores case; a parameter that names no BundleType makes Enum.Parse throw.
        var type = (BundleEventData.BundleType)System.Enum.Parse(typeof(BundleEventData.BundleType), this.paramData, true);
        this.bundleData = BundlePackagemanager.GetExistBundleFromType(type);    

        this.toShow = true;
    }


    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (ButtonClose != null)
        {
            if (ButtonClose.ProcessInput(pressed, hold, released, ray))
            {
                this.closePopup();
                return true;
            }
        }

        if (BoosterInfoText != null)
        {
            if (BoosterInfoText.ProcessInput(pressed, hold, released, ray))
            {
                PopupInSceneManager.inst.SpawnPopup(PopupType.BoosterInformationPopUp, BoosterTypeDef.FastHeartCooldown.ToString(), null);
                return true;
            }
        }

        // Buying is accepted only when a bundle was loaded in Init.
        if (ButtonBuy != null && this.bundleData != null)
        {
            if (ButtonBuy.ProcessInput(pressed, hold, released, ray))
            {
                // The purchase waits on the reconnect popup; any status other than "connected"
                // does nothing.
                PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldReconnectPopup, "", status =>
                    {
                        if (status == "connected")
                        {
                            tryPurchaseGold();
                            AudioManager.inst.PlaySound(1010);
                        }
                    });
                return true;
            }
        }
        return false;
    }

    private void closePopup()
    {
        SceneStateManager.SwitchToPreviousScene();

        if (this.bundleData != null)
        {
            // The decline event carries the elapsed seconds since the bundle started, truncated to
            // an int.
            TimeSpan end = BundlePackagemanager.GetTimeDifferentFromStartTime(this.bundleData.BundlePackageType);
            StandardEventWrapper.GetInstance().SpecialOfferDecline("hard.currency.starter", (int)end.TotalSeconds);
        }
        
        // Bundle status is saved on every close, with or without a loaded bundle.
        BundlePackagemanager.SaveStatusDataWhenQuit();

        PopupInSceneManager.inst.DespawnPopup(this, false, false);
    }

    public override void DespawnPopup()
    {
        base.DespawnPopup();

        LevelSelectGUI.GetInstance().UpdateMaxHeartNumber();
        LevelSelectGUI.GetInstance().UpdateSwitchHeartBar();

        
        AudioManager.inst.PlaySound(AudioTypeDef.StarterPackCancel);

        if (this.bundleData != null)
        {
            // Status is updated first so the done check below reads fresh state; the bundle icon
            // is hidden once the last visit is done.
            BundlePackagemanager.CheckTimeAndUpdateStatus(this.bundleData.BundlePackageType, true);
            if (BundlePackagemanager.GetLastVisitIsDoneStatus(this.bundleData.BundlePackageType))
            {
                LevelSelectGUI.GetInstance().ShowBundleIcon(this.bundleData.BundlePackageType, false);
            }
        }
    }

    private void updateTimeInterval()
    {
        if (this.bundleData == null)
            return;

        TimeSpan change = BundlePackagemanager.GetTimeDifferentFromStartTime(this.bundleData.BundlePackageType);
        // Text is redrawn only when the seconds component changes and the time is non-negative; 1
        // hour 5 minutes 9 seconds shows "01:05:09", and whole days are not shown.
        if (lastSecondTime != change.Seconds && change.TotalSeconds >= 0)
        {
            TimeCountText.Text = change.Hours.ToString("D2") + ":" + change.Minutes.ToString("D2") + ":" + change.Seconds.ToString("D2");
            lastSecondTime = change.Seconds;
        }
    }

    private void setupUI()
    {
        if (this.bundleData == null)
            return;

    }

	void tryPurchaseGold()
	{
        // The casts assume the pack is bought through the market; a different purchase type would
        // leave them null.
        if (this.bundleData != null && this.virtualProduct != null)
        {
            AnalyticsHelper.getInstance().SelectGold(((virtualProduct.PurchaseType as PurchaseWithMarket).MarketItem.ProductId));  

            Debug.LogWarning("StarterPackagePopup Item LocalID: " + virtualProduct.ItemId);
            AdsEventCenter.GetInstance().ViewedContent("Gold", virtualProduct.ItemId, (float)(virtualProduct.PurchaseType as PurchaseWithMarket).MarketItem.Price);
            // goldPurchaseSuccessful and goldVerify are passed as the store's success and
            // verification callbacks.
            PPLSDK.GoldStore.BuyItem(virtualProduct.ItemId, this.goldPurchaseSuccessful, this.goldVerify);
        }         
    }

    void tryPurchaseForEditor()
    {
        // Grants 92 gold and builds a success result for the starter product, feeding the same
        // success handler as a real purchase.
        PPLSDK.GoldStore.GiveGold(92);
        PPLSDK.GoldStore.GoldSyncController.reportAddGold(92, "Editor Test");
        SoomlaGoldItem soomlagold = new SoomlaGoldItem(92, "hard.currency.starter", 0, new System.Collections.Generic.Dictionary<string, string>{});
        PurchaseResult result = PurchaseResultFactory.CreateSuccess(soomlagold);
        goldPurchaseSuccessful(result);
    }

    private bool isHeartCoolDownIsAlreadyPurchare()
    {
        List<string> booster = UserProgressHandler.GetInstance().Controller.GetPermanentBoosters().ToList();

        // Owned permanent boosters are stored as ids, so the booster type is mapped through
        // PermanentBoosterDict before the lookup.
        bool result = booster.Contains(BoosterData.PermanentBoosterDict[BoosterTypeDef.FastHeartCooldown]);
        return result;
    }

    private void goldVerify(int amount, string productId, double price, Dictionary<string, string> extraData)
    {
        UnityEngine.Debug.LogWarning("StarterPack:GoldVerify");
        AnalyticsHelper.getInstance().GetGold(this.bundleData.ProductId, AnalyticsHelper.FromScreen.StarterPackPopup);

        // Only priced purchases are reported, and they need a "token" entry in extraData,
        // otherwise the indexer throws KeyNotFoundException.
        if (price > 0)
        {
            AdsEventCenter.GetInstance().Purchase(extraData["token"], productId, price);
        }
    }



    private void goldPurchaseSuccessful(PurchaseResult result)
    {
        // Any status other than SUCCESS stops here with no events and no booster handling.
        if (result.status != PurchaseStatus.SUCCESS) return;
        TimeSpan end = BundlePackagemanager.GetTimeDifferentFromStartTime(this.bundleData.BundlePackageType);

        StandardEventWrapper.GetInstance().SpecialOfferAccept(result.goldItem.ProductId, (int)end.TotalSeconds);

        // The booster step runs in a coroutine, so the gold purchase event below is sent before
        // it.
        this.StartCoroutine(startPurchaseBooster(result));
        MarketItem marketItem = PPLSDK.GoldStore.GetMarketItemForProductId(result.goldItem.ProductId);
        StandardEventWrapper.GetInstance().PurchaseGold(result.goldItem.CurrencyAmount, result.goldItem.ProductId, marketItem.MarketCurrencyCode, result.goldItem.Price, result.goldItem.ExtraData);


    }

    IEnumerator startPurchaseBooster(PurchaseResult result)
    {
        // The booster step waits 0.3 seconds after the purchase before reading the result.
        yield return new WaitForSeconds(0.3f);
        this.amount = result.goldItem.CurrencyAmount;

        if (!isHeartCoolDownIsAlreadyPurchare())
        {
            // Example: a pack of 1000 gold with a booster cost of 300 leaves 700 to show in the
            // reward popup.
            this.amount -= BoosterManager.inst.GetBooster(BoosterTypeDef.FastHeartCooldown).Cost;
            purchaseBooster();
        }
        else
        {
            // The bundle is marked purchased right away; the popup despawns, forwards the amount
            // to callback and hides the icon only when the reward popup reports back.
            PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldRewardPopup, amount.ToString(), x =>
                                                                                {
                PopupInSceneManager.inst.DespawnPopup(this, false, false);
                if (null != this.callback)
                    this.callback(amount.ToString());
                LevelSelectGUI.GetInstance().ShowBundleIcon(this.bundleData.BundlePackageType, false);
            });
            BundlePackagemanager.PurchaseBundle(this.bundleData.BundlePackageType);
        }
    }
    private void spawnBooserInfoPopup(int amount)
    {
        ShopConfirmPopup boostPopup = (ShopConfirmPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.ShopConfirmPopup, BoosterTypeDef.FastHeartCooldown.ToString(), null);

        // The confirm popup is told not to process its own booster purchase, since purchaseBooster
        // already bought it.
        boostPopup.ShouldProcessPurchaseBooster = false;
    }

    private void purchaseBooster()
    {
        GoldBuyHelper.BuyPermanentBooster(BoosterTypeDef.FastHeartCooldown, (purchaseSuccessful) =>
        {
            // A failed booster purchase shows nothing and leaves the bundle unmarked.
            if (purchaseSuccessful)
            {
                UnityEngine.Debug.LogWarning("StarterPackagePopup: purchaseBooster():TRUE");
                AnalyticsHelper.getInstance().GetItem(BoosterTypeDef.FastHeartCooldown.ToString());
                // The heart cooldown setting is set to 900 once the booster is bought.
                PPLSDKConfig.inst.HeartCooldown = 900;

                this.spawnBooserInfoPopup(this.amount);
                PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldRewardPopup, amount.ToString(), x=>
                    {
                    PopupInSceneManager.inst.DespawnPopup(this, false, false);
                    if (null != this.callback)
                        this.callback(amount.ToString());
                    LevelSelectGUI.GetInstance().ShowBundleIcon(this.bundleData.BundlePackageType, false);
                });
                BundlePackagemanager.PurchaseBundle(this.bundleData.BundlePackageType);
            }
        }, Analytics.ScreenType.PermaShopScreen);
    }

	

	private void updatePrices()
	{
		UnityEngine.Debug.LogWarning("StarterPackagePopup updatePrices");
		if (this.bundleData != null)
		{
			// Takes the first pack whose ItemId matches the bundle's ItemVirtualId, or null if
			// none does.
			virtualProduct = PPLSDK.GoldStore.GetVirtualCurrencyPacks().FirstOrDefault((VirtualCurrencyPack p) =>
                                                                            { 
                return p.ItemId == this.bundleData.ItemVirtualId;
			});

            if (virtualProduct != null)
            {
                UnityEngine.Debug.LogWarning("StarterPackagePopup Virtual Product Item ID: "+virtualProduct.ItemId+" ProductId: "+this.virtualProduct.CurrencyItemId);
            }
			// The button text keeps its previous value when no market item exists for the product.
			MarketItem item = PPLSDK.GoldStore.GetMarketItemForProductId(this.bundleData.ProductId);

            if (item != null)
			{
				UnityEngine.Debug.LogWarning("StarterPackagePopup marketItem Price: " + item.MarketPriceAndCurrency);
				this.BuyButtonText.Text = "Buy now!! " + item.MarketPriceAndCurrency;
			}	
		}
	}




	/// <summary>
	/// Adapter matching the market purchase event signature.
	/// </summary>
	private void updateGold(PurchasableVirtualItem item, string payload, System.Collections.Generic.Dictionary<string, string> extra)
	{
		this.updateGold();
	}

	/// <summary>
	/// Adapter matching the gold changed event signature.
	/// </summary>
	private void updateGold(int gold)
	{
		this.updateGold();
	}

    private void updateGold()
    {
    }
    
    void Update()
    {
        // Runs every frame, so the countdown stays current while the popup is open.
        this.updateTimeInterval();
        CheckSceneStateMessage();
    }
    

    private void CheckSceneStateMessage()
    {
        List<MessageData> messageDatas = SceneStateManager.GetMessageDataListFromDestination(40);
        
        if (messageDatas != null && messageDatas.Count > 0)
        {
            Utils.LogWarning("StarterpaclPopup.CheckSceneStateMessage() MSG.Count: " + messageDatas.Count);
            foreach (MessageData msg in messageDatas)
            {
                // Only Close events act; every other message is dropped when the list is cleared
                // below.
                if(msg.EventType == MessageData.SceneEvent.Close)
                {
                    Utils.LogWarning("StarterpaclPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    this.closePopup();
                }
            }
            // Clearing after the loop keeps handled messages from repeating on the next frame.
            SceneStateManager.ClearMessageDataFromDestination(40);
        }
    }
}

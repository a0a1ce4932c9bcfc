/*
 * Runs the gold store: it fills a store popup with configured offers, turns a buy click into a
 * store purchase, and reports results to analytics and listeners. A click goes through OnBuyItem,
 * which waits for a reconnect popup to answer "connected". It then maps the market product id to a
 * store item id and passes purchaseSuccessful and verifyPurchase to PPLSDK.GoldStore.BuyItem as
 * callbacks. IsProcessignOrder is shared with the popup: it is set once a purchase starts and
 * cleared when purchaseSuccessful runs, and the popup ignores input in between. Instance is set in
 * Awake, so other code can reach the manager only after that.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Soomla.Store;
using NorneRel.Analytics.Events.Impl;


// Token: 0x02004DAD RID: 19885
public class GoldStoreManager : MonoBehaviour
{
    // Token: 0x0601F111 RID: 127185 RVA: 0x0019C1E4 File Offset: 0x0019A5E4
    private void Awake()
    {
        // The last Awake to run wins; GoldStorePopup reaches the manager only through this static
        // property.
        GoldStoreManager.Instance = this;
        this.shopConfigManager = new ShopConfigManager();
        OnGoldAdded = new OnGoldAddedEvent();
        OnVerifySuccess = new OnVerifySuccessEvent();
    }

    // Token: 0x0601F113 RID: 127187 RVA: 0x00002A7E File Offset: 0x00000C7E
    private void Start()
    {
    }

    public void Init()
    {
        shopConfigManager.Init();
    }

    // Token: 0x0601F114 RID: 127188 RVA: 0x00002A7E File Offset: 0x00000C7E
    private void Update()
    {
    }

    private void OnDestroy()
    {
    }

    // Token: 0x0601F115 RID: 127189 RVA: 0x0019C214 File Offset: 0x0019A614
    public void OpenPopup()
    {
        // The popup's own Start also populates offers and sets the buy handler; the duplicate
        // check in AddOfferItem keeps an offer from appearing twice.
        goldStorePopup = CreateGoldStorePopup();
        goldStorePopup.OnBuyButtonClicked = OnBuyItem;
        PopulateOffers(goldStorePopup);
    }

    // Token: 0x0601F116 RID: 127190 RVA: 0x0019C230 File Offset: 0x0019A630
    public void OnBuyItem(string productId)
    {
        // A second click is dropped while a purchase is in progress; the flag is cleared only in
        // purchaseSuccessful.
        if (IsProcessignOrder)
        {
            return;
        }
        // The purchase starts only in this callback, and only when the reconnect popup reports
        // exactly "connected"; any other status is logged and the flag stays unset, so the user
        // can click again.
        PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldReconnectPopup, string.Empty, delegate (string status)
        {
            if (status == "connected")
            {
                IsProcessignOrder = true;
                AnalyticsHelper.getInstance().SelectGold(productId);
                AdsEventCenter.GetInstance().ViewedContent("Gold", productId, (float)shopConfigManager.GetPrice(productId));
                // This is null when no market pack matches productId, and BuyItem then receives
                // null.
                string itemIdFromProductId = GetItemIdFromProductId(productId);
                PPLSDK.GoldStore.BuyItem(itemIdFromProductId, purchaseSuccessful, verifyPurchase);
                return;
            }
            Debug.LogWarning("connection failed: " + status);
        });
    }

    // Token: 0x0601F117 RID: 127191 RVA: 0x0019C298 File Offset: 0x0019A698
    private string GetItemIdFromProductId(string productId)
    {
        // A linear scan returns the first pack bought with real money whose market product id
        // equals productId; packs with any other purchase type are skipped, and no match gives
        // null.
        VirtualCurrencyPack[] currencyPacks = GoldStore.StoreAssets.GetCurrencyPacks();
        foreach (VirtualCurrencyPack virtualCurrencyPack in currencyPacks)
        {
            PurchaseWithMarket purchaseWithMarket = virtualCurrencyPack.PurchaseType as PurchaseWithMarket;
            if (purchaseWithMarket != null && purchaseWithMarket.MarketItem.ProductId == productId)
            {
                return virtualCurrencyPack.ItemId;
            }
        }
        return null;
    }

    // Token: 0x0601F118 RID: 127192 RVA: 0x0019C2E4 File Offset: 0x0019A6E4
    private void mockPurchase()
    {
        // Acts out a purchase of 560 gold: it grants and reports the gold, then feeds a success
        // result through purchaseSuccessful so the same reward popup and analytics run.
        PPLSDK.GoldStore.GiveGold(560);
        PPLSDK.GoldStore.GoldSyncController.reportAddGold(560, "Editor Debug");
        SoomlaGoldItem soomlaGoldItem = new SoomlaGoldItem(560, "hard.currency." + 560, 0.0, new Dictionary<string, string>());
        PurchaseResult result = PurchaseResultFactory.CreateSuccess(soomlaGoldItem);
        purchaseSuccessful(result);
    }

    // Token: 0x0601F119 RID: 127193 RVA: 0x0019C358 File Offset: 0x0019A758
    private void verifyPurchase(int amount, string productId, double price, Dictionary<string, string> extraData)
    {
        Debug.LogWarning("GoldStoreManager.verifyPurchase Price: " + price + " Amount: " + amount);
        // Only paid purchases go to AdsEventCenter, and then extraData must hold a "token" key or
        // the indexer throws KeyNotFoundException; OnVerifySuccess fires for any price.
        if (price > 0.0)
        {
            AdsEventCenter.GetInstance().Purchase(extraData["token"], productId, price);
        }
        OnVerifySuccess.Invoke(productId);
    }

    // Token: 0x0601F11A RID: 127194 RVA: 0x0019C3A8 File Offset: 0x0019A7A8
    private void purchaseSuccessful(PurchaseResult result)
    {
        Debug.LogWarning("GoldStoreManager.purchaseSuccessful Result: " + result);
        // A status other than these three falls through without logging but still reaches the flag
        // reset below.
        switch (result.status)
        {
            case PurchaseStatus.SUCCESS:
                // The reward popup gets the gold amount as its text, and its callback closes the
                // store popup, so the store stays open until the reward popup answers.
                PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldRewardPopup, result.goldItem.CurrencyAmount.ToString(), delegate (string x)
                {
                    PopupInSceneManager.inst.DespawnPopup(goldStorePopup, false, false);
                });
                OnGoldAdded.Invoke(result.goldItem.ProductId, result.goldItem.CurrencyAmount);
                VideoAdsController.GetInstance().SetIAPAmount((float)result.goldItem.Price);
                // The market item is used only for its currency code in the analytics event.
                MarketItem marketItemForProductId = PPLSDK.GoldStore.GetMarketItemForProductId(result.goldItem.ProductId);
                StandardEventWrapper.GetInstance().PurchaseGold(result.goldItem.CurrencyAmount, result.goldItem.ProductId, marketItemForProductId.MarketCurrencyCode, result.goldItem.Price, result.goldItem.ExtraData);
                break;
            case PurchaseStatus.CANCELED:
                Debug.LogWarning("buy gold canceled");
                break;
            case PurchaseStatus.ERROR:
                Debug.LogWarning("buy gold error");
                break;
        }
        // This runs for every status, so a cancelled or failed purchase also unblocks the popup's
        // input and OnBuyItem.
        IsProcessignOrder = false;
    }

    // Token: 0x0601F11B RID: 127195 RVA: 0x0019C4AC File Offset: 0x0019A8AC
    private GoldStorePopup CreateGoldStorePopup()
    {
        return PopupInSceneManager.inst.SpawnPopup(PopupType.GoldStorePopup.ToString(), string.Empty, null) as GoldStorePopup;
    }

    // Token: 0x0601F11C RID: 127196 RVA: 0x0019C4E0 File Offset: 0x0019A8E0
    public void PopulateOffers(GoldStorePopup popup = null)
    {
        // The stored popup is replaced here; callers must pass a non-null popup, because every
        // visible offer is added through it.
        this.goldStorePopup = popup;
        // Slots are filled in order from 1 to 5. A slot with no configured offer is skipped, and
        // only the first offer with a given slot id is used.
        for (int i = 1; i <= 5; i++)
        {
            ShopConfigData.OfferItem offerItem = this.shopConfigManager.ShopConfig.OfferItems.Find((ShopConfigData.OfferItem o) => o.ProductSlotId == i);
            if (offerItem != null)
            {
                // int.MaxValue stands for no limit, so only a configured limit can hide the offer.
                // Example: with TimeLimit 0, PurchaseLimit 3 and no purchases left,
                // remainingPurchaseLimit is 0 and the offer is not shown.
                int secondsUntilOfferExpired = int.MaxValue;
                if (offerItem.TimeLimit > 0)
                {
                    secondsUntilOfferExpired = this.shopConfigManager.GetSecondsUntilOfferExpired(offerItem.ProductId);
                }
                int remainingPurchaseLimit = int.MaxValue;
                if (offerItem.PurchaseLimit > 0)
                {
                    remainingPurchaseLimit = this.shopConfigManager.GetRemainingPurchaseLimit(offerItem.ProductId);
                }
                if (secondsUntilOfferExpired != 0 && remainingPurchaseLimit != 0)
                {
                    // The same dictionary is reused for every offer. AddOfferItem reads it before
                    // returning, so clearing it for the next offer leaves built slots unchanged.
                    // Add throws ArgumentException if an offer lists the same Element twice.
                    this.visualSettings.Clear();
                    foreach (ShopConfigData.VisualSetting visualSetting in offerItem.VisualSettings)
                    {
                        this.visualSettings.Add(visualSetting.Element, visualSetting.Value);
                    }
                    this.goldStorePopup.AddOfferItem(offerItem.ProductId, new GoldStorePopup.GetProductPriceText(this.shopConfigManager.GetPriceText), this.visualSettings);
                }
            }
        }
    }

    // Token: 0x040186EE RID: 100078
    public static GoldStoreManager Instance { get; private set; }

    // Token: 0x040186EF RID: 100079
    private ShopConfigManager shopConfigManager;

    // Token: 0x040186F0 RID: 100080
    private GoldStorePopup goldStorePopup;

    // Token: 0x040186F1 RID: 100081
    private Dictionary<string, string> visualSettings = new Dictionary<string, string>();

    // Token: 0x040186F2 RID: 100082
    public OnGoldAddedEvent OnGoldAdded;

    // Token: 0x040186F3 RID: 100083
    public OnVerifySuccessEvent OnVerifySuccess;

    // Token: 0x040186F4 RID: 100084
    public bool IsProcessignOrder { get; private set; }

    /// <summary>
    /// Raised after a successful purchase with the product id and the amount of gold granted.
    /// </summary>
    public class OnGoldAddedEvent : UnityEvent<string, int>
    {

    }

    /// <summary>
    /// Raised from verifyPurchase with the verified product id.
    /// </summary>
    public class OnVerifySuccessEvent : UnityEvent<string>
    {
        
    }


}

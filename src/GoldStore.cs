/*
 * Holds the player's gold balance and connects it to the in-app purchase market, a sync controller
 * and a reward manager. InitStore loads the balance from local storage, or starts empty, and wipes
 * the previous player's gold if that store is given. It then builds the sync controller and wires
 * the market if assets are already known. Last, it initializes the reward manager and, only if
 * that succeeds, the sync controller. SetGold, GiveGold and SpendGold each save when local data is
 * enabled and raise OnGoldChanged with the new total. Market purchases credit gold before the
 * caller's buy callback runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Soomla;
using Soomla.Store;

public class GoldStore
{
    /// <summary>
    /// BuyFinishDelegate receives every purchase result; MarketVerifiedDelegate receives the
    /// verified item's amount, product id, price and extra data.
    /// </summary>
    public delegate void BuyFinishDelegate(PurchaseResult result);
    public delegate void GoldChangeHandler(int gold);
    public delegate void MarketVerifiedDelegate(int amount, string productId, double price, Dictionary<string, string> extraData);

    public event GoldChangeHandler OnGoldChanged;
    public event Action OnVerificationFail;


    private GoldData goldData;

    /// <summary>
    /// Only the most recent non-null callbacks passed to BuyItem are kept, and they are reused for
    /// later purchases.
    /// </summary>
    private BuyFinishDelegate marketBuyCallback;
    private MarketVerifiedDelegate marketVerifiedCallback;

    private ILocalStorage localStorage;
    private IBackendHandler backendHandler;
    private GoldSyncController goldSyncController;
    private RewardManager rewardManager;
    private IGoldMarket goldMarket;
    
    #region Inspector Members
    /// <summary>
    /// When false, gold starts from a fresh GoldData and is never written to local storage.
    /// </summary>
    private bool useLocalData = true;
    public bool UseLocalData
    {
        get { return useLocalData; }
        set { useLocalData = value; }
    }
    #endregion

    /// <summary>
    /// Static, so assets set before InitStore survive and are applied once the sync controller
    /// exists.
    /// </summary>
    public static IStoreAssets StoreAssets { get; private set; }

    public GoldSyncController GoldSyncController
    {
        get { return goldSyncController; }
    }

    public RewardManager RewardManager
    {
        get { return rewardManager; }
    }

    public bool IsGoldMarketActive
    {
        get { return goldMarket != null && goldMarket.IsIAPActive; }
    }

    #region Initialisation
    public void InitStore(ILocalStorage localStorage, IBackendHandler backendHandler, Action<bool> onInitCallback, ILocalStorage persistentStoreForPreviousPlayer)
    {
        this.localStorage = localStorage;
        this.backendHandler = backendHandler;

        // Load local data
        if (UseLocalData)
        {
            goldData = localStorage.LoadUserData<GoldData>(string.Empty, true);
        }
        else
        {
            goldData = new GoldData();
        }
        
        // Reset old gold for previous player if persistentStore is given
        if (persistentStoreForPreviousPlayer != null)
        {
            // Overwrites the previous player's saved gold with zero; see resetOldGold.
            resetOldGold(persistentStoreForPreviousPlayer);
        }

        // Create gold sync manager
        goldSyncController = new GoldSyncController(localStorage, this.backendHandler, true);
        // SetStoreAssets hands goldSyncController to the market, so it is applied only after the
        // controller is created.
        if (StoreAssets != null)
        {
            SetStoreAssets(StoreAssets);
        }
        goldSyncController.GoldUpdated += onGoldUpdated;

        // Start reward manger 
        rewardManager = new RewardManager(localStorage, this.backendHandler, this);
        // The sync controller is initialized only after the reward manager reports success; on
        // failure the caller gets false and sync never starts.
        rewardManager.Init((success) =>
        {
            // Fail to init
            if (!success)
            {
                onInitCallback?.Invoke(false);
                return;
            }

            // Success, init sync manager
            goldSyncController.init(onInitCallback, persistentStoreForPreviousPlayer);
        }, persistentStoreForPreviousPlayer);
    }

    /// <summary>
    /// Call this to change the store assets at run time
    /// </summary>
    /// <param name="storeAssets">Store assets.</param>
    public void SetStoreAssets(IStoreAssets storeAssets)
    {
        StoreAssets = storeAssets;
        // Each call builds a new market from the assets and registers the purchase, verification
        // and failure handlers on it.
        goldMarket = SoomlaGoldMarket.Create(StoreAssets, goldSyncController);

        // Add gold market callbacks
        goldMarket.AddOnPurchase(onPurchase);
        goldMarket.AddOnPurchaseVerified(onVerified);
        goldMarket.OnVerifyFail += onVerifyFail;
    }

    /// <summary>
    /// Requires SetStoreAssets to have run, since it calls Destroy on the market.
    /// </summary>
    public void Destroy()
    {
        goldMarket.Destroy();
        goldSyncController.GoldUpdated -= onGoldUpdated;
    }
    #endregion

    #region Soomla Callbacks
    /// <summary>
    /// Server-side gold updates replace the local balance rather than adding to it.
    /// </summary>
    private void onGoldUpdated(int gold)
    {
        SetGold(gold);
    }

    private void onVerified(IGoldItem goldItem)
    {
        if (goldItem != null && marketVerifiedCallback != null)
        {
            marketVerifiedCallback(goldItem.CurrencyAmount, goldItem.ProductId, goldItem.Price, goldItem.ExtraData);
        }
    }

    /// <summary>
    /// A successful purchase credits the pack's currency amount first, so the buy callback already
    /// sees the new balance; errors and cancels only forward the result.
    /// </summary>
    private void onPurchase(PurchaseResult result)
    {
        if (result.status == PurchaseStatus.SUCCESS)
        {
            GiveGold(result.goldItem.CurrencyAmount);
        }

        if (marketBuyCallback != null)
        {
            marketBuyCallback(result);
        }
    }

    private void onVerifyFail()
    {
        if (OnVerificationFail != null)
        {
            OnVerificationFail();
        }
    }
    #endregion

    #region Gold Management
    public int GetGoldLeft()
    {
        return goldData.Amount;
    }

    public void SetGold(int exactAmount)
    {
        goldData.Amount = exactAmount;
        saveGoldData();

        if (OnGoldChanged != null)
        {
            OnGoldChanged(exactAmount);
        }
    }

    public void GiveGold(int amount)
    {
        goldData.Amount += amount;
        saveGoldData();

        if (OnGoldChanged != null)
        {
            OnGoldChanged(goldData.Amount);
        }
    }

    /// <summary>
    /// Returns packs sorted by ascending CurrencyAmount, minus any whose ItemId is listed; for
    /// example, packs of 500, 100 and 1200 with the 1200 pack excluded give 100, 500.
    /// </summary>
    public List<VirtualCurrencyPack> GetProducts(params string[] productIdToExclude)
    {
        List<VirtualCurrencyPack> result = goldMarket.GetVirtualCurrencyPacks().OrderBy(vc => vc.CurrencyAmount).ToList();
        if (productIdToExclude != null && productIdToExclude.Length > 0)
        {
            result = result.Where(p => !productIdToExclude.Contains(p.ItemId)).ToList();
        }
        return result;
    }

    /// <summary>
    /// Fails without change when the balance would go below zero; with 50 gold, spending 80 returns
    /// false, while spending 50 leaves 0 and notifies listeners.
    /// </summary>
    public bool SpendGold(int amount)
    {
        if (goldData.Amount - amount < 0)
        {
            // Not enough gold
            return false;
        }

        goldData.Amount -= amount;
        saveGoldData();

        if (OnGoldChanged != null)
        {
            OnGoldChanged(goldData.Amount);
        }

        // Successfully spent
        return true;
    }
    #endregion

    #region Soolma IAP task methods
    /// <summary>
    /// Get all IAP products for this store
    /// </summary>
    /// <returns>List of Virtual Currency Pack</returns>
    public List<VirtualCurrencyPack> GetVirtualCurrencyPacks()
    {
        // Before SetStoreAssets there is no market, so this logs an error and returns null.
        if (goldMarket == null)
        {
            Debug.LogError("Incomplete Initialisation: Please call SetStoreAssets first.");
            return null;
        }

        return goldMarket.GetVirtualCurrencyPacks();
    }

    /// <summary>
    /// Take item from user
    /// </summary>
    public void TakeItem(string itemId, int amount)
    {
        // Goes straight to Soomla's store inventory and does not touch the gold balance kept here.
        StoreInventory.TakeItem(itemId, amount);
    }

    /// <summary>
    /// Buy an IAP item by itemId
    /// </summary>
    /// <param name="itemId">Item identifier</param>
    /// <param name="buyCallback">Buy callback. Optional</param>
    /// <param name="verifiedCallback">Verified callback. Optional</param>
    public void BuyItem(string itemId, BuyFinishDelegate buyCallback = null, MarketVerifiedDelegate verifiedCallback = null)
    {
        if (goldMarket == null)
        {
            Debug.LogError("Incomplete Initialisation: Please call SetStoreAssets first.");
            return;
        }

        // Null arguments keep the previously stored callbacks instead of clearing them.
        if (buyCallback != null)
        {
            marketBuyCallback = buyCallback;
        }
        if (verifiedCallback != null)
        {
            marketVerifiedCallback = verifiedCallback;
        }

        goldMarket.BuyItem(itemId);
    }

    /// <summary>
    /// Get the localized price associated with the product.
    /// It is recommended that you do NOT compose prices via string manipulations
    /// </summary>
    /// <returns>The price in string with currency.</returns>
    /// <param name="product">Product</param>
    public string GetProductPrice(VirtualCurrencyPack product)
    {
        // Returns an empty string when the product's market item cannot be found.
        MarketItem marketItem = GetMarketItemFromProduct(product);
        if (marketItem == null)
        {
            return string.Empty;
        }
        return marketItem.MarketPriceAndCurrency;
    }

    public MarketItem GetMarketItemFromProduct(VirtualCurrencyPack product)
    {
        if (goldMarket == null)
        {
            Debug.LogError("Incomplete Initialisation: Please call SetStoreAssets first.");
            return null;
        }

        // Expects a pack bought with real money; its market product id is looked up through the
        // market.
        PurchaseWithMarket pwm = (product.PurchaseType as PurchaseWithMarket);
        return GetMarketItemForProductId(pwm.MarketItem.ProductId);
    }

    public MarketItem GetMarketItemForProductId(string productId)
    {
        return goldMarket.GetMarketItemForProductId(productId);
    }
    #endregion

    #region Local Data
    /// <summary>
    /// Writes only when local data is on, under the same key used when loading.
    /// </summary>
    private void saveGoldData()
    {
        if (UseLocalData)
        {
            localStorage.SaveUserData(goldData, string.Empty);
        }
    }

    /// <summary>
    /// Loads the previous player's gold, resets it to zero with GenerateDefaultData and writes it
    /// back to that player's store.
    /// </summary>
    private void resetOldGold(ILocalStorage persistentStoreForPreviousPlayer)
    {
        GoldData oldGoldData = persistentStoreForPreviousPlayer.LoadUserData<GoldData>(string.Empty, true);
        oldGoldData.GenerateDefaultData();
        persistentStoreForPreviousPlayer.SaveUserData(oldGoldData, string.Empty);
    }
    #endregion
}

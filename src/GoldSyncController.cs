/*
 * Keeps a saved queue of gold transactions for the player and pushes it to the backend. Each
 * report method turns one event into a JSON body, wraps it in a GoldTransaction, appends it to the
 * list, saves the list under the goldTransactionList key and hands the whole list to the sync
 * worker. When the worker signals completion, the list is saved again and the gold balance is
 * fetched. That fetch raises GoldUpdated and, the first time after init, the init callback. init
 * must run after construction so that a previous player's entries are merged and any leftover
 * queue is sent.
 */
using System;
using UnityEngine;
using JsonFx.Json;

public class GoldSyncController
{
    public delegate void goldUpdated(int gold);    

    private IBackendHandler backendHandler;
    private ILocalStorage localStorage;

    public event goldUpdated GoldUpdated;
    readonly GoldTransactionList goldTransactionList;
    
    GoldTransactionSyncWorker worker;
    System.Action<bool> onInitCallback;
    System.Action<bool> mergeCompleteDelegate;
    
    public GoldSyncController(ILocalStorage localStorage, IBackendHandler backendHandler, bool syncImmediate = true)
    {
        this.localStorage = localStorage;
        this.backendHandler = backendHandler;
        // Loaded once and kept for the object's lifetime; every report method and the merge add to
        // this same instance.
        goldTransactionList = localStorage.LoadUserData<GoldTransactionList>("goldTransactionList", true);
        // syncComplete is the worker's completion hook, so each finished sync leads to a save and
        // a balance refresh.
        worker = new GoldTransactionSyncWorker(syncComplete, backendHandler);
    }

    public void init(System.Action<bool> onInitCallback, ILocalStorage persistentStoreForPreviousPlayer)
    {
        // Merging runs before any sync, so entries queued under the previous player are sent along
        // with the current ones.
        if (persistentStoreForPreviousPlayer != null)
        {
            mergeOldGoldTransection(persistentStoreForPreviousPlayer);
        }

        if (backendHandler != null)
        {
            this.onInitCallback = onInitCallback;
            // With pending entries, the balance is fetched only after the worker finishes; with
            // none, it is fetched at once. In both cases the init callback fires from
            // getGoldFromServer.
            if (goldTransactionList.Count > 0)
            {
                worker.sync(goldTransactionList);
            }
            else
            {
                getGoldFromServer();
            }
        }
        else
        {
            // Without a backend, nothing is synced and init reports true at once; the callback is
            // not stored, so later balance fetches do not call it.
            onInitCallback?.Invoke(true);
        }
            
    }

    void mergeOldGoldTransection(ILocalStorage persistentStoreForPreviousPlayer)
    {
        GoldTransactionList oldGoldTransectionList = persistentStoreForPreviousPlayer.LoadUserData<GoldTransactionList>("goldTransactionList", true);

        if (oldGoldTransectionList != null)
        {
            goldTransactionList.MergeWith(oldGoldTransectionList);
            // The old store is emptied and saved back so the same entries are not merged again on
            // a later init.
            oldGoldTransectionList.GenerateDefaultData();
            persistentStoreForPreviousPlayer.SaveUserData(oldGoldTransectionList, "goldTransactionList");
        }

        // Runs whether or not old entries were found.
        saveGoldTransection();

    }

    public void reportBuyPermanentBooster(string permanentBoosterName)
    {
        BuyTransactionData buyTransactionData = new BuyTransactionData("charm", new string[] { permanentBoosterName });
        createAndAddGoldTransaction(buyTransactionData.ToJson(), GoldTransactionType.SpendGold);
    }

    public void reportBuyInGameBooster(string[] itemTypes)        // can be one or more booster
    {
        BuyTransactionData buyTransactionData = new BuyTransactionData("ingame_booster", itemTypes);
        createAndAddGoldTransaction(buyTransactionData.ToJson(), GoldTransactionType.SpendGold);
    }

    public void reportBuyHearts(int heartCount)
    {
        // Heart counts go out as numbers: reportBuyHearts(3) gives a body like
        // {"itemType":"ticket_slot","items":[3]}, while reportBuyFullHearts puts the string "full"
        // in the same slot.
        int[] items = { heartCount };
        BuyTransactionData buyTransactionData = new BuyTransactionData("ticket_slot", items);
        createAndAddGoldTransaction(buyTransactionData.ToJson(), GoldTransactionType.SpendGold);
    }

    public void reportBuyFullHearts()
    {
        string[] items = { "full" };
        BuyTransactionData buyTransactionData = new BuyTransactionData("ticket_slot", items);
        createAndAddGoldTransaction(buyTransactionData.ToJson(), GoldTransactionType.SpendGold);
    }

    public void reportUnlockChapter(int gateLevelNumber)
    {
        int[] items = { gateLevelNumber };
        BuyTransactionData buyTransactionData = new BuyTransactionData("unlock_chapter", items);
        createAndAddGoldTransaction(buyTransactionData.ToJson(), GoldTransactionType.SpendGold);
    }

    public void reportUnlockWeekendCooldown()       
    {
        // The item list holds one empty string rather than being empty.
        string[] items = { string.Empty };
        BuyTransactionData buyTransactionData = new BuyTransactionData("unlock_cooldown", items);
        createAndAddGoldTransaction(buyTransactionData.ToJson(), GoldTransactionType.SpendGold);
    }   

    public void reportAddGold(int amount, string reason)           
    {
        // The timestamp is taken in UTC when the event is reported, not when the sync later
        // happens.
        FreeGoldTransactionData freeGoldTransactionData = new FreeGoldTransactionData(amount, reason,DateTime.UtcNow);
        createAndAddGoldTransaction(freeGoldTransactionData.ToJson(),GoldTransactionType.FreeGold);   
    }

    public void reportSpendGoldByAmount(int amount, string reason)           
    {
        SpendGoldTransactionData spendGoldTransactionData = new SpendGoldTransactionData(amount, reason);
        createAndAddGoldTransaction(spendGoldTransactionData.ToJson(), GoldTransactionType.SpendGoldByAmount);   
    }

    public void reportApplePurchase(string userItemId, string productId, string receiptData, ExtraPurchaseData extraPurchaseData, MarketingData marketingData, System.Action<bool> onVerify)
    {
        // Debug builds mark the purchase as sandbox; Google purchases carry no sandbox flag.
        bool debug = UnityEngine.Debug.isDebugBuild;
        var applePurchaseData = new ApplePurchaseData(userItemId, productId, PPLSDK.GameId, receiptData, extraPurchaseData, marketingData, debug); 
        createAndAddGoldTransaction(applePurchaseData.ToJson(),GoldTransactionType.BuyGold, onVerify); 
    }

    public void reportGooglePurchase(string userItemId, string productId, string packageName, string purchaseToken, ExtraPurchaseData extraPurchaseData, MarketingData marketingData,  System.Action<bool> onVerify)
    {
        var googlePurchaseData = new GooglePurchaseData(userItemId, productId, packageName, purchaseToken, PPLSDK.GameId, extraPurchaseData, marketingData);
        createAndAddGoldTransaction(googlePurchaseData.ToJson(), GoldTransactionType.BuyGold, onVerify);
    }

    public void reportAmazonPurchase(string userItemId, string amazonUserId, string productId, string receiptId, ExtraPurchaseData extraPurchaseData, MarketingData marketingData, System.Action<bool> onVerify)
    {
        bool debug = UnityEngine.Debug.isDebugBuild;
        var amazonPurchaseData = new AmazonPurchaseData(userItemId, productId, amazonUserId, receiptId, PPLSDK.GameId, extraPurchaseData, marketingData, debug);
        createAndAddGoldTransaction(amazonPurchaseData.ToJson(), GoldTransactionType.BuyGold, onVerify);
    }

    public void reportFacebookPurchase(string userItemId, string requestId, string paymentId, string productId, string signedRequest, ExtraPurchaseData extraPurchaseData, System.Action<bool> onVerify)
    {
        var facebookPurchaseData = new FacebookPurchaseData(paymentId, NorneRel.ServicesConfig.inst.GameName, userItemId, productId, signedRequest, extraPurchaseData);
        // Only Facebook purchases use PUT and pass requestId as the transaction's argument; the
        // other purchase reports use POST with no arguments.
        createAndAddGoldTransaction(facebookPurchaseData.ToJson(), GoldTransactionType.BuyGold, onVerify, IWWW2_HttpMethod.PUT, requestId);
    }

    private void createAndAddGoldTransaction(string JSON, GoldTransactionType transactionType, System.Action<bool> onVerify = null, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.POST, params string[] args)
    {
        // onVerify travels on the transaction but is excluded from XML serialization, so it exists
        // only while this object lives.
        var goldTransaction = new GoldTransaction(JSON, transactionType, httpMethod, args, onVerify);
        goldTransactionList.Add(goldTransaction);
        UnityEngine.Debug.Log("JSON" + JSON);

        // Saving before the sync puts the new entry on disk before any request is made, so it
        // survives if the app stops mid-request.
        saveGoldTransection();

        // The whole list is passed, not just the new entry.
        worker.sync(goldTransactionList);
    }

    private void syncComplete()
    {
        saveGoldTransection();
        getGoldFromServer();
    }

    /** Load gold in account*/
    private void getGoldFromServer()
    {
        PlayerItemsLoader playerItemsLoader = new PlayerItemsLoader(backendHandler);
        playerItemsLoader.loadPlayerItems(x =>
        {
            if (x != null)
            {
                GoldUpdated?.Invoke(x.gold);
            }
            
            // Called with true even when loading fails and x is null. It is then cleared, so only
            // the first balance load after init reports it.
            onInitCallback?.Invoke(true);
            onInitCallback = null;
        });
        
    }

    void saveGoldTransection()
    {
        localStorage.SaveUserData(this.goldTransactionList, "goldTransactionList");
    }
}

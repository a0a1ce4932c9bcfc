/*
 * Wraps gold-priced purchases of hearts, gate unlocks, the weekend cooldown, in-game boosters and
 * permanent boosters around spendGold, which first tries to take the gold from PPLSDK.GoldStore at
 * once. When the balance is short and the gold market is active, spendGold opens the gold shop
 * popup and waits for OnGoldAdded. The purchase wrappers then register an OnVerifySuccess handler,
 * which retries the spend with the stored cost and reports the item. All pending state lives in
 * static fields, so a new call overwrites the callback, cost, screen and shop flag of any earlier
 * one still waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Analytics;

public class GoldBuyHelper
{
    /// <summary>
    /// Caller's callback for the current spendGold call; onPurchaseSuccessCallback invokes it once
    /// the shop adds gold.
    /// </summary>
    static Action<bool> spendGoldCallback;
    static Action<bool> reportPermanantBoosterCallback;
    /// <summary>
    /// Name of the booster being bought, used in permanent-booster reporting and in the in-game
    /// booster verify log; reset to empty at the start of each booster purchase.
    /// </summary>
    static string boosterName = string.Empty;
    /// <summary>
    /// Screen the current spend came from, passed to analytics as the source for both the gold
    /// screen view and the gold grant.
    /// </summary>
    static ScreenType spendGoldFromScreen;
    /// <summary>
    /// Gold cost of the most recent spendGold call; the verify handlers spend this amount again,
    /// and single-item TrackPurchase calls use it as the price.
    /// </summary>
    static int spendCost;
    
    /// <summary>
    /// Spends the gold.
    /// </summary>
    /// <param name="amount">Amount.</param>
	public static void spendGold(int amount, Action<bool> callback, ScreenType fromScreen)
	{
        // Cleared first so a flag left by an earlier purchase never decides the path of this one;
        // only the shop branch below sets it back to true.
        isSpawnGoldShop = false;
        
        spendGoldCallback = null;
        spendGoldCallback = callback;

        spendGoldFromScreen = fromScreen;
        spendCost = 0; 
        spendCost = amount;
		Debug.LogWarning("GoldBuyHelper.spendGold Cost: " + amount.ToString() + " SpendGoldFromScreen: " + fromScreen);

        // SpendGold returns true when the balance covered the amount; in that case the callback
        // runs synchronously, before spendGold returns, with isSpawnGoldShop still false.
        if (PPLSDK.GoldStore.SpendGold(amount))
        {
            Debug.LogWarning("GoldBuyHelper.spendGold Enought GOLD");
            // Counts the spent gold as soon as it leaves the balance; the shop path does not reach
            // this line.
            AdsEventCenter.GetInstance().SpentCredits(amount, "gold", null);
            callback(true);
        }
        else
        {
            // If the balance is short and the market is inactive, neither branch runs and the
            // callback is not invoked.
            if (PPLSDK.GoldStore.IsGoldMarketActive)
            {
                isSpawnGoldShop = true;
                Debug.LogWarning("GoldBuyHelper.spendGold NOT Enought GOLD");

                // Registered before the popup opens so a gold grant from it reaches
                // onPurchaseSuccessCallback; at this point the gold has not been spent, which is
                // why the wrappers later call SpendGold again.
                GoldStoreManager.Instance.OnGoldAdded.AddListener(onPurchaseSuccessCallback);

                PopupInSceneManager.inst.SpawnPopup(PopupType.GoldShopPopup, string.Empty, null);

                // Records the gold screen as viewed from the screen that started the spend.
                AnalyticsHelper.getInstance().ViewScreen(ScreenType.GoldScreen, fromScreen);
            }
        }
	}

    /// <summary>
    /// Runs on OnGoldAdded after the shop popup. A non-null productId passes true to the stored
    /// callback and null passes false. Either way the listener is then removed, so one shop visit
    /// answers one spend. Here true only means gold was added; the wrappers still wait for
    /// OnVerifySuccess before spending it.
    /// </summary>
    static void onPurchaseSuccessCallback(string productId, int amount)
    {
        if (productId != null)
        {
            AnalyticsHelper.getInstance().GetGold(productId, spendGoldFromScreen.ToString());

            spendGoldCallback(true);
        }
        else 
        {
            spendGoldCallback(false);
        }

        GoldStoreManager.Instance.OnGoldAdded.RemoveListener(onPurchaseSuccessCallback);
    }

    /// <summary>
    /// Heart count of the pending purchase, read by onVerifyHeartCallback and used in the tracking
    /// name, e.g. 5 gives "hearts_5".
    /// </summary>
    static int purchaseHeart;
    static Action<bool> buyHeartCallback;
    /// <summary>
    /// Buys the heart.
    /// </summary>
    /// <param name="hearts">Hearts.</param>
    public static void BuyHeart(int hearts, Action<bool> callback, ScreenType fromScreen)
    {
        purchaseHeart = 0;
        purchaseHeart = hearts;

        buyHeartCallback = null;
        buyHeartCallback = callback;

        // The lambda separates the two success paths. With isSpawnGoldShop false, the gold is
        // already taken, so it reports and finishes. With it true, gold was only added, so it
        // waits for OnVerifySuccess to do the spend and the report.
        spendGold(GetRefillHeartPrice(hearts), (success) =>
        {
            if (success)
            {
                if (!isSpawnGoldShop)
                {
                    PPLSDK.GoldStore.GoldSyncController.reportBuyHearts(hearts);
                    StandardEventWrapper.GetInstance().TrackPurchase("hearts_" + purchaseHeart.ToString(), spendCost);
                    
                    callback(true);    
                }
                else 
                {
                    Debug.LogWarning("GoldBuyHelper.BuyHeart Success");
                    GoldStoreManager.Instance.OnVerifySuccess.AddListener(onVerifyHeartCallback);    
                }
            }
            else 
            {
                callback(false);   
            }
        }, fromScreen);
    }

    /// <summary>
    /// Removes itself first so it handles only one verification, then takes spendCost from the
    /// topped-up balance. If the balance is still short, the caller gets false and nothing is
    /// reported.
    /// </summary>
    static void onVerifyHeartCallback(string productID)
    {
        GoldStoreManager.Instance.OnVerifySuccess.RemoveListener(onVerifyHeartCallback);

        if (!PPLSDK.GoldStore.SpendGold(spendCost))
        {
            Debug.Log("GoldBuyHelper:onVerifyHeartCallback : Still not enought money");

            if (buyHeartCallback != null)
                buyHeartCallback(false);

            return;
        }

        Debug.LogWarning("GoldBuyHelper.onVerifyHeartCallback Purchase Heart: " + purchaseHeart);

        PPLSDK.GoldStore.GoldSyncController.reportBuyHearts(purchaseHeart);
        StandardEventWrapper.GetInstance().TrackPurchase("hearts_" + purchaseHeart.ToString(), spendCost);

        if (buyHeartCallback != null)
            buyHeartCallback(true);
    }

    /// <summary>
    /// Gets the refill heart price.
    /// </summary>
    /// <returns>The refill heart price.</returns>
    /// <param name="hearts">Hearts.</param>
    public static int GetRefillHeartPrice(int hearts)
    {
        // Linear price: e.g. if CostPerHeartRefill is 12, 3 hearts cost 36 and 0 hearts cost 0.
        return hearts * GameConfig.inst.CostPerHeartRefill;
    }

    /////////////////////////////////////////////////////////
    // Unlock Gate
    /////////////////////////////////////////////////////////
    static Action<bool> buyUnlockGateCallback;
    /// <summary>
    /// Gate id of the pending purchase, kept so onVerifyUnlockGateCallback can report and track the
    /// same chapter.
    /// </summary>
    static int purchaseGateID;

    /// <summary>
    /// Buys the unlock gate.
    /// </summary>
    /// <param name="gateId">Gate identifier.</param>
    /// <param name="moreMapPieceNeeded">More map piece needed.</param>
    public static void BuyUnlockGate(int gateId, int moreMapPieceNeeded, Action<bool> callback, ScreenType fromScreen)
    {
        buyUnlockGateCallback = null;
        buyUnlockGateCallback = callback;

        purchaseGateID = 0;
        purchaseGateID = gateId;   
        
        // The price comes from the number of missing map pieces, not from the gate id; the gate id
        // is only used for reporting and for the tracking name "unlock_chapter_<id>".
        spendGold(GameConfig.inst.GetMapPiecePrice(moreMapPieceNeeded), (success) => 
        {
            if (success)
            {
                if (!isSpawnGoldShop)
                { 
                    PPLSDK.GoldStore.GoldSyncController.reportUnlockChapter(gateId);
                    StandardEventWrapper.GetInstance().TrackPurchase("unlock_chapter_" + purchaseGateID.ToString(), spendCost);

                    callback(true);
                }
                else 
                {
                    Debug.LogWarning("GoldBuyHelper.BuyUnlockGate Success");
                    GoldStoreManager.Instance.OnVerifySuccess.AddListener(onVerifyUnlockGateCallback);
                }
            }
            else 
            {
                callback(false);
            }
        }, fromScreen);
    }

    /// <summary>
    /// Same deferred path as onVerifyHeartCallback: it unregisters, retries SpendGold with
    /// spendCost and, on success, reports the unlock of purchaseGateID before answering the stored
    /// gate callback.
    /// </summary>
    static void onVerifyUnlockGateCallback(string productID)
    {
        GoldStoreManager.Instance.OnVerifySuccess.RemoveListener(onVerifyUnlockGateCallback);

        if (!PPLSDK.GoldStore.SpendGold(spendCost))
        {
            Debug.Log("GoldBuyHelper:onVerifyUnlockGateCallback : Still not enought money");

            if (buyUnlockGateCallback != null)
                buyUnlockGateCallback(false);    
            return;
        }

        Debug.LogWarning("GoldBuyHelper.onVerifyUnlockGateCallback GateID: " + purchaseGateID);

        PPLSDK.GoldStore.GoldSyncController.reportUnlockChapter(purchaseGateID);
        StandardEventWrapper.GetInstance().TrackPurchase("unlock_chapter_" + purchaseGateID.ToString(), spendCost);

        if (buyUnlockGateCallback != null)
            buyUnlockGateCallback(true);
    }


    /////////////////////////////////////////////////////////
    // Unlock Cooldown
    /////////////////////////////////////////////////////////
    static Action<bool> buyUnlockWeekendCooldownCallback;
    /// <summary>
    /// Buys the unlock weekend cooldown.
    /// </summary>
    public static void BuyUnlockWeekendCooldown(int amount, Action<bool> callback, ScreenType fromScreen)
    { 
        buyUnlockWeekendCooldownCallback = null;
        buyUnlockWeekendCooldownCallback = callback;
        // The price comes straight from the caller's amount; no config lookup happens here.
        spendGold(amount, (success) => 
            {
                if (success)
                {
                    if (!isSpawnGoldShop)
                    {
                        PPLSDK.GoldStore.GoldSyncController.reportUnlockWeekendCooldown();
                        StandardEventWrapper.GetInstance().TrackPurchase("unlock_Cooldown", spendCost);

                        callback(true);

                    }
                    else 
                    {
                        Debug.LogWarning("GoldBuyHelper.BuyUnlockGate Success");
                        GoldStoreManager.Instance.OnVerifySuccess.AddListener(onVerifyUnlockWeekendCooldownCallback);    
                    }
                }
                else 
                {
                    callback(false);   
                }
            }, fromScreen);
    }

    /// <summary>
    /// Deferred half of BuyUnlockWeekendCooldown, run once after verification. It answers false if
    /// spendCost still exceeds the balance. Otherwise the unlock is reported, tracked as
    /// "unlock_Cooldown" and the stored callback gets true.
    /// </summary>
    static void onVerifyUnlockWeekendCooldownCallback(string productID)
    {
        GoldStoreManager.Instance.OnVerifySuccess.RemoveListener(onVerifyUnlockWeekendCooldownCallback);

        if (!PPLSDK.GoldStore.SpendGold(spendCost))
        {
            Debug.Log("GoldBuyHelper:onVerifyUnlockWeekendCooldownCallback : Still not enought money");

            if (buyUnlockWeekendCooldownCallback != null)
                buyUnlockWeekendCooldownCallback(false);
            
            return;
        }
        Debug.LogWarning("GoldBuyHelper.onVerifyUnlockWeekendCooldownCallback");
        PPLSDK.GoldStore.GoldSyncController.reportUnlockWeekendCooldown();
        StandardEventWrapper.GetInstance().TrackPurchase("unlock_Cooldown", spendCost);

        if (buyUnlockWeekendCooldownCallback != null)
            buyUnlockWeekendCooldownCallback(true);
    }


    static Action<bool> ingameBoosterCallback;
    /// <summary>
    /// Parallel lists filled in the success lambda: entry i of purchaseBoosterList is the SDK
    /// string of boosterTypes[i], and entry i of purchaseBoosterCost is its cost, so the tracking
    /// loops pair them by index.
    /// </summary>
    static List<string> purchaseBoosterList;
    static List<int> purchaseBoosterCost;

    /// <summary>
    /// Buys the in game booster.
    /// </summary>
    /// <param name="boosterType">Booster type.</param>
    public static void BuyInGameBooster(BoosterTypeDef boosterType, Action<bool> callback, ScreenType fromScreen)
    {
        // Wraps the single booster in a one-element array so both overloads share one path.
        BuyInGameBooster(new BoosterTypeDef[] {boosterType}, callback, fromScreen);
    }

    public static void BuyInGameBooster(BoosterTypeDef[] boosterTypes, Action<bool> callback, ScreenType fromScreen)
    {
        // Total price of all boosters; e.g. boosters costing 30 and 50 give cost 80 and one
        // spendGold call for 80.
        int cost = 0;
        Array.ForEach(boosterTypes, (BoosterTypeDef boosterType) =>
            {
                cost += BoosterManager.inst.GetCostFromBoosterType(boosterType);
            });
        
        // An empty array, or boosters that all cost 0, yield cost 0 and end here with false
        // without touching gold; this also keeps boosterTypes[0] below from being read on an empty
        // array.
        if (cost > 0)
        {
            isSpawnGoldShop = false;

            boosterName = string.Empty;
            ingameBoosterCallback = null;
            // Only the first booster's name is stored; it appears just in the verify handler's
            // log.
            boosterName = boosterTypes[0].ToString();

            ingameBoosterCallback = callback;
            purchaseBoosterList = new List<string>();
            purchaseBoosterCost = new List<int>();

            spendGold(cost, (success) => 
                {
                    if (success)
                    {
                        Debug.LogWarning("GoldBuyHelper.BuyInGameBooster Success");

                        List<string> boosterStringList = new List<string>();

                        Array.ForEach(boosterTypes, (BoosterTypeDef boosterType) =>
                            {
                                boosterStringList.Add(ConvertBoosterToPPLSDKBoosterString(boosterType)); 
                            });

                        Array.ForEach(boosterTypes, (BoosterTypeDef boosterType) =>
                            {
                                // Costs are read again per booster rather than split from the
                                // total, so purchaseBoosterCost lines up with boosterStringList.
                                purchaseBoosterCost.Add(BoosterManager.inst.GetCostFromBoosterType(boosterType)); 
                            });
                        
                        purchaseBoosterList = boosterStringList;

                        // ConvertBoosterToPPLSDKBoosterString returns an empty string for a type
                        // absent from BoosterDict; any such entry makes the whole call answer
                        // false, with nothing reported or tracked.
                        if (boosterStringList.Contains(string.Empty))
                        {
                            Debug.LogWarning("GoldBuyHelper.BuyInGameBooster Success, boosterStringList Contain");
                            callback(false);
                        }
                        else 
                        {
                            if (!isSpawnGoldShop)
                            {
                                Debug.LogWarning("GoldBuyHelper.BuyInGameBooster Enough Gold");
                                PPLSDK.GoldStore.GoldSyncController.reportBuyInGameBooster(boosterStringList.ToArray());
                                // Tracks each booster separately with its own cost rather than
                                // with spendCost, which holds the combined total.
                                for (int i = 0 ; i < purchaseBoosterList.Count; i++)
                                {
                                    StandardEventWrapper.GetInstance().TrackPurchase(purchaseBoosterList[i], purchaseBoosterCost[i]);    
                                }
                                
                                callback(true);
                            }
                            else
                            {
                                Debug.LogWarning("GoldBuyHelper.BuyInGameBooster Not Enough Gold, Gold Popup Spawn and already purchase Gold");
                                GoldStoreManager.Instance.OnVerifySuccess.AddListener(onVerifyInGameBoosterSuccessCallback);
                            }
                        }
                    }
                    else 
                    {
                        Debug.LogWarning("GoldBuyHelper.BuyInGameBooster Fail");
                        callback(false);   
                    }
                }, fromScreen);
        }
        else 
        {
            callback(false);
        }
    }

    /// <summary>
    /// Reports a booster list through the SDK and answers ingameBoosterCallback. It uses the same
    /// empty-string rule as BuyInGameBooster: one unmapped booster makes the result false, and then
    /// nothing is reported.
    /// </summary>
    static void reportBuyInGameBooster(List<string> reportBoosterList)
    {
        if (reportBoosterList.Contains(string.Empty))
        {
            Debug.LogWarning("GoldBuyHelper.BuyInGameBooster Success, boosterStringList Contain");
            if (ingameBoosterCallback != null)
                ingameBoosterCallback(false);
            return;
        }
        else 
        {
            Debug.LogWarning("GoldBuyHelper.BuyInGameBooster Success, boosterStringList Not Contain");
            PPLSDK.GoldStore.GoldSyncController.reportBuyInGameBooster(reportBoosterList.ToArray());

            if (ingameBoosterCallback != null)
                ingameBoosterCallback(true);
        }
    }

    /// <summary>
    /// Deferred half of BuyInGameBooster. It retries the whole combined cost in one spend, then
    /// reports and tracks every booster from the lists filled in the success lambda.
    /// </summary>
    static void onVerifyInGameBoosterSuccessCallback(string productId)
    {
        GoldStoreManager.Instance.OnVerifySuccess.RemoveListener(onVerifyInGameBoosterSuccessCallback);

        if (!PPLSDK.GoldStore.SpendGold(spendCost))
        {
            Debug.Log("GoldBuyHelper:onVerifyInGameBoosterSuccessCallback : Still not enought money");

            if (ingameBoosterCallback != null)
                ingameBoosterCallback(false);
            return;
        }

        Debug.LogWarning("GoldBuyHelper.onVerifyInGameBoosterSuccessCallback : boosterName: " + boosterName);
        
        PPLSDK.GoldStore.GoldSyncController.reportBuyInGameBooster(purchaseBoosterList.ToArray());
        for (int i = 0 ; i < purchaseBoosterList.Count; i++)
        {
            StandardEventWrapper.GetInstance().TrackPurchase(purchaseBoosterList[i], purchaseBoosterCost[i]);    
        }
        
        if (ingameBoosterCallback != null)
            ingameBoosterCallback(true);
    }

    /// <summary>
    /// True only when the current spendGold opened the gold shop. The success lambdas read it to
    /// tell an immediate spend from a top-up that still needs a verified spend. It is reset by
    /// spendGold and at the start of the booster purchases.
    /// </summary>
    static bool isSpawnGoldShop;
    static Action<bool> permanentBoosterCallback;

    /// <summary>
    /// Buys the permanent booster.
    /// </summary>
    /// <param name="boosterType">Booster type.</param>
    public static void BuyPermanentBooster(BoosterTypeDef boosterType, Action<bool> callback, ScreenType fromScreen)
    {
        int cost = BoosterManager.inst.GetCostFromBoosterType(boosterType);
        // Looked up before spending, so the name is available for both the log and the deferred
        // path.
        string permanentBoosterName = BoosterData.PermanentBoosterDict[boosterType];
        boosterName = string.Empty;
        reportPermanantBoosterCallback = null;

        isSpawnGoldShop = false;

        permanentBoosterCallback = null;
        permanentBoosterCallback = callback;
        
        spendGold(cost, (success) => 
            {
                if (success)
                {
                    Debug.LogWarning("GoldBuyHelper.BuyPermanentBooster : success Booster: " + permanentBoosterName);

                    // Stored in the static field because onVerifyPermanantBoosterSuccessCallback
                    // runs later and needs the name for reporting, tracking and
                    // AddPermanentBooster.
                    boosterName = permanentBoosterName;

                    // The shop path calls TrackPurchase here, when the verify listener is
                    // registered. The immediate path below reports and adds the booster without
                    // calling TrackPurchase.
                    if (isSpawnGoldShop)
                    {
                        GoldStoreManager.Instance.OnVerifySuccess.AddListener(onVerifyPermanantBoosterSuccessCallback);
                        StandardEventWrapper.GetInstance().TrackPurchase(boosterName, spendCost);    
                    }
                    else 
                    {
                        PPLSDK.GoldStore.GoldSyncController.reportBuyPermanentBooster(boosterName);
                        UserProgressHandler.GetInstance().Controller.AddPermanentBooster(boosterName);
                        callback(true);    
                    }   
                }
                else 
                {
                    Debug.LogWarning("GoldBuyHelper.BuyPermanentBooster : Fail Booster: " + permanentBoosterName);

                    callback(false);   
                }
            }, fromScreen); 
    }

    /// <summary>
    /// Maps a booster type to its SDK string through BoosterData.BoosterDict; a type with no entry
    /// gives string.Empty, which BuyInGameBooster treats as failure.
    /// </summary>
    public static string ConvertBoosterToPPLSDKBoosterString(BoosterTypeDef type)
    {
        if (BoosterData.BoosterDict.ContainsKey(type))
        {
            return BoosterData.BoosterDict[type];
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Deferred half of BuyPermanentBooster. After removing itself, it spends spendCost again and,
    /// if that succeeds, reports, tracks and grants the booster named in boosterName.
    /// </summary>
    static void onVerifyPermanantBoosterSuccessCallback(string productId)
    {
        GoldStoreManager.Instance.OnVerifySuccess.RemoveListener(onVerifyPermanantBoosterSuccessCallback);

        if (!PPLSDK.GoldStore.SpendGold(spendCost))
        {
            Debug.Log("GoldBuyHelper:onVerifyPermanantBoosterSuccessCallback : Still not enought money");
            if (permanentBoosterCallback != null)
                permanentBoosterCallback(false);
            
            return;
        }
        
        Debug.LogWarning("GoldBuyHelper.onVerifyPermanantBoosterSuccessCallback : boosterName: " + boosterName);
        
        PPLSDK.GoldStore.GoldSyncController.reportBuyPermanentBooster(boosterName);
        StandardEventWrapper.GetInstance().TrackPurchase(boosterName, spendCost);
        // The booster is added to the player's progress only after the retried spend succeeds.
        UserProgressHandler.GetInstance().Controller.AddPermanentBooster(boosterName);
        permanentBoosterCallback(true);
    }
}

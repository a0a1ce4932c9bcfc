/*
 * Spends gold through the SDK's gold store for hearts, chapter unlocks and boosters, and reports
 * each successful purchase to the sync controller before calling back. The callback always runs,
 * with false when the balance is too low, in which case nothing is reported.
 */
using UnityEngine;
using System;

public class PurchasingHelper 
{
    /// <summary>
    /// Runs the callback synchronously with the result of GoldStore.SpendGold.
    /// </summary>
    public static void SpendGold(int amount, Action<bool> callback)
    {
        if (PPLSDK.GoldStore.SpendGold(amount))
        {
            // Successfully paid
            callback(true);
        }
        else
        {
            callback(false);
        }
    }

    public static void BuyHeart(int hearts, int price, Action<bool> callback)
    {
        // The total is charged as one spend, and the sync report carries the heart count, not the
        // gold.
        SpendGold(GetRefillHeartPrice(hearts, price), (success) =>
        {
            if (success)
            {
                PPLSDK.GoldStore.GoldSyncController.reportBuyHearts(hearts);
            }
            callback(success);
        });
    }

    /// <summary>
    /// Price is per heart: 3 hearts at 900 each cost 2700.
    /// </summary>
    public static int GetRefillHeartPrice(int hearts, int price)
    {
        return hearts * price;
    }

    public static void BuyChapterUnlocking(int levelId, int amount, Action<bool> callback)
    {
        SpendGold(amount, (success) =>
            {
                if (success)
                {
                    PPLSDK.GoldStore.GoldSyncController.reportUnlockChapter(levelId);
                }
                callback(success);
            });
    }

    public static void BuyInGameBooster(string[] boosterName, int amount, Action<bool> callback)
    {
        SpendGold(amount, (success) =>
            {
                if (success)
                {
                    PPLSDK.GoldStore.GoldSyncController.reportBuyInGameBooster(boosterName);
                }
                callback(success);
            });
    }

    public static void BuyPermanentBooster(string permaBoosterName, int amount, Action<bool> callback)
    {
        SpendGold(amount, (success) =>
            {
                if (success)
                {
                    PPLSDK.GoldStore.GoldSyncController.reportBuyPermanentBooster(permaBoosterName);
                }
                callback(success);
            });
    }
}

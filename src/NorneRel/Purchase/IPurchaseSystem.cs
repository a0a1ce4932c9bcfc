/*
 * Store backend keyed by IAP key rather than item key, which IItemData also carries. Init takes
 * the item list, SetPurchaseVerifier accepts an IPurchaseVerifier, and results come back through
 * events carrying a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NorneRel.Purchase
{
    public interface IPurchaseSystem
    {
        event Action InitComplete;
        event Action InitFailed;

        event Action<string> PurchaseComplete;
        event Action<string> PurchaseFailed;

        void Init(IEnumerable<IItemData> itemDataList);
        void PurchaseItem(string iapKey);

        void SetPurchaseVerifier(IPurchaseVerifier purchaseVerifier);

        string GetProductPrice(string iapKey);
    }
}

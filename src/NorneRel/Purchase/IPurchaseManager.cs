/*
 * Purchase front end: Init takes the IPurchaseSystem to use and the item list, then items are
 * bought and priced by itemKey, while the purchase system works by iapKey and IItemData holds both
 * keys. Completion and failure events carry a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NorneRel.Purchase
{
    public interface IPurchaseManager
    {
        event Action InitComplete;
        event Action InitFailed;

        event Action<string> PurchaseComplete;
        event Action<string> PurchaseFailed;

        void Init(IPurchaseSystem purchaseSystem, IEnumerable<IItemData> itemDataList);
        void PurchaseItem(string itemKey);

        string GetProductPrice(string itemKey);
    }
}

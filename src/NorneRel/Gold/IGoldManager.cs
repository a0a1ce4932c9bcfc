/*
 * Gold balance service: add, spend or set an int amount and read it back with GetGold. Store items
 * register singly or as a range, and OnUpdate passes an int.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NorneRel.Gold
{
    public interface IGoldData
    {
        int Gold { get; set; }
    }

    public interface IGoldManager
    {
        event Action<int> OnUpdate;

        void AddGold(int goldAmount);
        void SpendGold(int goldAmount);
        void SetGold(int goldAmount);
        void AddStoreItem(NorneRel.Purchase.IItemData itemData);
        void AddStoreItemRange(IEnumerable<NorneRel.Purchase.IItemData> itemDataRange);
        int GetGold();
    }
}

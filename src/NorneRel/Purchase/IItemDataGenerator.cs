/*
 * Builds the store item list, returned as a List of IItemData.
 */
using System.Collections.Generic;

namespace NorneRel.Purchase
{
    public interface IItemDataGenerator
    {
        List<IItemData> GenerateItemList();
    }
}

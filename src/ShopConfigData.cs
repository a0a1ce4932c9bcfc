/*
 * Plain data for shop offers: each offer names a product and a slot, has optional time and
 * purchase limits, and has element-value visual settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopConfigData
{
    public List<ShopConfigData.OfferItem> OfferItems;

    public class OfferItem
    {
        public List<VisualSetting> VisualSettings;
        public int TimeLimit;
        public int PurchaseLimit;

        public string ProductId;
        public int ProductSlotId;
    }

    public class VisualSetting
    {
        public string Element;
        public string Value;
    }
}

/*
 * Supplies the Soomla store definition for gold: a single gold currency plus currency packs built
 * at play time from inspector-edited pack data. For each pack, the data holds parallel arrays
 * indexed by price category, and product ids indexed first by store type and then by category.
 * When enabled in play mode, it picks for each pack the first enabled, scheduled non-default
 * category, falling back to the default category. It also records the current pricing category
 * name and loads the list of bought one-time offers from PlayerPrefs. Helper lookups map product
 * ids to names and prices across every store and category.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Soomla.Store;

public class StoreAssetsData : ScriptableObject, IStoreAssets 
{
    #region ScriptableObject Instance
    private static StoreAssetsData inst = null;

    /// <summary>
    /// Lazily loads the asset named StoreAssetsData from a Resources folder on first call and
    /// caches it in a static field.
    /// </summary>
    public static StoreAssetsData GetInstance()
    {
        if (inst == null)
        {
            inst = Resources.Load<StoreAssetsData>("StoreAssetsData");
        }
        return inst;
    }
    #endregion
    
    public const string GOLD_CURRENCY_ITEM_ID = "currency_gold";
    public static VirtualCurrency GOLD_CURRENCY = new VirtualCurrency("Gold", string.Empty, GOLD_CURRENCY_ITEM_ID);

    /// <summary>
    /// Goods and categories stay empty; only the currency pack array is replaced, by
    /// InitCurrencyPacks.
    /// </summary>
    private VirtualCurrency[] virtualCurrencies = new VirtualCurrency[] { GOLD_CURRENCY };
    private VirtualGood[] virtualGoods = new VirtualGood[0];
    private VirtualCurrencyPack[] virtualCurrencyPacks = new VirtualCurrencyPack[0];
    private VirtualCategory[] virtualCategories = new VirtualCategory[0];

    /// <summary>
    /// Index 0 is the default category; the scheduling searches start at index 1.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private PriceCategoryData[] priceCategories = new PriceCategoryData[1] {
        new PriceCategoryData {
            name = "default",
            enabled = true
        }
    };

    [HideInInspector]
    [SerializeField]
    private CurrencyPackData[] currencyPackData = new CurrencyPackData[0];

    #region Data Sent To Server
    [Serializable]
    public class CurrencyPackData
    {
        public string name;
        public string description;
        public string itemId;
        
        public bool oneTimeOffer;
        /// <summary>
        /// enabled, quantity and price are indexed by price category; iapId is indexed by
        /// StoreType, and each of its ids arrays by price category.
        /// </summary>
        public bool[] enabled;
        public int[] quantity;

        [Serializable]
        public class StoreIAPIds
        {
            public string[] ids;
        }
        public StoreIAPIds[] iapId;
        public float[] price;
    }

    [Serializable]
    public class PriceCategoryData
    {
        public string name;
        public int fromDay;
        public int fromMonth;
        public int toDay;
        public int toMonth;

        public bool enabled = true;

        /// <summary>
        /// Months and days are stored zero-based, hence the +1, and days are clamped to the month
        /// length; for example, fromMonth 1 with fromDay 30 becomes the last day of February.
        /// </summary>
        public bool IsScheduled()
        {
            DateTime from = new DateTime(DateTime.Now.Year, fromMonth + 1, Mathf.Min(fromDay + 1, DateTime.DaysInMonth(DateTime.Now.Year, fromMonth + 1)));

            // A range that wraps past year end ends next year: fromMonth 11, fromDay 19 to toMonth
            // 0, toDay 4 gives December 20 this year to January 5 next year.
            int year = (fromMonth > toMonth || ((fromMonth == toMonth) && (fromDay > toDay))) ? DateTime.Now.Year + 1 : DateTime.Now.Year;
            DateTime to = new DateTime(year, toMonth + 1, Mathf.Min(toDay + 1, DateTime.DaysInMonth(year, toMonth + 1)));

            // The window is built from the device's current year but compared with the server
            // date, and the check returns false while DateTimeUtil is not synced.
            DateTime now = DateTimeUtil.Inst.ServerDate;

            return DateTimeUtil.Inst.Synced && (now >= from) && (now <= to);
        }
    }

    public enum StoreType
    {
        AppleStore = 0,
        GooglePlay = 1,
        AmazonStore = 2,
        WindowsPhone = 3,
    }
    #endregion

    #region IStore Interface Methods
    /// <summary>
    /// Every call increments and saves the stored counter, so each request returns a higher
    /// version; for example, a stored 4 returns 5.
    /// </summary>
    public int GetVersion()
    {
        int version = PlayerPrefs.GetInt("StoreAssetVersion", 0);
        version++;
        PlayerPrefs.SetInt("StoreAssetVersion", version);
        PlayerPrefs.Save();
        return version;
    }

    public VirtualCurrency[] GetCurrencies()
    {
        return virtualCurrencies;
    }

    public VirtualGood[] GetGoods()
    {
        return virtualGoods;
    }

    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        return virtualCurrencyPacks;
    }

    public VirtualCategory[] GetCategories()
    {
        return virtualCategories;
    }
    #endregion

    #region Monobehaviour Callbacks
    private void OnEnable()
    {
        // Outside play mode nothing is built or loaded.
        if (!Application.isPlaying)
        {
            return;
        }

        // Init store data at runtime
        InitCurrencyPacks((int)StoreType.GooglePlay);
        LoadOneTimeOfferList();
        GetScheduledPack();
    }

    #endregion

    #region Store Information
    private void InitCurrencyPacks(int storeIndex)
    {
        List<VirtualCurrencyPack> cvList = new List<VirtualCurrencyPack> ();
        for (int i = 0; i < currencyPackData.Length; i++)
        {
            bool done = false;
            // The first entry from index 1 that is enabled, whose category is enabled and
            // scheduled, wins; if categories 2 and 3 are both scheduled, category 2's quantity, id
            // and price are used.
            for (int j = 1; j < priceCategories.Length; j++)
            {
                // Check scheduled pack
                if (currencyPackData[i].enabled[j] && priceCategories[j].enabled && priceCategories[j].IsScheduled())
                {
                    cvList.Add(new VirtualCurrencyPack(
                        currencyPackData[i].name, currencyPackData[i].description, currencyPackData[i].itemId,
                        currencyPackData[i].quantity[j], GOLD_CURRENCY_ITEM_ID,
                        new PurchaseWithMarket(currencyPackData[i].iapId[storeIndex].ids[j], currencyPackData[i].price[j])
                    ));
                    done = true;
                    break;
                }
            }

            // Packs with no scheduled match fall back to category 0, and are dropped entirely if
            // that default is disabled.
            if (!done && currencyPackData[i].enabled[0])
            {
                // default pack
                cvList.Add(new VirtualCurrencyPack(
                    currencyPackData[i].name, currencyPackData[i].description, currencyPackData[i].itemId,
                    currencyPackData[i].quantity[0], GOLD_CURRENCY_ITEM_ID,
                    new PurchaseWithMarket(currencyPackData[i].iapId[storeIndex].ids[0], currencyPackData[i].price[0])
                ));
            }
        }

        virtualCurrencyPacks = cvList.ToArray();
    }

    public string CurrentScheduledPricingCategory { get; private set; }
    /// <summary>
    /// Unlike InitCurrencyPacks, only the schedule is checked here, not the enabled flags; the name
    /// stays default when none matches.
    /// </summary>
    private void GetScheduledPack()
    {
        CurrentScheduledPricingCategory = "default";

        for (int i = 1; i < priceCategories.Length; i++)
        {
            if (priceCategories[i].IsScheduled())
            {
                CurrentScheduledPricingCategory = priceCategories[i].name;
                break;
            }
        }
    }

    #endregion

    #region Store Supported Method
    /// <summary>
    /// Matches the first pack with this itemId; unknown ids are not one-time offers.
    /// </summary>
    public bool IsOneTimeOffer(string itemId)
    {
        for (int i = 0; i < currencyPackData.Length; i++)
        {
            if (currencyPackData[i].itemId.Equals(itemId))
            {
                return currencyPackData[i].oneTimeOffer;
            }
        }
        return false;
    }

    private List<string> boughtItems;

    /// <summary>
    /// Relies on boughtItems, which LoadOneTimeOfferList fills during OnEnable in play mode.
    /// </summary>
    public bool IsOneTimeAlreadyBought(string itemId)
    {
        return boughtItems.LastIndexOf(itemId) >= 0;
    }

    private void LoadOneTimeOfferList()
    {
        string saveString = PlayerPrefs.GetString("OneTimeOfferData", string.Empty);
        // Bought ids are persisted as one semicolon-separated string.
        boughtItems = new List<string>(saveString.Split(";".ToCharArray()));
    }

    public void SaveOneTimeOffer(string itemId)
    {
        // Duplicates are not added, and the whole list is rewritten to PlayerPrefs on each new
        // purchase.
        if (!IsOneTimeAlreadyBought(itemId))
        {
            boughtItems.Add(itemId);
            PlayerPrefs.SetString("OneTimeOfferData", string.Join(";", boughtItems.ToArray()));
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Walks every pack, store and category; a product id seen again keeps the first pack's name.
    /// Each ids array needs at least as many entries as there are price categories.
    /// </summary>
    public Dictionary<string, string> GetProductIdAndName()
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        for (int i = 0; i < currencyPackData.Length; i++)
        {
            for (int j = 0; j < currencyPackData[i].iapId.Length; j++)
            {
                for (int k = 0; k < priceCategories.Length; k++)
                {
                    string productId = currencyPackData[i].iapId[j].ids[k];
                    if (!result.ContainsKey(productId))
                    {
                        result.Add(productId, currencyPackData[i].name);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same walk as GetProductIdAndName, mapping each product id to the category price at index k;
    /// the first occurrence wins.
    /// </summary>
    public Dictionary<string, float> GetProductIdAndPrice()
    {
        Dictionary<string, float> result = new Dictionary<string, float>();
        for (int i = 0; i < currencyPackData.Length; i++)
        {
            for (int j = 0; j < currencyPackData[i].iapId.Length; j++)
            {
                for (int k = 0; k < priceCategories.Length; k++)
                {
                    string productId = currencyPackData[i].iapId[j].ids[k];
                    if (!result.ContainsKey(productId))
                    {
                        result.Add(productId, currencyPackData[i].price[k]);
                    }
                }
            }
        }

        return result;
    }

    #endregion
}

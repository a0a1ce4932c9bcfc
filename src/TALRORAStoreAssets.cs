/*
 * Defines the Soomla store catalogue: one gold currency and seven gold packs bought through the
 * market, with no goods or categories.
 */
using UnityEngine;
using Soomla;
using Soomla.Store;

public class TALRORAStoreAssets : IStoreAssets 
{
	/// <summary>
	/// The item id currency_gold must match the currency id that each pack credits.
	/// </summary>
	public static VirtualCurrency GOLD_CURRENCY = new VirtualCurrency("Gold", "", "currency_gold");
	
	/// <summary>
	/// The arguments are name, description, item id, gold granted, currency id, and the market
	/// product id with its price; this pack grants 15 gold for product hard.currency.15 at 1.99.
	/// </summary>
	public static VirtualCurrencyPack GOLD_PACK_15 = new VirtualCurrencyPack("15 Gold Pieces", "", "gold_15", 15, "currency_gold", new PurchaseWithMarket("hard.currency.15", 1.99));
	public static VirtualCurrencyPack GOLD_PACK_50 = new VirtualCurrencyPack("50 Gold Pieces", "", "gold_50", 50, "currency_gold", new PurchaseWithMarket("hard.currency.50", 9.99));
	public static VirtualCurrencyPack GOLD_PACK_210 = new VirtualCurrencyPack("210 Gold Pieces", "", "gold_210", 210, "currency_gold", new PurchaseWithMarket("hard.currency.210",29.99));
	public static VirtualCurrencyPack GOLD_PACK_560 = new VirtualCurrencyPack("560 Gold Pieces", "", "gold_560", 560, "currency_gold", new PurchaseWithMarket("hard.currency.560", 59.99));
	public static VirtualCurrencyPack GOLD_PACK_1200 = new VirtualCurrencyPack("1200 Gold Pieces", "", "gold_1200", 1200, "currency_gold", new PurchaseWithMarket("hard.currency.1200",99.99));
    /// <summary>
    /// The starter and heart packs grant 92 and 226 gold for their prices.
    /// </summary>
    public static VirtualCurrencyPack GOLD_PACK_STARTER = new VirtualCurrencyPack("Starter Gold Pack", "", "gold_starter", 92, "currency_gold", new PurchaseWithMarket("hard.currency.starter",1.99));
    public static VirtualCurrencyPack GOLD_PACK_HEART = new VirtualCurrencyPack("Heart Pack", "", "gold_heart", 226, "currency_gold", new PurchaseWithMarket("hard.currency.heartbundle",17.99));
    
	public const string GOLD_CURRENCY_ITEM_ID 		= "currency_gold";
	
	/// <summary>
	/// These constants equal the market product ids given to the packs above, not the pack item ids
	/// such as gold_15.
	/// </summary>
	public const string GOLD_PACK_15_ID 			= "hard.currency.15";
	public const string GOLD_PACK_50_ID 			= "hard.currency.50";
	public const string GOLD_PACK_210_ID 			= "hard.currency.210";
	public const string GOLD_PACK_560_ID 			= "hard.currency.560";
	public const string GOLD_PACK_1200_ID 			= "hard.currency.1200";
	public const string GOLD_PACK_STARTER_ID 		= "hard.currency.starter";
	public const string GOLD_PACK_HEART_ID 			= "hard.currency.heartbundle";
	
	public int GetVersion() {
		return 0;
	}
	
	/// <summary>
	/// Each call returns a fresh array built from the shared static instances.
	/// </summary>
	public VirtualCurrency[] GetCurrencies() {
		return new VirtualCurrency[]{GOLD_CURRENCY};
	}

	/// <summary>
	/// There are no virtual goods or categories, so both getters return empty arrays.
	/// </summary>
	public VirtualGood[] GetGoods(){
		return new VirtualGood[]{};
	}

	public VirtualCurrencyPack[] GetCurrencyPacks() {
        // Lists all seven static packs defined above.
        return new VirtualCurrencyPack[] { GOLD_PACK_15, GOLD_PACK_50, GOLD_PACK_210, GOLD_PACK_560, GOLD_PACK_1200, GOLD_PACK_STARTER, GOLD_PACK_HEART };
	}

	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[]{};
	}
}

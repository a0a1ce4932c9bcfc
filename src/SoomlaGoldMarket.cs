/*
 * Adapts the Soomla store to IGoldMarket. It subscribes to StoreEvents, tracks whether billing is
 * available, keeps market items and currency packs in static fields shared by all instances, and
 * turns store callbacks into PurchaseResult events. A purchase runs from BuyItem through the store
 * to onMarketPurchase. That method reports success to OnPurchase at once, then sends the receipt
 * to GoldSyncController, whose callback raises OnPurchaseVerified or OnVerifyFail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Soomla.Store;

public class SoomlaGoldMarket : IGoldMarket
{
	GoldSyncController goldSyncController;

	static Dictionary<string,MarketItem> marketItems = new Dictionary<string, MarketItem> ();
	static List<VirtualCurrencyPack> virtualCurrencyPacks = null;
	/// <summary>
	/// Static so that SoomlaStore.Initialize runs once per process; later instances skip it.
	/// </summary>
	static bool soomlaInitialized = false;

	public static SoomlaGoldMarket Create(Soomla.Store.IStoreAssets storeAssets, GoldSyncController goldSyncController) {
		SoomlaGoldMarket gm = new SoomlaGoldMarket ();
		gm.Initialize (GoldStore.StoreAssets, goldSyncController);
		return gm;
	}

	public bool IsIAPActive {
		get {
			return iapEnabled;
		}
	}

	private event Action<IGoldItem> OnPurchaseVerified;

	private event Action OnInitialized;
	private event Action<PurchaseResult> OnPurchase;
	public event Action OnVerifyFail;

	/// <summary>
	/// True after Initialize and after the billing service starts. It turns false when the service
	/// stops or billing is unsupported, and BuyItem then reports an error instead of buying.
	/// </summary>
	bool iapEnabled = false;

	public void Initialize (Soomla.Store.IStoreAssets storeAssets, GoldSyncController goldSyncController) {
		iapEnabled = false;
		this.goldSyncController = goldSyncController;

		StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCancelled;
		StoreEvents.OnMarketPurchase += onMarketPurchase;
		StoreEvents.OnUnexpectedStoreError += onMarketError;
		StoreEvents.OnMarketItemsRefreshFinished += onMarketItemsRefreshed;
		StoreEvents.OnSoomlaStoreInitialized += onStoreControllerInitialized;
		StoreEvents.OnBillingNotSupported += onIabServicesEnded;
		iapEnabled = true;

		StoreEvents.OnIabServiceStarted += onIabServicesStarted;
		StoreEvents.OnIabServiceStopped += onIabServicesEnded;


		// On the first instance, the store's own initialized event later calls
		// onStoreControllerInitialized. For later instances the store is already up, so it is
		// called directly to load the packs and raise OnInitialized.
		if (!soomlaInitialized) {
			StoreEvents.OnMarketItemsRefreshFinished += onMarketItemsRefreshed;
			SoomlaStore.Initialize (storeAssets);
			soomlaInitialized = true;
		} else {
			onStoreControllerInitialized ();
		}
	}

	private void onIabServicesStarted(){
		iapEnabled = true;
	}
		
	private void onIabServicesEnded(){
		iapEnabled = false;
	}


	public void BuyItem (string itemId)
	{
		if (iapEnabled) {
			StoreInventory.BuyItem (itemId);
		} else {
			onMarketError ("IAB is disabled");
		}
	}

	public void AddOnInitialized (Action func)
	{
		OnInitialized += func;
	}

	public void RemoveOnInitialized (Action func)
	{
		OnInitialized -= func;
	}

	public void AddOnPurchase (Action<PurchaseResult> func)
	{
		OnPurchase += func;
	}

	public void RemoveOnPurchase (Action<PurchaseResult> func)
	{
		OnPurchase -= func;
	}

	public void AddOnPurchaseVerified (Action<IGoldItem> func)
	{
		OnPurchaseVerified += func;
	}

	public void RemoveOnPurchaseVerified (Action<IGoldItem> func)
	{
		OnPurchaseVerified -= func;
	}

	/// <summary>
	/// Returns null for an unknown product ID, including before the first market refresh fills the
	/// cache.
	/// </summary>
	public MarketItem GetMarketItemForProductId (string productId)
	{
		if (marketItems.ContainsKey (productId))
			return marketItems [productId];
		else
			return null;
	}

	public List<VirtualCurrencyPack> GetVirtualCurrencyPacks ()
	{
		return virtualCurrencyPacks;
	}

	/// <summary>
	/// Clears the OnPurchase and OnInitialized subscribers and detaches four store handlers. The
	/// static caches stay filled for later instances.
	/// </summary>
	public void Destroy(){
		OnPurchase = null;
		OnInitialized = null;
		StoreEvents.OnMarketPurchaseCancelled -= onMarketPurchaseCancelled;
		StoreEvents.OnUnexpectedStoreError -= onMarketError;
		StoreEvents.OnMarketPurchase -= onMarketPurchase;
		StoreEvents.OnSoomlaStoreInitialized -= onStoreControllerInitialized;
	}

	private void onInitialized() {
		if (OnInitialized != null)
			OnInitialized();
	}

	/// <summary>
	/// Both overloads log the error and give OnPurchase subscribers an error result, so a failed or
	/// blocked purchase still gets a reply.
	/// </summary>
	private void onMarketError(int message)
	{
		Debug.LogError("There is an unexpect error on store. Cancel the purchase : Error Code " + message);
		if (OnPurchase != null) {
			OnPurchase(PurchaseResultFactory.CreateError());
		}
	}
		
	private void onMarketError(string message)
	{
		Debug.LogError("There is an unexpect error on store. Cancel the purchase : " + message);
		if (OnPurchase != null) {
			OnPurchase(PurchaseResultFactory.CreateError());
		}
	}
		
	private void onMarketPurchaseCancelled(PurchasableVirtualItem obj)
	{
		if (OnPurchase != null) {
			OnPurchase(PurchaseResultFactory.CreateCanceled());
		}
	}
		
	/// <summary>
	/// Only currency packs are handled, and other items raise nothing. The pack must be bought
	/// through the market and extra must hold a token entry, or reading them throws. OnPurchase
	/// reports success before the server check, whose outcome arrives later through
	/// verifiedCallback.
	/// </summary>
	private void onMarketPurchase(PurchasableVirtualItem arg1, string payload, Dictionary<string, string> extra)
	{
		if (OnPurchase != null && arg1 is VirtualCurrencyPack) {
			VirtualCurrencyPack vcp = (VirtualCurrencyPack)arg1;
			MarketItem mi = (vcp.PurchaseType as PurchaseWithMarket).MarketItem;
			string productId = mi.ProductId;
			double price = (double)mi.Price;
			string purchaseToken = extra ["token"];
			SoomlaGoldItem goldItem = new SoomlaGoldItem (vcp.CurrencyAmount, productId, price, extra);
			Action<bool> verifiedCallback = (success) => {
				if (success) {
					if (OnPurchaseVerified != null) {
						OnPurchaseVerified (goldItem);
					}
				} else {
					if (OnVerifyFail != null) {
						OnVerifyFail ();
					}
				}
			};
			OnPurchase(PurchaseResultFactory.CreateSuccess (goldItem));
			string priceCurrencyCode = mi.MarketCurrencyCode;
			// Prices come in micros, so 990000 becomes 0.99. The purchase data records that value
			// with a quantity of 1 and the market's currency code.
			double value = mi.MarketPriceMicros/1000000.0;
			ExtraPurchaseData extraPurchaseData = new ExtraPurchaseData(value, 1, priceCurrencyCode, PPLSDK.AccountId, UniqueIdentifiers.Inst.GetDeviceID());

			MarketingData marketingData = new MarketingData ();
			marketingData.appsflyer_data = JsonFx.Json.JsonReader.Deserialize(PersistentStorage.GetString("AppsFlyerConversionData"));
			marketingData.advertising_id = UniqueIdentifiers.Inst.GetAdvertisingID();

			string packageName = PackageName.GetPackageName();
			string purchaseResultPid = null;
			goldSyncController.reportGooglePurchase(purchaseResultPid,productId, packageName, purchaseToken, extraPurchaseData, marketingData, verifiedCallback);
		}
	}

	/// <summary>
	/// Static, and rebuilt from scratch on every refresh; Dictionary.Add throws if two items share
	/// a product ID. The currency packs are reread from StoreInfo at the same time.
	/// </summary>
	private static void onMarketItemsRefreshed (List<MarketItem> itemList)
	{
		marketItems.Clear ();

		foreach (MarketItem item in itemList)
			marketItems.Add (item.ProductId, item);

		virtualCurrencyPacks = StoreInfo.CurrencyPacks;
	}

	private void onStoreControllerInitialized() {
		virtualCurrencyPacks = StoreInfo.CurrencyPacks;
		onInitialized ();
	}

}

/*
 * Connects the game to the Soomla store and reports store events through this class's own events.
 * Init runs once: it builds store assets from the item data, subscribes to Soomla events and
 * starts the store. When the store reports it is initialized, the currency packs are cached, a
 * market price refresh is started and InitComplete fires; the refresh then fills the price cache
 * used by GetProductPrice. A finished purchase is passed to the verifier, if one is set, before
 * PurchaseComplete fires with the market product id. Store errors count as init failures until the
 * currency packs are cached, and as purchase failures after that.
 */
using System;
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;

namespace NorneRel.Purchase.Soomla
{
	public class SoomlaPurchaseSystem : IPurchaseSystem
	{
		public event Action InitComplete;
		public event Action InitFailed;
		public event Action<string> PurchaseComplete;
		public event Action<string> PurchaseFailed;

		private List<VirtualCurrencyPack> virtualCurrencyPacks;
		private Dictionary<string, MarketItem> marketItemDict;

		private IPurchaseVerifier purchaseVerifier;

		private bool isInitialized;

		public SoomlaPurchaseSystem ()
		{
		}

		#region Callback

		/// <summary>
		/// Every item must be bought through the market, because the product id is read through a
		/// PurchaseWithMarket cast. Verification starts before listeners are told the purchase is
		/// complete.
		/// </summary>
		void OnMarketPurchase(PurchasableVirtualItem virtualItem, string payload, Dictionary<string, string> extra)
		{
			if(purchaseVerifier != null)
			{
				purchaseVerifier.VerifyPurchase ((virtualItem.PurchaseType as PurchaseWithMarket).MarketItem.ProductId, virtualItem, payload, extra);
			}

			if (PurchaseComplete != null) {
				PurchaseComplete ((virtualItem.PurchaseType as PurchaseWithMarket).MarketItem.ProductId);
			}
		}

		void OnMarketPurchaseCanceled(PurchasableVirtualItem virtualItem)
		{
			if (PurchaseFailed != null) {
				PurchaseFailed ((virtualItem.PurchaseType as PurchaseWithMarket).MarketItem.ProductId);
			}

		}

		/// <summary>
		/// The cache is rebuilt from scratch on each refresh; a product id repeated in itemList
		/// makes Dictionary.Add throw.
		/// </summary>
		void OnMarketItemsRefreshFinished (List<MarketItem> itemList)
		{
			//cache
			marketItemDict.Clear ();
			foreach(var item in itemList)
			{
				marketItemDict.Add (item.ProductId, item);
			}

			virtualCurrencyPacks = StoreInfo.CurrencyPacks;
		}

		void OnSoomlaStoreInitialized ()
		{
			virtualCurrencyPacks = StoreInfo.CurrencyPacks;

			SoomlaStore.RefreshMarketItemsDetails();

			if (InitComplete != null) {
				InitComplete ();
			}
		}

		/// <summary>
		/// virtualCurrencyPacks stays null until the store reports it is initialized, so it tells
		/// the two cases apart. For example, code 5 before initialization raises InitFailed; after
		/// it, PurchaseFailed gets "Error code: 5".
		/// </summary>
		void OnUnexpectedStoreError (int errorCode)
		{

			if(virtualCurrencyPacks == null)
			{
				if(InitFailed != null)
				{
					InitFailed ();
				}
			}
			else 
			{
				if(PurchaseFailed != null)
				{
					PurchaseFailed (string.Format("Error code: {0}", errorCode));
				}
			}
		}

		#endregion

		#region IPurchaseSystem
		public void Init(IEnumerable<IItemData> itemDataList)
		{
			// Later calls do nothing, so the handlers are never subscribed twice and the stored
			// version is bumped only once per instance.
			if(!isInitialized)
			{
				var assetHelper = new DummyStoreAssets(itemDataList);
				marketItemDict = new Dictionary<string, MarketItem> ();
				// Resetting the packs to null makes OnUnexpectedStoreError treat errors as init
				// failures until the store is ready.
				virtualCurrencyPacks = null;

				StoreEvents.OnMarketPurchase += OnMarketPurchase;
				StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCanceled;
				StoreEvents.OnMarketItemsRefreshFinished += OnMarketItemsRefreshFinished;
				StoreEvents.OnSoomlaStoreInitialized += OnSoomlaStoreInitialized;
				StoreEvents.OnUnexpectedStoreError += OnUnexpectedStoreError;

				SoomlaStore.Initialize (assetHelper);

				isInitialized = true;
			}
		}

		public void PurchaseItem(string iapKey)
		{
			// iapKey must match the market product id of a cached currency pack. Before
			// initialization the list is null, and with no match Find returns null; either way the
			// next step throws.
			var selectedVirtualCurrency = virtualCurrencyPacks.Find(item => { return (item.PurchaseType as PurchaseWithMarket).MarketItem.ProductId.Equals(iapKey); } );
			StoreInventory.BuyItem(selectedVirtualCurrency.ItemId);
		}

		public void SetPurchaseVerifier(IPurchaseVerifier purchaseVerifier)
		{
			this.purchaseVerifier = purchaseVerifier;
		}

		public string GetProductPrice(string iapKey)
		{
			// Works only after the market refresh has cached this key; otherwise the dictionary
			// throws KeyNotFoundException.
			return marketItemDict [iapKey].MarketPriceAndCurrency;
		}

		#endregion

		#region Helper

		/// <summary>
		/// Turns the game's item data into Soomla assets. Consumable items become currency packs
		/// that grant Quantity units of the single "currency_iap" currency, and the other items
		/// become lifetime goods. Every item is bought with its IAP key at its default price.
		/// </summary>
		private class DummyStoreAssets : IStoreAssets
		{
			private int currentVersion;

			private VirtualCurrency[] virtualCurrency;

			private List<VirtualCurrencyPack> virtualCurrencyPacks;

			private List<VirtualGood> virtualGoods;

			public DummyStoreAssets(IEnumerable<IItemData> itemDataList)
			{
				//hack: increment version

				IncrementVersionHack();

				//currency name, desc, item id
				virtualCurrency = new VirtualCurrency[1] {
					new VirtualCurrency ("IAPCurrency", string.Empty, "currency_iap")
				};

				virtualCurrencyPacks = new List<VirtualCurrencyPack>();
				virtualGoods = new List<VirtualGood> ();

				foreach(IItemData itemData in itemDataList)
				{
					if (itemData.IsConsumable) {
						VirtualCurrencyPack pack = new VirtualCurrencyPack(
							itemData.Name, 
							string.Empty, 
							itemData.ItemKey, 
							itemData.Quantity,
							virtualCurrency[0].ID,
							new PurchaseWithMarket(itemData.IAPKey, itemData.DefaultPrice)
						);
						virtualCurrencyPacks.Add (pack);

					} else {
						LifetimeVG no_ads = new LifetimeVG (
							itemData.Name, 
							string.Empty, 
							itemData.ItemKey, 
							new PurchaseWithMarket(itemData.IAPKey, itemData.DefaultPrice)
						);
						virtualGoods.Add (no_ads);

					}

				}
			}

			/// <summary>
			/// Each construction reads the stored counter and saves it plus one. GetVersion returns
			/// the value that was read, so a stored 3 gives version 3 and leaves 4 saved for the
			/// next run.
			/// </summary>
			private void IncrementVersionHack()
			{
				currentVersion = PlayerPrefs.GetInt ("Soomla/Version", 0);
				PlayerPrefs.SetInt ("Soomla/Version", currentVersion + 1);
				PlayerPrefs.Save ();
			}

			public int GetVersion() {
				return currentVersion;
			}

			public VirtualCurrency[] GetCurrencies()
			{
				return virtualCurrency;
			}

			public VirtualGood[] GetGoods()
			{
				return new VirtualGood[0];
			}

			public VirtualCurrencyPack[] GetCurrencyPacks()
			{
				return virtualCurrencyPacks.ToArray ();
			}

			public VirtualCategory[] GetCategories()
			{
				return new VirtualCategory[0];	
			}
		}

		#endregion
	}
}

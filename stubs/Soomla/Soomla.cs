// Stand-in for the Soomla Store SDK: store assets, in-memory balances and a market that answers unpaid.
// Billing: a market (real-money) purchase ends in StoreEvents.OnMarketPurchaseCancelled (unpaid).
// Market item details (price text, currency, micros) come from the prices the store assets give, in USD.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Soomla
{
	public abstract class SoomlaEntity
	{
		public string Name, ID;
		/// <summary>
		/// The description argument is dropped in this stub, while Soomla's SoomlaEntity keeps it
		/// as Description.
		/// </summary>
		protected SoomlaEntity(string name, string description, string id) { Name = name; ID = id; }
	}
}

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public abstract class VirtualItem : SoomlaEntity
	{
		protected VirtualItem(string name, string description, string itemId) : base(name, description, itemId) { }
		public string ItemId { get { return ID; } }
		internal virtual void Give(int amount) { StoreInventory.Change(ItemId, amount); }
		internal virtual void Take(int amount) { StoreInventory.Change(ItemId, -amount); }
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType;
		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
		{
			PurchaseType = purchaseType;
			purchaseType.AssociatedItem = this;
		}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public int CurrencyAmount;
		public string CurrencyItemId;
		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) { CurrencyAmount = currencyAmount; CurrencyItemId = currencyItemId; }
		internal override void Give(int amount) { StoreInventory.Change(CurrencyItemId, amount * CurrencyAmount); }
		internal override void Take(int amount) { StoreInventory.Change(CurrencyItemId, -amount * CurrencyAmount); }
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	public class VirtualCategory { }

	public abstract class PurchaseType
	{
		public PurchasableVirtualItem AssociatedItem;
		public abstract void Buy(string payload);
	}

	public class PurchaseWithMarket : PurchaseType
	{
		public MarketItem MarketItem;
		public PurchaseWithMarket(string productId, double price) { MarketItem = new MarketItem(productId, price); }
		public override void Buy(string payload) { SoomlaStore.BuyMarketItem(MarketItem.ProductId, payload); }
	}

	public class MarketItem
	{
		public string ProductId;
		public double Price;
		public string MarketPriceAndCurrency, MarketCurrencyCode;
		public long MarketPriceMicros;
		public MarketItem(string productId, double price) { ProductId = productId; Price = price; }
	}

	public static class StoreEvents
	{
		public static Action OnSoomlaStoreInitialized = delegate { };
		public static Action OnBillingNotSupported = delegate { };
		public static Action OnIabServiceStarted = delegate { };
		public static Action OnIabServiceStopped = delegate { };
		public static Action<int> OnUnexpectedStoreError = delegate { };
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
	}

	/// <summary>The items of the store assets given to SoomlaStore.Initialize.</summary>
	public static class StoreInfo
	{
		public static List<VirtualCurrencyPack> CurrencyPacks = new List<VirtualCurrencyPack>();
		internal static Dictionary<string, VirtualItem> Items = new Dictionary<string, VirtualItem>();

		internal static void SetStoreAssets(IStoreAssets assets)
		{
			CurrencyPacks = assets.GetCurrencyPacks().ToList();
			Items = new Dictionary<string, VirtualItem>();
			foreach (var i in assets.GetCurrencies().Cast<VirtualItem>().Concat(CurrencyPacks).Concat(assets.GetGoods())) Items[i.ItemId] = i;
		}

		internal static IEnumerable<PurchaseWithMarket> MarketPurchases { get { return Items.Values.OfType<PurchasableVirtualItem>().Select(i => i.PurchaseType).OfType<PurchaseWithMarket>(); } }
	}

	public static class StoreInventory
	{
		static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

		public static int GetItemBalance(string itemId) { return balances.TryGetValue(itemId, out var b) ? b : 0; }

		internal static void Change(string itemId, int delta) { balances[itemId] = Math.Max(0, GetItemBalance(itemId) + delta); }

		static VirtualItem Find(string itemId)
		{
			// An unknown id throws KeyNotFoundException here, where Soomla throws its own
			// VirtualItemNotFoundException.
			if (!StoreInfo.Items.TryGetValue(itemId, out var item)) throw new KeyNotFoundException("Soomla: no virtual item with id " + itemId);
			return item;
		}

		public static void BuyItem(string itemId)
		{
			var item = Find(itemId) as PurchasableVirtualItem;
			if (item == null) throw new InvalidOperationException("Soomla: " + itemId + " cannot be bought");
			item.PurchaseType.Buy("");
		}

		public static void TakeItem(string itemId, int amount) { Find(itemId).Take(amount); }
	}

	public static class SoomlaStore
	{
		static bool initialized;

		public static bool Initialize(IStoreAssets storeAssets)
		{
			if (initialized)
			{
				Debug.LogError("SOOMLA SoomlaStore: already initialized, can't initialize twice");
				return false;
			}
			StoreInfo.SetStoreAssets(storeAssets);
			initialized = true;
			StoreEvents.OnSoomlaStoreInitialized();
			RefreshMarketItemsDetails();
			return true;
		}

		/// <summary>Fills the market details of every market-bought item from its asset price (USD).</summary>
		public static void RefreshMarketItemsDetails()
		{
			var items = StoreInfo.MarketPurchases.Select(p => p.MarketItem).ToList();
			foreach (var m in items)
			{
				m.MarketCurrencyCode = "USD";
				m.MarketPriceMicros = (long)Math.Round(m.Price * 1000000);
				m.MarketPriceAndCurrency = "$" + m.Price.ToString("0.00", CultureInfo.InvariantCulture);
			}
			// The event fires synchronously inside this call, which Initialize also makes, unlike
			// Soomla, where the details arrive later from the billing service.
			StoreEvents.OnMarketItemsRefreshFinished(items);
		}

		public static void BuyMarketItem(string productId, string payload)
		{
			var purchase = StoreInfo.MarketPurchases.FirstOrDefault(p => p.MarketItem.ProductId == productId);
			if (purchase == null) throw new KeyNotFoundException("Soomla: no market item with product id " + productId);
			StoreEvents.OnMarketPurchaseCancelled(purchase.AssociatedItem);
		}
	}
}

using System;
using System.Collections.Generic;
using Soomla.Store;

/// <summary>A bought gold pack: how much gold, which product, its price and the store's extra purchase data.</summary>
public interface IGoldItem
{
	int CurrencyAmount { get; }
	string ProductId { get; }
	double Price { get; }
	Dictionary<string, string> ExtraData { get; }
}

public enum PurchaseStatus { SUCCESS, ERROR, CANCELED }

public class PurchaseResult
{
	public PurchaseStatus status;
	public IGoldItem goldItem;
}

/// <summary>The app store behind GoldStore: buys packs, reports purchases and their verification.</summary>
public interface IGoldMarket
{
	bool IsIAPActive { get; }
	event Action OnVerifyFail;
	void AddOnPurchase(Action<PurchaseResult> func);
	void AddOnPurchaseVerified(Action<IGoldItem> func);
	void BuyItem(string itemId);
	List<VirtualCurrencyPack> GetVirtualCurrencyPacks();
	MarketItem GetMarketItemForProductId(string productId);
	void Destroy();
}

/// <summary>Saved by name with each queued gold transaction; picks the endpoint GoldTransactionSaver posts to.</summary>
public enum GoldTransactionType { SpendGold, FreeGold, SpendGoldByAmount, BuyGold }

/*
 * Wraps an IPurchaseSystem so callers work with item keys while the store works with IAP keys.
 * Requests are translated from item key to IAP key on the way in, and purchase results are
 * translated from IAP key back to item key before PurchaseComplete or PurchaseFailed are raised.
 * Init events pass through unchanged. Init must be called before PurchaseItem or GetProductPrice.
 */
using System;
using System.Collections.Generic;
using NorneRel.Purchase;


namespace NorneRel.Purchase
{

	public class PurchaseManager : IPurchaseManager
	{
		public event Action InitComplete;
		public event Action InitFailed;
		public event Action<string> PurchaseComplete;
		public event Action<string> PurchaseFailed;

		//references
		IPurchaseSystem purchaseSystem;
		List<IItemData> itemDataList;

		/// <summary>
		/// Returns the IAP key of the first item with this item key, or an empty string when none
		/// matches, which is then handed to the purchase system as is.
		/// </summary>
		string GetIAPKeyViaItemKey(string itemKey){
			IItemData itemData = this.itemDataList.Find(item => item.ItemKey.Equals(itemKey));
			
			if(itemData != null){
				return itemData.IAPKey;
			}

			return string.Empty;
		}

		string GetItemKeyViaIAPKey(string iapKey){
			IItemData itemData = this.itemDataList.Find(item => item.IAPKey.Equals(iapKey));

			if(itemData != null){
				return itemData.ItemKey;
			}

			return string.Empty;
		}

		void HandlePurchaseFailed ( string iapKey)
		{
			if(this.PurchaseFailed != null)
				this.PurchaseFailed(GetItemKeyViaIAPKey(iapKey));
		}

		void HandlePurchaseComplete ( string iapKey)
		{
			if(this.PurchaseComplete != null)
				this.PurchaseComplete(GetItemKeyViaIAPKey(iapKey));
		}

		void HandleInitFailed ()
		{
			if(this.InitFailed != null)
				this.InitFailed();
		}

		void HandleInitComplete ()
		{
			if(this.InitComplete != null)
				this.InitComplete();
		}

		public void Init(IPurchaseSystem purchaseSystem, IEnumerable<IItemData> itemDataList){
			this.purchaseSystem = purchaseSystem;
			this.purchaseSystem.InitComplete += this.HandleInitComplete;
			this.purchaseSystem.InitFailed += this.HandleInitFailed;
			
			this.purchaseSystem.PurchaseComplete += this.HandlePurchaseComplete;
			this.purchaseSystem.PurchaseFailed += this.HandlePurchaseFailed;
			
			this.purchaseSystem.Init(itemDataList);

			// Keeps its own copy, so later changes to the caller's collection do not affect key
			// lookups.
			this.itemDataList = new List<IItemData>(itemDataList);
		}

		

		public void PurchaseItem(string itemKey){
			this.purchaseSystem.PurchaseItem(GetIAPKeyViaItemKey( itemKey));
		}
		
		public string GetProductPrice(string itemKey){
			return this.purchaseSystem.GetProductPrice(GetIAPKeyViaItemKey( itemKey));
		}
	}

}

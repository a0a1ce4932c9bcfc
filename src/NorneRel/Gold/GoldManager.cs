/*
 * Keeps the player's gold balance, changes it on request or on completed purchases, and pushes
 * every accepted change to a synchronizer and to OnUpdate listeners. Values arriving through the
 * synchronizer's OnGoldUpdate replace the balance and notify listeners without being sent back or
 * checked. SetGoldSynchronizer must run before any accepted change, since SetGold calls the
 * synchronizer without a null check.
 */
using System;
using System.Collections.Generic;
using NorneRel.Purchase;


namespace NorneRel.Gold
{
	public class GoldManager : IGoldManager
	{
		public event Action<int> OnUpdate;

		private IPurchaseManager purchaseManager;
		private List<IItemData> itemDataList;

		private IGoldData goldData;
		private IGoldSynchronizer goldSynchronizer;

		public GoldManager ()
		{
			this.goldData = new GoldData();
			this.itemDataList = new List<IItemData>();
		}

		public void AddStoreItem(IItemData itemData)
		{
			this.itemDataList.Add(itemData);
		}
		
		public void AddStoreItemRange(IEnumerable<IItemData> itemDataRange)
		{
			this.itemDataList.AddRange(itemDataRange);
		}
		
		public void SetPurchaseManager(IPurchaseManager purchaseManager)
		{
			this.purchaseManager = purchaseManager;
			this.purchaseManager.PurchaseComplete += this.HandlePurchaseComplete;
		}

		
		public void SetGoldSynchronizer(IGoldSynchronizer synchronizer)
		{
			this.goldSynchronizer = synchronizer;
			this.goldSynchronizer.OnGoldUpdate += this.HandleOnGoldUpdate;
		}
		
		private void HandleOnGoldUpdate (IGoldData obj)
		{
			this.goldData.Gold = obj.Gold;
			this.FireUpdateGold();
		}

		void FireUpdateGold ()
		{
			if(this.OnUpdate != null)
				this.OnUpdate(this.goldData.Gold);
		}

		/// <summary>
		/// Adds the Quantity of the first stored item whose IAPKey equals the received string; no
		/// match changes nothing.
		/// </summary>
		private void HandlePurchaseComplete(string IAPKey){

			//a bit edgey how we find the item by the IAP Key, but it's really only two implementations

			IItemData itemData = this.itemDataList.Find(item => item.IAPKey == IAPKey);

			if(itemData != null){
				this.AddGold(itemData.Quantity);
			}
		}

		public void AddGold(int goldAmount){
			this.SetGold(this.goldData.Gold + goldAmount);
		}
		
		/// <summary>
		/// Overdrafts are dropped silently: 10 gold minus 15 gives -5, which fails AssertGold, so
		/// nothing changes and no event fires.
		/// </summary>
		public void SpendGold(int goldAmount){
			this.SetGold(this.goldData.Gold - goldAmount);
		}
		
		public void SetGold(int goldAmount){
			if(this.AssertGold(goldAmount)){
				this.goldData.Gold = goldAmount;
				
				this.goldSynchronizer.Synchronize(this.goldData);
				this.FireUpdateGold();
			}
		}

		/// <summary>
		/// Only negative totals are refused; zero is allowed.
		/// </summary>
		private bool AssertGold(int expectedValue){
			bool valid = (expectedValue >= 0);
			
			return valid;
		}
		
		public int GetGold(){
			return this.goldData.Gold;
		}	


	}
}

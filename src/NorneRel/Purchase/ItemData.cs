/*
 * Describes one store item: display name, in-game item key, store IAP key, quantity granted,
 * default price and whether it is consumable.
 */
using NorneRel.Purchase;



namespace NorneRel.Purchase
{
	public class ItemData : IItemData
	{
		/// <summary>
		/// Lets JSON deserialization create instances and fill the public setters.
		/// </summary>
		public ItemData ()
		{
		}
		
		public ItemData(string name, string itemKey, string iapKey, int quantity, double defaultPrice, bool isConsumable)
		{
			this.Name = name;
			this.ItemKey = itemKey;
			this.IAPKey = iapKey;
			this.Quantity = quantity;
			this.DefaultPrice = defaultPrice;
			this.IsConsumable = isConsumable;
		}
		
		public string Name { get; set; }
		public int Quantity { get; set; }
		public string ItemKey { get; set; }
		public string IAPKey { get; set; }
		public double DefaultPrice { get; set; }
		public bool IsConsumable { get; set; }
		
	}
}

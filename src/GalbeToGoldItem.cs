/*
 * Records a bought currency pack's amount, product ID and price. Its ExtraData holds one
 * purchaseToken entry built from the constructor argument.
 */
using System.Collections.Generic;

public class GalbeToGoldItem : IGoldItem
{
	public int CurrencyAmount { get; private set; }

	public string ProductId { get; private set; }

	public double Price{ get;private set; }

	public Dictionary<string, string> ExtraData { get ; private set; }

	public GalbeToGoldItem(int currencyAmount, string productId, string purchaseToken, double price){
		Price = price;
		ProductId = productId;
		ExtraData = new Dictionary<string,string>{
			{ "purchaseToken", purchaseToken }
		};
		CurrencyAmount = currencyAmount;
	}
}

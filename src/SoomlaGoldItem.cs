/*
 * Records a bought currency pack's amount, product ID, price and extra data. The constructor
 * copies extraData, so later changes to the caller's dictionary do not reach it.
 */
using System.Collections.Generic;
using Soomla.Store;

public class SoomlaGoldItem : IGoldItem
{
	public int CurrencyAmount { get; private set; }

	public string ProductId { get; private set; }

	public double Price{ get;private set; }

	public Dictionary<string, string> ExtraData { get ; private set; }

	public SoomlaGoldItem(int currencyAmount, string productId, double price, Dictionary<string,string> extraData){
		Price = price;
		ProductId = productId;
		ExtraData = new Dictionary<string,string>(extraData);
		CurrencyAmount = currencyAmount;
	}
}

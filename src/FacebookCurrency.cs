/*
 * Holds a user's currency settings, which default to USD at an exchange rate of 1.0, or reads them
 * from a parsed JSON dictionary.
 */
using System.Collections.Generic;
using Soomla.Store;

public class FacebookCurrency {
	public int currency_offset = 100;
	public double usd_exchange = 1.0;
	public double usd_exchange_inverse = 1.0;
	public string user_currency = "USD";

	public FacebookCurrency(){
	}

	/// <summary>
	/// Expects a dictionary with a nested currency dictionary that holds all four keys, and a
	/// missing key or wrong type throws. Each value is parsed from its ToString form, so JSON
	/// numbers and numeric strings both work.
	/// </summary>
	public FacebookCurrency(object jsonObject) {
		Dictionary<string, object> d = (Dictionary<string, object>) jsonObject;
		Dictionary<string, object> currency = (Dictionary<string, object>) d ["currency"];
		currency_offset = int.Parse (currency ["currency_offset"].ToString ());
		usd_exchange = double.Parse (currency ["usd_exchange"].ToString ());
		usd_exchange_inverse = double.Parse (currency ["usd_exchange_inverse"].ToString ());
		user_currency = currency ["user_currency"].ToString ();
	}
}

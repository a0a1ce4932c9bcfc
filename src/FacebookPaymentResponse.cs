/*
 * Holds a payment callback's fields as strings, read from a parsed JSON dictionary.
 */
using System.Collections.Generic;
using Soomla.Store;

public class FacebookPaymentResponse {
	public string payment_id;
	public string amount;
	public string currency;
	public string quantity;
	public string request_id;
	public string status;
	public string signed_request;

	public FacebookPaymentResponse() {
	}

	/// <summary>
	/// The as cast gives null for anything that is not a dictionary, so the first lookup then
	/// throws. All seven keys must be present, and each value is stored through ToString.
	/// </summary>
	public FacebookPaymentResponse(object jsonObject) {
		Dictionary<string, object> d = jsonObject as Dictionary<string, object>;
		payment_id = d ["payment_id"].ToString ();
		amount = d ["amount"].ToString ();
		currency = d ["currency"].ToString ();
		quantity = d ["quantity"].ToString ();
		request_id = d ["request_id"].ToString ();
		status = d ["status"].ToString ();
		signed_request = d ["signed_request"].ToString ();
	}
}

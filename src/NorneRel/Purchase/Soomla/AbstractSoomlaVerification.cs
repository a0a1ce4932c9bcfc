/*
 * Base verifier for store purchases: subclasses turn a purchase into JSON, and VerifyPurchase
 * queues it with the batcher as a POST to the verification URL. Batcher results are relayed as
 * VerifyComplete and VerifyFailed with the product ID, so every verifier sharing a batcher hears
 * about all of its entries.
 */
using System;
using Soomla.Store;
using System.Collections.Generic;
using NorneRel.Purchase;



namespace NorneRel.Purchase.Soomla
{
	public abstract class AbstractSoomlaVerification : IPurchaseVerifier
	{

		//event handlers
		public event Action<string> VerifyComplete;
		public event Action<string> VerifyFailed;

		//references
		IPurchaseVerificationBatcher verifiedPurchaseBatcher;
		
		
		public AbstractSoomlaVerification (IPurchaseVerificationBatcher verifiedPurchaseBatcher)
		{
			this.verifiedPurchaseBatcher = verifiedPurchaseBatcher;
			this.verifiedPurchaseBatcher.VerificationComplete += this.HandleVerificationComplete;
			this.verifiedPurchaseBatcher.VerificationFailed += this.HandleVerificationFailed;
		}

		public abstract string GetJSONPurchaseData (string productId, PurchasableVirtualItem purchasableVirtualItem, string payload,	Dictionary<string, string> extraData);

		void HandleVerificationFailed (string iapKey)
		{
			if(this.VerifyFailed != null)
				this.VerifyFailed(iapKey);
		}

		void HandleVerificationComplete (string iapKey)
		{
			if(this.VerifyComplete != null)
				this.VerifyComplete(iapKey);
		}

		public void VerifyPurchase(string productId, params object[] args){
			// args must hold at least three entries (item, payload string, extra-data dictionary);
			// wrong types at 0 or 2 become null, while a non-string at 1 throws on the cast.
			PurchasableVirtualItem purchasableVirtualItem = args[0] as PurchasableVirtualItem;
			string payload = (string)args[1];
			Dictionary<string,string> extraData = args[2] as Dictionary<string,string>;
			this.verifiedPurchaseBatcher.AddPurchaseTransaction(BackendURL.PurchaseVerify, productId, this.GetJSONPurchaseData (productId, purchasableVirtualItem, payload, extraData), IWWW2_HttpMethod.POST, null);
		}

	}
}

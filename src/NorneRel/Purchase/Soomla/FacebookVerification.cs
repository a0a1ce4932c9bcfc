/*
 * Queues a purchase for verification as a PUT whose JSON body carries only the signed request, and
 * relays batcher results as VerifyComplete and VerifyFailed. Like other verifiers on the same
 * batcher, it hears results for every queued entry.
 */
using System;
using JsonFx.Json;
using NorneRel.Purchase;



namespace NorneRel.Purchase.Soomla
{
	public class FacebookVerification : IPurchaseVerifier
	{
		class PurchaseData : IJsonSerializable
		{
			public string signedRequest;
			
			public PurchaseData(string signedRequest)
			{
				this.signedRequest = signedRequest;
			}
			
			public string ToJson ()
			{
				return JsonWriter.Serialize(this);
			}
		}

		//event handlers

		
		public event Action<string> VerifyComplete;

		public event Action<string> VerifyFailed;

		//references

		IPurchaseVerificationBatcher verifiedPurchaseBatcher;


		public FacebookVerification (IPurchaseVerificationBatcher verifiedPurchaseBatcher)
		{
			this.verifiedPurchaseBatcher = verifiedPurchaseBatcher;
			this.verifiedPurchaseBatcher.VerificationComplete += this.HandleVerificationComplete;
			this.verifiedPurchaseBatcher.VerificationFailed += this.HandleVerificationFailed;
		}

		public void HandleVerificationFailed (string iapKey)
		{
			if(this.VerifyFailed != null)
				this.VerifyFailed(iapKey);
		}

		public void HandleVerificationComplete (string iapKey)
		{
			if(this.VerifyComplete != null)
				this.VerifyComplete(iapKey);
		}

		public void VerifyPurchase(string productId, params object[] args){
			// args[0] is the abuse token, passed as the single format argument for the URL;
			// args[1] is the signed request that goes into the body. Both must be strings.
			string abuseToken = (string)args[0];
			string signedRequest = (string)args[1];
			this.verifiedPurchaseBatcher.AddPurchaseTransaction(BackendURL.PurchaseVerify, productId, new PurchaseData(signedRequest).ToJson(), IWWW2_HttpMethod.PUT, new string[]{abuseToken});
		}


	}

}

using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

namespace NorneRel.Purchase.Soomla
{
	public class AmazonVerification : AbstractSoomlaVerification
	{
		public AmazonVerification (IPurchaseVerificationBatcher verifiedPurchaseBatcher)
			: base (verifiedPurchaseBatcher)
		{
		}

		public override string GetJSONPurchaseData(string productId, global::Soomla.Store.PurchasableVirtualItem purchasableVirtualItem, string payload, Dictionary<string, string> extraData)
		{
			// Throws if the store did not supply "purchaseToken"; the token is sent as the receipt
			// id.
			string purchaseToken = extraData ["purchaseToken"];
			// Amazon does not return an amazonUserId in the purchase info, and the
			// soomla api does not send it as part of the purchase request.  So
			// we split it out of the payload.
			string[] parts = payload.Split (new string[] { "#PL#" }, System.StringSplitOptions.None);
			// With no "#PL#" marker the id is empty; with several, only the text between the first
			// and second marker is used.
			string amazonUserId = parts.Length <= 1 ? string.Empty : parts[1];
			// Debug builds mark the receipt as sandbox so the server can tell test purchases from
			// real ones.
			return new PurchaseData (amazonUserId, productId, purchaseToken, Debug.isDebugBuild).ToJson ();
		}

		private class PurchaseData : IJsonSerializable
		{
			public int userItemId;
			public string amazonUserId;
			public string productId;
			public string receiptId;
			public bool sandbox;

			public PurchaseData (string amazonUserId, string productId, string receiptId, bool sandbox)
			{
				// -1 is written when no user item id is known.
				this.userItemId = -1;
				this.amazonUserId = amazonUserId;
				this.productId = productId;
				this.receiptId = receiptId;
				this.sandbox = sandbox;
			}

			public PurchaseData (string userId, int userItemId, string productId, string receiptId)
			{
				this.userItemId = userItemId;
				this.amazonUserId = userId;
				this.productId = productId;
				this.receiptId = receiptId;
			}

			public string ToJson()
			{
				return JsonWriter.Serialize (this);
			}

		}

	}
}

/*
 * Builds the JSON receipt that is sent for Google Play purchase verification. The base class calls
 * GetJSONPurchaseData, which combines the product id with the Google purchase token from the
 * store's extra data, the app package name and the configured game name.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace NorneRel.Purchase.Soomla
{
	public class GooglePlayVerification : AbstractSoomlaVerification
	{
		public GooglePlayVerification (IPurchaseVerificationBatcher verifiedPurchaseBatcher)
			: base (verifiedPurchaseBatcher)
		{
		}

		public override string GetJSONPurchaseData(string productId, global::Soomla.Store.PurchasableVirtualItem purchasableVirtualItem, string payload, Dictionary<string, string> extraData)
		{
			// The store must supply "purchaseToken" in extraData; a missing key makes the indexer
			// throw KeyNotFoundException.
			string purchaseToken = extraData ["purchaseToken"];

			return new PurchaseData(productId, purchaseToken).ToJson();
		}

		private class PurchaseData : IJsonSerializable
		{
			/// <summary>
			/// -1 marks a purchase made in the store rather than one tied to an existing user item.
			/// </summary>
			public int userItemId;
			public string productId;
			public string packageName;
			public string token;
			public string game;

			/// <summary>
			/// The package name and game name are read when the object is built, so the JSON always
			/// carries the running app's values.
			/// </summary>
			public PurchaseData (string productId, string purchaseToken)
			{
				userItemId = -1;
				this.productId = productId;
				this.token = purchaseToken;
				this.packageName = PackageName.GetPackageName ();
				this.game = ServicesConfig.inst.GameName;
			}

			public PurchaseData (int userItemId, string productId, string orderId, string purchaseToken)
			{
				this.userItemId = userItemId;
				this.productId = productId;
				this.token = purchaseToken;
				this.packageName = PackageName.GetPackageName ();
				this.game = ServicesConfig.inst.GameName;
			}

			public string ToJson()
			{
				return JsonWriter.Serialize (this);
			}

		}

	}
}

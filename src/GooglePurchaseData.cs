using JsonFx.Json;


internal class GooglePurchaseData : IJsonSerializable
{
    /*
    [NOTE]

	This will transact your new purchase only.
	1) To load previously purchased data use Balance. 
	2) If there are more than one new purchase during a period off app, send the json here as a nested array

    [INPUT]

    {
	"userItemId":"string",
	"productId":"string",          //backend returns 404 if there is no product item matching what's provided here
	"token":"string",              //purchase token of the store purchase
	"packageName":"string",        //package name of the app
	"game":"string",               //ID for the game
        "amount": 0,                   //[For DESYNC] actual price of your product, not quickpay discount
        "quantity": 1,                 //[For DESYNC] quantity you purchased
        "currency": "USD",             //[For DESYNC] billed currency
        "userId": "string",            //[For DESYNC] [Optional] where you store your sdk userId,
        "unityDeviceId": "string"      //[For DESYNC] SystemInfo.deviceUniqueIdentifier
	}

    [OUTPUT]

    [Success]

    {
	"valid": true
    }

    OR

    [Invalid products]

    {
        "valid": false
    }

    OR

    [Duplicate payment_id]

    {
        "error": "duplicatePayment"
    }
    */

    public string userItemId;
    public string productId;
    /// <summary>
    /// The JSON key is "packageName".
    /// </summary>
    public string packageName; 
    public string token; 
    public string game; 
    public double amount;
    public int quantity;
    public string currency;
    public string userId;
    public string unityDeviceId;
    public MarketingData marketing;

    public GooglePurchaseData(string userItemId, string productId, string orderId, string purchaseToken, string gameId, ExtraPurchaseData extraPurchaseData, MarketingData marketingData)
    {
        this.userItemId = userItemId;
        this.game = gameId;
        this.productId = productId;
        // This field is filled from the orderId parameter, which the controller passes the package
        // name into.
        this.packageName = orderId;
        this.token = purchaseToken;
        // The reporting fields all come from extraPurchaseData, which must not be null.
        this.quantity = extraPurchaseData.quantity;
        this.amount = extraPurchaseData.amount;
        this.currency = extraPurchaseData.currency;
        this.userId = extraPurchaseData.userId;
        this.unityDeviceId = extraPurchaseData.unityDeviceId;
        this.marketing = marketingData;
    }

    public string ToJson()
    {
        return JsonWriter.Serialize(this);
    }
}

using JsonFx.Json;


internal class ApplePurchaseData : IJsonSerializable
{
    /*
    [NOTE]

	This will transact your new purchase only. To load previously purchased data use Balance. 
	If here are more than one new purchase during a period off app, send the json here as a nested array

    [INPUT]

    {
	    "userItemId":"string",
	    "productId":"string",    //backend returns 404 if there is no product item matching what's provided here
	    "receipt":"string",     //unity StoreKitInterface.GetReceiptData()
	    "game":"string",        //ID for the game
        "amount": 0,            //[For DESYNC] actual price of your product, not quickpay discount
        "quantity": 1,          //[For DESYNC] quantity you purchased
        "currency": "USD",      //[For DESYNC] billed currency
        "userId": "string",     //[For DESYNC] [Optional] where you store your sdk userId,
        "unityDeviceId": "string", //[For DESYNC] SystemInfo.deviceUniqueIdentifier
        "sandbox": false        //[Optional] to tell the backend if purchases with this request are sandbox or not.
        "marketing" : 
	    {
		    "idfa":"00000000-0000-0000-0000-000000000000",		//this is technically google_aid as well.
		    "advertising_id":"00000000-0000-0000-0000-000000000000",	//this is both iOS and Android
		    "appsflyer_data":{} //AppsFlyer mobile analytics data.
	    }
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
    /// <summary>
    /// The field names match the backend JSON keys.
    /// </summary>
    public string productId;
    public string receipt;
    public string game;
    /// <summary>
    /// The reporting fields all come from ExtraPurchaseData, which must not be null.
    /// </summary>
    public double amount;
    public int quantity;
    public string currency;
    public string userId;
    public string unityDeviceId;
    public MarketingData marketing;
    /// <summary>
    /// True in debug builds, so the backend treats the purchase as sandbox.
    /// </summary>
    public bool sandbox;

    public ApplePurchaseData(string userItemId, string productId, string gameId, string receiptData, ExtraPurchaseData purchaseData, MarketingData marketingData, bool sandbox)
    {
        this.userItemId = userItemId;
        this.productId = productId;
        this.game = gameId;
        this.receipt = receiptData;
        this.amount = purchaseData.amount;
        this.quantity = purchaseData.quantity;
        this.currency = purchaseData.currency;
        this.userId = purchaseData.userId;
        this.unityDeviceId = purchaseData.unityDeviceId;
        this.sandbox = sandbox;
        this.marketing = marketingData;
    }

    public string ToJson()
    {
        return JsonWriter.Serialize(this);
    }
}

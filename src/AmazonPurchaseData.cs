using JsonFx.Json;


internal class AmazonPurchaseData : IJsonSerializable
{
    /* 
    [NOTE]
	 
	1)This will transact your new purchase only. To load previously purchased data, use silent load balance. 
	2)If there are more than one new purchases during a period off app, send the json here as a nested array
	3)This api only handles adding purchase data, doesn't handle ticket and currency data.
	
    [INPUT]

    {
	    "userItemId":"string",
	    "productId":"string",          //backend returns 404 if there is no product item matching what's provided here
        "amazonUserId" : "string",
        "receiptId" : "string",
	    "game":"string",               //ID for the game
        "amount": 0,                   //[For DESYNC] actual price of your product, not quickpay discount
        "quantity": 1,                 //[For DESYNC] quantity you purchased
        "currency": "USD",             //[For DESYNC] billed currency
        "userId": "string",            //[For DESYNC] [Optional] where you store your sdk userId,
        "unityDeviceId": "string"      //[For DESYNC] SystemInfo.deviceUniqueIdentifier
        "sandbox": true,               //[Optional] to tell the backend if purchases with this request are sandbox or not.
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
        "transactionId": "37b39e4c-2835-4b76-a43d-05bc451acf37",
        "valid": true
    }
    
    OR
    
    [Invalid products]
    
    {
        "transactionId": "37b39e4c-2835-4b76-a43d-05bc451acf37",
        "valid": false
    }
    
    OR
    
    [Duplicate payment_id]
    
    {
        "transactionId": "37b39e4c-2835-4b76-a43d-05bc451acf37",
        "error": "duplicatePayment"
    }

    */

    

    public string userItemId;
    /// <summary>
    /// The field names match the backend JSON keys.
    /// </summary>
    public string productId;
    public string amazonUserId;
    public string receiptId;
    public string game;
    /// <summary>
    /// amount, quantity, currency, userId and unityDeviceId are copied from ExtraPurchaseData. A
    /// null purchaseData argument throws.
    /// </summary>
    public double amount;
    public int quantity;
    public string currency;
    public string userId;
    public string unityDeviceId;

    /// <summary>
    /// Set from isDebugBuild by the caller.
    /// </summary>
    public bool sandbox;
    public MarketingData marketing;

    public AmazonPurchaseData(string userItemId, string productId, string amazonUserId, string receiptId, string gameId, ExtraPurchaseData purchaseData, MarketingData marketingData, bool sandbox)
    {
        this.userItemId = userItemId;
        this.productId = productId;
        this.amazonUserId = amazonUserId;
        this.receiptId = receiptId;
        this.game = gameId;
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

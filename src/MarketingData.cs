/// <summary>
/// Marketing data.
/// NOTE: Any of these can be null, but not recommended for LP campaign.
/// </summary>
public class MarketingData
{
    /*  
     "marketing" : 
	    {
		    "idfa":"00000000-0000-0000-0000-000000000000",		//this is technically google_aid as well.
		    "advertising_id":"00000000-0000-0000-0000-000000000000",	//this is both iOS and Android
		    "appsflyer_data":{} //AppsFlyer mobile analytics data.
        }
    */ 

    public string idfa; //iOS Identifier For Advertising
    /// <summary>
    /// Any of these may be null.
    /// </summary>
    public string advertising_id; //GooglePlayServicesAndroidId        
    public object appsflyer_data; //AppsFlyer object with:             "attr_id": "string","c": "string","c" : "string",
}

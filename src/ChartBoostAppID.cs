/*
 * Chartboost app IDs and app secrets as compile-time constants, one set each for AMS, IOS and GP,
 * each with a _Debug variant.
 */
using UnityEngine;

public class ChartBoostAppID
{
	public const string AMS_APPID = "YOUR_CHARTBOOST_AMS_APP_ID";

	public const string AMS_APPID_Debug = "YOUR_CHARTBOOST_AMS_APP_ID_DEBUG";

	public const string IOS_APPID = "YOUR_CHARTBOOST_IOS_APP_ID";

	public const string IOS_APPID_Debug = "YOUR_CHARTBOOST_IOS_APP_ID";

	public const string GP_APPID = "YOUR_CHARTBOOST_GP_APP_ID";

	public const string GP_APPID_Debug = "YOUR_CHARTBOOST_GP_APP_ID_DEBUG";

	/// <summary>
	/// Each secret pairs with the ID of the same platform and variant. C# copies const values into
	/// the calling code at compile time, so callers must be rebuilt after a change.
	/// </summary>
	public const string AMS_APPSECRET = "YOUR_CHARTBOOST_AMS_APP_SECRET";

	public const string AMS_APPSECRET_Debug = "YOUR_CHARTBOOST_AMS_APP_SECRET_DEBUG";

	public const string IOS_APPSECRET = "YOUR_CHARTBOOST_IOS_APP_SECRET";

	public const string IOS_APPSECRET_Debug = "YOUR_CHARTBOOST_IOS_APP_SECRET";

	public const string GP_APPSECRET = "YOUR_CHARTBOOST_GP_APP_SECRET";

	public const string GP_APPSECRET_Debug = "YOUR_CHARTBOOST_GP_APP_SECRET_DEBUG";
}

/*
 * Holds the key names used with install-attribution data and builds the payload sent to the
 * server. GetDataAndDeserializeForServer merges the purchase tracking data from IAP with the
 * conversion data stored under STRING_CONVERSION_DATA_KEY. SetAppsflyerData writes that stored
 * entry only when the payload is marked "Non-Organic".
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using PLGame.Config;
using UnityEngine;

namespace NorneRel.Analytics.Events.Impl
{
	// Token: 0x02002323 RID: 8995
	public class AppsFlyerDataHelper
	{
		// Token: 0x0400FB16 RID: 64278
		public static readonly string STRING_SERVER_COUNTRY_KEY = "af_country";

		// Token: 0x0400FB17 RID: 64279
		public static readonly string STRING_SERVER_CURRENCY_CODE_KEY = "Currency";

		// Token: 0x0400FB18 RID: 64280
		public static readonly string STRING_IS_FIRST_LAUNCH_KEY = "is_first_launch";

		// Token: 0x0400FB19 RID: 64281
		public static readonly string STRING_CONVERSION_DATA_DESERIALIZED_CHANGE_PAGE = "change_page";

		// Token: 0x0400FB1A RID: 64282
		public static readonly string STRING_CONVERSION_DATA_DESERIALIZED_AF_STATUS = "af_status";

		// Token: 0x0400FB1B RID: 64283
		public static readonly string STRING_CONVERSION_DATA_DESERIALIZED_MEDIA_SOURCE = "media_source";

		// Token: 0x0400FB1C RID: 64284
		public static readonly string STRING_CONVERSION_DATA_DESERIALIZED_INSTALL_TIME = "install_time";

		// Token: 0x0400FB1D RID: 64285
		public static readonly string STRING_CONVERSION_DATA_DESERIALIZED_AF_CHANNEL = "af_channel";

		// Token: 0x0400FB1E RID: 64286
		public static readonly string STRING_CONVERSION_DATA_DESERIALIZED_IS_FIRST_LAUNCH = "is_first_launch";

		// Token: 0x0400FB1F RID: 64287
		public static readonly string STRING_CONVERSION_DATA_DESERIALIZED_CAMPAIGN = "campaign";

		// Token: 0x0400FB20 RID: 64288
		public static readonly string STRING_FILE_NAME = GameEngineConfiguration.Instance.AppsFlyerKey + ".txt";

		// Token: 0x0400FB21 RID: 64289
		public static readonly string STRING_CONVERSION_DATA_KEY = "AppsFlyerConversionData";

		// Token: 0x06012099 RID: 73881 RVA: 0x008ED508 File Offset: 0x008EB908
		public static string GetDataAndDeserializeForServer()
		{
			// Tracking data is copied first and conversion data second, so on a shared key the
			// stored conversion value wins.
			Dictionary<string, object> source = new Dictionary<string, object>();
			Dictionary<string, object> dictionary = IAP.GetPurchaseTrackingData();
			if (dictionary != null && dictionary.Count > 0)
			{
				AppsFlyerDataHelper.CopyDictionaryData(dictionary, source);
			}
			string @string = PersistentStorage.GetString(AppsFlyerDataHelper.STRING_CONVERSION_DATA_KEY);
			if (!string.IsNullOrEmpty(@string))
			{
				// Text that is not a JSON object casts to null here, and CopyDictionaryData then
				// adds nothing.
				Dictionary<string, object> dictionary2 = JsonReader.Deserialize(@string) as Dictionary<string, object>;
				AppsFlyerDataHelper.CopyDictionaryData(dictionary2, source);
			}
			string result;
			try
			{
				// With neither source present the result is an empty JSON object. A serialization
				// failure is logged and returns null instead of throwing.
				result = JsonWriter.Serialize(source);
			}
			catch (Exception arg)
			{
				Debug.LogError("AppsFlyerDataHelper.GetDataAndDeserializeForServer Failed to serialize data: " + arg);
				result = null;
			}
			return result;
		}

		// Token: 0x0601209A RID: 73882 RVA: 0x008ED5B8 File Offset: 0x008EB9B8
		public static string GetAppsflyerData()
		{
			return IAP.GetPurchaseTrackingData() as string;
		}

		// Token: 0x0601209B RID: 73883 RVA: 0x008ED5C8 File Offset: 0x008EB9C8
		public static void SetAppsflyerData(string serialized)
		{
			Debug.LogWarning("GetAppsflyerData(): " + serialized);
			// Null or empty input leaves the stored data untouched.
			if (string.IsNullOrEmpty(serialized))
			{
				return;
			}
			Dictionary<string, object> dictionary = JsonReader.Deserialize(serialized) as Dictionary<string, object>;
			// A payload without af_status equal to "Non-Organic", including one marked "Organic",
			// is logged as an error and not saved, so any earlier stored value stays.
			if (!dictionary.ContainsKey("af_status") || dictionary["af_status"].ToString() != "Non-Organic")
			{
				Debug.LogError("[Appsflyer] NO APPSFLYER DATA ABOUT FIRST INSTALL. NEED TO CONTACT APPSFLYER AND CHECK MOBILE DEVELOPMENT TEAM");
				return;
			}
			PersistentStorage.SaveString(AppsFlyerDataHelper.STRING_CONVERSION_DATA_KEY, serialized);
		}

		// Token: 0x0601209C RID: 73884 RVA: 0x008ED64C File Offset: 0x008EBA4C
		private static void CopyDictionaryData(Dictionary<string, object> sourceDictionary, Dictionary<string, object> targetDictionary)
		{
			// A null or empty source adds nothing; keys already in the target are overwritten by
			// the source's values.
			if (sourceDictionary != null && sourceDictionary.Count > 0)
			{
				foreach (KeyValuePair<string, object> keyValuePair in sourceDictionary)
				{
					targetDictionary[keyValuePair.Key] = keyValuePair.Value;
				}
			}
		}
	}
}

/*
 * Receives AppsFlyer conversion callbacks and stores the first conversion payload under
 * STRING_CONVERSION_DATA_KEY with af_status rewritten to "Organic", so later readers treat that
 * first stored copy as organic.
 */
using System.Collections.Generic;
using AppsFlyerSDK;
using JsonFx.Json;
using UnityEngine;

namespace NorneRel.Analytics.Events.Impl
{
	// Token: 0x02002322 RID: 8994
	public class AppsFlyerPlugin : IAppsFlyerConversionData
	{
		// Token: 0x06012093 RID: 73875 RVA: 0x008ED3D0 File Offset: 0x008EB7D0
		public void onConversionDataLoaded(string serialized)
		{
			Debug.LogWarning("<<<< Appsflyer sent: " + serialized);
			string @string = PersistentStorage.GetString(AppsFlyerDataHelper.STRING_CONVERSION_DATA_KEY);
			// Only the first payload is stored; once a value exists, later payloads are only
			// deserialized and logged.
			if (@string == null || @string == string.Empty)
			{
				serialized = this.ReplacePurchaseWithOrganic(serialized);
				PersistentStorage.SaveString(AppsFlyerDataHelper.STRING_CONVERSION_DATA_KEY, serialized);
			}
			Dictionary<string, object> dictionary = JsonReader.Deserialize(serialized) as Dictionary<string, object>;
			// The flag is set on the local dictionary, which is used here only to log af_status.
			dictionary[AppsFlyerDataHelper.STRING_IS_FIRST_LAUNCH_KEY] = true;
			Debug.LogWarning(string.Format("[Appsflyer] FIRST INSTALL WITH APPSFLYER, AFSTATUS: {0}", dictionary["af_status"]));
		}

		// Token: 0x06012094 RID: 73876 RVA: 0x008ED498 File Offset: 0x008EB898
		private string ReplacePurchaseWithOrganic(string serialized)
		{
			Dictionary<string, object> dictionary = JsonReader.Deserialize(serialized) as Dictionary<string, object>;
			dictionary[AppsFlyerDataHelper.STRING_CONVERSION_DATA_DESERIALIZED_AF_STATUS] = "Organic";
			return JsonWriter.Serialize(dictionary);
		}

		// Token: 0x06012096 RID: 73878 RVA: 0x008ED4D4 File Offset: 0x008EB8D4
		public void onConversionDataFail(string error)
		{
			Debug.LogError("<<<< Appsflyer sent(error): " + error);
		}
	}
}

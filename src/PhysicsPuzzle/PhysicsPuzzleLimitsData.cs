/*
 * Holds a list of named numeric limits for a level, serialized as LimitsData. It loads them from a
 * JSON file in StreamingAssets: on Android through WWW, elsewhere by reading from BASE_PATH on
 * disk.
 */
using UnityEngine;
using System;
using JsonFx.Json;
using System.IO;

namespace PhysicsPuzzle
{
	[Serializable]
	[JsonName("LimitsData")]
	public class PhysicsPuzzleLimitsData
	{
		public string id = string.Empty;

		public LimitData [] limitData = new LimitData[0];
		[Serializable]
		[JsonName("Limit")]
		public class LimitData
		{
			public string limitType;
			public float limitValue;
		}

		public static string BASE_PATH = UnityEngine.Application.dataPath + "/StreamingAssets/LimitsData/";
		static string FILE_EXT = ".json";

		/// <summary>
		/// Reads the file from StreamingAssets/LimitsData (from the package on Android). The name is given
		/// without extension.
		/// </summary>
		public static PhysicsPuzzleLimitsData LoadData(String limitsFileName)
		{
			string json;
			if (Application.platform == RuntimePlatform.Android)
			{
				// On Android, streaming assets sit inside the package, so they are fetched by URL
				// instead of through a file stream.
				WWW www = new WWW(Application.streamingAssetsPath + "/LimitsData/" + limitsFileName + FILE_EXT);
				// Spins on the calling thread until the request completes, so LoadData is
				// synchronous on both paths.
				while (!www.isDone) { }
				json = www.text;
				www.Dispose();
			}
			else
			{
				StreamReader reader =  new StreamReader(BASE_PATH  + limitsFileName  + FILE_EXT);
				json = reader.ReadToEnd();
				reader.Close ();
			}
			JsonReaderSettings reader_settings = new JsonFx.Json.JsonReaderSettings();
			reader_settings.TypeHintName = "__Type";
			JsonReader jsonReader = new JsonReader(json);
			PhysicsPuzzleLimitsData data = jsonReader.Deserialize<PhysicsPuzzleLimitsData>();
			return data;
		}


	}
}

// Stand-in for the Facebook SDK's MiniJSON: objects become Dictionary<string, object>, arrays List<object>,
// whole numbers long, other numbers double; text that is not JSON gives null. Built on Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try { return Plain(JsonConvert.DeserializeObject<JToken>(json, settings)); }
			catch (JsonException) { return null; }
		}

		static object Plain(JToken t)
		{
			if (t is JObject o) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
			if (t is JArray a) return a.Select(Plain).ToList();
			return ((JValue)t)?.Value;
		}

		public static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
	}
}

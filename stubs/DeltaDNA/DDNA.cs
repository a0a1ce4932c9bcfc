// Stand-in for the deltaDNA Unity SDK: events are kept in memory (DDNA.Instance.RecordedEvents); engagements are
// answered from a local file instead of the Engage service.
// Engagement file: Application.streamingAssetsPath + "/DeltaDNA/Engagements.json", one JSON object keyed by decision
// point name; each value is the Engage reply for that point: { "parameters": { ... }, "image": { ... } }, "image"
// optional (its format is described in ImageMessage.cs). Example:
//   { "GameStarted": { "parameters": { "responseType": "ShopOffer", "productId": "hard.currency.15" } } }
// A missing file or decision point answers { "parameters": {} }; a file that is not such JSON answers through onError.
// A reply may name weekly dates, { "weekly": { "someEndDate": "Monday" } }: as a campaign run anew each week, each named
// parameter gets the date ("dd-MM-yyyy") of the next such day after today.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DeltaDNA
{
	public static class Logger
	{
		public enum Level { DEBUG, WARN }
	}

	public class Params
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		/// <summary>Nested Params (e.g. a Product) are stored as their dictionaries.</summary>
		public Params AddParam(string key, object value)
		{
			values[key] = value is Params p ? p.AsDictionary() : value;
			return this;
		}

		public Dictionary<string, object> AsDictionary() { return new Dictionary<string, object>(values); }
	}

	public class GameEvent
	{
		public string Name { get; private set; }
		public Params Parameters { get; private set; } = new Params();
		public GameEvent(string name) { Name = name; }
		public GameEvent AddParam(string key, object value) { Parameters.AddParam(key, value); return this; }
	}

	public class Product : Params
	{
		readonly List<object> virtualCurrencies = new List<object>();

		public Product SetRealCurrency(string type, int amount)
		{
			AddParam("realCurrency", new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } });
			return this;
		}

		public Product AddVirtualCurrency(string name, string type, int amount)
		{
			virtualCurrencies.Add(new Dictionary<string, object> { { "virtualCurrency", new Dictionary<string, object> {
				{ "virtualCurrencyName", name }, { "virtualCurrencyType", type }, { "virtualCurrencyAmount", amount } } } });
			AddParam("virtualCurrencies", virtualCurrencies.ToList());
			return this;
		}
	}

	public class Engagement
	{
		public string DecisionPoint { get; private set; }
		public Params Parameters { get; private set; } = new Params();
		public int StatusCode { get; internal set; }
		public Dictionary<string, object> JSON { get; internal set; }
		public string Error { get; internal set; }

		public Engagement(string decisionPoint)
		{
			if (string.IsNullOrEmpty(decisionPoint)) throw new ArgumentException("decisionPoint cannot be null or empty");
			DecisionPoint = decisionPoint;
		}

		public Engagement AddParam(string key, object value) { Parameters.AddParam(key, value); return this; }
	}

	public class DDNA
	{
		public static DDNA Instance { get; } = new DDNA();

		Logger.Level logLevel = Logger.Level.WARN;

		public bool HasStarted { get; private set; }
		public string ClientVersion { get; set; }
		public readonly List<GameEvent> RecordedEvents = new List<GameEvent>();
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

		/// <summary>Like the SDK: "yyyy-MM-dd HH:mm:ss.fff" in UTC.</summary>
		public static string GetCurrentTimestamp() { return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); }

		public void SetLoggingLevel(Logger.Level level) { logLevel = level; }

		public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
		{
			HasStarted = true;
		}

		void CheckStarted()
		{
			if (!HasStarted) throw new Exception("You must first start the SDK via the StartSDK method");
		}

		public void RecordEvent(GameEvent gameEvent)
		{
			CheckStarted();
			RecordedEvents.Add(gameEvent);
			if (logLevel == Logger.Level.DEBUG) Debug.Log("[DDSDK] Recorded event " + gameEvent.Name + " " + JsonConvert.SerializeObject(gameEvent.Parameters.AsDictionary()));
		}

		public void RecordEvent(string eventName) { RecordEvent(new GameEvent(eventName)); }

		public void RecordEvent(string eventName, Dictionary<string, object> eventParams)
		{
			var e = new GameEvent(eventName);
			if (eventParams != null) foreach (var p in eventParams) e.AddParam(p.Key, p.Value);
			RecordEvent(e);
		}

		public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
		{
			CheckStarted();
			JObject reply;
			try
			{
				var path = Application.streamingAssetsPath + "/DeltaDNA/Engagements.json";
				var all = File.Exists(path) ? JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), settings) ?? new JObject() : new JObject();
				reply = all[engagement.DecisionPoint] as JObject ?? new JObject { ["parameters"] = new JObject() };
				if (reply["weekly"] is JObject weekly && reply.Remove("weekly"))
					foreach (var day in weekly.Properties())
					{
						int ahead = ((int)Enum.Parse<DayOfWeek>((string)day.Value) - (int)DateTime.Today.DayOfWeek + 6) % 7 + 1;
						reply["parameters"][day.Name] = DateTime.Today.AddDays(ahead).ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
					}
			}
			catch (Exception e) when (e is JsonException || e is IOException || e is ArgumentException)
			{
				onError(e);
				return;
			}
			engagement.StatusCode = 200;
			engagement.JSON = (Dictionary<string, object>)Plain(reply);
			onCompleted(engagement);
		}

		/// <summary>JSON as the SDK's MiniJSON gives it: Dictionary/List, whole numbers long, others double.</summary>
		static object Plain(JToken t)
		{
			if (t is JObject o) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
			if (t is JArray a) return a.Select(Plain).ToList();
			return ((JValue)t).Value;
		}
	}
}

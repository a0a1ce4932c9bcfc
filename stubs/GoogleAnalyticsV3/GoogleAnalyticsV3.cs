// Stand-in for Google Analytics for Unity (v3): the component records the hits it is sent; nothing leaves the device.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	/// <summary>Every hit the game sent, e.g. "event UserAction/CompletedTutorial".</summary>
	public static readonly List<string> Calls = new List<string>();
	public string bundleVersion;

	public void LogEvent(EventHitBuilder builder)
	{
		Calls.Add("event " + builder.GetEventCategory() + "/" + builder.GetEventAction() + "/" + builder.GetEventLabel() + "/" + builder.GetEventValue());
	}
	public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
	{
		Calls.Add(string.Format(CultureInfo.InvariantCulture, "item {0} {1} {2} {3} {4} x{5} {6}", transID, name, sku, category, price, quantity, currencyCode));
	}
	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
	{
		Calls.Add(string.Format(CultureInfo.InvariantCulture, "transaction {0} {1} {2} tax {3} shipping {4} {5}", transID, affiliation, revenue, tax, shipping, currencyCode));
	}
}

public class EventHitBuilder
{
	string category = "", action = "", label = "";
	long value;
	public string GetEventCategory() { return category; }
	public string GetEventAction() { return action; }
	public string GetEventLabel() { return label; }
	public long GetEventValue() { return value; }
	public EventHitBuilder SetEventCategory(string eventCategory) { category = eventCategory; return this; }
	public EventHitBuilder SetEventAction(string eventAction) { action = eventAction; return this; }
	public EventHitBuilder SetEventLabel(string eventLabel) { label = eventLabel; return this; }
	public EventHitBuilder SetEventValue(long eventValue) { value = eventValue; return this; }
}

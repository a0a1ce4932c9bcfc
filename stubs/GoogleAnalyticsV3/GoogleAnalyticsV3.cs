// Stand-in for Google Analytics for Unity (v3): the component is sent hits; nothing leaves the device.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public string bundleVersion;

	public void LogEvent(EventHitBuilder builder) { }
	public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode) { }
	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode) { }
}

public class EventHitBuilder
{
	public EventHitBuilder SetEventCategory(string eventCategory) { return this; }
	public EventHitBuilder SetEventAction(string eventAction) { return this; }
	public EventHitBuilder SetEventLabel(string eventLabel) { return this; }
	public EventHitBuilder SetEventValue(long eventValue) { return this; }
}

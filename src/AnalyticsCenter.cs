/*
 * Forwards the game's analytics calls to one IAnalyticsBridge fetched from NorneRel.Services,
 * through a shared instance created on first use. The constructor decides once whether analytics
 * are on. When AppDetection reports the disable parameter, no bridge is fetched, and every logging
 * and session method below then does nothing because each checks the bridge for null first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneRel.Analytics;

public class AnalyticsCenter 
{
	private NorneRel.Analytics.IAnalyticsBridge analyticsBridge;
	private static AnalyticsCenter _instance = null;

	private List<IAnalyticsBridge> bridges;
	private bool enabled = true;

	private AnalyticsCenter()
	{
		bridges = new List<IAnalyticsBridge>();

		const string PARAM_DISABLE_ANALYTICS="ppl.unity.disableanalytics";
		// Analytics are off whenever AppDetection reports the disable parameter. Enabled is set
		// only here, so the choice holds for the instance's whole lifetime.
		enabled = !AppDetection.GetInstance().HasApplication(PARAM_DISABLE_ANALYTICS);

		Debug.Log("AnalyticsCenter enabled:" + enabled);

		if (enabled) {
			analyticsBridge = NorneRel.Services.GetService<NorneRel.Analytics.IAnalyticsBridge>();
		} else {
			analyticsBridge = null;
		}
	}

	public bool isEnabled {
		get {
			return enabled;
		}
	}

	#region bridge management
	/// <summary>
	/// Both methods are marked with error set to true, so any call to them fails to compile.
	/// </summary>
	[Obsolete("Not used anymore.", true)]
	public void initServices(int noOfServices)
	{
	}

	[Obsolete("Obsolete, set new Analytics via NorneRel.Services.GetService<IAnalyticsManager>() and use IAnalyticsBridge in Services.Analaytics namespace", true)]
	public void addServiceBridge(IAnalyticsBridge bridge)
	{
	}
	#endregion

	#region Analytic events
	
	public void logEvent(string eventName,bool isTimed)
	{
		if (analyticsBridge != null) {
			analyticsBridge.LogEvent(eventName, isTimed);
		}
	}
	
	public void logEventWithParameters(string eventName,Dictionary<string,string> parameters,bool isTimed = false, bool isDynamic = false)
	{
		if (analyticsBridge != null) {
			analyticsBridge.LogEventWithParameters(eventName, parameters, isTimed, isDynamic);
		}
	}
	
	public void endTimedEvent(string eventName)
	{
		if (analyticsBridge != null) {
			analyticsBridge.EndTimedEvent(eventName);
		}
	}
	
	public void endTimedEvent(string eventName,Dictionary<string,string> parameters)
	{
		if (analyticsBridge != null) {
			analyticsBridge.EndTimedEvent(eventName, parameters);
		}
	}
	
	public void startSession()
	{
		if (analyticsBridge != null) {
			analyticsBridge.StartSession();
		}
	}
	
	public void endSession()
	{
		if (analyticsBridge != null) {
			analyticsBridge.EndSession();
		}
	}

	#endregion	
	/// <summary>
	/// The first call builds the instance, which runs the detection check and the service lookup in
	/// the constructor. Later calls return that same object.
	/// </summary>
	public static AnalyticsCenter getInstance()
	{
		if (_instance == null)
		{
			_instance = new AnalyticsCenter();
		}
		
		return _instance;
	}	
}

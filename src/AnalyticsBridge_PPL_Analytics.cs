/*
 * Implements IAnalyticsBridge with methods that do no work: the constructor ignores its arguments,
 * and the session and logging calls have empty bodies. Both endTimedEvent overloads only write a
 * warning, and only when Debug.isDebugBuild is true, so release builds produce no output.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsBridge_PPL_Analytics : IAnalyticsBridge
{
    private IBackendHandler backendHandler;

    public AnalyticsBridge_PPL_Analytics(string applicationID, string applicationEnvironment, string applicationVersion, bool debugMode = false)
    {
    }

    public void startSession()
    {
    }

    public void endSession()
    {
    }

    public void logEvent(string eventName, bool isTimed)
    {
    }

    public void logEventWithParameters(string eventName, Dictionary<string, string> customParameters, bool isTimed, bool isDynamic = false)
    {
    }

    public void endTimedEvent(string eventName)
    {
        if (Debug.isDebugBuild) Debug.LogWarning("'endTimedEvent' not implemented for Ixrarex Analytics");
    }

    public void endTimedEvent(string eventName, Dictionary<string, string> parameters)
    {
        if (Debug.isDebugBuild) Debug.LogWarning("'endTimedEvent' not implemented for Ixrarex Analytics");
    }
}

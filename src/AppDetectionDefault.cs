/*
 * Fallback detector that reports every bundle identifier as not installed.
 */
using UnityEngine;

public class AppDetectionDefault : IAppDetection
{
    public AppDetectionDefault ()
    {

    }

    public bool IsInstalled (string bundleIdentifier)
    {
        return false;
    }
}

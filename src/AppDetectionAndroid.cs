/*
 * Answers whether an app is installed on Android by calling the static isInstalled method of a
 * Java helper class.
 */
using UnityEngine;

public class AppDetectionAndroid : IAppDetection
{
    public AppDetectionAndroid ()
    {

    }

    public bool IsInstalled (string bundleIdentifier)
    {
		using(AndroidJavaClass appDetection = new AndroidJavaClass("obravo.util.appdetection.AppDetection")){
            return appDetection.CallStatic<bool>("isInstalled", bundleIdentifier);
        }
    }
}

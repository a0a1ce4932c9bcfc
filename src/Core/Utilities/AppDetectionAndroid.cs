/*
 * Asks a Java helper class, through Unity's Android bridge, whether the app with the given bundle
 * id is installed.
 */
using UnityEngine;

namespace Core.Utilities
{
    public class AppDetectionAndroid : IAppDetection
    {
        public AppDetectionAndroid()
        {
        }

        public bool IsInstalled(string bundleIdentifier)
        {
            // The class handle is disposed after each call, so every query looks the class up
            // again.
            using (var appDetection = new AndroidJavaClass("obravo.util.appdetection.AppDetection"))
            {
                return appDetection.CallStatic<bool>("isInstalled", bundleIdentifier);
            }
        }
    }
}

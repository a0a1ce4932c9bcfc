/*
 * Lazily creates one shared instance that answers whether an app is installed by delegating to the
 * Android detector on every platform.
 */
using UnityEngine;

namespace Core.Utilities
{
    public class AppDetection
    {
        /// <summary>
        /// Created on the first GetInstance call and reused afterwards.
        /// </summary>
        private static AppDetection instance;

        private IAppDetection appDetection;

        private AppDetection()
        {
            appDetection = new AppDetectionAndroid();
        }

        public static AppDetection GetInstance()
        {
            if (instance == null)
            {
                instance = new AppDetection();
            }
            return instance;
        }

        public bool HasApplication(string bundleId)
        {
            return appDetection.IsInstalled(bundleId);
        }
    }
}

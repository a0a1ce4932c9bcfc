/*
 * Detector that answers false for every bundle id without querying the platform.
 */
namespace Core.Utilities
{
    public class AppDetectionDefault : IAppDetection
    {
        public AppDetectionDefault()
        {
        }

        public bool IsInstalled(string bundleIdentifier)
        {
            return false;
        }
    }
}

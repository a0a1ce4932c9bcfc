/*
 * Collects analytics bridges, added one at a time.
 */
namespace NorneRel.Analytics
{
    public interface IAnalyticsManager
    {
        void AddAnalyticsBridge(IAnalyticsBridge analyticsBridge);
    }
}

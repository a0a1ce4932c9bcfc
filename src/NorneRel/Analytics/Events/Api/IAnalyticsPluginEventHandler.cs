/*
 * Lets callers attach and detach an analytics plugin by passing its instance.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsPluginEventHandler
    {
        void RegisterPlugin(IAnalyticsPlugin analyticsPlugin);
        void UnregisterPlugin(IAnalyticsPlugin analyticsPlugin);
    }
}

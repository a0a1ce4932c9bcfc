/*
 * Ad events come as a start and complete pair keyed by networkId, and push acceptance is one event
 * whose text is optional.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsMarketingEvents
    {
        void StartMarketingAdEvent(string networkId, string adType, string publisherId = null);

        void CompleteMarketingAdEvent(string networkId);

        void SendMarketingPushNotificationAcceptedEvent(string pushId, string pushText = null);
    }
}

/*
 * Special offers in two families, virtual item and in-app purchase, each reported as presented,
 * accepted and declined events keyed by offerId.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsVirtualEconomyEvents
    {
        void SendVirtualItemSpecialOfferPresentedEvent(string offerId, string screenId, string levelId = null);

        void SendVirtualItemSpecialOfferAcceptedEvent(string offerId, string screenId, string levelId = null);

        void SendVirtualItemSpecialOfferDeclinedEvent(string offerId, string screenId, string levelId = null);

        void SendIapSpecialOfferPresentedEvent(string offerId, string screenId, string levelId = null);

        /// <summary>
        /// IAP accept and decline take no screen or level, only an optional seconds-remaining count
        /// that defaults to -1.
        /// </summary>
        void SendIapSpecialOfferAcceptedEvent(string offerId, int timeRemainingInSeconds = -1);

        void SendIapSpecialOfferDeclinedEvent(string offerId, int timeRemainingInSeconds = -1);
    }
}

/*
 * Screen and popup views are reported as start and finish pairs keyed by id, while item clicks are
 * single events.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsInteractionEvent
    {
        void StartScreenViewEvent(string screenId);
        /// <summary>
        /// getstureCount defaults to -1 when the caller passes no count.
        /// </summary>
        void FinishScreenViewEvent(string screenId, int getstureCount = -1);

        void SendItemClickedEvent(string itemId, string screenId);

        void StartPopupViewEvent(string popupId, string screenId);
        void FinishPopupViewEvent(string popupId, string screenId);
    }
}

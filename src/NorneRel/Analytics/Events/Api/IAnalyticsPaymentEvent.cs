/*
 * Reports an in-app purchase, with all its details carried in one PurchaseEventData.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsPaymentEvent
    {
        void IapEvent(PurchaseEventData purchaseEventData);
    }
}

/*
 * An analytics backend that takes a user id, custom events and user data updates.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsPlugin
    {
        void SetId(string userId);

        void SendCustomEvent(CustomEventData eventData);
    
        void UpdateUserData(UserData userData);
    }
}

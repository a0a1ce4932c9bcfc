/*
 * Reports social actions: login and logout, shares, invites, sent, accepted and declined messages,
 * and rate-app prompts with their outcome. SetSocialInfo supplies the network's name and id as an
 * IAnalyticsSocialIdentifierData.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsSocialEvents
    {
        void SetSocialInfo(IAnalyticsSocialIdentifierData socialNetworkInfo);

        //These all pass in screen ID unless the event has more info to send.

        void SendSocialLoginEvent(string screenId);

        void SendSocialLogoutEvent(string screenId);

        void SendSocialShareEvent(string screenId, string storyId);

        /// <summary>
        /// levelId is optional and defaults to null here and in the message-sent event.
        /// </summary>
        void SendSocialInviteSentEvent(string screenId, int friendInviteSentCount, string levelId = null);

        void SendSocialMessageSentEvent(string screenId, string messageId, int messageSentCount, string messageType, string levelId = null);

        /// <summary>
        /// Accepted and declined messages carry a messageId and type but no count, unlike sent
        /// messages.
        /// </summary>
        void SendSocialMessageAcceptedEvent(string screenId, string messageId, string messageType);

        void SendSocialMessageDeclinedEvent(string screenId, string messageId, string messageType);

        /// <summary>
        /// Only the presented rate-app event takes a levelId; the accepted and declined events take
        /// just the screen.
        /// </summary>
        void SendSocialRateAppPresentedEvent(string screenId, string levelId);

        void SendSocialRateAppAcceptedEvent(string screenId);

        void SendSocialRateAppDeclinedEvent(string screenId);
    }
}

/*
 * Receives game milestones: app activation, levels, purchases, credit spending, achievements,
 * screen and content views, tutorial completion and retry counts.
 */
using UnityEngine;

namespace NorneRel.AdEvents
{
    public interface IAdEventsTracker
    {
        void ActivateApp();

        void AchievedLevel(string level);

        void Purchase(string purchaseToken, string productId, double price);

        void SpentCredits(float value, string contentType, string contentId = null);

        void UnlockAchievement(string description);

        void ViewedScreen(string screenName);

        /// <summary>
        /// contentId and price are optional; price is a nullable float, so null means no price
        /// given, which differs from zero.
        /// </summary>
        void ViewedContent(string contentType, string contentId = null, float? price = null);

        void CompletedTutorial();

        void LastLevelRetryCount(int count);
    }
}

/*
 * Tutorial start, completion and skip events, keyed by tutorialId.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsTutorialEvent
    {
        void StartTutorialEvent(string tutorialId);
        /// <summary>
        /// gestureCount defaults to -1 here and in SkipTutorialEvent.
        /// </summary>
        void CompleteTutorialEvent(string tutorialId, int gestureCount = -1);
        void SkipTutorialEvent(string tutorialId, int gestureCount = -1);
    }
}

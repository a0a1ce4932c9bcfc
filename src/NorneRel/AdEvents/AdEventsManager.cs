/*
 * Sends each ad event to every registered tracker, so one call reaches several analytics or ad
 * trackers. Trackers are added with AddTracker and called in the order they were added, and with
 * none added each event does nothing.
 */
using System.Collections.Generic;

/// <summary>
/// Aggregates the AdEvents trackers so we can send the same event to different trackers.
/// </summary>
namespace NorneRel.AdEvents
{ 
	public class AdEventsManager : IAdEventsManager, IAdEventsTracker 
	{
		private List<IAdEventsTracker> trackerList;

		public AdEventsManager()
		{
			this.trackerList = new List<IAdEventsTracker>();
		}

		public void AddTracker(IAdEventsTracker tracker)
		{
			// There is no check for duplicates, so a tracker added twice gets every event twice.
			this.trackerList.Add(tracker);
		}

		#region IAdEvents
		public void ActivateApp()
		{
			// Trackers run one after another on the calling thread, so an exception in one stops
			// the trackers after it from getting that event.
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.ActivateApp();	
			}
		}

		public void AchievedLevel(string level)
		{
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.AchievedLevel(level);	
			}
		}

		public void Purchase(string purchaseToken, string productId, double price)
		{
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.Purchase(purchaseToken, productId, price);	
			}
		}

		public void SpentCredits(float value, string contentType, string contentId = null)
		{
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.SpentCredits(value, contentType, contentId);				
			}
		}

		public void UnlockAchievement(string description)
		{
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.UnlockAchievement(description);				
			}
		}

		public void ViewedScreen(string screenName)
		{
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.ViewedScreen(screenName);	
			}
		}

		/// <summary>
		/// The optional contentId and price are passed on unchanged, nulls included, so each
		/// tracker decides how to handle them.
		/// </summary>
		public void ViewedContent(string contentType, string contentId = null, float? price = null)
		{
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.ViewedContent(contentType, contentId, price);
			}
		}

		public void CompletedTutorial()
		{
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.CompletedTutorial();
			}
		}

		public void LastLevelRetryCount(int count)
		{
			foreach (IAdEventsTracker tracker in this.trackerList)
			{
				tracker.LastLevelRetryCount(count);
			}
		}
		#endregion
	}
}

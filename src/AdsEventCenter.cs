using UnityEngine;
using System.Collections.Generic;
using IAdsEventTracker = NorneRel.AdEvents.IAdEventsTracker;

/// <summary>
/// This is a class which can be useful if you want to extend the value 
/// collected with offerwalls and the other sponsorpay ad formats. The 
/// SPReward object contains the following elements:
/// 
/// string triggerName: the name assigned to the virtual coin or virtual 
/// product.
/// 
/// string rewardType: name of the currency
/// int rewardAmount: the amount of credits the user has earned.
/// </summary>
public class AdsRewardData
{
	public string triggerName;
	public string rewardType;
	public int rewardAmount;
}


/// <summary>
/// Centrallized event system for placing ads in game, different type of 
/// ads need different time to show, use this event center to notify
/// all supported type, and show ad should the condition met.
/// </summary>
public class AdsEventCenter : IAdsEventTracker
{
	/// <summary>
	/// If an application with this identifier is present, the center is disabled and never holds
	/// any trackers.
	/// </summary>
	private const string DISABLE_ADS_ID = "ppl.unity.disableanalytics";
	private static AdsEventCenter instance;
	
	private bool enabled = true;
	public bool isEnabled
	{
		get { return enabled; }	
	}
	
	private List<IAdsEventTracker> trackerList = new List<IAdsEventTracker>();
	
	private AdsEventCenter()
	{
		// Checked only once, when the single instance is created. The result holds for the rest of
		// the process.
		enabled = !AppDetection.GetInstance().HasApplication(DISABLE_ADS_ID);
	}
	
	public static AdsEventCenter GetInstance()
	{
		if (instance == null)
			instance = new AdsEventCenter();
		return instance;
	}
	
	public void AddTracker(IAdsEventTracker tracker)
	{
		// When disabled, trackers are dropped silently, so every event goes nowhere and GetTracker
		// finds nothing. There is no duplicate check: a tracker added twice receives every event
		// twice.
		if (enabled)
			trackerList.Add(tracker);
	}
	
	public void ActivateApp()
	{
		// Trackers are called in registration order, and an exception from one stops the rest.
		// Adding a tracker from inside a callback changes the list mid-loop and throws
		// InvalidOperationException.
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.ActivateApp();
		}
	}
	
	public void AchievedLevel(string level)
	{
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.AchievedLevel(level);
		}
	}

	public void Purchase(string purchaseToken, string productId, double price)
	{
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.Purchase(purchaseToken, productId, price);
		}
	}

	public void SpentCredits(float value, string contentType, string contentId = null)
	{
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.SpentCredits(value, contentType, contentId);
		}
	}
	
	public void UnlockAchievement(string description)
	{
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.UnlockAchievement(description);
		}
	}
	
	/// <summary>
	/// Game shows another ad screen , used for interstitial or video.
	/// we should always check whether we can show an ad here. Ideally in 
	/// the middle of level. Showing most unobtrusive way when some state transition
	/// does not work.
	/// </summary>
	/// <param name='screenName'>
	/// Screen name.
	/// </param>
	public void ViewedScreen(string screenName)
	{
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.ViewedScreen(screenName);
		}
	}
	
	/// <summary>
	/// The user views important parts of the app, e.g., level 10.
	/// Targeted at: Facebook, Google Ads, Twitter
	/// </summary>
	/// <param name='contentType'>Content type.</param>
	/// <param name='contentId'>Content identifier.</param>
	/// <param name='price'>Price.</param>
	public void ViewedContent(string contentType, string contentId = null, float? price = null)
	{
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.ViewedContent(contentType, contentId, price);
		}
	}
	
	/// <summary>
	/// Users complete a tutorial in an app
	/// </summary>
	public void CompletedTutorial()
	{
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.CompletedTutorial();	
		}
	}
	
	public void LastLevelRetryCount(int count)
	{
		foreach (IAdsEventTracker tracker in trackerList)
		{
			tracker.LastLevelRetryCount(count);	
		}
	}

	public T GetTracker<T> () where T : IAdsEventTracker 
	{
		foreach (var tracker in this.trackerList) 
		{
			// The first match in registration order wins, including subclasses of T.
			if (tracker is T)
				return (T)tracker;
		}
		// For class types this is null when no tracker matches or the center is disabled.
		return default(T);
	}
	
}

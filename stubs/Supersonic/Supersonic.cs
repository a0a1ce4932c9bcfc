// Stand-in for the Supersonic (ironSource) ads SDK: records what it is asked; no rewarded video is ever available.
using System;
using System.Collections.Generic;

public class Supersonic
{
	/// <summary>Every call the game made, e.g. "showRewardedVideo(zone)".</summary>
	public static readonly List<string> Calls = new List<string>();
	public static Supersonic Agent { get; } = new Supersonic();

	public void start() { Calls.Add("start()"); }
	public void initRewardedVideo(string appKey, string userId) { Calls.Add("initRewardedVideo(" + appKey + ", " + userId + ")"); }
	/// <summary>No video is loaded, so nothing is shown and no event follows.</summary>
	public void showRewardedVideo(string placementName) { Calls.Add("showRewardedVideo(" + placementName + ")"); }
	/// <summary>With no videos every placement has used up its (zero) allowance.</summary>
	public bool isRewardedVideoPlacementCapped(string placementName) { Calls.Add("isRewardedVideoPlacementCapped(" + placementName + ")"); return true; }
	public void onPause() { Calls.Add("onPause()"); }
	public void onResume() { Calls.Add("onResume()"); }
}

public static class SupersonicEvents
{
	public static event Action onRewardedVideoInitSuccessEvent;
	public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onVideoAvailabilityChangedEvent;
	public static event Action onVideoStartEvent;
	public static event Action onVideoEndEvent;
}

public class SupersonicError
{
	readonly string description;
	public SupersonicError(int errorCode, string errorDescription) { description = errorDescription; }
	public string getDescription() { return description; }
}

public class SupersonicPlacement
{
	readonly string placementName, rewardName;
	readonly int rewardAmount;
	public SupersonicPlacement(string pName, string rName, int rAmount) { placementName = pName; rewardName = rName; rewardAmount = rAmount; }
	public string getPlacementName() { return placementName; }
	public string getRewardName() { return rewardName; }
	public int getRewardAmount() { return rewardAmount; }
}

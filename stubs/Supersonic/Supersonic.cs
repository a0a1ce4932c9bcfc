// Stand-in for the Supersonic (ironSource) ads SDK: no rewarded video is ever available.
using System;

public class Supersonic
{
	public static Supersonic Agent { get; } = new Supersonic();

	public void start() { }
	public void initRewardedVideo(string appKey, string userId) { }
	/// <summary>No video is loaded, so nothing is shown and no event follows.</summary>
	public void showRewardedVideo(string placementName) { }
	/// <summary>With no videos every placement has used up its (zero) allowance.</summary>
	public bool isRewardedVideoPlacementCapped(string placementName) { return true; }
	public void onPause() { }
	public void onResume() { }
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
	public string getDescription() { return description; }
}

public class SupersonicPlacement
{
	readonly string placementName, rewardName;
	readonly int rewardAmount;
	public string getPlacementName() { return placementName; }
	public string getRewardName() { return rewardName; }
	public int getRewardAmount() { return rewardAmount; }
}

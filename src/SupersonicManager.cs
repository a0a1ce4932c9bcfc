/*
 * Implements IVideoAdsManager on top of the Supersonic rewarded-video SDK. Start starts the agent,
 * attaches the event handlers and initialises rewarded video with the device identifier.
 * PlayRewardVideo mutes game audio, stores the caller's delegate, starts a 0.5 second timeout and
 * asks the SDK to show the ad. The opened, start, end and rewarded events clear isWaitingForVideo.
 * If none of them arrives in time, the timeout restores audio and reports failure. The rewarded
 * event reports success with placement data, and the closed event restores audio. Handlers are
 * detached on pause and destroy and attached again on resume.
 */
using UnityEngine;

public class SupersonicManager : MonoBehaviour, IVideoAdsManager
{
	/// <summary>
	/// Set only by the availability event, so it reads false until the SDK first reports
	/// availability.
	/// </summary>
	private bool hasAvailableVideo;
	/// <summary>
	/// Holds the pending delegate until the reward event or the timeout invokes it, and is then
	/// cleared so it fires at most once.
	/// </summary>
	private RewardVideoCompleteDelegate videoCallback;

	bool initialMusicSetting;
	bool initialSoundSetting;

	/// <summary>
	/// Set by PlayRewardVideo and cleared by any SDK playback event; the timeout coroutine reads it
	/// to decide whether the ad failed to appear.
	/// </summary>
	bool isWaitingForVideo;

	/// <summary>
	/// Stays true from PlayRewardVideo until the close event or the timeout restores audio. This
	/// keeps a second call from saving the already-muted settings.
	/// </summary>
	bool isAudioMuted;

    // Use this for initialization
    void Start()
    {
        Supersonic.Agent.start();
        SubscribeEvents();
        string userId = SystemInfo.deviceUniqueIdentifier;
        string applicationKey = "";
        applicationKey = "YOUR_SUPERSONIC_APP_KEY";
		Supersonic.Agent.initRewardedVideo(applicationKey, userId);
    }

    private void SubscribeEvents()
    {
        SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
        SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
        SupersonicEvents.onVideoStartEvent += VideoStartEvent;
        SupersonicEvents.onVideoEndEvent += VideoEndEvent;
    }

    private void UnsubscribeEvents()
    {
        SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
        SupersonicEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
        SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
        SupersonicEvents.onVideoStartEvent -= VideoStartEvent;
        SupersonicEvents.onVideoEndEvent -= VideoEndEvent;
    }

	#region IVideoAdsManager interface
	public bool IsRewardVideoAvailable {
		get { return hasAvailableVideo; }
	}

	public void PlayRewardVideo (string zone , RewardVideoCompleteDelegate completeDelegate) {

		// The player's audio settings are saved before muting so the close event can put them
		// back. If a second play starts before the first closes, the earlier saved settings are kept.
		if (!isAudioMuted) {
			initialMusicSetting = GameSetting.inst.musicOn;
			initialSoundSetting = GameSetting.inst.soundOn;
		}
		isAudioMuted = true;

		GameSetting.inst.musicOn = false;
		GameSetting.inst.soundOn = false;

		isWaitingForVideo = true;
		StartCoroutine (CheckVideoTimeout ());

		Supersonic.Agent.showRewardedVideo (zone);
		this.videoCallback = completeDelegate;
	}

	System.Collections.IEnumerator CheckVideoTimeout () {
		Debug.Log("Started CheckVideoTimeout");
		// For example, if the opened event arrives 0.3 seconds after the call, the flag is already
		// false here and no failure is reported.
		yield return new WaitForSeconds(0.5f); 

		Debug.Log("Checking CheckVideoTimeout : " + isWaitingForVideo);
		if (isWaitingForVideo) {
			// The delegate is told of the failure and the player's audio settings are put back.
			GameSetting.inst.musicOn = initialMusicSetting;
			GameSetting.inst.soundOn = initialSoundSetting;
			isAudioMuted = false;
			FailedVideoCallback ();
		}

		// Cleared whatever the outcome, so a later coroutine does not see a stale true.
		isWaitingForVideo = false;
	}

	/// <summary>
	/// Answers at once from the cached availability flag rather than asking the SDK.
	/// </summary>
	public void CheckVideoReward (CheckVideoCompleteDelegate completeDelegate) {
		if (completeDelegate != null) {
			completeDelegate.Invoke (hasAvailableVideo);
		}
	}

	#endregion

	/// <summary>
	/// Returns true unless the SDK reports the named placement as capped.
	/// </summary>
	public bool IsVideoAdTriggerAvailable (string triggerPoint) {
		return !Supersonic.Agent.isRewardedVideoPlacementCapped (triggerPoint);
	}

    #region Events
    private void RewardedVideoInitSuccessEvent()
    {
        Debug.Log("Supersonic.RewardedVideoInitSuccessEvent");
    }

    private void RewardedVideoInitFailEvent(SupersonicError error)
    {
        Debug.LogError("Supersonic.RewardedVideoInitFailEvent >> " + error.getDescription());
    }

    private void RewardedVideoAdOpenedEvent()
    {
        Debug.Log("Supersonic.RewardedVideoAdOpenedEvent");
		isWaitingForVideo = false;
	}

	/// <summary>
	/// Restores audio but does not invoke the delegate. After a close with no reward event, the
	/// delegate stays stored until the next PlayRewardVideo replaces it.
	/// </summary>
	private void RewardedVideoAdClosedEvent () {
		GameSetting.inst.musicOn = initialMusicSetting;
		GameSetting.inst.soundOn = initialSoundSetting;
		isAudioMuted = false;
		isWaitingForVideo = false;

        Debug.Log("Supersonic.RewardedVideoAdClosedEvent");
    }

    private void VideoAvailabilityChangedEvent(bool available)
    {
		hasAvailableVideo = available;
		Debug.Log("Supersonic.VideoAvailabilityChangedEvent >> " + available);
	}

	private void VideoStartEvent()
    {
        Debug.Log("Supersonic.VideoStartEvent");
		isWaitingForVideo = false;
    }

    private void VideoEndEvent()
    {
        Debug.Log("Supersonic.VideoEndEvent");
		isWaitingForVideo = false;
    }

    private void RewardedVideoAdRewardedEvent(SupersonicPlacement placement)
    {
        Debug.Log("Supersonic.RewardedVideoAdRewardedEvent >> " + placement.getRewardName());
		isWaitingForVideo = false;
		if (this.videoCallback != null) {
			AdsRewardData rewardData = new AdsRewardData();
			rewardData.triggerName = placement.getPlacementName();
			rewardData.rewardAmount = placement.getRewardAmount();
			rewardData.rewardType = placement.getRewardName();
			this.videoCallback.Invoke(true, rewardData);
			this.videoCallback = null;
		}

	}
	#endregion
	/// <summary>
	/// Reports failure with an empty AdsRewardData and clears the delegate; only the timeout
	/// coroutine calls it.
	/// </summary>
	private void FailedVideoCallback()
	{
		if (this.videoCallback != null)
		{
			this.videoCallback.Invoke(false,new AdsRewardData());
			this.videoCallback = null;
		}
	}

    #region Generic Events
	void OnApplicationPause(bool isPaused)
	{
		// The Supersonic SDK needs to know when the game is paused
		if (isPaused)
		{
			// While paused, the handlers are detached so SDK events do not reach this object until
			// resume attaches them again.
			UnsubscribeEvents();
			Supersonic.Agent.onPause();
		}
		else
		{
			SubscribeEvents();
			Supersonic.Agent.onResume();
		}
	}

	void OnDestroy()
	{
		// Remove all event handlers to prevent multiple attaches while reloading the scene
		UnsubscribeEvents();
	}
    #endregion
}

/*
 * Contracts for the services the game drives: the social network, the player's level progress,
 * modules started per account, ads and rewarded video, connectivity and installed-app checks, and
 * the DeltaDNA decision points. IModule.Init and IAdvertisingHandler.SetBackendHandler both take
 * an IBackendHandler. IPlayerProgressStore hands out its ILocalStorage, and that is the type
 * MergePlayerProgress and IModule.Init also accept. Both ad interfaces report a showing through
 * AdvertisingHandler.AdShowResult.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The social network as the SDK uses it: sign-in, friends, requests, feed posts, app events and pictures.</summary>
public interface ISocialHelper
{
	void Init(Action callback);
	bool IsSessionValid { get; }
	bool IsInitialised { get; }
	/// <summary>
	/// Login passes a success flag and a string to its callback; extraPermissions defaults to null.
	/// </summary>
	void Login(Action<bool, string> callBack, string[] extraPermissions = null);
	void Logout();
	string SocialUserId { get; }
	string AccessToken { get; }
	void GetFriends(Action<bool, FriendDataList> callback);
	void GetInviatableFriends(Action<bool, InvitableFriendList> callback);
	void LogEvent(string eventName, Dictionary<string, object> parameters = null, float sum = 0);
	/// <summary>
	/// SendItem names its recipients in to, while AskItem takes none; all three request calls
	/// answer with a flag, a string and a string array.
	/// </summary>
	void SendItem(string message, string itemId, string[] to, Action<bool, string, string[]> callback, string title = "");
	void AskItem(string message, string itemId, Action<bool, string, string[]> callback, string title = "");
	void Invite(string message, string[] to, Action<bool, string, string[]> callback, string title);
	void DeleteRequest(string requestId);
	void PostActivityFeed(string actionString, Dictionary<string, string> parameters, Action<bool> callback = null);
	void LoadProfilePicture(string socialId, Transform target);
}

/// <summary>The player's level progress, kept locally and synced with the game server.</summary>
public interface IPlayerProgressStore
{
	event Action PlayerProgressChanged;
	void UnlockLevel(int levelNumber);
	void SetLevelScore(int levelNumber, int score, bool forceUpdate = false);
	void IncreasePlayCount(int levelNumber);
	void UnlockGate(int gateId);
	void AddPermanentBooster(string permanentBoosterName);
	bool AddFriendMapPiece(int gateId, string friendId);
	void BuyMapPieces(int gateId, int mapPieces, bool reportToServer);
	PlayerProgress GetPlayerProgress();
	ILocalStorage GetLocalStorage();
	void Reset();
	/// <summary>
	/// Merges the progress held in the given storage into this store; the completion callback is
	/// optional.
	/// </summary>
	void MergePlayerProgress(ILocalStorage persistentStoreForPreviousPlayer, Action<bool> MergeCompleteDelegate = null);
}

/// <summary>A game module PPLSDK starts with each account's storage and backend (and the guest's storage to merge).</summary>
public interface IModule
{
	void Init(ILocalStorage localStorage, IBackendHandler backendHandler, ILocalStorage previousLocalStorage = null);
}

public interface IAdvertisingService
{
	bool IsInitialized { get; }
	void Init(bool testMode = false);
	void Show(Action<AdvertisingHandler.AdShowResult> onCompleted);
	void Dispose();
}

public interface IAdvertisingHandler
{
	void Initialize();
	void SendAdvertisingToken();
	void SetBackendHandler(IBackendHandler backendHandler);
	void RegisterService(IAdvertisingService adService);
	/// <summary>
	/// Picks the ad service by its Type rather than by an instance, unlike RegisterService.
	/// </summary>
	void InitAdService(Type type, bool testMode = false);
	void Show(Action<AdvertisingHandler.AdShowResult> onCompleted);
}

public delegate void RewardVideoCompleteDelegate(bool hasVideoReward, AdsRewardData rewardData);
public delegate void CheckVideoCompleteDelegate(bool isVideoAvailable);

/// <summary>The rewarded-video network a VideoAdsController finds on its GameObject.</summary>
public interface IVideoAdsManager
{
	bool IsRewardVideoAvailable { get; }
	void PlayRewardVideo(string zone, RewardVideoCompleteDelegate completeDelegate);
	void CheckVideoReward(CheckVideoCompleteDelegate completeDelegate);
	bool IsVideoAdTriggerAvailable(string triggerPoint);
}

public interface IInternetChecker
{
	InternetStatus ConnectivityStatus { get; }
	/// <summary>
	/// CheckInternet returns nothing, so its outcome is read through ConnectivityStatus.
	/// </summary>
	void CheckInternet();
}

public interface IAppDetection
{
	bool IsInstalled(string bundleIdentifier);
}

/// <summary>DeltaDNA decision points; the names are sent as they are.</summary>
public enum DecisionPoint { checkPromotionData, checkShopOffer, checkWeekendEvent, heartPopupExit, levelResultMessage, showWelcomeMessage, storeExit }

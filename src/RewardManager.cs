/*
 * Tracks which rewards the player has redeemed, pays gold for each new redemption and queues each
 * redemption as a JSON transaction for the backend. The constructor reads reward definitions
 * through FileManager, loads the redeemed list and pending queue from local storage, then asks the
 * backend for its redeemed list and merges it in. Init may fold in a previous player's stored data
 * before flushing the queue. RedeemReward checks IsRewardAvailable, updates the redeemed list,
 * saves, and calls SendPendingRewardTrasection, which keeps at most one batch in flight and moves
 * a failed batch back into the pending queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JsonFx.Json;

using UnityEngine;

public class RewardManager {
	/// <summary>
	/// One queued redemption; level is nullable and is set only when a nonzero level id is given.
	/// </summary>
	class rewardTransaction {
		public string eventId;
		public int? level;
		public System.DateTime redeemedAt;
	}

	class rewardResultList {
		public rewardResult[] rewards;
	}

	/// <summary>
	/// One entry of the backend's redeemed-rewards response, where level 0 means no level.
	/// </summary>
	class rewardResult {
		public string eventId = string.Empty;
		public int level = 0;
		public System.DateTime redeemedAt = DateTime.Now;
	}

	ILocalStorage localStorageHandler;
	IBackendHandler backendHandler;
	Action<bool> initCallback;

	RedeemedRewardList redeemedRewardList;
	RewardDetailList rewardDetailList;
	GoldStore goldStore;

	/// <summary>
	/// Batch currently posted to the backend; while it is non-null no further send starts.
	/// </summary>
	RewardTransactionList sendingRewardTransactionList;
	/// <summary>
	/// Serialized transactions waiting to be sent; loadLocally replaces this initial instance with
	/// the stored one.
	/// </summary>
	RewardTransactionList pendingRewardTransactionList = new RewardTransactionList();

	public RewardManager(ILocalStorage localStorage, IBackendHandler backendHandler, GoldStore goldStore) {
		localStorageHandler = localStorage;
		this.backendHandler = backendHandler;
		this.goldStore = goldStore;

		rewardDetailList = FileManager.LoadJson<RewardDetailList>("RewardDetailList");
		if(rewardDetailList == null) {
			rewardDetailList = new RewardDetailList();
		}

		loadLocally();

		loadRedeemedRewardList();
	}

	/// <summary>
	/// The callback is stored and later run at most once by invokeInitCallback, when a flush finds
	/// nothing to send, succeeds or fails.
	/// </summary>
	public void Init(Action<bool> initCallback, ILocalStorage previousLocalStorage = null) {

		this.initCallback = initCallback;
		
		if(previousLocalStorage != null) {
			mergeOldRewardTransaction(previousLocalStorage);
		}
		
		SendPendingRewardTrasection();
	}

	/// <summary>
	/// Unknown reward ids are never available, and a reward that was never redeemed is always
	/// available whatever its type or level.
	/// </summary>
	public bool IsRewardAvailable(string rewardId, int levelId = 0) {

		BaseRewardDetail rewardDetail = rewardDetailList.ContentList.FirstOrDefault( m => m.RewardId == rewardId);

		if(rewardDetail == null) {
			return false;
		}

		RedeemedReward redeemedReward = redeemedRewardList.FirstOrDefault( r => r.RewardId == rewardId);

		if(redeemedReward == null) {
			return true;
		}

		if(rewardDetail is AllLevelRewardDetail) {

			var rewardDetailAllLevel = rewardDetail as AllLevelRewardDetail;

			// Once redeemed, an all-level reward needs a real level id; 0 is refused.
			if(levelId == 0) {
				return false;
			}

			// A gate-node reward is only paid on gate levels.
			if(rewardDetailAllLevel.IsGateNode && UserProgress.IsGateLevel(levelId) == false) {
				return false;
			}

			// A reward that is not for gate nodes is refused on gate levels.
			if(!rewardDetailAllLevel.IsGateNode && UserProgress.IsGateLevel(levelId)) {
				return false;
			}

			// Each level pays an all-level reward once: after redeeming on level 5, another call
			// with 5 is refused while 6 can still pass.
			if(redeemedReward.LevelIdList.Contains(levelId)) {
				return false;
			}

			return true;
		}
		else if(rewardDetail is ReuseRewardDetail) {

			var rewardDetailReuse = rewardDetail as ReuseRewardDetail;

			// The cooldown must have fully passed: last redeemed at 10:00 with a 24 hour cooldown,
			// it becomes available just after 10:00 the next day.
			if(redeemedReward.LastRedeemedTime.AddHours(rewardDetailReuse.CoolDownInHours) < DateTime.Now) {
				return true;
			}

			return false;

		}

		// Any other detail type is refused once it has been redeemed.
		return false;
	}

	public int RedeemReward(string rewardId, int levelId = 0) {
		
		if(IsRewardAvailable(rewardId, levelId) == false) {
			return 0;
		}

		// First cannot throw here, because IsRewardAvailable has just found this id.
		BaseRewardDetail rewardDetail = rewardDetailList.ContentList.First( m => m.RewardId == rewardId);

		RedeemedReward redeemedReward = redeemedRewardList.FirstOrDefault( r => r.RewardId == rewardId);
		
		if(redeemedReward == null) {
			redeemedReward = new RedeemedReward() {
				RewardId = rewardId,
				LastRedeemedTime = DateTime.Now
			};

			if(levelId != 0) {
				redeemedReward.LevelIdList = new List<int>() { levelId };
			}

			redeemedRewardList.Add(redeemedReward);
		}
		else {
			redeemedReward.LastRedeemedTime = DateTime.Now;
			if(levelId != 0) {
				redeemedReward.LevelIdList.Add(levelId);	
			}
		}

		// Gold is granted before the transaction is queued and saved.
		goldStore.GiveGold(rewardDetail.GoldAmount);

		// The transaction and the redeemed list are saved before sending, so the redemption is
		// kept even if the request fails.
		createRewardTransaction(redeemedReward.RewardId, levelId, DateTime.Now);
		saveLocally();

		SendPendingRewardTrasection();

		return rewardDetail.GoldAmount;
	}

	public void SendPendingRewardTrasection() {

		if(backendHandler == null) {
			invokeInitCallback(true);
			return;
		}

		// sending work or pending work is empty do nothing
		if(sendingRewardTransactionList != null || pendingRewardTransactionList.Count == 0) {
			invokeInitCallback(true);
			return;
		}

		string userItemId = backendHandler.GetUserItemID();

		if(string.IsNullOrEmpty(userItemId)) {
			Debug.LogWarning(string.Format("SendPendingRewardTrasection | UserItemId is null or empty for AccountID {0}", userItemId));
			return;
		}

		// The whole queue moves into the sending slot; redemptions made while the request runs go
		// into a fresh pending list.
		sendingRewardTransactionList = pendingRewardTransactionList;
		pendingRewardTransactionList = new RewardTransactionList();

		string url = string.Format(BackendURL.RedeemRewards, userItemId);

		backendHandler.MakeBackendRequest(
			url,
			new BackendCallback(sendingCallback),
			sendingRewardTransactionList,
			IWWW2_HttpMethod.POST
		);
	}

	void sendingCallback(BackendResult result) {

		// On success the saved queue is only written again when nothing new arrived; otherwise the
		// follow-up send handles it.
		if(result.Success) {
			sendingRewardTransactionList = null;

			// only other transaction are come during sending it will sending again
			if(pendingRewardTransactionList.Count > 0) {
				SendPendingRewardTrasection();
			}
			else {
				invokeInitCallback(true);
				saveLocally();
			}

		}
		else {
			// The failed batch is appended behind anything queued meanwhile, so it is retried on
			// the next flush.
			pendingRewardTransactionList.AddRange(sendingRewardTransactionList);
			sendingRewardTransactionList = null;
			invokeInitCallback(false);

			saveLocally();
		}
	}

	/// <summary>
	/// Clearing the field after the call means later flushes never run it again.
	/// </summary>
	void invokeInitCallback(bool result) {
		if(initCallback != null) {
			initCallback(result);
		}

		initCallback = null;
	}

	void createRewardTransaction(string rewardId, int levelId, DateTime redeemedAt) {

		rewardTransaction trans = new rewardTransaction() {
			eventId = rewardId,
			redeemedAt = redeemedAt
		};

		if(levelId != 0) {
			trans.level = levelId;
		}

		// Each entry is kept as a finished JSON string, which RewardTransactionList.ToJson joins
		// unchanged into the request body.
		string json = JsonWriter.Serialize(trans);

		pendingRewardTransactionList.Add(json);

	}

	void loadRedeemedRewardList() {
		
		if(backendHandler == null) {
			return;
		}

		string userItemId = backendHandler.GetUserItemID();
		
		if(string.IsNullOrEmpty(userItemId)) {
			Debug.LogWarning(string.Format("loadRedeemedRewardList | UserItemId is null or empty for AccountID {0}", userItemId));
			return;
		}

		string url = string.Format(BackendURL.Rewards, userItemId);

		// The response arrives asynchronously; on failure nothing changes and the local list is
		// kept.
		backendHandler.MakeBackendRequest(url, new BackendCallback(result => {
			
			if(result.Success) {

				rewardResultList rewards = JsonReader.Deserialize<rewardResultList>(result.Body);

				mergeredeemedRewardList(redeemedRewardList, rewards);

				saveLocally();
			}
		}));
	}

	/// <summary>
	/// For a matching reward the remote redeem time replaces the local one, and level ids are
	/// merged as a set, skipping 0 and any id already present.
	/// </summary>
	void mergeredeemedRewardList(RedeemedRewardList localRedeemedRewardList, rewardResultList remoteRedeemedRewardList) {

		foreach(var remoteReward in remoteRedeemedRewardList.rewards) {
		
			RedeemedReward localReward = localRedeemedRewardList.Find(r => r.RewardId == remoteReward.eventId);

			if(localReward != null) {

				localReward.LastRedeemedTime = remoteReward.redeemedAt;

				if(remoteReward.level != 0 && localReward.LevelIdList.Contains(remoteReward.level) == false) {
					localReward.LevelIdList.Add(remoteReward.level);
				}

			}
			else {

				RedeemedReward newRedeemedReward = new RedeemedReward() {
					RewardId = remoteReward.eventId,
					LastRedeemedTime = remoteReward.redeemedAt
				};

				if(remoteReward.level != 0) {
					newRedeemedReward.LevelIdList.Add(remoteReward.level);
				}

				localRedeemedRewardList.Add(newRedeemedReward);
			}


		}
	}

	void loadLocally() {
		redeemedRewardList = localStorageHandler.LoadUserData<RedeemedRewardList>();
		pendingRewardTransactionList = localStorageHandler.LoadUserData<RewardTransactionList>();
	}

	void saveLocally() {

		localStorageHandler.SaveUserData(redeemedRewardList);
		localStorageHandler.SaveUserData(pendingRewardTransactionList);
	}

	/// <summary>
	/// Moves a previous player's queued transactions and redeemed list into this player's data,
	/// then resets and saves the old store so the same entries are not merged again.
	/// </summary>
	void mergeOldRewardTransaction(ILocalStorage persistentStoreForPreviousPlayer) {

		RewardTransactionList oldRewardTransaction = persistentStoreForPreviousPlayer.LoadUserData<RewardTransactionList>();

		if(oldRewardTransaction != null) {
			pendingRewardTransactionList.MergeWith(oldRewardTransaction);
			oldRewardTransaction.GenerateDefaultData();
			persistentStoreForPreviousPlayer.SaveUserData(oldRewardTransaction);
		}

		RedeemedRewardList oldRedeemedRewardList = persistentStoreForPreviousPlayer.LoadUserData<RedeemedRewardList>();

		if(oldRedeemedRewardList != null) {
			redeemedRewardList.MergeWith(oldRedeemedRewardList);
			oldRedeemedRewardList.GenerateDefaultData();
			persistentStoreForPreviousPlayer.SaveUserData(oldRedeemedRewardList);
		}

		saveLocally();
	}
}

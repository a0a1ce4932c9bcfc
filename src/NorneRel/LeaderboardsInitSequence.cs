/*
 * Prepares the leaderboards manager for the signed-in account. Args[0] is expected to be the
 * friend store and Args[1] the unauthorized-request callback. The manager is first marked
 * uninitialized. The online path then builds its own backend handler, and the offline path has
 * none. When the player is online with a social login and the friend list is empty, a coroutine
 * polls the friend store every frame before continuing. Each path hands off to
 * HandleOnLeaderboardsInitialize, either directly or as the callback given to the manager.
 */
using System;
using System.Collections;
using UnityEngine;
using NorneRel.Social;
using NorneRel.Account;
using NorneRel.Data;
using NorneRel.Utilities;
using NorneRel.Utilities.Mono;

namespace NorneRel {
	public class LeaderboardsInitSequence : SequenceHandler {

		private IServiceRegistry serviceRegistry;
		private string leaderboardsURL;
		private string passportURL;
		private Action handleOnUnauthorizedRequestEvent;

		private float runningWaitTime;
		/// <summary>
		/// The starting value of 30 does not limit the wait, because WaitForFriendStore resets this
		/// to 15 each time it starts.
		/// </summary>
		private float waitingTime = 30;

		public LeaderboardsInitSequence(string leaderboardsURL, string passportURL, IServiceRegistry serviceRegistry) {
			this.leaderboardsURL = leaderboardsURL;
			this.passportURL = passportURL;
			this.serviceRegistry = serviceRegistry;
			this.SequenceID = "LeaderboardsInit";
		}

		public override void HandleSequence(SequenceInfo info) {
			base.HandleSequence(info);

			try {
				handleOnUnauthorizedRequestEvent = info.Args[1] as Action;
			} catch (Exception) {
				handleOnUnauthorizedRequestEvent = null;
			}

			ILeaderboardsManager leaderboardsManager = serviceRegistry.GetService<ILeaderboardsManager>();
			if (leaderboardsManager != null) {
				// This is cleared before any check, so a run that fails leaves the manager
				// reported as not initialized.
				leaderboardsManager.Initialized = false;
			}

			IAccountManager accountManager = serviceRegistry.GetService<IAccountManager>();
			if (accountManager == null) {
				Debug.LogWarning("[Leaderboards]LeaderboardsInitSequence | accountManager cannot be null!");
				HandleOnLeaderboardsInitialize(false);
				return;
			}

			if (!string.IsNullOrEmpty(accountManager.AccessToken)) {
				IFriendStore friendStore = info.Args[0] as IFriendStore;

				// With no network or a non-social login, the friend store is passed on as it is,
				// possibly null, and isOnline false means no backend handler is created.
				if (Application.internetReachability != NetworkReachability.NotReachable && accountManager.LogStatus == LoginType.OnlineSocial) {
					if (friendStore == null) {
						Debug.LogWarning("[Leaderboards]LeaderboardsInitSequence | friendStore cannot be null while cyroto backendhandler is not! This could mean player is online, but FriendStore did not init.");
						HandleOnLeaderboardsInitialize(false);
					} else {
						// FBPL WILL CHECK FOR CACHED FRIENDS - WE WANT TO INIT FRIEND STORE W/ LOCALLY CACHED FRIENDS IF THERE ARE ANY FIRST
						if (friendStore.GetFriendList().Count > 0) {
							HandleOnFriendStoreInitialized(friendStore, accountManager);
						} else {
							serviceRegistry.GetService<MonoUtility>().RunCoroutine(WaitForFriendStore(friendStore, accountManager));
						}
					}
				} else {
					HandleOnFriendStoreInitialized(friendStore, accountManager, false);
				}
			} else {
				Debug.LogWarning("[Leaderboards]LeaderboardsInitSequence | Leaderboards not initialized. AccessToken seems to be empty. Did login proceed successfully?");
				HandleOnLeaderboardsInitialize(false);
			}
		}

		private IEnumerator WaitForFriendStore(IFriendStore friendStore, IAccountManager accountManager) {
			waitingTime = 15.0f;
			runningWaitTime = 0.0f;

			Debug.Log("[Leaderboards]LeaderboardsInitSequence.WaitForFriendStore | Waiting for friend store to populate..");

			// runningWaitTime adds up Time.deltaTime, so the limit is counted in scaled game
			// seconds. For example, at 60 frames per second the 15-second limit is reached after
			// about 900 frames.
			while (friendStore.GetFriendList().Count <= 0 && runningWaitTime < waitingTime) {
				runningWaitTime += Time.deltaTime;
				yield return null;
			}

			if (friendStore.GetFriendList().Count > 0) {
				Debug.Log("[Leaderboards]LeaderboardsInitSequence.WaitForFriendStore | Friend store populated..");
				HandleOnFriendStoreInitialized(friendStore, accountManager);
			} else if (runningWaitTime >= waitingTime) {
				Debug.LogWarning("[Leaderboards]LeaderboardsInitSequence.WaitForFriendStore | Friend store timed out. No friend loaded!");
				// On timeout, initialization still goes ahead on the online path, only with an
				// empty friend list.
				HandleOnFriendStoreInitialized(friendStore, accountManager);
			}
		}

		private void HandleOnFriendStoreInitialized(IFriendStore friendStore, IAccountManager accountManager, bool isOnline = true) {
			IBackendHandler leaderboardsBackendHandler = null;
			ILeaderboardsController leaderboardsController = new LeaderboardsController(friendStore, new DataStorage(accountManager.AccountId));
			
			ILeaderboardsManager leaderboardsManager = serviceRegistry.GetService<ILeaderboardsManager>();
				
			if (isOnline) {
				leaderboardsBackendHandler = new BackendHandler();

				leaderboardsBackendHandler.OnUnauthorizedRequest += handleOnUnauthorizedRequestEvent;
				// The game ID, token and version come from the static Services values set in
				// Services.Init. MonoUtility also comes from Services here, not from the injected
				// registry.
				leaderboardsBackendHandler.Init(Services.GetService<MonoUtility>().MonoEngine, Services.GameID, Services.GameToken, Services.GameVersion, accountManager.AccountId, accountManager.UserItemId, accountManager.AccessToken);
			}

			if (leaderboardsManager == null) {
				// Ends the sequence as failed so the chain can continue.
				Debug.LogWarning("[Leaderboards]LeaderboardsInitSequence | leaderboards service cannot be null!");
				HandleOnLeaderboardsInitialize(false);
			} else {
				// HandleOnLeaderboardsInitialize is the manager's completion callback, so the
				// sequence ends only when the manager reports.
				leaderboardsManager.Initialize(leaderboardsURL, passportURL, leaderboardsController, leaderboardsBackendHandler, HandleOnLeaderboardsInitialize);
			}
		}

		private void HandleOnLeaderboardsInitialize(bool success) {
			Debug.Log("[Leaderboards]Leaderboards initialized. Success? " + success);
			this.EndSequence(success);
		}
	}
}

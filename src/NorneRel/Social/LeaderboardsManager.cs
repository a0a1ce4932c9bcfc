using System;
using System.Collections;
using System.Collections.Generic;

namespace NorneRel.Social {
	/// <summary>
	/// Front end for leaderboard data. Each refresh is two chained requests: rankings from the
	/// leaderboard backend, then profiles from the passport service for the players in those
	/// rankings. Only when both succeed does the controller get updated, the result get cached and
	/// OnDataUpdated fire.
	/// </summary>
	public class LeaderboardsManager : ILeaderboardsManager {
		#region Internal Variables
		/// <summary>
		/// The controller handling the data that the manager operates on.
		/// </summary>
		private ILeaderboardsController controller;

		/// <summary>
		/// Replaced on each Initialize, with its old callbacks cleared first.
		/// </summary>
		private IBackendHandler backendHandler;

		/// <summary>
		/// Decodes backend responses and builds the ID payloads for the passport requests.
		/// </summary>
		private LeaderboardsUtil lUtil;
		#endregion

		#region Public Variables
		/// <summary>
		/// Delegate for handling log messages.
		/// </summary>
		public Action<string> OnLogMessage;
		/// <summary>
		/// Delegate called when the manager has recieved an updated set of rankings from the backend.
		/// </summary>
		public Action OnDataUpdated;
		private string leaderboardURL;

		private string passportURL;

		/// <summary>
		/// When true, passport responses are replaced by GetStubData and the ID body is not sent.
		/// </summary>
		private bool testMode;

		public bool Initialized { get; set; }

		public Leaderboard.RankingType LastRankingTypeUsed { get; private set; }
		#endregion

		#region Private Enumerators
		/// <summary>
		/// Various log types for filtering the log messages.
		/// </summary>
		private enum LogType {
			NORMAL,
			WARNING,
			ERROR
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Initialize the Leaderboards Manager.
		/// </summary>
		/// <param name="onInitializeCallback">Callback for when the manager has been initialized.</param>
		public void Initialize(string leaderboardsURL, string passportURL, ILeaderboardsController leaderboardsController, IBackendHandler backendHandler, Action<bool> onInitializeCallback = null) {
			this.leaderboardURL = leaderboardsURL;
			this.passportURL = passportURL;
			this.controller = leaderboardsController;

			// Clears the callbacks on the previous handler before it is replaced, so
			// re-initializing does not leave it holding callbacks into this manager.
			if (this.backendHandler != null) {
				this.backendHandler.ClearRegisteredCallbacks();
			}

			this.backendHandler = backendHandler;

			lUtil = new LeaderboardsUtil();

			// False while the cache loads. It is set true afterwards whatever the cache held, and
			// again by each successful passport handler.
			Initialized = false;

			//Load cached rankings and social ids if possible
			LoadFromCachedData();

			Initialized = true;

			if (onInitializeCallback != null)
				onInitializeCallback(true);
		}

		/// <summary>
		/// Dispose of the contents inside of the manager when it's no longer needed.
		/// </summary>
		public void Dispose() {
			controller = null;
			backendHandler = null;
			// lUtil is created in Initialize, so Dispose must follow Initialize.
			lUtil.Dispose();
		}

		/// <summary>
		/// Enable the use of stub data.
		/// </summary>
		/// <param name="enable">Enable use of stub data</param>
		public void SetTestMode(bool enable) {
			testMode = enable;
		}

		/// <summary>
		/// Refresh the rankings for all levels.
		/// </summary>
		/// <param name="offset">The offset from 1 and above(where 1 is highest rank)</param>
		/// <param name="limit">How far to offset from</param>
		/// <param name="length">How many rankings to return</param>
		/// <param name="callback">Callback with a boolean indicating success of loading rankings</param>
		public void RefreshRankings(int offset = 0, int limit = 10, int length = 10, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense, Action<bool> callback = null) {
			if (backendHandler == null) {
				Log("LeaderboardsManager.RefreshRankings | BackendHandler cannot be null!", LogType.WARNING);
				if (callback != null)
					callback(false);
				return;
			}
			
			// Stored before the request is sent. The level-ranking handler reads this value rather
			// than taking its own, so a level refresh reconciles with the type of the most recent
			// RefreshRankings call.
			LastRankingTypeUsed = rankingType;

			// Any type other than Dense is sent as "standard".
			string rankingTypeString = rankingType == Leaderboard.RankingType.Dense ? "dense" : "standard";
			// For example, offset 0, limit 10, length 10 and Dense give
			// ".../leaderboards?offset=0&limit=10&length=10&ranking=dense".
			string url = leaderboardURL + "/leaderboards?offset=" + offset.ToString() + "&limit=" + limit + "&length=" + length + "&ranking=" + rankingTypeString;
			Log("LeadeboardsManager.RefreshRankings | Fetching range of rank data: '" + url + "'", LogType.NORMAL);
			backendHandler.MakeBackendRequest(url, result => HandleOnAllRankingsRetrieved(result, callback), (string)null, IWWW2_HttpMethod.GET);
		}

		/// <summary>
		/// Refresh the ranking of a specific level
		/// </summary>
		public void RefreshLevelRanking(int levelID, int length = 10, Action<bool> callback = null) {
			if (backendHandler == null) {
				Log("LeaderboardsManager.RefreshLevelRanking | BackendHandler cannot be null!", LogType.WARNING);
				if (callback != null)
					callback(false);
				return;
			}

			// For example, levelID 3 and length 10 give ".../leaderboards/3?length=10".
			string url = leaderboardURL + "/leaderboards/" + levelID + "?length=" + length;
			Log("LeadeboardsManager.RefreshLevelRanking | Fetching level rank data: '" + url + "'", LogType.NORMAL);
			backendHandler.MakeBackendRequest(url, result => HandleOnLevelRankingsRetrieved(result, callback), (string)null, IWWW2_HttpMethod.GET);
		}

		/// <summary>
		/// Refresh the ranking of a specific participant
		/// </summary>
		/// <param name="levelID">The level of the leaderboard</param>
		/// <param name="callback">Callback with a boolean indicating success</param>
		public void RefreshParticipantRanking(string ixraRexID, int levelID, Action<bool> callback = null) {
			if (backendHandler == null) {
				Log("LeaderboardsManager.RefreshParticipantRanking | BackendHandler cannot be null!", LogType.WARNING);
				if (callback != null)
					callback(false);
				return;
			}

			// For example, level 3 gives ".../leaderboards/3/users/" followed by the ID.
			string url = leaderboardURL + "/leaderboards/" + levelID + "/users/" + ixraRexID;
			Log("LeadeboardsManager.RefreshParticipantRanking | Fetching player rank data: '" + url + "'", LogType.NORMAL);
			backendHandler.MakeBackendRequest(url, result => HandlOnRankDataRetrieved(result, levelID, callback), (string)null, IWWW2_HttpMethod.GET);
		}
		
		/// <summary>
		/// Update a leaderboard.
		/// </summary>
		/// <param name="ixraRexID">Ixrarex.iD</param>
		/// <param name="levelID">Level dentifier</param>
		/// <param name="score">Score attained at the level</param>
		public void UpdateRanking(string ixraRexID, string socialID, string name, int levelID, int score, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense) {
			if (controller == null) {
				Log("[Leaderboards]LeaderboardsManager.UpdateRanking | Controller cannot be null!", LogType.WARNING);
				return;
			}
			// Local update only, with no backend request. It is cached at once so the score
			// survives a restart before the next refresh.
			controller.UpdateParticipantRanking(ixraRexID, socialID, name, levelID, score, rankingType);
			Cache();
		}

		/// <summary>
		/// Update the ranking of the player
		/// </summary>
		/// <param name="levelID">The level ID of the ranking to update</param>
		/// <param name="score">The score to set for the ranking, must be higher than the current score for a ranking update to occur</param>
		public void UpdateRanking(int levelID, int score, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense) {
			var account = Services.GetService<NorneRel.Account.IAccountManager>();
			if (account == null) {
				Log("[Leaderboards]Account manager seems to be null!", LogType.WARNING);
				return;
			}
			// The account's AccountId is passed as the ixraRexID.
			UpdateRanking(account.AccountId, account.SocialId, account.SocialUserName, levelID, score, rankingType);
		}

		/// <summary>
		/// Get all leaderboards in a List.
		/// </summary>
		/// <returns>All leaderboard entries as a List</returns>
		public List<Leaderboard> GetLeaderboardsAsList() {
			if (controller == null) {
				Log("[Leaderboards]LeaderboardsManager.GetLeaderboardsAsList | Controller cannot be null!", LogType.WARNING);
				// Unlike the participant getters, the collection getters return null when there is
				// no controller.
				return null;
			}
			return controller.Collection;
		}

		/// <summary>
		/// Get all leaderboards in a Table.
		/// </summary>
		public Dictionary<Int32, Leaderboard> GetLeaderboardsAsTable() {
			if (controller == null) {
				Log("[Leaderboards]LeaderboardsManager.GetLeaderboardsAsTable | Controller cannot be null!", LogType.WARNING);
				return null;
			}
			return controller.GetCollectionAsTable();
		}

		/// <summary>
		/// Get the leaderboard board that matches a specific level ID.
		/// </summary>
		/// <param name="levelID">Level identifier</param>
		public Leaderboard GetLeaderboardByLevel(int levelID) {
			if (controller == null) {
				Log("[Leaderboards]LeaderboardsManager.GetLeaderboardByLevel | Controller cannot be null", LogType.WARNING);
				return null;
			}
			return controller.GetLeaderboard(levelID);
		}

		/// <summary>
		/// Get the participant entry of a specific user at the leaderboard that matches a level ID.
		/// </summary>
		/// <param name="socialID">Social identifier in the game</param>
		/// <param name="levelID">Level identifier</param>
		/// <returns>The participant</returns>
		public Participant GetParticipantInfo(string socialID, int levelID) {
			if (controller == null) {
				Log("[Leaderboards]LeaderboardsManager.GetParticipantInfo | Controller cannot be null!", LogType.WARNING);
				// Returns a placeholder with -1 values instead of null when there is no
				// controller, so callers can read fields without a null check.
				return new Participant(null, null, null, -1, -1, false);
			}
			return controller.GetParticipantInfo(socialID, levelID);
		}

		/// <summary>
		/// Get the Participant info by ixrarex ID
		/// </summary>
		/// <param name="ixrarexID">The ixrarex ID of the account</param>
		/// <param name="levelID">The level ID of the leaderboard</param>
		public Participant GetParticipantInfoByIxrarexID(string ixrarexID, int levelID) {
			if (controller == null) {
				Log("[Leaderboards]LeaderboardsManager.GetParticipantInfoByIxrarexID | Controller cannot be null!", LogType.WARNING);
				// Same -1 placeholder as GetParticipantInfo.
				return new Participant(null, null, null, -1, -1, false);
			}
			return controller.GetParticipantInfoByIxrarexID(ixrarexID, levelID);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Handler for retrieving 'raw' participant ranking data.
		/// </summary>
		/// <param name="result">Result of the non-editor backend request.</param>
		/// <param name="levelID">Level Identifier</param>
		private void HandlOnRankDataRetrieved(BackendResult result, int levelID, Action<bool> onComplete) {
			// Only after the rank data has loaded is the passport service asked for the matching
			// profiles.
			if (result.Success) {
				// The passport lookup URL is passportURL, then the game name, then "/users".
				string url = passportURL + "/" + ServicesConfig.inst.GameName + "/users";

				RankData rankData = lUtil.DecodeRankData(result.Body);

				// In test mode no ID list is sent, and the passport response body is ignored later
				// in favour of GetStubData.
				if (testMode)
					backendHandler.MakeBackendRequest(url, passportResult => HandleOnPassportDataRetrieved(passportResult, levelID, rankData, onComplete), (string)null, IWWW2_HttpMethod.AUTO);
				else {
					// Outside test mode the player IDs go in the request body, and this header
					// asks the passport service to treat the request as a GET. Removing the header
					// changes how the server reads a request that carries a body.
					Hashtable overrideHeaders = new Hashtable();
					overrideHeaders.Add("X-HTTP-Method-Override", "GET");

					// The IDs sent are taken from the decoded rank data, so the passport lookup
					// covers exactly the players in it.
					IJsonSerializable IDs = lUtil.BuildListOfIDs(rankData);
					backendHandler.MakeBackendRequest(url, passportResult => HandleOnPassportDataRetrieved(passportResult, levelID, rankData, onComplete), IDs, IWWW2_HttpMethod.AUTO, overrideHeaders);
				}
			} else {
				Log("LeadeboardsManager.HandlOnRankDataRetrieved | Something went wrong with retrieving raw ranking data. Status code: " + result.StatusCode + ", Error: '" + result.Body + "'", LogType.NORMAL);
				if (onComplete != null)
					onComplete(false);
			}
		}

		/// <summary>
		/// Handler for retrieving 'raw' game ranking data.
		/// </summary>
		/// <param name="result">Result of the non-editor backend request.</param>
		private void HandleOnLevelRankingsRetrieved(BackendResult result, Action<bool> onComplete) {
			if (result.Success) {
				string url;

				// Test mode queries a fixed path with a fixed ID list instead of sending the IDs
				// of the decoded board.
				url = testMode ? passportURL + "/testcubes" + "/" + "users?ids=111,222,333" : passportURL + "/" + ServicesConfig.inst.GameName + "/users";

				RankDataBoard rankBoard = lUtil.DecodeRankDataBoard(result.Body);

				if (testMode)
					backendHandler.MakeBackendRequest(url, passportResult => HandleOnPassportDataRetrieved(passportResult, rankBoard, onComplete), (string)null, IWWW2_HttpMethod.AUTO);
				else {
					Hashtable overrideHeaders = new Hashtable();
					overrideHeaders.Add("X-HTTP-Method-Override", "GET");

					// IDs are drawn from this single level's board.
					IJsonSerializable IDs = lUtil.BuildListOfIDs(rankBoard);
					backendHandler.MakeBackendRequest(url, passportResult => HandleOnPassportDataRetrieved(passportResult, rankBoard, onComplete), IDs, IWWW2_HttpMethod.AUTO, overrideHeaders);
				}
			} else {
				Log("LeadeboardsManager.HandleOnLevelRankingsRetrieved | Something went wrong with retrieving raw ranking data. Status code: " + result.StatusCode + ", Error: '" + result.Body + "'", LogType.NORMAL);
				if (onComplete != null)
					onComplete(false);
			}
		}

		/// <summary>
		/// Handler for retrieving 'raw' game ranking data.
		/// </summary>
		/// <param name="result">Result of the non-editor backend request.</param>
		private void HandleOnAllRankingsRetrieved(BackendResult result, Action<bool> onComplete) {
			if (result.Success) {
				string url;

				url = testMode ? passportURL + "/testcubes" + "/" + "users?ids=111,222,333" : passportURL + "/" + ServicesConfig.inst.GameName + "/users";

				List<RankDataBoard> rankBoardList = lUtil.DecodeRankDataBoardList(result.Body);

				if (testMode)
					backendHandler.MakeBackendRequest(url, passportResult => HandleOnPassportDataRetrieved(passportResult, rankBoardList, onComplete), (string)null, IWWW2_HttpMethod.AUTO);
				else {
					Hashtable overrideHeaders = new Hashtable();
					overrideHeaders.Add("X-HTTP-Method-Override", "GET");

					// IDs are drawn from every board in the list.
					IJsonSerializable IDs = lUtil.BuildListOfIDs(rankBoardList);
					// Logs the full ID payload before sending it.
					Log("LeaderboardsManager.HandleOnAllRankingsRetrieved | Retrieving user data: '" + IDs.ToJson() + "'", LogType.NORMAL);
					backendHandler.MakeBackendRequest(url, passportResult => HandleOnPassportDataRetrieved(passportResult, rankBoardList, onComplete), IDs, IWWW2_HttpMethod.AUTO, overrideHeaders);
				}
			} else {
				Log("LeadeboardsManager.HandleOnAllRankingsRetrieved | Something went wrong with retrieving raw ranking data. Status code: " + result.StatusCode + ", Error: '" + result.Body + "'", LogType.NORMAL);
				if (onComplete != null)
					onComplete(false);
			}
		}

		/// <summary>
		/// Handle data returned from the passport Backend call
		/// </summary>
		private void HandleOnPassportDataRetrieved(BackendResult result, List<RankDataBoard> rankDataBoard, Action<bool> onComplete) {
			if (result.Success) {
				Log("LeadeboardsManager.HandleOnPassportDataRetrieved | Reconciling rank data with social IDs", LogType.NORMAL);

				// In test mode the response body is not decoded at all. The fixed stub list stands
				// in for the profiles of whoever appears in the rankings.
				List<RawSocialData> socialData = testMode ? GetStubData() : lUtil.DecodeUserDataList(result.Body);

				controller.UpdateAllRankings(rankDataBoard, socialData);

				// Cache comes before the broadcast, so listeners reacting to OnDataUpdated see
				// data that is already persisted.
				Cache();
				Initialized = true;
				BroadcastSnapshotChange();
			} else {
				Log("LeadeboardsManager.HandleOnPassportDataRetrieved | Something went wrong with retrieving passport data. Status code: " + result.StatusCode + ", Error: '" + result.Body + "'", LogType.NORMAL);
			}

			// The caller is always answered here, with the passport request's outcome. On failure
			// nothing is cached and no listener is notified.
			if (onComplete != null)
				onComplete(result.Success);
		}

		/// <summary>
		/// Handle data returned from the passport Backend call
		/// </summary>
		private void HandleOnPassportDataRetrieved(BackendResult result, RankDataBoard rankDataBoard, Action<bool> onComplete) {
			if (result.Success) {
				Log("LeadeboardsManager.HandleOnPassportDataRetrieved | Reconciling rank data with social IDs", LogType.NORMAL);

				List<RawSocialData> socialData = testMode ? GetStubData() : lUtil.DecodeUserDataList(result.Body);

				// Uses LastRankingTypeUsed, which stays at its default until RefreshRankings has
				// been called.
				controller.UpdateLevelRankings(rankDataBoard, socialData, LastRankingTypeUsed);

				Cache();
				Initialized = true;
				BroadcastSnapshotChange();
			} else {
				Log("LeadeboardsManager.HandleOnPassportDataRetrieved | Something went wrong with retrieving passport data. Status code: " + result.StatusCode + ", Error: '" + result.Body + "'", LogType.NORMAL);
			}

			if (onComplete != null)
				onComplete(result.Success);
		}

		/// <summary>
		/// Handler for data returned from the passport BE call
		/// </summary>
		/// <param name="result">Result of the non-editor backend request in json format.</param>
		private void HandleOnPassportDataRetrieved(BackendResult result, int levelID, RankData rankData, Action<bool> onComplete) {
			if (result.Success) {
				Log("LeadeboardsManager.HandleOnPassportDataRetrieved | Reconciling rank data with social data", LogType.NORMAL);

				List<RawSocialData> socialData = testMode ? GetStubData() : lUtil.DecodeUserDataList(result.Body);

				controller.UpdateParticipantRanking(levelID, rankData, socialData);

				Cache();
				Initialized = true;
				BroadcastSnapshotChange();
			} else {
				Log("LeadeboardsManager.HandleOnPassportDataRetrieved | Something went wrong with retrieving passport data. Status code: " + result.StatusCode + ", Error: '" + result.Body + "'", LogType.NORMAL);
			}

			if (onComplete != null)
				onComplete(result.Success);
		}

		/// <summary>
		/// Cache data.
		/// </summary>
		private void Cache() {
			// Called after every update so the cached copy matches the controller.
			controller.Cache();
		}

		/// <summary>
		/// Load cached data.
		/// </summary>
		private void LoadFromCachedData() {
			// Runs during Initialize, before any backend request, so cached rankings are available
			// straight away.
			controller.LoadFromCache();
		}

		/// <summary>
		/// Log strings depending on the logging level.
		/// </summary>
		/// <param name="log">Message to log.</param>
		/// <param name="logType">Type of log.</param>
		private void Log(string log, LogType logType) {
			//Hook into the editor logger
			if (UnityEngine.Application.isEditor && OnLogMessage != null) {
				OnLogMessage(log);
			} else {
				//Hook into the standard debug logger
				if (UnityEngine.Debug.isDebugBuild) {
					switch (logType) {
					case LogType.NORMAL:
						UnityEngine.Debug.Log(log);
						break;
					case LogType.WARNING:
						UnityEngine.Debug.LogWarning(log);
						break;
					case LogType.ERROR:
						UnityEngine.Debug.LogError(log);
						break;
					default:
						UnityEngine.Debug.Log(log);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Indicate that the recieved data was updated and processed
		/// </summary>
		private void BroadcastSnapshotChange() {
			// Fires only after a successful passport step, never after a failed one.
			if (OnDataUpdated != null) {
				OnDataUpdated();
			}
		}

		/// <summary>
		/// Obtain stub data when running in test mode.
		/// </summary>
		private List<RawSocialData> GetStubData() {
			// Profiles come in pairs per number, "userN" and "userNa", each with its own social ID
			// and display name. A new list is built on every call.
			List<RawSocialData> stubData = new List<RawSocialData>();

			stubData.Add(new RawSocialData("user1a", "fbUser1a", "Test Player"));
			stubData.Add(new RawSocialData("user1", "fbUser1", "Kasumi Todo"));
			stubData.Add(new RawSocialData("user2a", "fbUser2a", "Rikku"));
			stubData.Add(new RawSocialData("user2", "fbUser2", "Penelope Pitstop"));
			stubData.Add(new RawSocialData("user3a", "fbUser3a", "Marian Rivera"));
			stubData.Add(new RawSocialData("user3", "fbUser3", "Bangs Garcia"));
			stubData.Add(new RawSocialData("user4a", "fbUser4a", "Mai Shiranui"));
			stubData.Add(new RawSocialData("user4", "fbUser4", "Yuna"));
			stubData.Add(new RawSocialData("user5a", "fbUser5a", "Tifa Lockhart"));
			stubData.Add(new RawSocialData("user5", "fbUser5", "Sarah Geronimo"));
			stubData.Add(new RawSocialData("user6a", "fbUser6a", "Gerphil Flores"));
			stubData.Add(new RawSocialData("user6", "fbUser6", "Random Chinita"));
			stubData.Add(new RawSocialData("user7a", "fbUser7a", "Maria Mercedez"));
			stubData.Add(new RawSocialData("user7", "fbUser7", "Roz Solomon"));
			stubData.Add(new RawSocialData("user8a", "fbUser8a", "Ara Mina"));
			stubData.Add(new RawSocialData("user8", "fbUser8", "Another Chinita"));
			stubData.Add(new RawSocialData("user9a", "fbUser9a", "Super Girl"));
			stubData.Add(new RawSocialData("user9", "fbUser9", "Agent Carter"));
			stubData.Add(new RawSocialData("user10a", "fbUser10a", "Lady Sif"));
			stubData.Add(new RawSocialData("user10", "fbUser10", "Padme Amidala"));

			return stubData;
		}
		#endregion
	}
}

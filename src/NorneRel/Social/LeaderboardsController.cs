/*
 * Keeps one Leaderboard per level in Collection, plus a level-keyed dictionary that is rebuilt
 * from Collection after changes. LeaderboardsUtil matches incoming rank data with user data and
 * friend information to produce participants. Whole-collection updates then drop bad entries,
 * order boards by level ID and reindex, in that order. Single-level and single-participant updates
 * replace or append entries and re-sort participants. Cache writes Collection as JSON to local
 * storage; LoadFromCache reads it back, cleans it, and rewrites the cache only when cleaning
 * changed something.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using JsonFx.Json;
using UnityEngine;
using NorneRel.Account;
using NorneRel.Data;

namespace NorneRel.Social
{
    public class LeaderboardsController : ILeaderboardsController
    {
        /// <summary>
        /// Storage name shared by Cache and LoadFromCache; both must use the same value for a save
        /// and load to round-trip.
        /// </summary>
        private const string rankingsCacheFileName = "rankings_cache";

        private IFriendStore friendStore;

        private ILocalStorage localStorage;

        /// <summary>
        /// Derived index over Collection; the update paths end by calling UpdateCollectionByLevel
        /// so lookups through GetCollectionAsTable match Collection.
        /// </summary>
        private Dictionary<int, Leaderboard> collectionByLevel;

        private LeaderboardsUtil lUtil;

        /// <summary>
        /// Collection accessor
        /// </summary>
        /// <value>The collection.</value>
        public List<Leaderboard> Collection { get; private set; }

        /// <summary>
        /// Initializes the controller
        /// </summary>
        /// <param name="friendStore">The friend storage instance that will be used to reconcile rankings and friend information</param>
        /// <param name="localStorage">The local storage instance that will be used to save rankings for leaderboards</param>
        public LeaderboardsController(IFriendStore friendStore, ILocalStorage localStorage)
        {
            this.friendStore = friendStore;
            this.localStorage = localStorage;
            this.collectionByLevel = new Dictionary<int, Leaderboard>();
            this.Collection = new List<Leaderboard>();
            // Only a warning is logged here; Cache and LoadFromCache call localStorage directly,
            // so a null store fails there.
            if (this.localStorage == null)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsController | localStorage cannot be null!");
            }
            this.lUtil = new LeaderboardsUtil();
        }

        #region Public Methods
        /// <summary>
        /// Updates all rankings using ranking and corresponding user data passed in as a parameter.
        /// </summary>
        /// <param name="rankBoardList">Rankings converted from server response</param>
        /// <param name="userDataList">List of user data converted from server response</param>
        public void UpdateAllRankings(List<RankDataBoard> rankBoardList, List<RawSocialData> userDataList)
        {
            // Collection is replaced wholesale, so any level missing from rankBoardList
            // disappears. Participants keep the ranks reconciled from the server; no per-board
            // Sort runs here except where ResolveErroneousData changes a friend flag.
            List<Leaderboard> newData = new List<Leaderboard>();
            for (int i = 0; i < rankBoardList.Count; i++)
            {
                RankDataBoard rankBoardData = rankBoardList[i];
                // The lookup keyed by each user's "id" is rebuilt from the same userDataList on
                // every pass.
                var dict = lUtil.ConvertToDictionary("id", userDataList);
                var participantList = lUtil.ReconcileRankAndUserData(rankBoardData.rankings.ToArray(), dict, this.friendStore);
                newData.Add(new Leaderboard(rankBoardData.level_id, participantList));
            }
            this.Collection = newData;
            // Cleaning runs before ordering, and the index is built last, because
            // BuildLeaderboardCollectionByLevel reads the final Collection.
            this.ResolveErroneousData();
            this.SortCollection();
            this.UpdateCollectionByLevel();
        }

        /// <summary>
        /// Updates the level rankings.
        /// </summary>
        /// <param name="rankDataBoard">Rank data board.</param>
        /// <param name="userDataList">User data list.</param>
        /// <param name="rankingType">Ranking type.</param>
        public void UpdateLevelRankings(RankDataBoard rankDataBoard, List<RawSocialData> userDataList, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense)
        {

            var dict = lUtil.ConvertToDictionary("id", userDataList);
            var participants = lUtil.ReconcileRankAndUserData(rankDataBoard.rankings.ToArray(), dict, friendStore);
            Leaderboard levelLeaderboard = new Leaderboard(rankDataBoard.level_id, participants);
            // The new board is ranked before it goes into Collection, so either branch below
            // stores a ranked board.
            levelLeaderboard.Sort(rankingType);
            if (Collection == null)
            {
                Collection = new List<Leaderboard>();
            }
            // Replacing at the same index keeps Collection ordered by level without re-sorting;
            // unlike the add path, this path does not run ResolveErroneousData.
            for (int i = 0; i < Collection.Count; i++)
            {
                if (Collection[i].LevelID == levelLeaderboard.LevelID)
                {
                    Collection[i] = levelLeaderboard;
                    UpdateCollectionByLevel();
                    return;
                }
            }

            Debug.LogWarning("[Leaderboards]LeaderboardsController.UpdateLevelRankings | Could not find level " + levelLeaderboard.LevelID + " in leaderboards data. Adding new level leaderboard");
            // AddLevelLeaderboard cleans, sorts and reindexes the whole Collection.
            AddLevelLeaderboard(levelLeaderboard);
        }

        /// <summary>
        /// Updates a specific participant data by searching for corresponding LevelLeaderboard first
        /// </summary>
        /// <param name="levelID">Level id.</param>
        /// <param name="rankData">Rank data.</param>
        /// <param name="userDataList">User data list.</param>
        public void UpdateParticipantRanking(int levelID, RankData rankData, List<RawSocialData> userDataList)
        {
            var dict = lUtil.ConvertToDictionary("id", userDataList);
            var participant = lUtil.ReconcileRankAndUserData(rankData, dict, friendStore);
            // This check only confirms the level exists: UpdateParticipantAtLevel goes through
            // GetLeaderboard, which would otherwise create an empty board for the level.
            for (int i = 0; i < Collection.Count; i++)
            {
                if (Collection[i].LevelID == levelID)
                {
                    // The participant is matched by ixraRexID and re-ranked densely; an unmatched
                    // participant is appended without re-ranking.
                    UpdateParticipantAtLevel(levelID, participant);
                    UpdateCollectionByLevel();
                    return;
                }
            }

            Debug.LogWarning("[Leaderboards]LeaderboardsController.UpdateParticipantRanking | Could not find level " + levelID + " in leaderboards data. Consider refreshing level leaderboard data.");
        }

        public void UpdateParticipantRanking(string ixraRexID, string socialID, string name, int levelID, int score, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense)
        {
            // There is no existence check here, so an unknown level gets an empty board from
            // GetLeaderboard and the participant is added to it.
            UpdateParticipantAtLevel(ixraRexID, socialID, name, levelID, score, rankingType);
            UpdateCollectionByLevel();
        }

        /// <summary>
        /// Returns Collection as an associative table
        /// </summary>
        /// <returns>The associative collection.</returns>
        public Dictionary<int, Leaderboard> GetCollectionAsTable()
        {
            // Returns the live dictionary; each rebuild swaps in a new one, so a reference a
            // caller keeps stops matching Collection after the next update.
            return collectionByLevel;
        }

        /// <summary>
        /// Gets the leaderboard of a specified level from Collection array
        /// </summary>
        /// <returns>Leaderboard to be returned</returns>
        /// <param name="levelID">level Identifier</param>
        public Leaderboard GetLeaderboard(int levelID)
        {
            // This is the only case that returns null; otherwise a board is always returned.
            if (Collection == null)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardController.GetLeaderboard | Collection seems to be null..");
                return null;
            }
            Leaderboard levelLeaderboard = null;
            for (int i = 0; i < Collection.Count; i++)
            {
                Leaderboard currentLevelLeaderboard = Collection[i];
                // Null entries are skipped, not removed; ResolveErroneousData removes them on the
                // next clean.
                if (currentLevelLeaderboard == null)
                {
                    Debug.LogWarning("[Leaderboards]LeaderboarsController.GetLeaderboard | Encountered null leaderboard at index '" + i +"'. Skipping.");
                    continue;
                }
                
                if (currentLevelLeaderboard.LevelID == levelID)
                {
                    levelLeaderboard = Collection[i];
                    break;
                }
            }
            // A lookup can change state: for a missing level, e.g. 7, an empty board is appended,
            // Collection is cleaned and re-sorted, and collectionByLevel gains key 7.
            if (levelLeaderboard == null)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsController.GetLeaderboard | No leaderboard found for level '" + levelID + "'. Adding to Collection.");
                levelLeaderboard = new Leaderboard(levelID, new Participant[0]);
                AddLevelLeaderboard(levelLeaderboard);
            }

            return levelLeaderboard;
        }

        /// <summary>
        /// Gets the information of a specific participant on a specific level
        /// </summary>
        /// <returns>The participant info.</returns>
        /// <param name="socialID">Social ID.</param>
        /// <param name="levelID">Level I.</param>
        public Participant GetParticipantInfo(string socialID, int levelID)
        {
            // GetLeaderboard may add an empty board for an unknown level, after which the lookup
            // simply misses.
            var levelLeaderboard = GetLeaderboard(levelID);
            var participant = levelLeaderboard == null ? new Participant() : levelLeaderboard.GetParticipantInfo(socialID);
            // Leaderboard signals a miss by returning a default Participant, so an empty socialID
            // is treated as not found.
            if (string.IsNullOrEmpty(participant.socialID))
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsController.GetParticipantInfo | Participant with social ID: '" + socialID + "' does not seem to exist.");
                return new Participant();
            }
            return participant;
        }

        /// <summary>
        /// Gets the participant information by the ixrarex ID
        /// </summary>
        /// <returns>The participant info by ixrarex I.</returns>
        /// <param name="ixrarexID">Ixrarex I.</param>
        /// <param name="levelID">Level I.</param>
        public Participant GetParticipantInfoByIxrarexID(string ixrarexID, int levelID)
        {
            var levelLeaderboard = GetLeaderboard(levelID);
            var participant = levelLeaderboard == null ? new Participant() : levelLeaderboard.GetParticipantInfoByIxrarexID(ixrarexID);
            // Uses the same miss test as GetParticipantInfo, but on ixraRexID.
            if (string.IsNullOrEmpty(participant.ixraRexID))
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsController.GetParticipantInfoByIxrarexID | Participant with IxraRex ID: '" + ixrarexID + "' does not seem to exist.");
                return new Participant();
            }
            return participant;
        }

        /// <summary>
        /// Caches Collection serializing to json using DataSerializer
        /// </summary>
        public void Cache()
        {
            // With a null or empty Collection nothing is written, so any earlier cache file keeps
            // its old contents.
            if (Collection != null && Collection.Count > 0)
            {
                // Leaderboards are converted to the plain data-model types before serializing;
                // LoadFromCache expects an array of LeaderboardDataModel back.
                var cachableData = lUtil.ConvertToSerializableLeaderboardsList(Collection);
                var jsonData = DataSerializer.GetSerializer().Serialize(cachableData);
                // A failed save is only logged; Collection in memory is unaffected.
                bool saved = localStorage.SaveUserData(jsonData, rankingsCacheFileName);
                if(saved)
                {
                    Debug.Log("[Leaderboards]LeaderboardsController.Cache | rankings successfully cached");
                }
                else
                {
                    Debug.Log("[Leaderboards]LeaderboardsController.Cache | something went wrong saving leaderboards data");
                }
            }
        }

        /// <summary>
        /// Retrieves cache from localStorage using key 'rankings_cache'
        /// </summary>
        public void LoadFromCache()
        {
            // A missing entry comes back as string.Empty, which ends the load with Collection and
            // the index untouched.
            string cachedData = localStorage.LoadData(rankingsCacheFileName, string.Empty);
            if (string.IsNullOrEmpty(cachedData))
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsController.LoadFromCache | couldn't retrieve anything from " + rankingsCacheFileName);
                return;
            }
            var deserializedCache = DataSerializer.GetSerializer().Deserialize<CustomSerializationDataModel.LeaderboardDataModel[]>(cachedData);
            // collectionByLevel is rebuilt after loading, so GetCollectionAsTable matches the
            // loaded Collection.
            Collection = lUtil.ConvertToLeaderboardsList(deserializedCache);
            if (Collection == null)
            {
                Collection = new List<Leaderboard>();
            }
            if ( null != Collection
                 && Collection.Count > 0)
            {
                // Cleaning may drop nameless entries or clear the user's own friend flag. Only
                // then is the cache rewritten, so ordering by level alone never triggers a save.
                bool dataChanged = this.ResolveErroneousData();
                this.SortCollection();
                if (dataChanged)
                {
                    this.Cache();
                }
            }
            this.UpdateCollectionByLevel();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Update the collection by level.
        /// </summary>
        private void UpdateCollectionByLevel()
        {
            collectionByLevel = BuildLeaderboardCollectionByLevel(Collection);
        }

        /// <summary>
        /// Sorts Collection by leaderboard's levelID
        /// </summary>
        private void SortCollection()
        {
            // OrderBy builds a new list in ascending level ID order; boards with equal IDs keep
            // their relative order.
            Collection = Collection.OrderBy(leaderboard => leaderboard.LevelID).ToList();
        }

        /// <summary>
        /// Removes null leaderboards and nameless entries, and unmarks the current user as a friend
        /// </summary>
        private bool ResolveErroneousData()
        {
            // Returns true when any participant was removed or re-flagged; LoadFromCache uses this
            // to decide whether to re-cache.
            bool dataChanged = false;
            // If this is null, only the removal of null boards and nameless entries runs.
            var accountManager = Services.GetService<IAccountManager>();
            // Both loops run backwards so RemoveAt never shifts an entry that has not been visited
            // yet; for example, removing index 2 of five leaves indices 0 and 1 in place for the
            // next steps.
            for (int i = Collection.Count-1; i >= 0; i--)
            {
                Leaderboard levelLeaderboard = Collection[i];
                // Null boards are dropped without setting dataChanged, so LoadFromCache does not
                // re-cache for this alone.
                if (levelLeaderboard == null)
                {
                    Collection.RemoveAt(i);
                    continue;
                }
                var participantData = levelLeaderboard.Rankings;
                var hasBeenUpdated = false;
                for (int j = participantData.Count-1; j >= 0; j--)
                {
                    var entry = participantData[j];
                    if (string.IsNullOrEmpty(entry.name))
                    {
                        dataChanged = true;
                        Collection[i].Rankings.RemoveAt(j);
                    }

                    if (accountManager != null 
                    && accountManager.SocialId == entry.socialID 
                    && entry.isFriend)
                    {
                    	var nonFriend = new Participant(entry.ixraRexID, entry.socialID, entry.name, entry.rank, entry.score, false);

                    	Collection[i].Rankings[j] = nonFriend;

                    	hasBeenUpdated = true;
                    }
		        }
                    
				// A re-flagged board is re-ranked densely; boards that only lost entries are not
				// re-sorted and keep their existing ranks.
				if (hasBeenUpdated)
				{
					dataChanged = true;
                    Collection[i].Sort (Leaderboard.RankingType.Dense);
				}
            }
            
            return dataChanged;
        }
        
        /// <summary>
        /// Build a leaderboard collection with index level id
        /// </summary>
        /// <returns>The collection of leaderboards with level indexes.</returns>
        /// <param name="collection">Collection.</param>
        private Dictionary<int, Leaderboard> BuildLeaderboardCollectionByLevel(List<Leaderboard> collection)
        {
            Dictionary<int, Leaderboard> dict = new Dictionary<int, Leaderboard>();
            for (int i = 0; i < collection.Count; i++)
            {
                Leaderboard levelLeaderboard = collection[i];
                // Dictionary.Add throws ArgumentException if two boards share a level ID, and a
                // null board throws on LevelID.
                dict.Add(levelLeaderboard.LevelID, levelLeaderboard);
            }

            return dict;
        }

        /// <summary>
        /// Adds the level leaderboard.
        /// </summary>
        /// <param name="leaderboard">Leaderboard.</param>
        private void AddLevelLeaderboard(Leaderboard leaderboard)
        {
            // Order matters: cleaning first removes null boards that would throw during sorting
            // and indexing, then boards are sorted by level, and the index is rebuilt from the
            // result.
            Collection.Add(leaderboard);
            ResolveErroneousData();
            SortCollection();
            UpdateCollectionByLevel();
        }

        /// <summary>
        /// Updates the participant rankings at specified level.
        /// </summary>
        /// <param name="levelID">Level I.</param>
        /// <param name="participant">Participant.</param>
        /// <param name="rankingType">Ranking type.</param>
        private void UpdateParticipantAtLevel(int levelID, Participant participant, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense)
        {
            // GetLeaderboard returns null only when Collection is null; otherwise it may create
            // the board.
            Leaderboard levelLeaderboard = GetLeaderboard(levelID);

            if (levelLeaderboard == null)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsController.UpdateParticipantAtLevel | Couldn't find leaderboard for level '" + levelID + "'");
                return;
            }
            var participantList = levelLeaderboard.Rankings;
            for (int j = 0; j < participantList.Count; j++)
            {
                // Matching is by ixraRexID; the whole entry is replaced with the reconciled
                // participant before re-ranking.
                if (participantList[j].ixraRexID == participant.ixraRexID)
                {
                    levelLeaderboard.Rankings[j] = participant;
                    levelLeaderboard.Sort(rankingType);
                    return;
                }
            }
            Debug.LogWarning("[Leaderboards]LeaderboardsController.UpdateParticipantAtLevel | Adding participant with id '" + participant.ixraRexID + "' (" + participant.name + ") in level " + levelLeaderboard.LevelID);
            // The appended participant keeps the rank it came with, because no Sort runs on this
            // path.
            levelLeaderboard.Rankings.Add(participant);
        }

        /// <summary>
        /// Updates the participant at level.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="levelID">Level I.</param>
        /// <param name="score">Score.</param>
        /// <param name="rankingType">Ranking type.</param>
        private void UpdateParticipantAtLevel(string ixraRexID, string socialiD, string name, int levelID, int score, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense)
        {
            Leaderboard levelLeaderboard = GetLeaderboard(levelID);
            if (levelLeaderboard == null)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsController.UpdateParticipantAtLevel | Couldn't find leaderboard for level '" + levelID + "'");
                return;
            }
            var participantList = levelLeaderboard.Rankings;
            // Friend status from the store is used only when the participant is new. An existing
            // entry keeps its own friend flag, social ID and name, and only the score changes.
            var isFriend = lUtil.IsFriend(socialiD, friendStore);
            // Rank -1 marks the participant as not yet on the board; a match below replaces it
            // with the existing entry's rank.
            Participant participant = new Participant(ixraRexID, socialiD, name, -1, score, isFriend);
            for (int j = 0; j < participantList.Count; j++)
            {
                Participant currentParticipant = participantList[j];
                if (currentParticipant.ixraRexID == ixraRexID)
                {
                    participant = new Participant(ixraRexID, currentParticipant.socialID, currentParticipant.name, currentParticipant.rank, score, currentParticipant.isFriend);
                    levelLeaderboard.Rankings[j] = participant;
                    break;
                }
            }

            // Example: if ixraRexID "p1" is absent, the -1 participant is appended, and the Sort
            // below gives it a real rank among the others by score.
            if (participant.rank < 0)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsController.UpdateParticipantAtLevel | Adding participant with id '" + ixraRexID + "' to level " + levelID);
                levelLeaderboard.Rankings.Add(participant);
            }
            // Always re-ranks, so the updated score changes the participant's position and rank.
            levelLeaderboard.Sort(rankingType);
        }
        #endregion
    }
}

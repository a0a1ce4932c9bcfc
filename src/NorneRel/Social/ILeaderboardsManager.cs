/*
 * Contract for a leaderboard manager that is initialized with two URLs, a controller, a backend
 * handler and a bool callback. It then refreshes and updates per-level rankings and exposes them
 * as a list, as a table keyed by int, or through single lookups by level and participant. Refresh
 * calls take optional bool callbacks, and ranking calls default to the Dense ranking type.
 */
using System.Collections.Generic;

namespace NorneRel.Social
{
    /// <summary>
    /// Rank entry whose readonly fields pair an ID with its rank and score.
    /// </summary>
    public struct RankData
    {
        public readonly string id;
        public readonly int rank;
        public readonly int score;
    }

    public interface ILeaderboardsManager
    {
        bool Initialized { get; set; }
        Leaderboard.RankingType LastRankingTypeUsed { get; }

        void Initialize(string leaderboardsURL, string passportURL, 
            ILeaderboardsController leaderboardsController, 
            IBackendHandler backendHandler, System.Action<bool> onInitializeCallback);

        void RefreshRankings(int offset, int limit, int length, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense, System.Action<bool> callback = null);
        void RefreshLevelRanking(int levelID, int length, System.Action<bool> callback = null);
        void RefreshParticipantRanking(string ixraRexID, int levelID, System.Action<bool> callback = null);

        void UpdateRanking(string ixraRexID, string socialID, string name, int levelID, int score, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense);
        /// <summary>
        /// Shorter overload that takes only the level and score, without the participant's identity
        /// or name.
        /// </summary>
        void UpdateRanking(int levelID, int score, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense);

        void Dispose();
        void SetTestMode(bool enable);

        List<Leaderboard> GetLeaderboardsAsList();
        Dictionary<int, Leaderboard> GetLeaderboardsAsTable();
        Leaderboard GetLeaderboardByLevel(int levelID);
        Participant GetParticipantInfo(string socialID, int levelID);
        Participant GetParticipantInfoByIxrarexID(string ixrarexID, int levelID);
    }
}

/*
 * Holds a collection of leaderboards that can be updated in bulk, per level or per participant,
 * then cached and reloaded from the cache. Lookups go by int level id, and participants are found
 * by social id or by ixrarex id.
 */
using System.Collections.Generic;

namespace NorneRel.Social
{
    public interface ILeaderboardsController
    {
        List<Leaderboard> Collection { get; }
        void UpdateAllRankings(List<RankDataBoard> rankDataList, List<RawSocialData> userDataList);
        void UpdateLevelRankings(RankDataBoard rankDataBoard, List<RawSocialData> userDataList, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense);
        /// <summary>
        /// One overload takes a RankData with user data, the other takes the raw fields plus a
        /// ranking type.
        /// </summary>
        void UpdateParticipantRanking(int levelID, RankData rankData, List<RawSocialData> userData);
        /// <summary>
        /// Like UpdateLevelRankings, this overload defaults to Dense ranking when no type is
        /// passed.
        /// </summary>
        void UpdateParticipantRanking(string ixraRexID, string socialID, string name, int levelID, int score, Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense);
        void Cache();
        void LoadFromCache();
        /// <summary>
        /// Returns the collection as a Dictionary keyed by int, alongside the List form in
        /// Collection.
        /// </summary>
        Dictionary<int, Leaderboard> GetCollectionAsTable();
        Leaderboard GetLeaderboard(int levelID);
        Participant GetParticipantInfo(string socialID, int levelID);
        Participant GetParticipantInfoByIxrarexID(string ixrarexID, int levelID);
    }
}

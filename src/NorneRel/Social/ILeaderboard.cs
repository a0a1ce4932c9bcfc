using System.Collections.Generic;

namespace NorneRel.Social
{
    public interface ILeaderboard
    {
        int LevelID { get; }
        List<Participant> Rankings { get; }

        /// <summary>
        /// Uses Dense ranking when no ranking type is passed.
        /// </summary>
        void Sort(Leaderboard.RankingType rankingType = Leaderboard.RankingType.Dense);
        Participant GetParticipantInfo(string socialID);
        /// <summary>
        /// Looks a participant up by ixrarex ID instead of social ID.
        /// </summary>
        Participant GetParticipantInfoByIxrarexID(string ixrarexID);
    }
}

/*
 * Wraps LeaderboardAttributes, the JSON-mapped level ID and participant list, and adds ranking and
 * lookup. Sort asks a ranking helper keyed on score for new ranks, then rebuilds each Participant
 * with that rank and its other fields unchanged. The two lookups scan the list in order. On a miss
 * they log a warning and return a new default Participant, which LeaderboardsController detects by
 * its empty ID field.
 */
using NorneRel.Utilities;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

namespace NorneRel.Social
{
	[Serializable]
	public class Leaderboard : ILeaderboard
	{
		public enum RankingType { Dense, Standard }

		[JsonName("attributes")]
		public LeaderboardAttributes attributes;

		/// <summary>
		/// The participant list stays null here, and in the level-only constructor, until something
		/// assigns it.
		/// </summary>
		public Leaderboard()
		{
			attributes = new LeaderboardAttributes();
		}

		public Leaderboard(int levelID) : this()
		{
			attributes.level_id = levelID;
		}

		public Leaderboard(int levelID, Participant[] participantsList) : this()
		{
			attributes.level_id = levelID;
			attributes.leaderboard = new List<Participant>(participantsList);
		}

		/// <summary>
		/// Keeps the given attributes object itself, so changes made through this Leaderboard show
		/// up in it.
		/// </summary>
		public Leaderboard(LeaderboardAttributes data)
		{
			attributes = data;
		}

		public int LevelID
		{
			get { return attributes.level_id; }
		}

		public List<Participant> Rankings
		{
			get{ return attributes.leaderboard; }
		}

		/// <summary>
		/// Sort assigns a new list, so a reference taken earlier from Rankings no longer reflects
		/// this board.
		/// </summary>
		public void Sort(RankingType ranktingType = RankingType.Dense)
		{
			if(ranktingType == RankingType.Dense)
			{
				attributes.leaderboard = attributes.leaderboard.DenseRankByDescending(p => p.score, (Participant p, int updatedRank) => new Participant(p.ixraRexID ,p.socialID, p.name, updatedRank ,p.score, p.isFriend)).ToList();
			}
			else if (ranktingType == RankingType.Standard)
			{
				attributes.leaderboard = attributes.leaderboard.RankByDescending(p => p.score, (Participant p, int updatedRank) => new Participant(p.ixraRexID ,p.socialID, p.name, updatedRank ,p.score, p.isFriend)).ToList();
			}
		}

		public Participant GetParticipantInfo(string socialID)
		{
			for(int i=0; i<attributes.leaderboard.Count; i++)
			{
				Participant p = attributes.leaderboard[i];
				if(p.socialID == socialID)
				{
					return p;
				}
			}

			Debug.LogWarning("Leaderboard.GetParticipantInfo | Could not find participant with social id '" + socialID + "'");
			return new Participant();
		}

		public Participant GetParticipantInfoByIxrarexID(string ixrarexID)
		{
			for(int i=0; i<attributes.leaderboard.Count; i++)
			{
				Participant p = attributes.leaderboard[i];
				if(p.ixraRexID == ixrarexID)
				{
					return p;
				}
			}

			Debug.LogWarning("Leaderboard.GetParticipantInfoByIxrarexID | Could not find participant with Ixrarex ID '" + ixrarexID + "'");
			return new Participant();
		}
	}
}

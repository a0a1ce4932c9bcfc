/*
 * Holds plain serializable copies of leaderboard data with public fields and parameterless
 * constructors, so a serializer can rebuild them. LeaderboardsController.LoadFromCache
 * deserializes cached JSON into an array of LeaderboardDataModel. LeaderboardAttributes turns the
 * result back into Participant lists.
 */
using System;
using System.Collections.Generic;

namespace NorneRel.Social
{
	public class CustomSerializationDataModel
	{
		[Serializable]
		public class ParticipantDataModel
		{
			public string ixraRexID;
			public string socialID;
			public string name;
			public int rank;
			public int score;
			public bool isFriend;
			
			public ParticipantDataModel(){}

			public ParticipantDataModel(Participant participant)
			{
				ixraRexID = participant.ixraRexID;
				socialID = participant.socialID;
				name = participant.name;
				rank = participant.rank;
				score = participant.score;
				isFriend = participant.isFriend;
			}
		}

		[Serializable]
		public class LeaderboardAttributeDataModel
		{
			public int level_id;

			public List<ParticipantDataModel> leaderboard;

			public LeaderboardAttributeDataModel() {}

			/// <summary>
			/// Copies participants one at a time in list order; a null participantList throws on
			/// Count.
			/// </summary>
			public LeaderboardAttributeDataModel(int levelID, List<Participant> participantList)
			{
				level_id = levelID;
				leaderboard = new List<ParticipantDataModel>();
				for(int i=0; i<participantList.Count; i++)
				{
					leaderboard.Add(new ParticipantDataModel(participantList[i]));
				}
			}
		}

		[Serializable]
		public class LeaderboardDataModel
		{
			public LeaderboardAttributeDataModel attributes;

			public LeaderboardDataModel(){}
			/// <summary>
			/// Wraps LevelID and Rankings, so a Leaderboard whose Rankings list is still null
			/// cannot be converted.
			/// </summary>
			public LeaderboardDataModel(Leaderboard leaderboard)
			{
				attributes = new LeaderboardAttributeDataModel(leaderboard.LevelID, leaderboard.Rankings);
			}
		}
	}
}

/*
 * Carries a level's ID and participant list under the JSON names level_id and leaderboard. The
 * second constructor turns cached data-model participants back into new Participant objects in the
 * same order.
 */
using NorneRel.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

namespace NorneRel.Social
{
	[Serializable]
	public class LeaderboardAttributes
	{
		[JsonName("level_id")]
		public int level_id;

		[JsonName("leaderboard")]
		public List<Participant> leaderboard;

		public LeaderboardAttributes() {}

		public LeaderboardAttributes(CustomSerializationDataModel.LeaderboardAttributeDataModel deserializedAttributes)
		{
			this.level_id = deserializedAttributes.level_id;
			this.leaderboard = new List<Participant>();
			for(int i=0;i<deserializedAttributes.leaderboard.Count;i++)
			{
				this.leaderboard.Add(new Participant(deserializedAttributes.leaderboard[i]));
			}
		}
	}
}

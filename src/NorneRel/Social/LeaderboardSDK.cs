/*
 * Value types that carry leaderboard data between decoding and display. RankDataBoard pairs a
 * level id with its list of RankData. RawSocialData holds one user's id and social name fields.
 * Participant is the joined row built from both. LeaderboardsUtil fills RawSocialData by
 * reflection, setting public fields whose names match JSON keys while ignoring case, so these
 * field names double as the expected keys.
 */
using NorneRel;
using NorneRel.Social;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Social
{
    /// <summary>
    /// One leaderboard row, made of rank data joined with user data. The default value has a null
    /// ixraRexID, which callers use to mean "no match".
    /// </summary>
    public struct Participant
    {
        public readonly string ixraRexID;
        public readonly string socialID;
        public readonly string name;
        public readonly int rank;
        public readonly int score;
        public readonly bool isFriend;

        public Participant(string ixraRexID, string socialID, string name, int rank, int score, bool isFriend)
        {
            this.ixraRexID = ixraRexID;
            this.socialID = socialID;
            this.name = name;
            this.rank = rank;
            this.score = score;
            this.isFriend = isFriend;
        }

        /// <summary>
        /// Copies every field one to one from the offline serialization model, so a deserialized
        /// row and a live row compare field by field.
        /// </summary>
        public Participant(CustomSerializationDataModel.ParticipantDataModel deserializedParticipant)
        {
            ixraRexID = deserializedParticipant.ixraRexID;
            socialID = deserializedParticipant.socialID;
            name = deserializedParticipant.name;
            rank = deserializedParticipant.rank;
            score = deserializedParticipant.score;
            isFriend = deserializedParticipant.isFriend;
        }
    }



    /// <summary>
    /// The default value has level_id 0 and null rankings. LeaderboardsUtil.DecodeRankDataBoard
    /// returns that value when decoding fails, so check rankings for null before reading it.
    /// </summary>
    public struct RankDataBoard
    {
        public readonly int level_id;
        public readonly List<RankData> rankings;

        public RankDataBoard(int levelID, List<RankData> rankingsList)
        {
            level_id = levelID;
            rankings = rankingsList;
        }
    }

    /// <summary>
    /// The id, facebook_id and facebook_name fields are matched by name to the keys of each entry
    /// under "users". Renaming a field stops it from being filled.
    /// </summary>
    public struct RawSocialData
    {
        public readonly string id;
        public readonly string facebook_id;
        public readonly string facebook_name;
        public RawSocialData(string id, string facebook_id, string facebook_name)
        {
            this.id = id;
            this.facebook_id = facebook_id;
            this.facebook_name = facebook_name;
        }
    }


}

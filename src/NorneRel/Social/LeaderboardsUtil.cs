using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace NorneRel.Social
{
    /// <summary>
    /// Helper for encoding and decoding leaderboard and user data, building ID requests
    /// and joining rank data with user data.
    /// </summary>
    public class LeaderboardsUtil
    {
        #region PRIVATE MEMBERS

        /// <summary>
        /// Keys of the server JSON; lookups on the decoded dictionaries are case-sensitive, so
        /// these must match the payload exactly.
        /// </summary>
        private const string levelIDKey = "level_id";
        private const string leaderboardKey = "leaderboard";
        private const string leaderboardsKey = "leaderboards";
        private const string userKey = "users";

        /// <summary>
        /// Replaced on every Decode call, so one instance must not decode from two threads at once.
        /// </summary>
        JsonFx.Json.JsonReader reader;
        JsonFx.Json.JsonReaderSettings readerSettings;


        #endregion

        #region CLASS CONSTRUCTION

        public LeaderboardsUtil()
        {
            // Unquoted object keys and nulls for value types are accepted, so loosely formed
            // server JSON still parses.
            readerSettings = new JsonFx.Json.JsonReaderSettings();
            readerSettings.AllowUnquotedObjectKeys = true;
            readerSettings.AllowNullValueTypes = true;
        }

        /// <summary>
        /// Drops the reader and settings; Decode after this call runs with null settings.
        /// </summary>
        public void Dispose()
        {
            readerSettings = null;
            reader = null;
        }

        #endregion

        #region PRIVATE HELPER CLASSES

        /// <summary>
        /// Request body holding the list of user IDs whose data is requested.
        /// </summary>
        private class SocialInfoRequest : IJsonSerializable { public List<string> ids; public SocialInfoRequest(List<string> ids) { this.ids = ids; } public string ToJson() { var json = JsonFx.Json.JsonWriter.Serialize(this); return json; } }

        #endregion

        #region PRIVATE HELPER METHODS

        /// <summary>
        /// Encode the passed object as a JSON string.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string Encode(object obj)
        {
            // Writes through JsonFx so that a nested decoded value can be turned back into a
            // string and decoded again as a typed shape.
            var sb = new StringBuilder();
            var writer = new JsonFx.Json.JsonWriter(sb);
            writer.Write(obj);
            return sb.ToString();
        }

        /// <summary>
        /// Decode the passed string interpreting its data as the type provided
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serializedData"></param>
        /// <returns></returns>
        public T Decode<T>(string serializedData)
        {
            // A new reader is built for each call because a JsonReader is bound to the one string
            // it reads.
            reader = new JsonFx.Json.JsonReader(serializedData, readerSettings);
            return reader.Deserialize<T>();
        }

        #endregion

        #region USER ID REQUEST BUILDERS

        /// <summary>
        /// Builds the list of IDs for the players whose data needs to be requested. eg.
        /// {"ids":["5336b88211dc93102100000b","5339da7a11dc9320f8000024"]}
        /// </summary>
        /// <returns>The list of IDs.</returns>
        /// <param name="rankData">Rank data.</param>
        public IJsonSerializable BuildListOfIDs(RankData rankData)
        {
            // Holds exactly one ID; a null rankData.id is still added.
            var ids = new List<string> { rankData.id };
            var idReq = new SocialInfoRequest(ids);
            return idReq;
        }

        /// <summary>
        /// Builds the list of IDs for the players whose data needs to be requested. eg.
        /// {"ids":["5336b88211dc93102100000b","5339da7a11dc9320f8000024"]}
        /// </summary>
        /// <returns></returns>
        /// <param name="rankDataBoard">Rank data board.</param>
        public IJsonSerializable BuildListOfIDs(RankDataBoard rankDataBoard)
        {
            var ids = new List<string>();
            // Keeps the first occurrence of each ID in ranking order. Contains is a linear scan,
            // so the cost grows with the square of the ranking count.
            for (int i = 0; i < rankDataBoard.rankings.Count; i++)
            {
                var id = rankDataBoard.rankings[i].id;

                if (ids.Contains(id)) continue;
                ids.Add(id);
            }

            var idReq = new SocialInfoRequest(ids);
            return idReq;
        }

        /// <summary>
        /// Builds the list of IDs for the players whose data needs to be requested. eg.
        /// {"ids":["5336b88211dc93102100000b","5339da7a11dc9320f8000024"]}
        /// </summary>
        /// <returns></returns>
        /// <param name="rankDataBoard">Rank data board.</param>
        public IJsonSerializable BuildListOfIDs(List<RankDataBoard> rankDataBoard)
        {
            var ids = new List<string>();
            // Removes duplicates across all boards, so a player ranked on several levels is
            // requested once. For example, boards [a,b] and [b,c] give {"ids":["a","b","c"]}.
            for (int j = 0; j < rankDataBoard.Count; j++)
            {
                var rankList = rankDataBoard[j];

                for (int i = 0; i < rankList.rankings.Count; i++)
                {
                    var id = rankList.rankings[i].id;

                    if (ids.Contains(id)) continue;
                    ids.Add(id);
                }
            }

            var idReq = new SocialInfoRequest(ids);
            return idReq;
        }

        /// <summary>
        /// Builds the list of IDs for the players whose data needs to be requested. eg.
        /// {"ids":["5336b88211dc93102100000b","5339da7a11dc9320f8000024"]}
        /// </summary>
        /// <returns></returns>
        /// <param name="rankDataList">Rank data list.</param>
        public IJsonSerializable BuildListOfIDs(List<RankData> rankDataList)
        {
            // No duplicate removal here, unlike the board overloads; repeated IDs are sent as
            // often as they appear.
            var ids = new List<string>();

            for (int i = 0; i < rankDataList.Count; i++)
            {
                ids.Add(rankDataList[i].id);
            }

            var idReq = new SocialInfoRequest(ids);
            return idReq;
        }

        #endregion

        #region DECODING FUNCTIONS

        /// <summary>
        /// Does the Decode step and the convert step at once.
        /// </summary>
        /// <returns>The user data.</returns>
        /// <param name="serializedData">Serialized data.</param>
        public RawSocialData DecodeUserData(string serializedData)
        {
            // Throws if the JSON does not parse, and a null result would fail on ContainsKey; only
            // a missing "users" key is handled softly.
            var decodedData = Decode<Dictionary<string, object>>(serializedData);
            if (!decodedData.ContainsKey(userKey))
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeUserData | Something went wrong decoding raw data '" + serializedData + "'");
                return new RawSocialData();
            }

            // The "users" value comes out as loosely typed objects, so it is written back to JSON
            // and decoded again as an array of string dictionaries.
            var userData = Encode(decodedData[userKey]);
            var jsonUserArray = Decode<Dictionary<string, string>[]>(userData);


            // A missing or empty users array gives a default RawSocialData with null fields, not
            // null.
            if (jsonUserArray == null || jsonUserArray.Length <= 0)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeUserData | Something went wrong decoding user data '" + userData + "'");
                return new RawSocialData();
            }

            // Only the first user is used; any further entries are ignored.
            return ConvertToObject<RawSocialData>(jsonUserArray[0]);
        }


        /// <summary>
        /// Does the Decode step and the convert step at once.
        /// </summary>
        /// <returns>The user data.</returns>
        /// <param name="serializedData">Serialized data.</param>
        public List<RawSocialData> DecodeUserDataList(string serializedData)
        {
            var decodedData = Decode<Dictionary<string, object>>(serializedData);
            // Unlike DecodeUserData, this returns null on failure, so callers must check for null.
            if (!decodedData.ContainsKey(userKey))
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeUserDataList | Something went wrong decoding raw data '" + serializedData + "'");
                return null;
            }

            var userData = Encode(decodedData[userKey]);

            var jsonUsers = new List<Dictionary<string, string>>();
            var jsonUserArray = Decode<Dictionary<string, string>[]>(userData);


            if (jsonUserArray == null || jsonUserArray.Length <= 0)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeUserDataList | Something went wrong decoding user data '" + userData + "'");
                return null;
            }

            jsonUsers.AddRange(jsonUserArray);

            // Every entry becomes a RawSocialData; a null entry in the array would throw inside
            // the conversion.
            return ConvertToListOfObjects<RawSocialData>(jsonUsers);
        }

        /// <summary>
        /// Decodes the JSON rank data string serialzed.
        /// </summary>
        /// <returns></returns>
        /// <param name="serializedData">Serialized data.</param>
        public RankData DecodeRankData(string serializedData)
        {
            // Every value must decode as a string for this shape; nested objects in the rank JSON
            // would fail here.
            var jsonRankData = Decode<Dictionary<string, string>>(serializedData);
            var rk = ConvertToObject<RankData>(jsonRankData);
            return rk;
        }

        /// <summary>
        /// Decodes  JSON rank data list string serialzed.
        /// </summary>
        /// <returns>The JSON rank data board.</returns>
        /// <param name="serializedData">Serialized data.</param>
        public RankDataBoard DecodeRankDataBoard(string serializedData)
        {
            // The "leaderboard" key is read before the try block, so a missing key throws to the
            // caller instead of giving an empty board.
            var jsonRankDataBooard = Decode<Dictionary<string, object>>(serializedData);
            // The board is the level_id and the rankings.
            var board = -1;
            List<RankData> rankingsList = null;



            var decodedLeaderboardData = Encode(jsonRankDataBooard[leaderboardKey]);
            try
            {
                // level_id may arrive as a number or a string; going through ToString accepts
                // both, e.g. 12 and "12" both give 12.
                board = int.Parse(jsonRankDataBooard[levelIDKey].ToString());
                rankingsList = DecodeRankDataList(decodedLeaderboardData);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeRankDataBoard | Something went horribly wrong decoding '" + serializedData + ". Exception: " + ex);
                // On a parse failure the default board is returned, with level_id 0 and null
                // rankings, not -1.
                return new RankDataBoard();
            }


            return new RankDataBoard(board, rankingsList);
        }

        /// <summary>
        /// Decodes the raw JSON string serialized data and turns it into a list of rank data.
        /// </summary>
        /// <returns>The rank data list.</returns>
        /// <param name="serializedData">Serialized data.</param>
        public List<RankData> DecodeRankDataList(string serializedData)
        {
            List<Dictionary<string, string>> jsonRankDataList = new List<Dictionary<string, string>>();
            // AddRange throws if the array decodes to null, for example from JSON null.
            jsonRankDataList.AddRange(Decode<Dictionary<string, string>[]>(serializedData));
            return ConvertToListOfObjects<RankData>(jsonRankDataList);
        }

        public List<RankDataBoard> DecodeRankDataBoardList(string serializedData)
        {
            var result = new List<RankDataBoard>();
            var decodedLeaderboardData = Decode<Dictionary<string, object>>(serializedData);

            // Returns null, not an empty list, when the top-level key is missing; an empty
            // "leaderboards" array gives an empty list.
            if (!decodedLeaderboardData.ContainsKey(leaderboardsKey))
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeRankDataBoard | Something went wrong decoding '" + serializedData + "'. Key 'leaderboards' not found.");
                return null;
            }

            List<Dictionary<string, object>> leaderboardsData = new List<Dictionary<string, object>>();
            var leaderboardString = Encode(decodedLeaderboardData[leaderboardsKey]);
            leaderboardsData.AddRange(Decode<Dictionary<string, object>[]>(leaderboardString));


            for (int j = 0; j < leaderboardsData.Count; j++)
            {
                var jsonRankDataBooard = leaderboardsData[j];


                // Bad entries are logged and skipped, so the result can be shorter than the input
                // and indexes do not line up with it.
                if (jsonRankDataBooard == null)
                {
                    Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeRankDataBoard | Something went wrong decoding '" + serializedData + "' at index '" + j + "'");
                    continue;
                }

                if (!jsonRankDataBooard.ContainsKey(levelIDKey))
                {
                    Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeRankDataBoard | Data at index '" + j + "' did not contain a 'level_id' key");
                    continue;
                }

                if (!jsonRankDataBooard.ContainsKey(leaderboardKey))
                {
                    Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeRankDataBoard | Data at index '" + j + "' did not contain a 'leaderboard' key");
                    continue;
                }

                // The board is the level_id and the rankings.
                var board = -1;
                List<RankData> rankingsList = null;

                var decodedLeaderboardInnerData = Encode(jsonRankDataBooard[leaderboardKey]);
                try
                {
                    board = int.Parse(jsonRankDataBooard[levelIDKey].ToString());
                    rankingsList = DecodeRankDataList(decodedLeaderboardInnerData);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("[Leaderboards]LeaderboardsUtil.DecodeRankDataBoard | Something went horribly wrong decoding '" + serializedData + "' at index '" + j + "'. Exception: " + ex);
                    continue;
                }

                result.Add(new RankDataBoard(board, rankingsList));
            }


            return result;
        }




        #endregion

        #region JOIN RANK AND USER DATA

        /// <summary>
        /// Joins the Rank data and the User data into Participant objects. I.e. the foundation of how to..
        /// ..render a leader board row in the UI. <see cref="Participant"/>
        /// </summary>
        /// <returns>The rank and user data.</returns>
        /// <param name="rankDataList">Rank data list.</param>
        /// <param name="userTable">User table.</param>
        public Participant[] ReconcileRankAndUserData(RankData[] rankDataList, Dictionary<string, RawSocialData> userTable, IFriendStore friendStore)
        {
            var participants = new List<Participant>();
            for (int i = 0; i < rankDataList.Length; i++)
            {
                var rawPack = ReconcileRankAndUserData(rankDataList[i], userTable, friendStore);
                // A default Participant, returned when the user is unknown, has a null ID and is
                // dropped here, so the output can be shorter than rankDataList.
                if (string.IsNullOrEmpty(rawPack.ixraRexID)) continue;
                participants.Add(rawPack);
            }

            return participants.ToArray();

        }

        /// <summary>
        /// Joins the user data and rank data. Outputs a <see cref="Participant"/> entry to represent the results
        /// </summary>
        /// <returns>The rank and user data.</returns>
        /// <param name="rankData">Rank data.</param>
        /// <param name="userTable">User table.</param>
        public Participant ReconcileRankAndUserData(RankData rankData, Dictionary<string, RawSocialData> userTable, IFriendStore friendStore)
        {
            // Only logged; the null store is passed on and IsFriend then reports false.
            if (friendStore == null)
                Debug.LogWarning("[Leaderboards]LeaderboardsUtil.ReconcileRankAndUserData | friendStore cannot be null.");

            // Throws if rankData.id is null, because Dictionary keys cannot be null.
            if (userTable.ContainsKey(rankData.id))
            {
                var passportData = userTable[rankData.id];
                // Friendship is matched by the social network id, not by the user id used as the
                // table key.
                var isFriend = IsFriend(passportData.facebook_id, friendStore);

                // Return the composite info
                return new Participant(passportData.id, passportData.facebook_id, passportData.facebook_name, rankData.rank, rankData.score, isFriend);
            }

            Debug.LogWarning("[Leaderboards]LeaderboardsUtil.ReconcileRankAndUserData | Passport data for id:" + rankData.id + " doesn't seem to exist.");
            return new Participant();
        }

        #endregion

        #region MISCELLANEOUS HELPERS

        /// <summary>
        /// Determines whether the passed social id is a friend of the player. A wrapper around <see cref="IFriendStore"/>.
        /// </summary>
        /// <returns><c>true</c> if the specified socialID belongs to a friend; otherwise, <c>false</c>.</returns>
        /// <param name="socialID">The socialID to look up.</param>
        public bool IsFriend(string socialID, IFriendStore friendStore)
        {
            if (friendStore == null)
            {
                Debug.LogWarning("[Leaderboards]LeaderboardsUtil.IsFriend | friendStore cannot be null");
                return false;
            }

            return friendStore.GetFriendDataBySocialId(socialID) != null;
        }

        /// <summary>
        /// Convert a list to a dictionary - the 'fieldAsKey' parameter names the public field whose value..
        /// ..is used as the Key.
        /// </summary>
        /// <returns>The dictionary.</returns>
        /// <param name="fieldAsKey">Field name as key.</param>
        /// <param name="list">List.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public Dictionary<string, T> ConvertToDictionary<T>(string fieldAsKey, List<T> list) where T : new()
        {
            var table = new Dictionary<string, T>();
            for (int i = 0; i < list.Count; i++)
            {
                var thisItem = list[i];
                var fi = thisItem.GetType().GetField(fieldAsKey);
                // Missing fields are logged only in debug builds; in release the item is dropped
                // silently.
                if (fi == null) { if (UnityEngine.Debug.isDebugBuild) Debug.LogWarning("LeaderboardsUtil.ConvertToDictionary | Field '" + fieldAsKey + "' null at index=" + i); continue; }


                var valueOfField = fi.GetValue(thisItem);

                if (valueOfField == null)
                {

                    if (UnityEngine.Debug.isDebugBuild) Debug.LogWarning("LeaderboardsUtil.ConvertToDictionary | Value for field '" + fieldAsKey + "' is null (index=" + i + ")");
                    continue;
                }

                // The key is taken from ToString so that fields of any type can serve as the key
                string key = valueOfField.ToString();


                // Add throws on a duplicate key, so two items with the same key value abort the
                // whole conversion.
                table.Add(key, thisItem);
            }
            return table;
        }

        #endregion

        #region Offline Serialization Support

        /// <summary>
        /// Convert list of <see cref="Leaderboard"/>s into a list of their serializable data models.
        /// </summary>
        /// <param name="nonSerializableList">Non-serializable list.</param>
        public List<CustomSerializationDataModel.LeaderboardDataModel> ConvertToSerializableLeaderboardsList(List<Leaderboard> nonSerializableList)
        {
            var result = new List<CustomSerializationDataModel.LeaderboardDataModel>();

            for (int i = 0; i < nonSerializableList.Count; i++)
            {
                var leaderboard = nonSerializableList[i];
                result.Add(new CustomSerializationDataModel.LeaderboardDataModel(leaderboard));
            }

            return result;
        }

        /// <summary>
        /// Convert list of serialized Leaderboard objects to non-serializable type.
        /// </summary>
        /// <param name="deserializedLeaderboardsList">Deserialized list.</param>
        public List<Leaderboard> ConvertToLeaderboardsList(CustomSerializationDataModel.LeaderboardDataModel[] deserializedLeaderboardsList)
        {
            var result = new List<Leaderboard>();

            for (int i = 0; i < deserializedLeaderboardsList.Length; i++)
            {
                var leaderboard = deserializedLeaderboardsList[i];
                // Only the attributes are carried back; anything else in the data model is rebuilt
                // from them by the Leaderboard constructor.
                var attr = new LeaderboardAttributes(leaderboard.attributes);
                var task = new Leaderboard(attr);
                result.Add(task);
            }

            return result;
        }

        #endregion

        #region GENERICS

        /// <summary>
        /// Converts a list of string dictionaries into a list of objects of type 'T', one per dictionary.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">List.</param>
        private List<T> ConvertToListOfObjects<T>(List<Dictionary<string, string>> list) where T : new()
        {
            var results = new List<T>();
            for (int i = 0; i < list.Count; i++)
            {
                results.Add(ConvertToObject<T>(list[i]));
            }

            return results;
        }

        /// <summary>
        /// Creates an object of type 'T' and assigns values to its public fields (NOT its props) from the..
        /// ..dictionary entries whose keys match the field names, ignoring case.
        /// </summary>
        /// <typeparam name="T">The type being converted to</typeparam>
        /// <param name="dict">Dict.</param>
        private T ConvertToObject<T>(IDictionary<string, string> dict) where T : new()
        {
            // Boxed once so that SetValue writes into the same copy even when T is a struct;
            // setting fields on an unboxed struct would change a temporary.
            var genericObj = (object)new T();
            var fields = genericObj.GetType().GetFields();

            for (int i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                // Key matching ignores case, so "Level_ID" fills level_id. With two keys differing
                // only in case, the first one enumerated wins.
                if (dict.Any(x => x.Key.Equals(field.Name, StringComparison.OrdinalIgnoreCase)) == false) continue;
                var kv = dict.First(x => x.Key.Equals(field.Name, StringComparison.OrdinalIgnoreCase));

                Type t = genericObj.GetType().GetField(field.Name).FieldType;
                // Nullable fields are converted to their underlying type, e.g. "42" into an int?
                // field gives 42.
                Type underlyingType = Nullable.GetUnderlyingType(t) ?? t;
                // Throws FormatException on text that does not convert, such as "abc" into an int,
                // and a null value into a value-type field fails here too.
                var safeVal = Convert.ChangeType(kv.Value, underlyingType);
                // Works on the readonly fields of the structs here because reflection SetValue
                // bypasses readonly.
                genericObj.GetType().GetField(field.Name).SetValue(genericObj, safeVal);
            }

            return (T)genericObj;
        }

        #endregion


    }
}

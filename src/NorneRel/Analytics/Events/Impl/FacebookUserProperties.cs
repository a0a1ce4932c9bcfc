/*
 * Parses a JSON user-profile response once, in the constructor, into a flat property dictionary,
 * and keeps gender apart with a default of "unknown". Birthdays are rewritten as yyyy-MM-dd, and
 * the friends block is reduced to its summary count, stored as total_friends. The "id" key is
 * dropped and every other key is copied unchanged. GetAPIUserPropertyQuery supplies the request
 * whose field list this parsing expects.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using NorneRel.Analytics.Events.Api;
using UnityEngine;

namespace NorneRel.Analytics.Events.Impl
{
	public class FacebookUserProperties : IAnalyticsUserPropertesData
	{
		private const string USER_PROPERTIES_PROPERTY_FIRST_NAME = "first_name";
		private const string USER_PROPERTIES_PROPERTY_LAST_NAME = "last_name";
		private const string USER_PROPERTIES_PROPERTY_GENDER = "gender";
		private const string USER_PROPERTIES_PROPERTY_BIRTHDAY = "birthday";
		private const string USER_PROPERTIES_PROPERTY_LOCALE = "locale";
		private const string USER_PROPERTIES_PROPERTY_LINK = "link";
		private const string USER_PROPERTIES_PROPERTY_TIMEZONE = "timezone";
		private const string USER_PROPERTIES_PROPERTY_FRIENDS = "friends";
		private const string USER_PROPERTIES_PROPERTY_FRIENDS_SUMMARY = "summary";
		private const string USER_PROPERTIES_PROPERTY_FRIENDS_TOTAL_COUNT = "total_count";

		private const string PROPERTY_TOTAL_FRIENDS = "total_friends";

		private const string USER_PROPERTIES_PROPERTY_GENDER_MALE_VALUE = "male";
		private const string USER_PROPERTIES_PROPERTY_GENDER_FEMALE_VALUE = "female";
		private const string USER_PROPERTIES_PROPERTY_GENDER_UNKNOWN_VALUE = "unknown";

		private Dictionary<string, object> facebookProperties;
		private string gender;
		private string userDataProvider = "facebook";

		public FacebookUserProperties(string fbResultJson)
		{
			facebookProperties = new Dictionary<string, object>();
			gender = USER_PROPERTIES_PROPERTY_GENDER_UNKNOWN_VALUE;
			// Keys are compared exactly and case-sensitively against the constants above.
			var fbJsonToDictionary = new JsonReader(fbResultJson).Deserialize<Dictionary<string, object>>();
			foreach (var pair in fbJsonToDictionary)
			{
				if (pair.Key.Equals(USER_PROPERTIES_PROPERTY_BIRTHDAY))
				{
					if (pair.Value is string)
					{
						DateTime dateTime;
						// A birthday string that fails to parse is dropped rather than stored raw.
						// For example, "1990-03-15T00:00:00" parses and is stored as "1990-03-15".
						if (DateTime.TryParse(pair.Value as string, out dateTime))
						{
							AppendToData(pair.Key, dateTime.ToString("yyyy-MM-dd"));
						}
					}
					else if (pair.Value is DateTime)
					{
						AppendToData(pair.Key, ((DateTime)pair.Value).ToString("yyyy-MM-dd"));
					}

				}
				else if (pair.Key.Equals(USER_PROPERTIES_PROPERTY_GENDER))
				{
					// A gender value that is not a string turns into null here, which replaces the
					// "unknown" default.
					gender = pair.Value as string;
				}
				else if (pair.Key.Equals(USER_PROPERTIES_PROPERTY_FRIENDS))
				{
					// Each nesting level must be a dictionary holding the next key, or the friends
					// data is skipped without error. For example, {"summary":{"total_count":250}}
					// stores total_friends = 250.
					var friends = pair.Value as Dictionary<string, object>;
					if (friends != null && friends.ContainsKey(USER_PROPERTIES_PROPERTY_FRIENDS_SUMMARY))
					{
						friends = friends[USER_PROPERTIES_PROPERTY_FRIENDS_SUMMARY] as Dictionary<string, object>;
						if (friends != null && friends.ContainsKey(USER_PROPERTIES_PROPERTY_FRIENDS_TOTAL_COUNT))
						{
							AppendToData(PROPERTY_TOTAL_FRIENDS, friends[USER_PROPERTIES_PROPERTY_FRIENDS_TOTAL_COUNT]);
						}
					}

				}
				else if (!pair.Key.Equals("id"))
				{
					// These keys keep the value the JSON reader produced, with no conversion.
					AppendToData(pair.Key, pair.Value);
				}
			}
		}

		/// <summary>
		/// Overwrites any existing value, so the last write for a key wins.
		/// </summary>
		private void AppendToData(string key, object value)
		{
			if (facebookProperties.ContainsKey(key))
			{
				facebookProperties[key] = value;
			}
			else
			{
				facebookProperties.Add(key, value);
			}
		}

		public string GetGender()
		{
			return gender;
		}

		public string GetUserDataProvider()
		{
			return userDataProvider;
		}

		public Dictionary<string, object> GetUserPropertiesData()
		{
			// Returns the object's own dictionary rather than a copy, so changes made by a caller
			// are visible through this instance.
			return facebookProperties;
		}

		public static string GetAPIUserPropertyQuery()
		{
			return "me?fields=first_name,last_name,birthday,locale,link,timezone,gender,friends.limit(0)";
		}
	}
}

/*
 * Translates the game's string-keyed analytics events into DeltaDNA events. LogEventWithParameters
 * filters out dynamic events and most timed ones. It merges default store and timestamp fields
 * with the caller's parameters and lifts a nested FenroLin JSON object into top-level fields. Keys
 * are then renamed and values converted to int, bool or float before recording through
 * DDNA.Instance. EndTimedEvent reuses the same name translation, and the session calls only toggle
 * a flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JsonFx.Json;
using DeltaDNA;

namespace NorneRel.Analytics
{
    public class AnalyticsBridge_DeltaDNA : IAnalyticsBridge
    {
		// The Client Secret your game uses to push events to the DeltaDNA Collector
        private string APIKey;
        /// <summary>
        /// Set by EndSession and cleared by StartSession; no other method here reads it.
        /// </summary>
        private bool hasEndSession = false;

        /// <summary>
        /// Renames applied before the default lower-first-letter rule, e.g. FurthestLevel is sent
        /// as userLevel.
        /// </summary>
        private Dictionary<string, string> replaceName = new Dictionary<string, string>() { 
            { "FurthestLevel", "userLevel" }, 
            { "3rdStarScoreGoal", "thirdStarScore" },
            { "AdPoint", "adsPoint"}
        };

        public AnalyticsBridge_DeltaDNA()
        {
        }

        private string getStore()
        {
            return "GOOGLEPLAY";
        }

		public void StartSession()
		{
            if (hasEndSession)
            {
                hasEndSession = false;
            }
            
        }

        public void LogEvent(string eventName, bool isTimed)
        {
            
        }

		public void LogEventWithParameters( string eventName , Dictionary<string, string> parameters , bool isTimed , bool isDynamic = false )
		{
			// Dynamic events are never sent, and timed events only when their name contains FB.
			if (isDynamic || (isTimed && !eventName.Contains("FB")))
            {
                return;
            }
            
            string eventNewName = eventNameTranslator(eventName);
            // A fresh dictionary per call, so a caller key named store or deviceTimestamp makes
            // Add throw an ArgumentException.
            Dictionary<string, string> tempParams = getDefParams();
            if (parameters != null)
            {
                parameters.ToList().ForEach(x => tempParams.Add(x.Key, x.Value));
            }

            if (tempParams.ContainsKey("FenroLin"))
            {
                // The nested JSON object's pairs are lifted to the top level except InstallDate; a
                // key that already exists makes Add throw.
                Dictionary<string, string> dict1 = JsonReader.Deserialize<Dictionary<string, string>>(parameters["FenroLin"]);
                foreach (var n in dict1)
                {
                    if (n.Key != "InstallDate")
                    {
                        tempParams.Add(n.Key, n.Value);
                    }
                }
                tempParams.Remove("FenroLin");
            }
            DDNA.Instance.RecordEvent(eventNewName, parameterTranslator(tempParams));
        }

		public void EndTimedEvent( string eventName )
		{
            // Names split into more than two parts, like A_B_C, are not reported; Level_Start
            // still is.
            string[] eventNameParse = eventName.Split('_');
            if (eventNameParse.Length > 2)
            {
                return;
            }

            string eventNewName = eventNameTranslator(eventName);

            DDNA.Instance.RecordEvent(eventNewName);
        }

        public void EndTimedEvent(string eventName, Dictionary<string , string> parameters)
        {
            string[] eventNameParse = eventName.Split('_');
            if (eventNameParse.Length > 2)
            {
                return;
            }

            // Passed as untimed and non-dynamic, so the filter in LogEventWithParameters never
            // drops it.
            LogEventWithParameters(eventName, parameters, false);
        }

		public void EndSession()
		{
            hasEndSession = true;
        }

        //delta dna can only get string, double, integer, bool, need to change type
        private Dictionary<string, object> parameterTranslator(Dictionary<string,string> parameters)
        {
            Dictionary<string, object> returnParameter = new Dictionary<string, object>();
            object actualValue;
            foreach (KeyValuePair<string,string> eventParameter1 in parameters)
            {
                actualValue = null;
                // facebookId, in any letter case, is kept as text, so a long numeric ID is not
                // turned into an int or a rounded float.
                if (eventParameter1.Key.ToLower() != "facebookid" && TryConvertToType(eventParameter1.Value, out actualValue))
                {
                    returnParameter.Add(parameterKeyTranslator(eventParameter1.Key), actualValue);
                }
                else
                {
                    returnParameter.Add(parameterKeyTranslator(eventParameter1.Key), eventParameter1.Value);
                }
            }
            return returnParameter;
        }

        private Dictionary<string,string> getDefParams()
        {
            var getDefParams = new Dictionary<string, string>
            {
                { "store", getStore() },
                { "deviceTimestamp", DDNA.GetCurrentTimestamp() }
            };
            return getDefParams;
        }

        /// <summary>
        /// Names without an underscore pass unchanged; otherwise the second segment is
        /// key-translated, so Level_Start becomes start and Progress_FurthestLevel becomes
        /// userLevel.
        /// </summary>
        private string eventNameTranslator(string eventName)
        {
            if (!eventName.Contains("_"))
            {
                return eventName;
            }

            string[] arrayString = eventName.Split('_');
            if (arrayString.Length >= 2)
            {
                return parameterKeyTranslator(arrayString[1]);
            }
            return string.Empty;
        }

        private string parameterKeyTranslator(string keyName)
        {
            if (replaceName.ContainsKey(keyName))
            {
                return replaceName[keyName];
            }
            else
            {
                // Lower-cases only the first character, e.g. LevelNumber becomes levelNumber; an
                // empty key makes Remove throw.
                string s = keyName.Remove(1);
                s = s.ToLower() + keyName.Substring(1);
                return s;
            }
        }

        private bool TryConvertToType(string stringValue, out object actualValue)
        {
            int intValue = 0;
            bool boolValue = false;
            float floatValue = 0.0f;

            // Order matters: int is tried first so "5" stays an int, then bool for "true" or
            // "False", then float for "1.5"; float.TryParse follows the current culture.
            if (int.TryParse(stringValue, out intValue))
            {
                actualValue = intValue;
                return true;
            }
            else if (bool.TryParse(stringValue, out boolValue))
            {
                actualValue = boolValue;
                return true;
            }
            else if (float.TryParse(stringValue, out floatValue))
            {
                actualValue = floatValue;
                return true;
            }

            actualValue = null;
            return false;
        }
    }
}

/*
 * Static analytics helpers: an installation ID and session timestamps persisted in PlayerPrefs,
 * Unix time in seconds, server-specific key names, a cached device description, and JsonFx
 * deserialization of server responses. Session values are stored as strings under a key prefix
 * plus the session ID, and "-1" is read back when a key is absent. The Set methods store the
 * current Unix time when they are given -1. CalculateElapsedTimeFromPrevSession and
 * CalculateSessionDuration read those stored values and treat -1 as missing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using System.Security;
using JsonFx.Json;

namespace FenroLin
{
    public class AnalyticsUtility
    {
        private static Dictionary<string, object> clientData;

		#region Static API

        public static string GetInstallationID()
        {
            const string playerPrefUUId = "UUID";
            
            string uuid = PlayerPrefs.GetString(playerPrefUUId, String.Empty );
            // The ID is generated on the first call and saved, so later calls and later launches
            // return the same value until PlayerPrefs is cleared.
            if( uuid == null || uuid.Length <= 0 )
            {
                uuid = UUIDGenerator.Generate();
                PlayerPrefs.SetString(playerPrefUUId, uuid );
            }
            
            return uuid;
        }

        public static string GenerateUniqueID()
        {
            return UUIDGenerator.Generate();
        }

        public static long GetUNIXTime()
        {
            // Both sides are built from raw tick counts, so the result is seconds since the Unix
            // epoch on the UTC clock. The cast truncates, so 1.9 s past a whole second counts as
            // that whole second.
            TimeSpan utc0 = new TimeSpan( new DateTime( 1970, 01, 01 ).Ticks );
            TimeSpan span = new TimeSpan(DateTime.UtcNow.Ticks) - utc0;

            return ( long )span.TotalSeconds;
        }
        
        //In this method we check the data we are about to transmit against the expected format/contract for the server
        //in the case the server needs data that is slightly different from data we normally create for legacy events we 
        //will change it here based on what server we are talking to.
        public static string ResolveEventUUIDKey(AnalyticsConfigData.Server server)
        {
            var retVal = string.Empty;

            // V1 and any unlisted value map to "event_uuid"; only V2 uses "event_uid".
            switch (server)
            {
                case AnalyticsConfigData.Server.AnalyticsV1:
                    retVal = "event_uuid";
                    break;

                case AnalyticsConfigData.Server.AnalyticsV2:
                    retVal = "event_uid";
                    break;

                //default to legacy value in case something unexpected gets injected.
                default:
                    retVal = "event_uuid";
                    break;
            }

            return retVal;
        }

        #region Session Management

        /// <summary>
        /// Each root is prefixed to a session ID to form a PlayerPrefs key. The exception is
        /// sessionIDRoot, which is used alone as the key holding the last session's ID.
        /// </summary>
        static string sessionIDRoot = "analytics/session/last-id/";
        static string sessionStartRoot = "analytics/session/start/"; //used for retrieving session time range
        static string sessionEndRoot = "analytics/session/end/";
        static string onMinimizedTimeRoot = "analytics/session/time-minimized/";

        public static long GetSessionStart(string sessionID)
        {
            string sessionStart = PlayerPrefs.GetString(sessionStartRoot + sessionID, "-1");
            // long.Parse throws FormatException if the stored string is not a whole number. The
            // "-1" default is the missing-value marker that the calculations below test for.
            return long.Parse(sessionStart);
        }
        public static void SetSessionStart(string sessionID, long sessionStart = -1)
        {
            // -1 means "now" here, so passing -1 explicitly also stores the current time and -1
            // itself is never stored. SetSessionEnd and SetOnMinimizedTime follow the same rule.
            string val = (sessionStart != -1) ? sessionStart.ToString() : FenroLin.AnalyticsUtility.GetUNIXTime().ToString();
            PlayerPrefs.SetString(sessionStartRoot + sessionID, val);
        }

        public static long GetSessionEnd(string sessionID)
        {
            string sessionEnd = PlayerPrefs.GetString(sessionEndRoot + sessionID, "-1");
            return long.Parse(sessionEnd);
        }
        public static void SetSessionEnd(string sessionID, long sessionEnd = -1)
        {
            string val = (sessionEnd != -1) ? sessionEnd.ToString() : FenroLin.AnalyticsUtility.GetUNIXTime().ToString();
            PlayerPrefs.SetString(sessionEndRoot + sessionID, val);
        }

        public static string GetLastSessionID()
        {
            return PlayerPrefs.GetString(sessionIDRoot, null);
        }
        public static void SetLastSessionID(string id)
        {
            PlayerPrefs.SetString(sessionIDRoot, id);
        }

        public static long GetOnMinimizedTime(string sessionID)
        {
            string sessionEnd = PlayerPrefs.GetString(onMinimizedTimeRoot + sessionID, "-1");
            return long.Parse(sessionEnd);
        }
        public static void SetOnMinimizedTime(string sessionID, long timeOnMinimized = -1)
        {
            string val = (timeOnMinimized != -1) ? timeOnMinimized.ToString() : FenroLin.AnalyticsUtility.GetUNIXTime().ToString();
            PlayerPrefs.SetString(onMinimizedTimeRoot + sessionID, val);
        }

        /// <summary>
        /// Removes the three per-session keys but leaves the last-session-ID key in place.
        /// </summary>
        public static void Delete(string sessionID)
        {
            PlayerPrefs.DeleteKey(sessionStartRoot + sessionID);
            PlayerPrefs.DeleteKey(sessionEndRoot + sessionID);
            PlayerPrefs.DeleteKey(onMinimizedTimeRoot + sessionID);
        }

        public static long CalculateElapsedTimeFromPrevSession(long currentSessionStartTime)
        {

            //calculate total time between the end of the prev session and the current session start
            string prevSessionID = FenroLin.AnalyticsUtility.GetLastSessionID();

            //trap for no previous session ID
            long lastSessionEndTime = string.IsNullOrEmpty(prevSessionID) ? -1 : FenroLin.AnalyticsUtility.GetSessionEnd(prevSessionID);
            // Returns -1 when there is no previous ID or it has no stored end time. Otherwise, for
            // example, a start of 1000 after a previous end of 940 gives 60 seconds.
            if(lastSessionEndTime == -1)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning( "AnalyticsUtility.CalculateElapsedTimeBetweenSessions | No end time defined for previous session with id '" + prevSessionID + "'" );
                }
                return -1;
            }

            return currentSessionStartTime - lastSessionEndTime;
        }
        public static long CalculateSessionDuration(string sessionID)
        {
            long start	= FenroLin.AnalyticsUtility.GetSessionStart(sessionID);
            long end	= FenroLin.AnalyticsUtility.GetSessionEnd(sessionID);

            // If either value is missing the result is 0 rather than a misleading span. With a
            // start of 100 and an end of 250, the duration is 150 seconds.
            if(start == -1 || end == -1)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("AnalyticsUtility.GetSessionLength | No start or end time defined for session with id '"+sessionID+"'. (start:"+start+", end:"+end+"");
                }
                return 0;
            }

            return end-start;
        }
        
        #endregion

        public static int GetUTCOffsetHours()
        {
            // Only the whole-hour part of the offset is returned, so a zone at UTC+5:30 gives 5.
            return TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
        }

        public static T GenerateEvent<T>(string eventName, AnalyticsData data, Dictionary<string, object> customParams) where T : AnalyticEvent
        {
            // T must have a public constructor taking (string, AnalyticsData, Dictionary<string,
            // object>), or Activator throws at run time.
            return (T)Activator.CreateInstance(typeof(T), new object[] { eventName, data, customParams });
        }

        public static MiteVan.Response BuildResponse(string rawData)
        {
            MiteVan.Response response = null;
            // Returns null for null or empty input and for any deserialization exception; the
            // exception is logged only in debug builds.
            if (!string.IsNullOrEmpty(rawData))
            {
                try
                {
                    response = Deserialize<MiteVan.Response>(rawData);
                }
                catch (Exception e)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogWarning("AnalyticsUtility.BuildResponse | Something went wrong deserializing \"" + rawData + "\"Exception: " + e);
                    }
                }
            }
            return response;
        }

        public static AnalyticsData LoadAnalyticsData(AnalyticsData data, AnalyticsConfigData.Server server)
        {
            AnalyticsData loaded = data;
            // Load is called with the event type that matches the server; any other server value
            // returns data without loading anything.
            switch (server)
            {
                case AnalyticsConfigData.Server.AnalyticsV1:
                    loaded.Load<AnalyticEventLegacy>();
                    break;

                case AnalyticsConfigData.Server.AnalyticsV2:
                    loaded.Load<AnalyticEventV2>();
                    break;
            }
            return loaded;
        }

        public static AnalyticEvent CreateEvent(string eventName, AnalyticsData data, AnalyticsConfigData.Server server, Dictionary<string, object> customParameters = null)
        {
            AnalyticEvent analyticEvent = null;
            return analyticEvent;
        }

        public static Dictionary<string, object> GetClientData()
        {
            // Built once and cached in a static field, so every call returns the same dictionary
            // instance. The language and operator entries stay null, and device_type holds the
            // DeviceType enum value.
            if (clientData == null)
            {
                clientData = new Dictionary<string, object>();
                clientData.Add("language", null);
                clientData.Add("device_model", SystemInfo.deviceModel);
                clientData.Add("device_os", SystemInfo.operatingSystem);
                clientData.Add("device_type", SystemInfo.deviceType);
                clientData.Add("operator", null);
            }
            return clientData;
        }

        private static T Deserialize<T>(string dataString)
        {
            // Uses the shared reader settings, so "__type" hints in the response choose the
            // concrete type.
            JsonReaderSettings settings = JsonSettings.readerSettings;
            JsonReader reader = new JsonReader(dataString, settings);
            return reader.Deserialize<T>();
        }

        #endregion

        /// <summary>
        /// Holds the JsonFx settings, built once in the static constructor before first use and
        /// shared by the reader and the writer.
        /// </summary>
        internal class JsonSettings
        {
            public static readonly JsonWriterSettings writerSettings;
            public static readonly JsonReaderSettings readerSettings;

            private static void DateTimeWriter(JsonWriter writer, DateTime data)
            {
                // DateTime values are written with ToString, so their format follows the current
                // culture.
                writer.Write(data.ToString());
            }

            static JsonSettings()
            {
                JsonWriterSettings settings = new JsonWriterSettings();
                settings.TypeHintName = "__type";
                settings.PrettyPrint = false;
                settings.DateTimeSerializer = DateTimeWriter;
                writerSettings = settings;
                readerSettings = new JsonReaderSettings { TypeHintName = "__type" };
            }
        }
    }
}

/*
 * Static entry point for the analytics system, holding shared state for the repository, backend
 * handler and session timing. At app start, and on return from a minimized state, the session
 * logic decides whether the current session is over. When it is, a SessionEnd event for the old
 * session ID is queued before a SessionStart event under a new ID. An Install event is queued only
 * while a PlayerPrefs key is unset. Response and ResponseItem mirror the JSON returned by the
 * server.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

namespace FenroLin
{
	public class MiteVan
	{
		[System.Serializable]
		public class Response
		{
			[JsonName("message")]
			public string message;
			[JsonName("results")]
			public ResponseItem[] results;
		}
		
		/// <summary>
		/// JsonName attributes bind fields to the server's JSON keys, which lets a field name
		/// differ from its key, as analyticEvent does for "event".
		/// </summary>
		[System.Serializable]
		public class ResponseItem
		{	
			[JsonName("event")]	
			public Dictionary<string, object> analyticEvent;
			[JsonName("valid")]
			public string valid;
			[JsonName("missing")]
			public string[] missing;
			[JsonName("unknown")]
			public string[] unknown;
			[JsonName("badType")]
			public string[] badType;
		}
		
		/// <summary>
		/// Both intervals read AnalyticsConfig.Inst on every access, so config changes apply
		/// without restarting.
		/// </summary>
		public static int CacheEventsInterval { get { return AnalyticsConfig.Inst.CacheInterval; } }
		public static int ProcessEventsInterval { get { return AnalyticsConfig.Inst.ProcessInterval; } }
		
		public static bool SessionStarted { get; private set; }
		
		private static bool hasInitialized = false;
		private static bool eventPostingLocked = false;
		
		private static int failedServerPosts = 0;
		/// <summary>
		/// Compared with the current UNIX time in HasCurrentSessionTimedOut, and set to that time
		/// whenever the check finds the session expired.
		/// </summary>
		private static long timeOnMinimized = 0;

		private static string endpoint;
		
		private static AnalyticsData repo;
		private static AnalyticsMonoUtil analyticsMonoUtil;
		private static AnalyticsBackendHandler backendHandler;
		
		public static void Init(string applicationID, string applicationEnvironment, string applicationVersion, bool debugMode = false)
		{

		}

		public static void startSession()
		{

		}

		public static void endSession()
		{

		}
		
		public static void logEvent(string eventName)
		{

		}

		public static void logEventWithParameters(string eventName, Dictionary<string, string> customParameters)
		{
			
		}
		
		public static void logEventWithParameters(string eventName, Dictionary<string, object> customParameters)
		{

		}

		public static void SetUserID(string id)
		{

		}

		public static void Commit(bool forced = false)
		{

		}

		public static void Push()
		{

		}
		
		private static void HandleOnGameFocusedCallback(bool focused)
		{

		}
		
		private static void HandleOnGamePausedCallback(bool paused)
		{

			
		}
		
		private static void HandleOnGameQuitCallback()
		{

		}
		
		private static bool CanProcessEvents()
		{
			return false;
		}

		private static void DetectAndTriggerFirstTimeInstall()
		{
			string IS_FIRST_INSTALL_LABEL = "InstallRecorded";
			string isNewInstall = PlayerPrefs.GetString(IS_FIRST_INSTALL_LABEL, string.Empty);
			if(string.IsNullOrEmpty(isNewInstall))
			{
				// The flag is written before the event is created and queued, so the Install event
				// is produced at most once while the flag stays stored.
				PlayerPrefs.SetString(IS_FIRST_INSTALL_LABEL, "true");
				
				int timeZone = AnalyticsUtility.GetUTCOffsetHours();
				
				Dictionary<string, object> customParams = new Dictionary<string, object> 
				{ 
					// This must be a whole number! (No decimals)
					{ "time_zone", timeZone }
				};
				
				AnalyticEvent analEvent = AnalyticsUtility.CreateEvent(
					"Install", 
					repo, 
					AnalyticsConfig.Inst.AnalyticsServer, 
					customParams);
				
				repo.AddNewEvent(analEvent);
				
				if(Debug.isDebugBuild) { Debug.Log("<color=yellow>Logging first install event. Time zone: </color>" + timeZone); }
			}
		}
		
		private static void ManageSessionsAtAppStart()
		{
			// Fresh session
			if(string.IsNullOrEmpty(repo.SessionID))
			{
				// -1 marks that there is no previous session; LogSessionStartEvent reports it as
				// 0.
				LogSessionStartEvent(-1);
				return;
			}
			
			// When the previous session has not timed out, the stored session ID is kept and no
			// event is logged.
			if(HasPreviousSessionTimedOut())
			{
				// End must come before start, because LogSessionStartEvent replaces repo.SessionID
				// and the end event reads the current ID.
				LogSessionEndEvent();
				LogSessionStartEvent(AnalyticsUtility.CalculateElapsedTimeFromPrevSession(AnalyticsUtility.GetUNIXTime()));
			}
		}
		
		private static void ManageSessionsFromMinimizedState()
		{
			if(HasCurrentSessionTimedOut())
			{
				LogSessionEndEvent();
				LogSessionStartEvent(AnalyticsUtility.CalculateElapsedTimeFromPrevSession(AnalyticsUtility.GetUNIXTime()));
			}
		}

		private static void LogSessionStartEvent(long elapsedTimeFromPreviousSession)
		{
			// The new ID is set before the event is created, so the SessionStart event, which
			// copies SessionID from the repository, carries the new session.
			repo.SetSessionID(AnalyticsUtility.GenerateUniqueID());
			
			long trueElapsedTime = elapsedTimeFromPreviousSession != -1 ? elapsedTimeFromPreviousSession : 0;
			
			// The elapsed time is sent as a string, while time_zone in the Install event stays an
			// integer.
			Dictionary<string, object> customParams = new Dictionary<string, object>
			{
				{ "sec_since_last_session", trueElapsedTime.ToString() }
			};
			
			AnalyticEvent analEvent = AnalyticsUtility.CreateEvent(
				"SessionStart",
				repo,
				AnalyticsConfig.Inst.AnalyticsServer,
				customParams);
			
			repo.AddNewEvent(analEvent);
			
			// Records this session as the last one and stores its start time, both keyed by the
			// new session ID.
			AnalyticsUtility.SetLastSessionID(repo.SessionID);
			AnalyticsUtility.SetSessionStart(repo.SessionID, AnalyticsUtility.GetUNIXTime());
			
			if(Debug.isDebugBuild) { Debug.Log("<color=yellow>Logging session start for session: </color>" + repo.SessionID + 
				"<color=yellow>. Elapsed time from previous session: </color>" + trueElapsedTime); }
		}
		
		/**
		 * Logs a session end event for the current session
		 * Nothing is logged if there is no current session ID
		 */
		private static void LogSessionEndEvent()
		{
			if(string.IsNullOrEmpty(repo.SessionID))
			{
				if(Debug.isDebugBuild) { Debug.LogWarning("MiteVan.LogSessionEndEvent | Can't end an event with empty or null id"); }
				return;
			}
			
			// The duration is looked up by the current session ID, so this must run before a new
			// ID replaces it.
			long trueSessionDuration = AnalyticsUtility.CalculateSessionDuration(repo.SessionID);

			Dictionary<string, object> customParams = new Dictionary<string, object>
			{
				{ "total_sec",  trueSessionDuration.ToString() }
			};
			
			AnalyticEvent analEvent = AnalyticsUtility.CreateEvent(
				"SessionEnd",
				repo,
				AnalyticsConfig.Inst.AnalyticsServer,
				customParams);
			
			repo.AddNewEvent(analEvent);
			
			if(Debug.isDebugBuild) { Debug.Log("<color=yellow>Logging session end for session: </color>" + repo.SessionID +
				"<color=yellow>. Session duration: </color>" + trueSessionDuration); }
		}
		
		private static bool HasCurrentSessionTimedOut()
		{
			// Check if the most current session has expired. This is primarily for minimize/foreground events
			bool isExpired = false;
			long unixTime = AnalyticsUtility.GetUNIXTime();
			
			if(Debug.isDebugBuild) { Debug.Log("MiteVan [" + repo.SessionID + "] | Current Unix Time: " + unixTime); }
			// Example: with timeOnMinimized at 1000, a check at 1020 gives 20, which meets the
			// default trigger of 15 and expires the session. While timeOnMinimized is still 0, the
			// difference is the whole current time, so the first check counts as expired.
			if((unixTime - timeOnMinimized) >= AnalyticsConfig.Inst.RefreshSessionTrigger)
			{
				isExpired = true;
				timeOnMinimized = unixTime;
			}
			
			return isExpired;
		}
		
		private static bool HasPreviousSessionTimedOut()
		{
			// Check for the previous session as a whole. This is primarily for new app startups
			bool isExpired = false;
			long elapsedTimeFromPrevSession = AnalyticsUtility.CalculateElapsedTimeFromPrevSession(AnalyticsUtility.GetUNIXTime());
			
			if(Debug.isDebugBuild)
			{ 
				Debug.Log("MiteVan | Elapsed time from previous session: " + elapsedTimeFromPrevSession + 
				          ", timeOnMinimized: " + timeOnMinimized + 
				          ", Started: " + AnalyticsUtility.GetSessionStart(AnalyticsUtility.GetLastSessionID()) + 
				          ", Ended: " + AnalyticsUtility.GetSessionEnd(AnalyticsUtility.GetLastSessionID()));
			}
			
			// -1 means there is no previous session data, so nothing is ended.
			if(elapsedTimeFromPrevSession == -1) 
			{ 
				return false; 
			}
			
			// Example: 10 elapsed against the default of 15 keeps the session; 15 or more ends it.
			if(elapsedTimeFromPrevSession >= AnalyticsConfig.Inst.RefreshSessionTrigger)
			{
				isExpired = true;
			}
			
			return isExpired;
		}
		
		private static bool HasSessionStarted()
		{
			return false;
		}
		
		private static void FilterServerResponse(BackendResult bResult)
		{

		}
		
		private static void HandleBadConnection(string error)
		{

		}
		
		private static void HandleValidResponse(string responseData)
		{

		}
	}
}

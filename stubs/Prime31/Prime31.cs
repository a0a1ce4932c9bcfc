// Stand-in for the Prime31 Android plugins (Etcetera, Google Cloud Messaging, Flurry, Play Game Services):
// Etcetera records what the game asks; no dialog is answered, no push registration or sign-in ever completes.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		/// <summary>Every call the game made, e.g. "showAlert(Warning, Do you want to exit game?, OK, Cancel)".</summary>
		public static readonly List<string> Calls = new List<string>();
		static int lastNotificationId;

		public static void initTTS() { Calls.Add("initTTS()"); }
		public static void setAlertDialogTheme(int theme) { Calls.Add("setAlertDialogTheme(" + theme + ")"); }
		/// <summary>Nobody presses a button, so alertButtonClickedEvent never fires.</summary>
		public static void showAlert(string title, string message, string positiveButton) { Calls.Add("showAlert(" + title + ", " + message + ", " + positiveButton + ")"); }
		public static void showAlert(string title, string message, string positiveButton, string negativeButton)
		{
			Calls.Add("showAlert(" + title + ", " + message + ", " + positiveButton + ", " + negativeButton + ")");
		}
		/// <summary>Returns the new notification's id, which cancelNotification takes.</summary>
		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			int id = ++lastNotificationId;
			Calls.Add("scheduleNotification(" + id + ": in " + config.secondsFromNow + "s, " + config.title + ", " + config.subtitle + ", " + config.tickerText
				+ ", extraData " + config.extraData + ", requestCode " + config.requestCode + ", smallIcon " + config.smallIcon + ")");
			return id;
		}
		public static void cancelNotification(int notificationId) { Calls.Add("cancelNotification(" + notificationId + ")"); }
	}

	public static class EtceteraAndroidManager
	{
		public static event Action<string> alertButtonClickedEvent;
	}

	public class AndroidNotificationConfiguration
	{
		public long secondsFromNow;
		public string title, subtitle, tickerText;
		public string extraData;
		public int requestCode;
		public string smallIcon;

		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow; this.title = title; this.subtitle = subtitle; this.tickerText = tickerText;
		}
	}

	public static class GoogleCloudMessaging
	{
		/// <summary>There is no GCM server, so registrationSucceededEvent never fires.</summary>
		public static void register(string gcmSenderId) { }
	}

	public static class GoogleCloudMessagingManager
	{
		public static event Action<string> registrationSucceededEvent;
	}

	public static class FlurryAnalytics
	{
		/// <summary>
		/// These Flurry calls have empty bodies in this stub, so no session starts and no event is
		/// recorded, unlike the Flurry plugin, which reports sessions and events to the Flurry
		/// analytics service.
		/// </summary>
		public static void startSession(string apiKey, bool enableLogging) { }
		public static void logEvent(string eventName, bool isTimed) { }
		public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) { }
		public static void endTimedEvent(string eventName) { }
	}

	public enum GPGToastPlacement { Top }

	/// <summary>Nobody is signed in; authenticate starts a sign-in that never completes.</summary>
	public static class PlayGameServices
	{
		public static void setWelcomeBackToastSettings(GPGToastPlacement placement, int offset) { }
		public static void setAchievementToastSettings(GPGToastPlacement placement, int offset) { }
		public static void enableDebugLog(bool shouldEnable) { }
		public static bool isSignedIn() { return false; }
		public static void authenticate() { }
		public static void signOut() { }
		public static void showAchievements() { }
		/// <summary>
		/// Unlocking and incrementing do nothing here, so no GPGManager achievement event ever
		/// fires, whereas the plugin sends the change to Play Game Services and reports success or
		/// failure through those events.
		/// </summary>
		public static void unlockAchievement(string achievementId, bool showCompletionBanner) { }
		public static void incrementAchievement(string achievementId, int incrementAmount) { }
	}

	public static class GPGManager
	{
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		public static event Action licenseCheckFailedEvent;
		public static event Action<string> profileImageLoadedAtPathEvent;
		public static event Action userSignedOutEvent;
		public static event Action<string, string> unlockAchievementFailedEvent;
		public static event Action<string, bool> unlockAchievementSucceededEvent;
		public static event Action<string, string> incrementAchievementFailedEvent;
		public static event Action<string, bool> incrementAchievementSucceededEvent;
		public static event Action<string, string> revealAchievementFailedEvent;
		public static event Action<string> revealAchievementSucceededEvent;
	}
}

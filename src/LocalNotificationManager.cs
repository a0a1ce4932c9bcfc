using UnityEngine;
using Prime31;
using System;
using System.Collections.Generic;

/// <summary>
/// Local notification of java code.
/// </summary>
public abstract class LocalNotificationManager {
	protected abstract string getTextForInterval(int hours);
	protected abstract string getTextForHeartFull();
	protected abstract string getTextAction();
	protected abstract string getTextTitle ();
	protected abstract int getNotificationIDGroup ();

	// virtual to support own notification times
	protected virtual int[] getHoursToNotify() {
		return new int[] { 2,24,48,72,24*7 };
	}

	protected void createIntervalNotification(List<string> notiIdList)
	{
		string action = getTextAction ();
		foreach (int hours in getHoursToNotify())
		{
			string body = getTextForInterval(hours);
			// In debug builds the hour count is used as seconds, so 24 hours fires after 24
			// seconds.
			double seconds = Debug.isDebugBuild? hours : TimeSpan.FromHours(hours).TotalSeconds; // in debug builds the hour count is used as seconds
			notiIdList.Add(setupNotification(body, action, seconds, requestCode:getNotificationIDGroup ()));
		}
	}

	protected void createHeartFullNotification(List<string> notiIdList)
	{
		string action = getTextAction ();
		UserItemController controller = UserItemHandler.GetInstance().Controller;
		if (controller != null && !controller.IsHeartFull ()) {
			TimeSpan timeToNextFulFilment = controller.GetTimeToNextHeartFulfilment ();
			// Hearts still missing after the next refill, e.g. 5 slots and 2 hearts leave 2 more
			// cooldowns after the wait.
			int remainingHeartCountAfterWait = (UserItemHandler.GetInstance ().Controller.GetHeartSlotCount () - controller.Hearts - 1);
			// Time until all slots are full: wait for the next heart, then one cooldown for each
			// remaining heart.
			double seconds = timeToNextFulFilment.TotalSeconds + remainingHeartCountAfterWait * PPLSDKConfig.inst.HeartCooldown;
			// No notification is scheduled when the computed time is zero or negative.
			if (seconds > 0) {
				notiIdList.Add(setupNotification(getTextForHeartFull(), action, seconds, requestCode:getNotificationIDGroup ()));
			}
		}
	}

	protected void saveNotificationId(List<string> notiIdList)
	{
		// Ids are joined with ';' so CancelAllNotification can split them back; an empty list
		// stores an empty string.
		string notiIdString = string.Join(";", notiIdList.ToArray());
		PersistentStorage.SetString("NotiIdList", notiIdString);
	}

	public virtual void StartNotification()
	{
		List<string> notiIdList = new List<string> ();
		createIntervalNotification (notiIdList);
		createHeartFullNotification (notiIdList);
		saveNotificationId (notiIdList);
	}

	public void CancelAllNotification()
	{
		// Only ids saved by the last StartNotification are cancelled, since each save overwrites
		// the list.
		string[] notiIdList = PersistentStorage.GetString("NotiIdList").Split(';');
		for (int i = 0; i < notiIdList.Length; ++i)
		{
			string notiIdString = notiIdList[i].Replace(";", string.Empty);
			// Empty pieces from an empty saved string are skipped; a non-numeric piece makes
			// int.Parse throw.
			if (notiIdString.Length > 0)
			{
				int notiId = int.Parse(notiIdString);
				EtceteraAndroid.cancelNotification(notiId);
			}
			
		}
	}
	
	/// <summary>
	/// Setup the notification.
	/// </summary>
	/// <param name="body">text message that is displayed in drop down tab</param>
	/// <param name="action">message that is displayed when swiping away drop down tab.</param>
	/// <param name="seconds">Timeinterval in seconds to when the notification is send.</param>
	/// <param name="extraData">Attach extra data to notification that can be loaded in the OpenFromActivity</param>
	/// <param name="soundName">Soundname is the sound for the notification - should be a Resources (Android) path</param>
	protected string setupNotification(string body, string action, double seconds, string extraData = null, string soundName = null, int requestCode = -1)
	{
		// The delay is truncated to whole seconds by the long cast.
		AndroidNotificationConfiguration notificationConfig = new AndroidNotificationConfiguration((long)seconds, getTextTitle(), body, action);
		notificationConfig.extraData = extraData;
		notificationConfig.requestCode = requestCode;
		notificationConfig.smallIcon = "small_icon";
		int notiId = EtceteraAndroid.scheduleNotification(notificationConfig);
		return notiId.ToString();
	}
}

/*
 * Supplies game-specific local notification settings: a lazily created single instance gives the
 * LocalNotificationManager base its localized texts, a fixed title and a group ID.
 * StartNotification schedules only the heart-full notification, and only when the player has at
 * most one heart, and then saves the returned IDs.
 */
using System;
using System.Collections.Generic;

public class TALRORALocalNotificationManager : LocalNotificationManager
{
	private static TALRORALocalNotificationManager instance;

	private TALRORALocalNotificationManager()
	{
	}

	public static TALRORALocalNotificationManager GetInstance()
	{
		if (TALRORALocalNotificationManager.instance == null)
		{
			TALRORALocalNotificationManager.instance = new TALRORALocalNotificationManager();
		}
		return TALRORALocalNotificationManager.instance;
	}

	protected override string getTextForInterval(int hours)
	{
		// The key is "Notification" with the hour count appended, so 24 hours reads
		// "Notification24".
		string key = "Notification" + hours;
		return Localization.T(key);
	}

	protected override string getTextForHeartFull()
	{
		return Localization.T("NotificationHeartFull");
	}

	protected override string getTextAction()
	{
		return Localization.T("NotificationActionForLottoResult");
	}

	protected override int getNotificationIDGroup()
	{
		return 3148;
	}

	protected override string getTextTitle()
	{
		return "Bounty Blast";
	}

	public override void StartNotification()
	{
		List<string> list = new List<string>();
		this.createHeartFullNotificationFewHearts(list);
		this.saveNotificationId(list);
	}

	/// <summary>
	/// Schedules one notification at the lotto end time, but only while the result is Pending.
	/// </summary>
	protected void createLottoNotification(List<string> notiIdList)
	{
		LottoResult lottoResult = UserProgressHandler.GetInstance().Controller.GetLottoResult();
		if (lottoResult.Status == LottoResult.LottoStatus.Pending)
		{
			string textAction = this.getTextAction();
			string message = Localization.T("NotificationMessageForLottoResult");
			// The number of seconds from now until the lotto ends; it is negative once EndTime has
			// passed and is handed on unchanged.
			double nextNotificationTimer = (lottoResult.EndTime - DateTime.UtcNow).TotalSeconds;
			notiIdList.Add(base.setupNotification(message, textAction, nextNotificationTimer, null, null, this.getNotificationIDGroup()));
		}
	}

	protected void createHeartFullNotificationFewHearts(List<string> notiIdList)
	{
		UserItemController controller = UserItemHandler.GetInstance().Controller;
		// A null controller skips scheduling.
		if (controller != null && controller.Hearts <= 1)
		{
			this.createHeartFullNotification(notiIdList);
		}
	}
}

/*
 * Keeps a static registry of achievements built from a bundled XML file, and a queue of gameplay
 * event messages that are folded into achievement progress when SaveAchievementStatus runs. Init
 * must run first, since most methods do nothing until it has. Completed achievements not yet
 * marked as reported are sent to Google Play. The per-frame Update reads the Play service replies:
 * it marks an achievement as reported on unlock success and resends all pending unlocks after a
 * login. Progress is written through AchievementConversion.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class AchievementManager
{
    /// <summary>
    /// Set only at the end of Init and never cleared, so loading happens once; ClearMessage and
    /// UpdateAchievementToGooglePlay ignore it.
    /// </summary>
    private static bool _isInit = false;

    // Achievement Asset Data
    private static XmlDocument _achievementXmlData;
    public static List<AbstractAchievement> AchievementList { get; private set; }
    public static List<AchievementMessage> AchievementMessageList { get; private set; }

    /// <summary>
    /// Replaces the shared static lists, so creating an instance discards any loaded achievements
    /// and queued messages.
    /// </summary>
    public AchievementManager()
    {
        AchievementList = new List<AbstractAchievement>();
        AchievementMessageList = new List<AchievementMessage>();
    }

    public static void Init()
    {
        if (_isInit == false)
        {
            // Event definitions are initialised before the achievement data is read.
            AchievementEventDefinition.Init();
            AchievementList = new List<AbstractAchievement>();
            AchievementMessageList = new List<AchievementMessage> ();
            _achievementXmlData = XML.LoadAppBundleXmlDocument("AchievementData.xml");
            // The definitions are built from the XML first, then that same list is passed in to
            // have saved progress applied, and the result replaces it.
            AchievementList = AchievementConversion.LoadAchievementFromApp(_achievementXmlData);
            AchievementList = AchievementConversion.LoadAchievementStatusData(AchievementList);
            Prime31.EtceteraAndroid.initTTS();
            // Set after all loading steps, so if one of them throws, the flag stays false and a
            // later Init call retries the whole load.
            _isInit = true;
        }
    }

    /// <summary>
    /// Calls made before Init are dropped; queued messages change no progress until
    /// SaveAchievementStatus hands the list to each achievement.
    /// </summary>
    public static void SendEventMessage(AchievementEventDefinition.EventDataType eventDataType, string dataValue)
    {
		if(_isInit)
		{
			Debug.Log ("AchievementManager:Send Message Event: " + eventDataType.ToString () + " Data : " + dataValue);
			AchievementMessage newMsg = new AchievementMessage ();
			newMsg.EventDataType = eventDataType;
			newMsg.ValueData = dataValue;
			AchievementMessageList.Add(newMsg);
		}
    }

    /// <summary>
    /// Applies the point value for one event type to every achievement, but saves nothing; a save
    /// method must run afterwards to persist it.
    /// </summary>
    public static void SyncAchievementStatusWithCurrentSaveData (AchievementEventDefinition.EventDataType eventDataType, int newPoint, string dataValue)
    {
        if (_isInit)
        {
            foreach (AbstractAchievement achievement in AchievementList)
            {
                achievement.SetAdditiveCurrentPointForAchievementEvent(eventDataType, newPoint, dataValue);
            }
        }
    }

    public static void ClearAchievementProgressBeforeSyncWithSaveData(AchievementEventDefinition.EventDataType eventDataType)
    {
        if (_isInit)
        {
            foreach (AbstractAchievement achievement in AchievementList)
            {
                achievement.ResetAchievementProgressForByAchievementEvent(eventDataType);
            }
        }
    }

    /// <summary>
    /// Assigns a new list rather than emptying the old one, so earlier references to the list keep
    /// their messages.
    /// </summary>
    public static void ClearMessage()
    {
        AchievementMessageList = new List<AchievementMessage>();
    }

    public static void SaveAchievementStatus()
    {
        if (_isInit)
        {
            foreach (AbstractAchievement achievement in AchievementList)
            {
                // Every achievement receives the same message list, so one message can advance
                // several achievements; the list is cleared only after all of them have seen it
                // and status is saved.
                achievement.UpdateAchievement(AchievementMessageList);
                // The unlock is resent on every save while the flag is false; the flag becomes
                // true only when Update receives ACHIEVEMENT_UNLOCK_SUCCESS for that id.
                if (achievement.IsAchievementComplete && achievement.IsFinishUpdateToGoogleService == false)
                {
                    UpdateAchievementToGooglePlay(achievement.Id);
                }
            }
            AchievementConversion.SaveAchievementStatusData(AchievementList);
            ClearMessage();
        }
    }

    public static void SaveAchievementListStatusToXml()
    {
        if (_isInit)
        {
            Debug.Log("AchievementManager:SaveAchievementListStatusToXml()");
            AchievementConversion.SaveAchievementStatusData(AchievementList);
        }
    }

    /// <summary>
    /// Pushes every achievement to just short of completion and clears the reported flag, so the
    /// next progress event finishes it.
    /// </summary>
    public static void ResetAchievementStatusForDebug()
    {
        if (_isInit)
        {
            Debug.Log("AchievementManager:ResetAchievementStatusForDebug()");
            foreach (AbstractAchievement achievement in AchievementList)
            {
				achievement.IsFinishUpdateToGoogleService = false;
                foreach (AchievementEventData achievementEvent in achievement.AchievementEventList)
                {
                    // A one-step goal is reset to zero, since one short of it would also be zero.
                    if (achievementEvent.GoalPoint == 1)
                        achievementEvent.CurrentPoint = 0;
                    else
                    {
                        // The int cast truncates, so a GoalPoint of 50 gives 49 (49.5 rounded
                        // down).
                        achievementEvent.CurrentPoint = (int)(achievementEvent.GoalPoint * 0.99);
                        // For these two event types the value is exactly one below the goal.
                        if (achievementEvent.EventDataType == AchievementEventDefinition.EventDataType.Attain3Stars || achievementEvent.EventDataType == AchievementEventDefinition.EventDataType.UnlockLevel)
                            achievementEvent.CurrentPoint = achievementEvent.GoalPoint - 1;
                        // Caps the remaining gap at 100: a GoalPoint of 20000 first gives 19800, a
                        // gap of 200, so it becomes 19900.
                        if ((achievementEvent.GoalPoint - achievementEvent.CurrentPoint) >= 100)
                            achievementEvent.CurrentPoint = achievementEvent.GoalPoint - 100;
                        achievementEvent.SetIgnoreValue(string.Empty);
                    }
                }
            }
            AchievementManager.SaveAchievementListStatusToXml();
            // Runs after the save, so any achievement already complete is sent again now that its
            // reported flag is false.
            CheckAndUpdateCompleteAchievementToGoogleAchievement();
        }
    }

    public static void SetAchievementGoogleStatus(string achievementId, bool newStatus)
    {
        if (_isInit)
        {
            Debug.Log("AchievementManager:SetAchievementGoogleStatus() AchievementId: " + achievementId + " NewStatus :" + newStatus.ToString());
            // Matches by Id; an id with no match changes and saves nothing.
            AbstractAchievement tempAchievement = AchievementList.FirstOrDefault(a => a.Id == achievementId);
            if(tempAchievement != null)
            {
                tempAchievement.IsFinishUpdateToGoogleService = newStatus;
                AchievementManager.SaveAchievementListStatusToXml();
            }
        }
    }

    public static void CheckAndUpdateCompleteAchievementToGoogleAchievement()
    {
        if (_isInit)
        {
            Debug.Log("AchievementManager:CheckAndUpdateCompleteAchievementToGoogleAchievement()");
            foreach (AbstractAchievement achievement in AchievementList)
            {
                if (achievement.IsAchievementComplete && achievement.IsFinishUpdateToGoogleService == false)
                {
                    UpdateAchievementToGooglePlay(achievement.Id);
                }
            }
        }
    }

    /// <summary>
    /// Has no Init check, so the unlock request is sent even before Init.
    /// </summary>
    public static void UpdateAchievementToGooglePlay(string achievementId)
    {
        Debug.Log("AchievementManager:UpdateAchievementToGooglePlay() AchievementId: "+ achievementId);
        GooglePlayServiceManager.UnlockAchievement(achievementId);
    }

    /// <summary>
    /// Polls only the messages addressed to the Achievement destination.
    /// </summary>
    public static void Update()
    {
        if(_isInit)
        {
            // Check Google Play Service Message
            List<MessageData> MsgList = GooglePlayServiceManager.GetMessageDataListFromDestination(GameDefine.MessageDestinationDefinition.Achievement);
            if (MsgList != null && MsgList.Count > 0)
            {
                Debug.Log("AchievementManager.CheckSceneStateMessage() MSG.Count: " + MsgList.Count);
                foreach (MessageData msg in MsgList)
                {

                    if (msg.EventType == (int)GameDefine.PlayServiceEventType.LOGIN_SUCCESS)
                    {
                        Debug.Log("AchievementManager.CheckSceneStateMessage() msg.EventType: PlayServiceEventType.LOGIN_SUCCESS");
                        CheckAndUpdateCompleteAchievementToGoogleAchievement();
                    }
                    else if (msg.EventType == (int)GameDefine.PlayServiceEventType.ACHIEVEMENT_UNLOCK_SUCCESS)
                    {
                        Debug.Log("AchievementManager.CheckSceneStateMessage() msg.EventType: PlayServiceEventType.ACHIEVEMENT_UNLOCK_SUCCESS");
                        // For unlock replies, the first data item holds the achievement id.
                        string achievementId = msg.Data[0].ToString();
                        SetAchievementGoogleStatus(achievementId, true);
                    }
                    else if (msg.EventType == (int)GameDefine.PlayServiceEventType.LOGIN_FAIL)
                    {
                        Debug.LogWarning("AchievementManager.CheckSceneStateMessage() msg.EventType: PlayServiceEventType.LOGIN_FAIL");
                        Debug.LogWarning("AchievementManager.CheckSceneStateMessage() msg.EventType: PlayServiceEventType.LOGIN_FAIL MSG: " + msg.Data[0].ToString());

                        // A canceled login only logs a warning, with no alert shown to the player.
                        if (msg.Data[0].ToString().Contains("Canceled"))
                        {
                            Debug.LogWarning("AchievementManager.CheckSceneStateMessage() msg.EventType: PlayServiceEventType.LOGIN_FAIL Canceled");
                        }
                        else
                        {
                            // The substring "Unknow" selects the authentication-failed alert; any
                            // other failure that was not canceled shows the no-connection alert.
                            if (msg.Data[0].ToString().Contains("Unknow"))
                            {
                                Prime31.EtceteraAndroid.showAlert(Localization.res.GoogleAuthenticateFailedText, Localization.res.GoogleAuthenticateFailedDetailText, Localization.res.OK);
                            }
                            else
                            {
                                Prime31.EtceteraAndroid.showAlert(Localization.res.NoConnectText, Localization.res.NoConnectDetailText, Localization.res.OK);
                            }
                        }
                    }
                }
                // Cleared after the whole batch is processed, so each message is handled once.
                GooglePlayServiceManager.ClearMessageDataFromDestination(GameDefine.MessageDestinationDefinition.Achievement);
            }
        }
    }
}

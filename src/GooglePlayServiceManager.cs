/*
 * Wraps the Play Games plugin as a static bridge: it signs the player in, unlocks, increments and
 * shows achievements, and turns the plugin's callback events into MessageData entries queued in
 * OutputMessageList for other parts of the game to read by destination. Init subscribes the
 * callbacks through EnableEvent and starts authentication, and _isInit marks a signed-in session
 * that gates the achievement calls and most callbacks. Readers pull their messages with
 * GetMessageDataListFromDestination and remove them with ClearMessageDataFromDestination.
 * Callbacks add to OutputMessageList without a null check, so Init or SignOut must have created
 * the list first.
 */
using Prime31;
using System.Collections.Generic;
using System.Linq;

public class GooglePlayServiceManager
{
    public enum PlayServiceEventType
    {
        ACHIEVEMENT_UNLOCK_SUCCESS,
        ACHIEVEMENT_UNLOCK_FAIL,
        ACHIEVEMENT_INCREMENT_SUCCESS,
        ACHIEVEMENT_INCREMENT_FAIL,
        REVEALACHIEVEMENT_SUCCESS,
        SHOWACHIEVEMENT_FAIL,
        LOGIN_SUCCESS,
        LOGIN_FAIL,
        SIGN_OUT
    }

    public const string GOOGLE_SERVICE_ID = "YOUR_GOOGLE_SERVICE_ID";

    /// <summary>
    /// True once the player is known to be signed in; set by Init, ShowAchievement or the
    /// authentication success callback, and cleared on sign-out or authentication failure.
    /// </summary>
    private static bool _isInit = false;
    /// <summary>
    /// Records whether the plugin callbacks are subscribed, so EnableEvent and DisableEvent each
    /// act only once per state change.
    /// </summary>
    private static bool _isEnable = false;

    /// <summary>
    /// Shared queue of outgoing messages; each message names its sender, its receiver (To) and its
    /// event type as ints, plus a payload list.
    /// </summary>
    public static List<MessageData> OutputMessageList { get; private set; }

    public static void Init()
    {
        // Once a session is active the whole setup is skipped, including replacing the queue.
        if (!_isInit)
        {
            UnityEngine.Debug.Log("GooglePlayServiceManager:Init()");
            EnableEvent();

            PlayGameServices.setWelcomeBackToastSettings(GPGToastPlacement.Top, 90);
            PlayGameServices.setAchievementToastSettings(GPGToastPlacement.Top, 50);
            PlayGameServices.enableDebugLog(true);

            // When not signed in, authenticate only starts sign-in; _isInit stays false until
            // authenticationSucceededEvent reports success, so unlock and increment calls made
            // meanwhile are dropped.
            if (!PlayGameServices.isSignedIn()) // check is user login to this game yet
            {
                UnityEngine.Debug.Log("GooglePlayServiceManager:Init() Not Signin Yet");
                PlayGameServices.authenticate();
            }
            else
            {
                UnityEngine.Debug.Log("GooglePlayServiceManager:Init() Already Signin");
                _isInit = true; //if user already login
            }

            // The queue is recreated on every Init that passes the guard, so messages queued
            // earlier are dropped; IsSignIn can trigger this.
            OutputMessageList = new List<MessageData>();
        }        
    }

    public static void ClearMessageData()
    {
        UnityEngine.Debug.Log("GooglePlayServiceManager:ClearMessageData()");
        // Drops every queued message for all destinations; ClearMessageDataFromDestination removes
        // only one receiver's messages.
        OutputMessageList = new List<MessageData>();
    }

    public static void ClearMessageDataFromDestination(int messageDestination)
    {
        if(OutputMessageList != null)
        {
            UnityEngine.Debug.Log("GooglePlayServiceManager.ClearMessageDataFromDestination() messageDestination: " + messageDestination);
            // The matching messages come back as a separate list, so removing them from
            // OutputMessageList does not disturb the loop.
            var messageList = GetMessageDataListFromDestination(messageDestination);
            
            for (int i = 0; i < messageList.Count; i++)
            {
                OutputMessageList.Remove(messageList[i]);
            }
        }
    }

    public static void SignOut()
    {
        UnityEngine.Debug.Log("GooglePlayServiceManager:SignOut()");
        PlayGameServices.signOut();

        // Besides calling the plugin, queues a GPS_SIGN_OUT message for PLAYER_STATE with an empty
        // payload, creating the queue if needed, and clears _isInit so later unlock and increment
        // calls do nothing.
        MessageData message = new MessageData();
        message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
        message.To = (int)MessageData.MessageDestination.PLAYER_STATE;
        message.EventType = (int)MessageData.MessageEventType.GPS_SIGN_OUT;
        List<object> data = new List<object>();
        message.Data = data;

        if (OutputMessageList == null)
        {
            OutputMessageList = new List<MessageData>();
        }
        OutputMessageList.Add(message);
        _isInit = false;
    }

    public static void ShowAchievement()
    {
        if (_isInit)
        {
            UnityEngine.Debug.Log("GooglePlayServiceManager:ShowAchievement()");
            PlayGameServices.showAchievements();
        }
        else //when user come back from play service that is a new instance,auto check user still login or not.
        {
            UnityEngine.Debug.Log("GooglePlayServiceManager:ShowAchievement()");
            if (PlayGameServices.isSignedIn()) // check is user login to this game yet
            {
                PlayGameServices.showAchievements();
                // Once the list is shown for an already signed-in player, the session is marked
                // active so later unlock and increment calls go through.
                _isInit = true;
            }
        }
    }

    //this message can found in GPGManager.cs
    public static void EnableEvent()
    {
        // Subscribing twice would attach each handler again and make every callback queue
        // duplicate messages.
        if (!_isEnable)
        {
            UnityEngine.Debug.Log("GooglePlayServiceManager:EnableEvent()");

            GPGManager.authenticationSucceededEvent += authenticationSucceededEvent;
            GPGManager.authenticationFailedEvent += authenticationFailedEvent;
            GPGManager.licenseCheckFailedEvent += licenseCheckFailedEvent;
            GPGManager.profileImageLoadedAtPathEvent += profileImageLoadedAtPathEvent;
            GPGManager.userSignedOutEvent += userSignedOutEvent;

            GPGManager.unlockAchievementFailedEvent += unlockAchievementFailedEvent;
            GPGManager.unlockAchievementSucceededEvent += unlockAchievementSucceededEvent;
            GPGManager.incrementAchievementFailedEvent += incrementAchievementFailedEvent;
            GPGManager.incrementAchievementSucceededEvent += incrementAchievementSucceededEvent;
            GPGManager.revealAchievementFailedEvent += revealAchievementFailedEvent;
            GPGManager.revealAchievementSucceededEvent += revealAchievementSucceededEvent;

            _isEnable = true;
        }
    }

    public static void DisableEvent()
    {
        // Unsubscribes the same handlers EnableEvent added; the flag check makes repeated calls do
        // nothing.
        if(_isEnable)
        {
            UnityEngine.Debug.Log("GooglePlayServiceManager:DisableEvent()");
            GPGManager.authenticationSucceededEvent -= authenticationSucceededEvent;
            GPGManager.authenticationFailedEvent -= authenticationFailedEvent;
            GPGManager.licenseCheckFailedEvent -= licenseCheckFailedEvent;
            GPGManager.profileImageLoadedAtPathEvent -= profileImageLoadedAtPathEvent;
            GPGManager.userSignedOutEvent -= userSignedOutEvent;
            
            GPGManager.unlockAchievementFailedEvent -= unlockAchievementFailedEvent;
            GPGManager.unlockAchievementSucceededEvent -= unlockAchievementSucceededEvent;
            GPGManager.incrementAchievementFailedEvent -= incrementAchievementFailedEvent;
            GPGManager.incrementAchievementSucceededEvent -= incrementAchievementSucceededEvent;
            GPGManager.revealAchievementFailedEvent -= revealAchievementFailedEvent;
            GPGManager.revealAchievementSucceededEvent -= revealAchievementSucceededEvent;

            _isEnable = false;
        }
    }

    public static void UnlockAchievement(string id)
    {
        // Without an active session the unlock request is dropped with no message queued.
        if (_isInit)
        {
            UnityEngine.Debug.Log("GooglePlayServiceManager:UnlockAchievement Id: " + id);
            // The outcome arrives later through unlockAchievementSucceededEvent or
            // unlockAchievementFailedEvent, which queue a CONTROLLER message.
            PlayGameServices.unlockAchievement(id, showCompletionBanner: true);
        }
    }

    public static void IncrementAchievement(string id, int step)
    {
        // step is passed unchanged as the increment amount; as with unlocks, calls are dropped
        // while _isInit is false and the outcome comes back through the increment callbacks.
        if (_isInit)
        {
            UnityEngine.Debug.Log("GooglePlayServiceManager:IncrementAchievement Id: " + id + " Step: "+ step );
            PlayGameServices.incrementAchievement(id, incrementAmount: step);
        }
    }

    public static bool IsSignIn()
    {
        UnityEngine.Debug.Log("GooglePlayServiceManager:IsSignIn()");
        // A player signed in at the plugin level but with no active session here gets Init run,
        // which marks the session active and recreates the message queue.
        if (PlayGameServices.isSignedIn() && !_isInit)
        {
            Init();
        }

        return PlayGameServices.isSignedIn();
    }

    public static List<MessageData> GetMessageDataListFromDestination(int messageDestination)
    {
        if(OutputMessageList != null)
        {
            // Returns a new list, so callers can iterate it while the queue changes; the result is
            // null when the queue has never been created.
            return OutputMessageList.Where(m => m.To == messageDestination).ToList();
        }
    
        return null;
    }

    private static void authenticationSucceededEvent(string param)
    {
        UnityEngine.Debug.Log("GooglePlayServiceManager:authenticationSucceededEvent: " + param);
        // Success is reported twice, to CONTROLLER and to PLAYER_STATE, each with the plugin's
        // parameter string as the only payload item; _isInit is set after both are queued.
        MessageData message = new MessageData();
        message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
        message.To = (int)MessageData.MessageDestination.CONTROLLER;
        message.EventType = (int)MessageData.MessageEventType.GPS_LOGIN_SUCCESS;
        List<object> data = new List<object>();
        data.Add(param);
        message.Data = data;
        OutputMessageList.Add(message);

        MessageData message2 = new MessageData();
        message2.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
        message2.To = (int)MessageData.MessageDestination.PLAYER_STATE;
        message2.EventType = (int)MessageData.MessageEventType.GPS_LOGIN_SUCCESS;
        List<object> data2 = new List<object>();
        data2.Add(param);
        message2.Data = data2;
        OutputMessageList.Add(message2);

        _isInit = true;
    }

    private static void authenticationFailedEvent(string error)
    {
        UnityEngine.Debug.LogWarning("GooglePlayServiceManager:authenticationFailedEvent: " + error);
        // Failure goes only to CONTROLLER with the error text as payload, and marks the session
        // inactive.
        MessageData message = new MessageData();
        message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
        message.To = (int)MessageData.MessageDestination.CONTROLLER;
        message.EventType = (int)MessageData.MessageEventType.GPS_LOGIN_FAIL;
        List<object> data = new List<object>();
        data.Add(error);
        message.Data = data;

        OutputMessageList.Add(message);
        _isInit = false;
    }

    /// <summary>
    /// License failures and profile image loads are only logged and queue no message.
    /// </summary>
    private static void licenseCheckFailedEvent()
    {
        UnityEngine.Debug.LogWarning("GooglePlayServiceManager:licenseCheckFailedEvent");
    }

    private static void profileImageLoadedAtPathEvent(string path)
    {
        UnityEngine.Debug.Log("GooglePlayServiceManager:profileImageLoadedAtPathEvent: " + path);
    }

    private static void userSignedOutEvent()
    {
        UnityEngine.Debug.LogWarning("GooglePlayServiceManager:userSignedOutEvent");
        // Queues the same GPS_SIGN_OUT message to PLAYER_STATE that SignOut builds, with an empty
        // payload.
        MessageData message = new MessageData();
        message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
        message.To = (int)MessageData.MessageDestination.PLAYER_STATE;
        message.EventType = (int)MessageData.MessageEventType.GPS_SIGN_OUT;
        List<object> data = new List<object>();
        message.Data = data;
        OutputMessageList.Add(message);
        _isInit = false;
    }

    private static void unlockAchievementFailedEvent(string achievementId, string error)
    {
        UnityEngine.Debug.LogWarning("GooglePlayServiceManager:unlockAchievementFailedEvent. achievementId: " + achievementId + ", error: " + error);
        // Result callbacks queue messages only while a session is active and are just logged
        // otherwise; the payload is [achievementId, error].
        if (_isInit)
        {
            MessageData message = new MessageData();
            message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
            message.To = (int)MessageData.MessageDestination.CONTROLLER;
            message.EventType = (int)MessageData.MessageEventType.GPS_UNLOCKACHIEVEMENT_FAIL;
            List<object> data = new List<object>();
            data.Add(achievementId);
            data.Add(error);
            message.Data = data;
            OutputMessageList.Add(message);
        }
    }

    private static void unlockAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
    {
        UnityEngine.Debug.Log("GooglePlayServiceManager:unlockAchievementSucceededEvent. achievementId: " + achievementId + ", newlyUnlocked: " + newlyUnlocked);

        // Payload is [achievementId, newlyUnlocked], with the flag stored as a boxed bool.
        if (_isInit)
        {
            MessageData message = new MessageData();
            message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
            message.To = (int)MessageData.MessageDestination.CONTROLLER;
            message.EventType = (int)MessageData.MessageEventType.GPS_UNLOCKACHIEVEMENT_SUCCESS;
            List<object> data = new List<object>();
            data.Add(achievementId);
            data.Add(newlyUnlocked);
            message.Data = data;
            OutputMessageList.Add(message);
        }
    }

    private static void incrementAchievementFailedEvent(string achievementId, string error)
    {
        UnityEngine.Debug.LogWarning("GooglePlayServiceManager:incrementAchievementFailedEvent. achievementId: " + achievementId + ", error: " + error);
        // Same shape as the unlock failure: [achievementId, error] sent to CONTROLLER under
        // GPS_INCREMENTACHIEVEMENT_FAIL.
        if (_isInit)
        {
            MessageData message = new MessageData();
            message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
            message.To = (int)MessageData.MessageDestination.CONTROLLER;
            message.EventType = (int)MessageData.MessageEventType.GPS_INCREMENTACHIEVEMENT_FAIL;
            List<object> data = new List<object>();
            data.Add(achievementId);
            data.Add(error);
            message.Data = data;
            OutputMessageList.Add(message);
        }
    }

    private static void incrementAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
    {
        UnityEngine.Debug.Log("GooglePlayServiceManager:incrementAchievementSucceededEvent. achievementId: " + achievementId + ", newlyUnlocked: " + newlyUnlocked);

        // Same shape as the unlock success: [achievementId, newlyUnlocked] sent to CONTROLLER.
        if (_isInit)
        {
            MessageData message = new MessageData();
            message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
            message.To = (int)MessageData.MessageDestination.CONTROLLER;
            message.EventType = (int)MessageData.MessageEventType.GPS_INCREMENTACHIEVEMENT_SUCCESS;
            List<object> data = new List<object>();
            data.Add(achievementId);
            data.Add(newlyUnlocked);
            message.Data = data;
            OutputMessageList.Add(message);
        }
    }

    private static void revealAchievementFailedEvent(string achievementId, string error)
    {
        UnityEngine.Debug.LogWarning("GooglePlayServiceManager:revealAchievementFailedEvent. achievementId: " + achievementId + ", error: " + error);
        if (_isInit)
        {
            MessageData message = new MessageData();
            message.From = (int)MessageData.MessageDestination.PLAY_SERVICE;
            message.To = (int)MessageData.MessageDestination.CONTROLLER;
            // A failed reveal is reported under GPS_SHOWACHIEVEMENT_FAIL, not a reveal-specific
            // type.
            message.EventType = (int)MessageData.MessageEventType.GPS_SHOWACHIEVEMENT_FAIL;
            List<object> data = new List<object>();
            data.Add(achievementId);
            data.Add(error);
            message.Data = data;
            OutputMessageList.Add(message);
        }
    }

    private static void revealAchievementSucceededEvent(string achievementId)
    {
        // A successful reveal is only logged.
        UnityEngine.Debug.Log("GooglePlayServiceManager:revealAchievementSucceededEvent: " + achievementId);
    }
}

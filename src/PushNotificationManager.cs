using UnityEngine;

using JsonFx.Json;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Push notification (pn) manager, grabs token from GCM service (google cloud messaging) and sends it to the backend.
/// Then pn is receieved on GCM server and forwarded to phone where it will show up in status etc as defined by the notification manager
/// </summary>
public class PushNotificationManager : MonoBehaviour
{
	public static PushNotificationManager inst;

	/// <summary>
	/// Serialized to the JSON body posted with the device token.
	/// </summary>
	class requestBody : IJsonSerializable
	{
		public string type;
		public string deviceId;

		public string ToJson()
		{
			return JsonFx.Json.JsonWriter.Serialize(this);
		}
	}

	IBackendHandler backendHandler;

	// game version the device token was registered with, saved in persistent storage
	const string registeredGameVersionKey = "RegisteredGameVersion";

	// last used registered id for token, saved in persistent storage
	const string registeredDeviceToken = "RegisteredDeviceToken";

	// temporary variable to signify if user has asked for registrations
	const string doesAskForNotification = "DoesAskForNotification";

    //callback queue if getToken was called before init was occured.
    Queue<System.Action<string>> keyTokenCallbackQueue;
    string keyTokenValue;

	void Awake()
	{
		// The latest instance replaces any earlier one; OnDestroy clears it only when it is still
		// this one.
		inst = this;
        keyTokenCallbackQueue = new Queue<System.Action<string>>();
    }

	void OnDestroy()
	{
		if (inst == this)
			inst = null;
	}

	public void Init(IBackendHandler backendHandler)
	{
		if (backendHandler == null)
			return;

		this.backendHandler = backendHandler;

		// if no gcm sender id then no need to register. This is the id from google project on gcm system.
		if (string.IsNullOrEmpty(PPLSDKConfig.inst.GCMSenderId))
			return;

		// get known device token from cache
		string registeredId = getRegisteredId();

        // Waiting callbacks run here even with an empty id, and an empty value keeps later callers
        // queued until registration succeeds.
        DequeueKeyTokenQueue(registeredId);

		// if there is a valid device token try send to backend server. Else try to the GCM server event
		if (!string.IsNullOrEmpty(registeredId))
		{
			// The sent flag is per user and token, so a different user on the same device sends
			// the token again.
			string registeredIdIsSentKey = getIsSentKey(backendHandler.GetUserID(), registeredId);
			int isSent = PersistentStorage.GetInt(registeredIdIsSentKey);
			// already sent and registered - no need to reregister
			if (isSent > 0)
				return;

			sendDeviceTokenToBackend(registeredId);
		}
		else // must register and get device token through GCM server
		{
			// forward succesEvent to function sendDeviceTokenToBackend when registration through GCM celphone receiver has succeeded
            GoogleCloudMessagingManager.registrationSucceededEvent += (string regId) =>
                {
                    DebugEx.Print( Channel.NotificationManager, "GCM Reg success : " + regId );
                    DequeueKeyTokenQueue( regId );
                    sendDeviceTokenToBackend(regId);
                };

			// register providing the cloud sender id - this is a value from google project on gcm system
			Prime31.GoogleCloudMessaging.register(PPLSDKConfig.inst.GCMSenderId);
		}
	}

	void OnApplicationPause(bool pause)
	{
		
	}

	void Update()
	{

	}

	string getRegisteredId()
	{
		// A token stored under another game version counts as absent, forcing a fresh GCM
		// registration after an update.
		string registeredId = PersistentStorage.GetString( registeredGameVersionKey );
		if (registeredId != PPLSDK.GameVersion)
			return string.Empty;
		else
			return PersistentStorage.GetString( registeredDeviceToken );
	}
	
	void sendDeviceTokenToBackend(string deviceToken)
	{
		if (backendHandler == null)
			return;

		requestBody requestData = new requestBody();
		requestData.deviceId = deviceToken;
		requestData.type = "android";

        string requestUrl =  BackendURL.AddDeviceToken;
        // The backend URL carries the user id in its {0} placeholder.
        requestUrl = requestUrl.Replace("{0}", backendHandler.GetUserID());

        DebugEx.Print( Channel.NotificationManager, "Sending DeviceToken "+deviceToken+" url:"+ requestUrl );

		// Send request
		backendHandler.MakeBackendRequest(requestUrl, (BackendResult result) =>
		{
			if (result.Success)
			{
				// after success save that the registered id has allready been sent - save game version
				string registeredIdIsSented = getIsSentKey(backendHandler.GetUserID(), deviceToken);
				PersistentStorage.SetInt(registeredIdIsSented, 1);
				PersistentStorage.SetString(registeredGameVersionKey, PPLSDK.GameVersion );
				PersistentStorage.SetString(registeredDeviceToken, deviceToken );
				DebugEx.Print(Channel.NotificationManager, "Success to send devicetoken ");
			}
			else
			{
				DebugEx.Print(Channel.NotificationManager, "Fail to send devicetoken ");
			}
		}, requestData, IWWW2_HttpMethod.POST, null);
	}

	string getIsSentKey(string userId, string registeredId)
	{
		return "IsSent:" + userId + ":" + registeredId;
	}

    void DequeueKeyTokenQueue(string keyToken)
    {
        // Stores the token first so callbacks added later run at once instead of being queued.
        keyTokenValue = keyToken;
        while (keyTokenCallbackQueue.Count > 0)
        {
            System.Action<string> callback = keyTokenCallbackQueue.Dequeue();
            if (callback != null)
            {
                callback(keyTokenValue);
            }
        }
    }

    public void AddKeyTokenCallback(System.Action<string> callback)
    {
        // Until a non-empty token is known, callbacks wait for DequeueKeyTokenQueue.
        if(string.IsNullOrEmpty(keyTokenValue))
        {
            keyTokenCallbackQueue.Enqueue(callback);
        }
        else
        {
            callback(keyTokenValue);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

/// <summary>Receives the result of one backend request.</summary>
public delegate void BackendCallback(BackendResult result);

/// <summary>Raised with the request URL and its HTTP method when a backend request starts or ends.</summary>
public delegate void RequestNotification(string url, string method);

/// <summary>
/// The method names are sent as they are (and in X-HTTP-Method-Override for PUT, DELETE and UPDATE)
/// and are saved by name with queued transactions, so they must not be renamed.
/// </summary>
public enum IWWW2_HttpMethod { AUTO, GET, POST, PUT, DELETE, UPDATE }

/// <summary>One HTTP request: built with its URL, payload and headers, started by Execute, polled through IsDone.</summary>
public interface IWWW2
{
	Dictionary<string, string> Headers { get; }
	string Text { get; }
	bool IsDone { get; }
	string Error { get; }
	HttpStatusCode StatusCode { get; }
	string HTTPMethod { get; set; }
	string Url { get; set; }
	string ContentType { get; }
	void Execute(Action<IWWW2> callback = null);
}

/// <summary>Request bodies that write themselves as JSON.</summary>
public interface IJsonSerializable
{
	string ToJson();
}

/// <summary>Talks to the game server: requests carry the game headers and the user's token, and "{0}" in a URL is the user id.</summary>
public interface IBackendHandler
{
	event RequestNotification RequestStarted;
	event RequestNotification RequestStopped;
	event Action OnUnauthorizedRequest;
	bool SimulateFailure { get; set; }
	void Init(MonoBehaviour engine, string gameId, string gameToken, string gameVersion, string userId = null, string userItemId = null, string accessToken = null, float timeout = 20f);
	void MakeBackendRequest(string url, BackendCallback callback);
	void MakeBackendRequest(string url, BackendCallback callback, string body, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO);
	void MakeBackendRequest(string url, BackendCallback callback, IJsonSerializable body, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO, Hashtable customHeaders = null);
	string GetUserID();
	string GetUserItemID();
	void ClearRegisteredCallbacks();
	void SetGameKey(string gameKey);
	void SetGamePlatform(string gamePlatform);
	bool HasInternetConnectivity();
}

/// <summary>Data saved per account as XML; GenerateDefaultData fills a fresh object when there is no file.</summary>
public interface IUserData
{
	void GenerateDefaultData();
}

/// <summary>Files of one account. The raw LoadData reads are only kept by storages that have them (NorneRel.Data.DataStorage).</summary>
public interface ILocalStorage
{
	T LoadUserData<T>(string filename = "", bool generateDefault = true) where T : IUserData, new();
	bool SaveUserData(object dataObject, string filename = "");
	bool SaveUserData(object dataObject, string filename, string cipherKey, bool optimizedFileSave, bool optimizedCryptography);
	T LoadData<T>(string filename = "") { throw new NotSupportedException(GetType().Name + " has no raw LoadData"); }
	string LoadData(string filename, string cipheryKey = "") { throw new NotSupportedException(GetType().Name + " has no raw LoadData"); }
}

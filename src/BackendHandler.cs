/*
 * Sends HTTP requests to a backend as Unity coroutines and hands each outcome to a callback as a
 * BackendResult. Init stores the host MonoBehaviour, game identity, user and token. The
 * MakeBackendRequest overloads turn a body into text and start SendBackendRequest. That coroutine
 * builds the request through createWWW2, which substitutes the user id and adds the identity
 * headers, then waits frame by frame up to the timeout and classifies the result. RequestStarted
 * and RequestStopped bracket every request that was built, and a 401 raises OnUnauthorizedRequest
 * before the callback runs.
 */
using System.Collections;
using System.Diagnostics;
using System.Net;
using UnityEngine;
using System;

public class BackendHandler : IBackendHandler
{
    /// <summary>
    /// Behaviour whose StartCoroutine runs every request; it is set only by Init, so Init must run
    /// before any MakeBackendRequest.
    /// </summary>
    private MonoBehaviour engine;
    private string userId;
    private string userItemId; 
	private string accessToken;
	private string gameId;
    private string gameToken;
    private string gameVersion;
    /// <summary>
    /// Seconds of accumulated frame time (Time.deltaTime) a request may run before it is reported
    /// as 408 RequestTimeout.
    /// </summary>
    private float timeout;

    private bool simulateFailure = false;
    public event RequestNotification RequestStarted;
    public event RequestNotification RequestStopped;
    public event Action OnUnauthorizedRequest;

    public bool SimulateFailure { get => simulateFailure; set => simulateFailure = value; }

    public BackendHandler()
    {
        
    }

    /// <summary>
    /// Replaces all stored settings, so user fields and a token that are left out become null and
    /// the next requests carry no Authorization header. gameId is lowercased, so it must not be
    /// null.
    /// </summary>
    public void Init(MonoBehaviour engine, string gameId, string gameToken, string gameVersion, string userId=null, string userItemId=null, string accessToken=null, float timeout=20f)
    {
        this.userId = userId;
        this.userItemId = userItemId;
        this.accessToken = accessToken;
        this.engine = engine;
        this.timeout = timeout;
        this.gameId = gameId.ToLower();
        this.gameToken = gameToken;
        this.gameVersion = gameVersion;
    }

    public void MakeBackendRequest(string url, BackendCallback callback)
    {
        // Returns at once; the result arrives later through the callback.
        engine.StartCoroutine(SendBackendRequest(url, callback, null, IWWW2_HttpMethod.AUTO));
    }

    public void MakeBackendRequest(string url, BackendCallback callback, string body, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO)
    {
        engine.StartCoroutine(SendBackendRequest(url, callback, body, httpMethod));
    }

    public void MakeBackendRequest(string url, BackendCallback callback, IJsonSerializable body, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO, Hashtable customHeaders = null)
    {        
        // A null body object sends no payload, and therefore no JSON content type; otherwise the
        // text from its ToJson is sent.
        engine.StartCoroutine(SendBackendRequest(url, callback, body==null?null:body.ToJson(), httpMethod, customHeaders));
    }

    public void SetGameKey(string gameKey)
    {
        throw new NotImplementedException();
    }

    public void SetGamePlatform(string gamePlatform)
    {
        throw new NotImplementedException();
    }

    public bool HasInternetConnectivity()
    {
        throw new NotImplementedException();
    }

    public void ClearRegisteredCallbacks()
    {
        // Only the unauthorized handler is cleared; subscribers to RequestStarted and
        // RequestStopped stay.
        OnUnauthorizedRequest = null;
    }

    private IEnumerator SendBackendRequest(string url, BackendCallback callback, string body, IWWW2_HttpMethod httpMethod, Hashtable customHeaders = null)
    {
        // While failure is simulated, every '.com' in the URL is rewritten before the request is
        // built; URLs without '.com' are unchanged.
        if(simulateFailure){
            url = url.Replace(".com", "pooblimau.com");
        }
        float timeElapsed = 0;
        
		IWWW2 www = null;
        BackendResult result = new BackendResult();

		try{
            // The body is UTF-8 encoded; a null body stays null, so createWWW2 sets no content
            // type.
            byte[] payload = (body == null) ? null : System.Text.Encoding.UTF8.GetBytes(body);
			www = createWWW2(url, payload, httpMethod, customHeaders);
		}catch(FormatException e){
            result.Success = false;
            result.Body = e.Message;

            if (callback != null)
            {
                callback(result);
            }
            yield break;
		}
        // Debug builds log the URL, headers and body, with the Authorization and X-Game-Token
        // values masked as ***.
        if (UnityEngine.Debug.isDebugBuild)
        {
            string networkRequest = string.Empty;
            networkRequest += "url " + www.Url + " ";
            foreach (var header in www.Headers)
            {
                string headerValue = (header.Key == "Authorization" || header.Key == "X-Game-Token") ? "***" : header.Value;
                networkRequest += header.Key + ":" + headerValue + " ";
            }
            networkRequest += "body: " + body;
            UnityEngine.Debug.Log(networkRequest);
        }
        if (RequestStarted != null){
            RequestStarted(www.Url, www.HTTPMethod);
        }
        www.Execute();
        // Polls once per frame; with a timeout of 20 at 60 fps (about 0.0167 s per frame), roughly
        // 1200 frames pass before the loop gives up.
        while (!www.IsDone && timeElapsed < timeout)
        {
            timeElapsed += Time.deltaTime;
            yield return null;
        }
        if (www.IsDone)
        {
            result.StatusCode = www.StatusCode;
            bool succeeded = false;
			// Success needs no error, a non-empty body and status 200 or 201. A 204 or an empty
			// body counts as failure.
			if(string.IsNullOrEmpty(www.Error) && !string.IsNullOrEmpty(www.Text)){
                if(result.StatusCode==HttpStatusCode.OK || result.StatusCode==HttpStatusCode.Created){
                    result.Success = true;
                    result.Body = www.Text;
                    succeeded = true;
                }
			}
            // On failure, a 401 first raises OnUnauthorizedRequest; the body then becomes the
            // response text, or the error string when the text is empty.
            if (!succeeded)
            {
                if (isReloginNeeded(www))
                {
                    UnityEngine.Debug.LogWarning("[BackendHandler]Relogin needed");
                    if (OnUnauthorizedRequest != null)
                    {
                        OnUnauthorizedRequest();
                    }
                }
			    result.Success=false;
                result.Body = !string.IsNullOrEmpty(www.Text)?www.Text:www.Error;
                UnityEngine.Debug.LogWarning("[BackendHandler]Failed to load " + url + " ERROR:" + www.Error + " BODY:" + www.Text);
            }
        }
        else
        {
            // A timed-out request keeps a null Body and reports 408.
            result.StatusCode = HttpStatusCode.RequestTimeout;
            result.Success=false;
        }
        // RequestStopped fires once the request ends, whatever its outcome.
        if(RequestStopped != null){
            RequestStopped(www.Url, www.HTTPMethod);
        }
        if (callback != null)
        {
            callback(result);
        }
    }


	/// <summary>
	/// Builds the request: it substitutes the user id into the URL, adds identity headers, custom
	/// headers, a fixed platform header and the access token, then wraps them in WWWLegacy. Being
	/// virtual, it lets a subclass return another IWWW2.
	/// </summary>
	public virtual IWWW2 createWWW2(string url, byte[] payload, IWWW2_HttpMethod httpMethod, Hashtable customHeaders = null)
    {
        url = addUserIdToUrl(url);

        // Hashtable.Add throws ArgumentException on a repeated key, so a custom header reusing the
        // name of an identity, platform or Authorization header that is also added makes
        // construction throw.
        Hashtable headers = new Hashtable();
        if (!string.IsNullOrEmpty(gameId))
        {
            headers.Add("X-Game-Id", gameId);
        }
        if (!string.IsNullOrEmpty(gameToken))
        {
            headers.Add("X-Game-Token", gameToken);
        }
        if (!string.IsNullOrEmpty(gameVersion))
        {
            headers.Add("X-Game-Version", gameVersion);
        }
        if (customHeaders != null)
        {
            foreach (DictionaryEntry item in customHeaders)
            {
                // Keys and values go through ToString, so entries that are not strings are sent in
                // their text form.
                headers.Add(item.Key.ToString(), item.Value.ToString());
            }
        }

        headers.Add("X-Game-Platform", "google_play");

        // A JSON content type is sent only with a payload.
        var contentType = (payload != null) ? "application/json" : null;

        if (!string.IsNullOrEmpty(accessToken))
        {
            // The header value takes the form Token token="…", with the access token inside the
            // quotes.
            string tokenParams = "Token token=\"" + accessToken + "\"";
            headers.Add("Authorization", tokenParams);
        }
        return new WWWLegacy( url, payload, headers, httpMethod, contentType);
    }

    public string GetUserID()
    {
        return userId;
    }
    public string GetUserItemID()
    {
        return userItemId;
    }

    /// <summary>
    /// Only a finished request with status 401 counts, and it is checked only on the failure path.
    /// </summary>
    private bool isReloginNeeded(IWWW2 www)
    {
        if (!www.IsDone)
        {
            return false;
        }
        return (www.StatusCode == HttpStatusCode.Unauthorized);
    }

    private string addUserIdToUrl(string url)
    {
        // Replaces every '{0}' with userId; for example, 'users/{0}/items' with userId '42' gives
        // 'users/42/items'.
        if (url.Contains("{0}"))
        {
            url = url.Replace("{0}", userId);
        }
        return url;
    }
}

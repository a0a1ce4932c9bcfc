/*
 * Sends HTTP requests to a game backend as Unity coroutines and reports each outcome to a callback
 * as a BackendResult. Init stores the host MonoBehaviour, game identity and user credentials, and
 * SetGameKey and SetGamePlatform add optional headers. Each MakeBackendRequest overload starts
 * SendBackendRequest on that host; it builds the request through createWWW2, checks it once per
 * frame until it finishes or times out, then fills the result. RequestStarted and RequestStopped
 * bracket every request that gets executed, and OnUnauthorizedRequest fires on a 401 reply.
 * HasInternetConnectivity is a separate check that blocks the calling thread.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace NorneRel
{
    public class BackendHandler : IBackendHandler
    {
        /// <summary>
        /// Raised with the final URL and HTTP method just before the request executes; a request
        /// that fails while it is being built never raises it.
        /// </summary>
        public event RequestNotification RequestStarted;
        public event RequestNotification RequestStopped;
        /// <summary>
        /// Raised when a finished request comes back 401 Unauthorized, before the failure callback
        /// runs.
        /// </summary>
        public event Action OnUnauthorizedRequest;

        /// <summary>
        /// Host whose StartCoroutine drives every request, so Init must run before any
        /// MakeBackendRequest call.
        /// </summary>
        private MonoBehaviour engine;

        private string userId;
        private string userItemId;

        private string accessToken;
        private string gameId;
        private string gameToken;
        private string gameVersion;
        private string gameKey;
        private string gamePlatform;
        /// <summary>
        /// Seconds of Time.deltaTime accumulated while waiting, so it follows scaled game time, not
        /// wall-clock time.
        /// </summary>
        private float timeout;
        private bool simulateFailure = false;

        public bool SimulateFailure
        {
            get
            {
                return simulateFailure;
            }
            set
            {
                simulateFailure = value;
            }
        }

        #region public methods

        /// <summary>
        /// A null gameId throws here because of ToLower. The user and token arguments are optional,
        /// and null or empty values simply omit their headers or URL substitution later.
        /// </summary>
        public void Init(MonoBehaviour engine, string gameId, string gameToken, string gameVersion, string userId = null, string userItemId = null, string accessToken = null, float timeout = 20f)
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

        public void SetGameKey(string gameKey)
        {
            this.gameKey = gameKey;
        }

        public void SetGamePlatform(string gamePlatform)
        {
            this.gamePlatform = gamePlatform;
        }

        public void MakeBackendRequest(string url, BackendCallback callback)
        {
            engine.StartCoroutine(SendBackendRequest(url, callback, null, IWWW2_HttpMethod.AUTO));
        }

        public void MakeBackendRequest(string url, BackendCallback callback, string body, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO)
        {
            engine.StartCoroutine(SendBackendRequest(url, callback, body, httpMethod));
        }

        public void MakeBackendRequest(string url, BackendCallback callback, IJsonSerializable body, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO, Hashtable customHeaders = null)
        {
            engine.StartCoroutine(SendBackendRequest(url, callback, body == null ? null : body.ToJson(), httpMethod, customHeaders));
        }

        /// <summary>
        /// Blocks the calling thread for up to the 2500 ms request timeout set by
        /// WebClientInternetCheck. Any exception, including DNS or timeout failures, yields false.
        /// </summary>
        public bool HasInternetConnectivity()
        {
            try
            {
                using (var client = new WebClientInternetCheck())
                {
                    using (client.OpenRead("http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Clears only the unauthorized handler; RequestStarted and RequestStopped subscribers stay
        /// attached.
        /// </summary>
        public void ClearRegisteredCallbacks()
        {
            OnUnauthorizedRequest = null;
        }
        #endregion

        #region private methods

        /// <summary>
        /// WebClient whose requests time out after 2500 milliseconds, so the connectivity probe
        /// cannot hang for the default WebRequest timeout.
        /// </summary>
        public class WebClientInternetCheck : System.Net.WebClient
        {
            protected override System.Net.WebRequest GetWebRequest(Uri address)
            {
                var objWebRequest = base.GetWebRequest(address);
                objWebRequest.Timeout = 2500;
                return objWebRequest;
            }
        }


        private IEnumerator SendBackendRequest(string url, BackendCallback callback, string body, IWWW2_HttpMethod httpMethod, Hashtable customHeaders = null)
        {
            // Rewrites the domain of any URL containing ".com" so the request goes to a different
            // host and fails, letting callers exercise their error paths.
            if (simulateFailure)
            {
                url = url.Replace(".com", "pooblimau.com");
            }

            float timeElapsed = 0;
            IWWW2 www = null;
            var result = new BackendResult();
            try
            {
                // An empty or null body sends no payload, which also leaves the content type unset
                // in createWWW2.
                var binaryPayload = String.IsNullOrEmpty(body) == false ? Encoding.UTF8.GetBytes(body) : null;
                www = createWWW2(url, binaryPayload, httpMethod, customHeaders);
            }
            catch (FormatException exception)
            {
                result.Success = false;
                result.Body = exception.Message;

                Debug.LogException(exception);

                if (callback != null)
                {
                    callback(result);
                }

                // The request never started, so neither RequestStarted nor RequestStopped fires
                // for it; only the callback sees the failure.
                yield break;
            }

            if (Debug.isDebugBuild)
            {
                var requestString = string.Empty;

                requestString += "url " + www.Url + " ";
                foreach (var entry in www.Headers)
                {
                    // Credential headers are masked in the debug log; every other header is logged
                    // in clear.
                    var headerValue = entry.Key == "Authorization" || entry.Key == "X-Game-Token" || entry.Key == "X-Game-Key" ? "***" : entry.Value;
                    requestString += entry.Key + ":" + headerValue + " ";
                }
                requestString += "body: " + body;
                Debug.Log(requestString);
            }

            if (RequestStarted != null)
            {
                RequestStarted(www.Url, www.HTTPMethod);
            }

            www.Execute();

            // Checks the request once per frame. For example, with a 20 s timeout at 60 fps this
            // is about 1200 frames before giving up.
            while (!www.IsDone && timeElapsed < timeout)
            {
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            if (www.IsDone)
            {
                result.StatusCode = www.StatusCode;

                // Success needs no transport error, a non-empty body and status 200 or 201. A 204
                // with an empty body, for example, is reported as a failure.
                if (string.IsNullOrEmpty(www.Error) && !string.IsNullOrEmpty(www.Text) && (result.StatusCode == System.Net.HttpStatusCode.OK || result.StatusCode == System.Net.HttpStatusCode.Created))
                {
                    result.Success = true;
                    result.Body = www.Text;
                }
                else
                {
                    if (isReloginNeeded(www))
                    {
                        Debug.LogWarning("[BackendHandler]Relogin needed");
                        if (OnUnauthorizedRequest != null)
                        {
                            OnUnauthorizedRequest();
                        }
                    }
                    result.Success = false;
                    // Prefers the server's response text over the transport error message, so
                    // error payloads from the backend reach the callback.
                    result.Body = !string.IsNullOrEmpty(www.Text) ? www.Text : www.Error;

                    Debug.LogWarning("[BackendHandler]Failed to load " + url + " ERROR:" + www.Error + " BODY:" + www.Text + " HTTPMethod: " + www.HTTPMethod);
                }
            }
            else
            {
                // The request may still be running in the background; the result reports 408 and
                // leaves Body unset.
                result.StatusCode = System.Net.HttpStatusCode.RequestTimeout;
                result.Success = false;
            }

            // RequestStopped is raised once the request ends: on success, on errors and on timeouts.
            if (RequestStopped != null)
            {
                RequestStopped(www.Url, www.HTTPMethod);
            }

            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Public and virtual so the request object can be replaced. Hashtable.Add throws on a
        /// duplicate key, so custom headers must not repeat a header added here, including
        /// X-Game-Platform.
        /// </summary>
        public virtual IWWW2 createWWW2(string url, byte[] payload, IWWW2_HttpMethod httpMethod, Hashtable customHeaders = null)
        {
            url = addUserIdToUrl(url);
            var headers = new Hashtable();
            if (!string.IsNullOrEmpty(gameId))
                headers.Add("X-Game-Id", gameId);
            if (!string.IsNullOrEmpty(gameToken))
                headers.Add("X-Game-Token", gameToken);
            if (!string.IsNullOrEmpty(gameVersion))
                headers.Add("X-Game-Version", gameVersion);
            if (!string.IsNullOrEmpty(gameKey))
                headers.Add("X-Game-Key", gameKey);
            if (!string.IsNullOrEmpty(gamePlatform))
                headers.Add("X-Game-Store", gamePlatform);

            if (customHeaders != null)
            {
                foreach (System.Collections.DictionaryEntry item in customHeaders)
                {
                    headers.Add(item.Key.ToString(), item.Value.ToString());
                }
            }
            // Added after custom headers, so a custom "X-Game-Platform" entry makes this Add
            // throw.
            headers.Add("X-Game-Platform", "google_play");

            // JSON content type is declared only when a payload exists; bodiless requests send
            // none.
            string contentType = payload != null ? "application/json" : null;
            if (!string.IsNullOrEmpty(accessToken))
            {
                string value = "token " + accessToken;
                headers.Add("Authorization", value);
            }

            return new WWWData(url, payload, headers, httpMethod, contentType);
        }

        public string GetUserID()
        {
            return userId;
        }

        public string GetUserItemID()
        {
            return userItemId;
        }

        private bool isReloginNeeded(IWWW2 www)
        {
            if (www.IsDone == false)
            {
                return false;
            }
            if (www.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces every "{0}" placeholder with the stored user id. For example,
        /// "/users/{0}/items" with userId "42" becomes "/users/42/items". URLs without the
        /// placeholder pass through unchanged.
        /// </summary>
        private string addUserIdToUrl(string url)
        {
            if (url.Contains("{0}"))
            {
                url = url.Replace("{0}", userId);
            }

            return url;
        }


        #endregion
    }
}

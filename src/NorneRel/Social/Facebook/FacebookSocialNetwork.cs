/*
 * Wraps an injected Facebook API object behind the app's social interfaces and turns each
 * asynchronous SDK call into a pair of success and failure events. Callers call Init, then Login
 * with the accumulated permission list; friend queries, app requests and posts then return at once
 * and report later through their events. Graph responses are parsed with MiniJSON into friend data
 * objects that keep a reference back to this instance. Profile pictures are looked up in an
 * in-memory dictionary, then in a file cache through UserProfilePicManager, and only then
 * downloaded by a coroutine on the supplied MonoBehaviour, which writes the fresh image back to
 * both caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using JsonFx.Json;

using Facebook.Unity;

using NorneRel.Social;
using NorneRel.Social.Friend;

namespace NorneRel.Social.Facebook
{
    // Facebook API: https://developers.facebook.com/docs/apis-and-sdks/
    // Facebook Login Options: https://developers.facebook.com/docs/facebook-login/android

    public class FacebookSocialNetwork : ISocialData, ISocialLogging, ISocialFriendResolver, Feed.ISocialFeed
    {
        /// <summary>
        /// Events are raised from inside SDK callbacks after a null check, so a raise with no
        /// subscribers is dropped and nothing is replayed for subscribers added later.
        /// </summary>
        public event Action InitComplete;
        public event Action InitFailed;

        public event Action LoginCompleted;
        public event Action LoginFailed;

        public event Action<FacebookRequestResult> InviteCompleted;
        public event Action InviteFailed;

        public event Action<ISocialFriendData[]> GetFriendsDataCompleted;
        public event Action GetFriendsDataFailed;

        public event Action<ISocialInvitableData[]> GetInvitiableFriendsDataCompleted;
        public event Action GetInvitiableFriendsDataFailed;

        public event Action<FacebookRequestResult, string> AskItemCompleted;
        public event Action<string> AskItemFailed;

        public event Action<FacebookRequestResult, string> SendItemCompleted;
        public event Action<string> SendItemFailed;

        public event Action PostFailed;
        public event Action PostSuccess;

        /// <summary>
        /// Sent to the SDK on every Login call; entries added through AddPermission after a
        /// successful login only take effect after Logout, because Login returns early while a
        /// session exists.
        /// </summary>
        private List<string> permissions = new List<string>() { "email", "publish_actions", "user_friends" };
        private Dictionary<string, bool> activePermissions = new Dictionary<string, bool>();

        /// <summary>
        /// Read live from the SDK wrapper on every access, so it follows the current session rather
        /// than a stored copy.
        /// </summary>
        public string SocialID
        {
            get { return fbApi.UserId; }
        }
        public string SocialName { get; private set; }
        public string AccessToken
        {
            get
            {
                return fbApi.AccessToken;
            }
        }
        public Texture2D ProfilePic { get; private set; }

        public bool IsLogin
        {
            get
            {
                return fbApi.IsLoggedIn;
            }
        }

        private IFacebookAPI fbApi;
        private MonoBehaviour engine;

        /// <summary>
        /// Keyed by ConvertUrlToKey of the picture URL, the same key used for the file cache, so
        /// memory and disk entries for one URL line up.
        /// </summary>
        private Dictionary<string, Texture2D> profilePicCache;

        /// <summary>
        /// The MonoBehaviour is kept because this class is not one itself and needs it to start the
        /// download and file-save coroutines.
        /// </summary>
        public FacebookSocialNetwork(MonoBehaviour engine, IFacebookAPI facebookApi)
        {
            this.fbApi = facebookApi;
            this.engine = engine;

            profilePicCache = new Dictionary<string, Texture2D>();
        }

        #region public method
        
        /// <summary>
        /// Prefixes every graph path with a fixed API version, so callers pass relative paths; for
        /// example "me/friends" is sent as "v2.0/me/friends".
        /// </summary>
        void APICall(string query, global::Facebook.Unity.HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null)
        {
            this.fbApi.API("v2.0/" + query, method, callback, formData);
        }

        /// <summary>
        /// Appends without checking for duplicates, so adding an existing permission puts it in the
        /// list twice.
        /// </summary>
        public void AddPermission(string permission)
        {
            permissions.Add(permission);
        }
        
		/// <summary>
		/// The as-cast yields null when the JSON's top level is not an object, for example an array
		/// or a bare number.
		/// </summary>
		private Dictionary<string,object> parseString(string jsonString)
		{
			object obj = global::Facebook.MiniJSON.Json.Deserialize (jsonString);
			var result = obj as Dictionary<string, object>;
			return result;
		}

        private string ConvertUrlToKey(string url)
        {
            string key = url.Replace("://", "_");
            key = key.Replace('/', '_');

            return key;
        }

        /// <summary>
        /// On a download error only a warning is logged and the callback is never invoked, so
        /// callers that wait for a texture get no signal in that case.
        /// </summary>
        private IEnumerator LoadPictureCoroutine(string url, System.Action<Texture2D> loadedTextureCallback)
        {
            WWW picLink = new WWW(url);
            // Yielding the WWW object suspends the coroutine until the request finishes, so the
            // checks below see the final state.
            yield return picLink;
            if (picLink.error != null)
            {
                UnityEngine.Debug.LogWarning("Error on getting image from: " + url);
            }
            else
            {
                if (picLink.isDone)
                {
                    string key = ConvertUrlToKey(url);

                    // An existing key is overwritten, so a re-download replaces a stale or
                    // undersized cached texture.
                    if (this.profilePicCache.ContainsKey(key))
                    {
                        this.profilePicCache[key] = picLink.texture;
                    }
                    else
                    {
                        this.profilePicCache.Add(key, picLink.texture);
                    }

                    // caching image as a file
                    engine.StartCoroutine(UserProfilePicManager.SavePicture(key, picLink.texture));

                    // Runs right after the save coroutine is started, not after it ends, so the
                    // file may not be written yet when the caller receives the texture.
                    if (loadedTextureCallback != null)
                    {
                        loadedTextureCallback(picLink.texture);
                    }
                }
            }
        }

        /// <summary>
        /// Skips every cache lookup and always downloads, though the result is still stored in both
        /// caches under this URL's key.
        /// </summary>
        public void GetPictureFromUrl(string url, System.Action<Texture2D> textureCallback)
        {
            engine.StartCoroutine(LoadPictureCoroutine(url, textureCallback));
        }

        /// <summary>
        /// Looks in memory, then on disk, then on the network; the URL uses the configured size for
        /// both width and height, so a change of size gives a different key and a fresh download.
        /// </summary>
        public void GetAccountProfilePicture(string socialId, System.Action<Texture2D> textureCallback)
        {
            string linkUrl = string.Format("https://graph.facebook.com/{0}/picture?width={1}&height={1}", socialId, PPLSDKConfig.inst.FacebookProfileSize.ToString());
            string key = ConvertUrlToKey(linkUrl);
            // A key that is present but holds null counts as a miss and falls through to the file
            // cache.
            if (this.profilePicCache.ContainsKey(key) && this.profilePicCache[key] != null)
            {
                if (textureCallback != null)
                {
                    textureCallback(this.profilePicCache[key]);
                }

                return;
            }

            // A usable disk hit is handed to the callback without being added to the memory cache,
            // so the next call reads the file again.
            var cachedInstance = UserProfilePicManager.LoadPicture(key) as Texture2D;
            // Re-downloads when the file is missing, marked stale, or too small: a cached image 50
            // pixels wide is fetched again, one 51 pixels wide is used.
            if (cachedInstance == null || UserProfilePicManager.IsFBImageNeededUpdate(key) || cachedInstance.width <= 50)
            {
                engine.StartCoroutine(LoadPictureCoroutine(linkUrl, textureCallback));
            }
            else
            {
                if (textureCallback != null)
                {
                    textureCallback(cachedInstance);
                }
            }
        }

        public void Init()
        {
            // Only the completion event is raised here; the SDK's init callback is the single
            // trigger.
            this.fbApi.Init(() => {
                if (InitComplete != null)
                {
                    InitComplete();
                }
            });
        }

        public void Login()
        {
            // With a session already open this returns without raising LoginCompleted or
            // LoginFailed.
            if (IsLogin)
            {
                return;
            }

            this.fbApi.Login(this.permissions, result =>
            {
				// Both the reported error and the SDK's own logged-in flag are checked, so a
				// result without an error still fails when no session was opened.
				if(result.Error != null  || !fbApi.IsLoggedIn )
				{
					if(LoginFailed != null)
					{
						this.LoginFailed();
					}

                	return;
				}
                
                if (LoginCompleted != null)
                {
                    this.LoginCompleted();
                }
            });
        }

        public void Logout()
        {
            // The permission list in permissions is left intact, so the next Login requests the
            // same set.
            this.fbApi.Logout();
            this.activePermissions.Clear();
        }

        public void GetFriendsData()
        {
            this.APICall("me/friends", global::Facebook.Unity.HttpMethod.GET, result =>
            {
                // A response counts as success only with no error text and a non-empty body; an
                // empty "data" list still succeeds and delivers an empty array.
                bool isSuccess = string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult);
                if (isSuccess)
                {
                    object obj = global::Facebook.MiniJSON.Json.Deserialize(result.RawResult);
                    IDictionary newdata = obj as IDictionary;
                    List<FacebookFriendData> friends = new List<FacebookFriendData>();
                    // Each entry must have "id" and "name"; every friend object gets this instance
                    // so it can call back for pictures and similar data.
                    foreach (IDictionary user in (newdata["data"] as IList))
                    {
						friends.Add(new FacebookFriendData(this, (user["id"]).ToString(), user["name"].ToString()));
                       
                    }
                    if (this.GetFriendsDataCompleted != null)
                    {
                        this.GetFriendsDataCompleted(friends.ToArray());
                    }
                }
                else
                {
                    if (this.GetFriendsDataFailed != null)
                    {
                        this.GetFriendsDataFailed();
                    }
                }
            });
        }

        public void GetInvitableFriendsData()
        {
            // With a configured size of 100 the path becomes
            // "me/invitable_friends?fields=picture.width(100).height(100),name" before the version
            // prefix is added.
            this.APICall(string.Format("me/invitable_friends?fields=picture.width({0}).height({0}),name", PPLSDKConfig.inst.FacebookProfileSize.ToString()), global::Facebook.Unity.HttpMethod.GET, result =>
            {
                bool isSuccess = string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult);
                if (isSuccess)
                {
                    object obj = global::Facebook.MiniJSON.Json.Deserialize(result.RawResult);
                    IDictionary newdata = obj as IDictionary;
                    List<FacebookFriendInviteData> friends = new List<FacebookFriendInviteData>();
                    foreach (IDictionary user in (newdata["data"] as IList))
                    {
                        // The picture URL is read from the nested picture, data, url path of each
                        // entry.
                        friends.Add(new FacebookFriendInviteData(this, (user["id"]).ToString(), user["name"].ToString(), ((((user["picture"] as IDictionary)["data"]) as IDictionary))["url"].ToString()));

                    }
                    if (this.GetInvitiableFriendsDataCompleted != null)
                    {
                        this.GetInvitiableFriendsDataCompleted(friends.ToArray());
                    }
                }
                else
                {
                    if (this.GetInvitiableFriendsDataFailed != null)
                    {
                        this.GetInvitiableFriendsDataFailed();
                    }
                }
            });
        }

        /// <summary>
        /// Fails when the result carries an error, lacks a "request" key, or is flagged as
        /// cancelled; otherwise it reports the request id with its recipients.
        /// </summary>
        private void InviteFriendsHandler(IAppRequestResult result)
        {
            // isSessionValidByFBResult accepts an "offline" error, but the second test still fails
            // it, so any non-empty Error ends in InviteFailed.
            if (!this.isSessionValidByFBResult(result) || !string.IsNullOrEmpty(result.Error))
            {
                if (this.InviteFailed != null)
                {
                    this.InviteFailed();
                }
            }
            else
            {
                object dict = global::Facebook.MiniJSON.Json.Deserialize(result.RawResult);
                IDictionary dictionaryResult = dict as IDictionary;
                    
                if (!dictionaryResult.Contains("request")
                    || this.CheckCancelled(dictionaryResult))
                {                   
                    if (this.InviteFailed != null)
                    {
                        this.InviteFailed();
                    }
                }
                else
                {
                   
                    string request = dictionaryResult["request"].ToString();
			
                    // The recipient list is copied into a string array of the same length for the
                    // result object.
                    IList idListValue = dictionaryResult["to"] as IList;
                    string[] toIds = new string[idListValue.Count];
                    
                    idListValue.CopyTo(toIds, 0);
                        

                    FacebookRequestResult facebookResult = new FacebookRequestResult(request, toIds);
                    if (this.InviteCompleted != null)
                    {
                        this.InviteCompleted(facebookResult);
                    }
                }
            }
        }

        /// <summary>
        /// True only when "cancelled" is present and its text parses to true; bool.Parse accepts
        /// "True" or "true" and throws FormatException on other text.
        /// </summary>
        private bool CheckCancelled(IDictionary dictionaryResult)
        {
            if (dictionaryResult.Contains("cancelled"))
            {
                if (bool.Parse(dictionaryResult["cancelled"].ToString()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any error is logged; the result is true with no error or when the error text contains an
        /// unknown-host exception name or "offline".
        /// </summary>
        private bool isSessionValidByFBResult(IAppRequestResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                UnityEngine.Debug.Log("[FacebookHelper] isSessionValidByFBResult Error " + result.Error);
            }
            return string.IsNullOrEmpty(result.Error) || result.Error.Contains("java.net.UnknownHostException") || result.Error.Contains("offline");
        }
  
        /// <summary>
        /// The dialog's outcome is routed to InviteFriendsHandler, which raises InviteCompleted or
        /// InviteFailed.
        /// </summary>
        public void InviteFriends(string message, string[] ids, string title)
        {
            this.fbApi.AppRequest(message, ids, null, null, null, string.Empty, title, this.InviteFriendsHandler);
        }
        
        /// <summary>
        /// The item id is captured by the callback and passed to both events, so a listener can
        /// match each reply to its request.
        /// </summary>
        public void AskItem(string message, string title, string itemId)
        {
            this.fbApi.AppRequest(message, OGActionType.ASKFOR, itemId, null, null, null, string.Empty, title, result =>
            {
                if (!this.isSessionValidByFBResult(result) || !string.IsNullOrEmpty(result.Error))
                {
                    if (this.AskItemFailed != null)
                    {
                        this.AskItemFailed(itemId);
                    }
                }
                else
                {
                    object dict = global::Facebook.MiniJSON.Json.Deserialize(result.RawResult);
                    IDictionary dictionaryResult = dict as IDictionary;
                    
                    if (!dictionaryResult.Contains("request")
                        || this.CheckCancelled(dictionaryResult))
                    {                   
                        if (this.AskItemFailed != null)
                        {
                            this.AskItemFailed(itemId);
                        }
                    }
                    else
                    {
                        string request = dictionaryResult["request"].ToString();
                        
                        IList idListValue = dictionaryResult["to"] as IList;
                        string[] toIds = new string[idListValue.Count];
                        
                        idListValue.CopyTo(toIds, 0);
                        
                        FacebookRequestResult facebookResult = new FacebookRequestResult(request, toIds);
                        if (this.AskItemCompleted != null)
                        {
                            this.AskItemCompleted(facebookResult, itemId);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Applies the same failure checks as AskItem with early returns, and sends the request to
        /// the given recipient ids.
        /// </summary>
        public void SendItem(string message, string[] to, string title, string itemId)
        {
            this.fbApi.AppRequest(message, OGActionType.SEND, itemId, to, string.Empty, title, result =>
            {
				if (!this.isSessionValidByFBResult(result) || !string.IsNullOrEmpty(result.Error))
				{
					if (this.SendItemFailed != null)
					{
						this.SendItemFailed(itemId);
					}
					return;
				}
				
				object dict = global::Facebook.MiniJSON.Json.Deserialize(result.RawResult);
				IDictionary dictionaryResult = dict as IDictionary;
				if (!dictionaryResult.Contains("request") || this.CheckCancelled(dictionaryResult))
				{
					if (this.SendItemFailed != null)
					{
						this.SendItemFailed(itemId);
					}
					return;
				}

				IList idListValue = dictionaryResult["to"] as IList;
				string request = dictionaryResult["request"].ToString();
				string[] toIds = new string[idListValue.Count];
				idListValue.CopyTo(toIds, 0);

				FacebookRequestResult facebookResult = new FacebookRequestResult(request, toIds);
				if (this.SendItemCompleted != null)
				{
					this.SendItemCompleted(facebookResult, itemId);
				}
			        
            });
        }

        /// <summary>
        /// Without publish_actions only a log line is written and neither PostSuccess nor
        /// PostFailed is raised; with it, the parameters are sent as form data to "me/" plus the
        /// action, e.g. "feed" posts to "v2.0/me/feed".
        /// </summary>
        public void Post(string actionString, Dictionary<string, string> parameters)
        {
            if (HasPermission("publish_actions"))
            {
                APICall("me/" + actionString, global::Facebook.Unity.HttpMethod.POST, result =>
                {
                    if (string.IsNullOrEmpty(result.Error))
                    {
                        if (this.PostSuccess != null)
                        {
                            this.PostSuccess();
                        }
                    }
                    else
                    {
                        if (this.PostFailed != null)
                        {
                            this.PostFailed();
                        }
                    }
                },
                parameters);
            }
            else
            {
                UnityEngine.Debug.Log ("<color=\"red\">publish_actions not permitted</color>");
            }
        }

		/// <summary>
		/// Reads the SDK's static current access token rather than the injected API object, and
		/// returns false when there is no token.
		/// </summary>
		public virtual bool HasPermission (string permission)
		{
			return global::Facebook.Unity.AccessToken.CurrentAccessToken != null && global::Facebook.Unity.AccessToken.CurrentAccessToken.Permissions.Contains (permission);
		}
        #endregion public method
    }
}

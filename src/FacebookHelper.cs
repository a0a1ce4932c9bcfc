/*
 * Wraps the Facebook Unity SDK behind the ISocialHelper calls: initialisation, login, friend
 * lookups, app requests, feed posts, event logging and profile pictures. Init must run first.
 * LogEvent calls made before the SDK reports initialised are queued in fbActions and replayed by
 * onInitComplete before the init callback runs. Login and the four request methods each store
 * their caller's callback in a single field and answer through onLoginComplete or
 * onSendRequestCallback, so a reply goes to whichever callback was stored last. Profile pictures
 * are looked up in three tiers: the in-memory pictureProfileDics, then .jpg files through
 * UserProfilePicManager, then a coroutine download that refills both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;
using Facebook.Unity;
using Facebook.MiniJSON;

public class FacebookHelper : ISocialHelper
{
    private static string[] permissions = new string[] { "email", "publish_actions", "user_friends" };

    /// <summary>
    /// Set by Login and read by onLoginComplete; a second Login before the first completes replaces
    /// it, and the earlier caller is never answered.
    /// </summary>
    private Action<bool, string> loginDelegate;
    /// <summary>
    /// Shared by SendItem, AskItem, Invite and SendRequest; onSendRequestCallback reports to
    /// whichever of them ran last.
    /// </summary>
    private Action<bool, string, string[]> sendRequestDelegate;
    private Action initCallBack;
    private Action cachePermissionCallback;
    /// <summary>
    /// Cleared by Init, so the first PostActivityFeed after each initialisation goes through
    /// CachePermissions once. It is set before that permission request starts, so later posts skip
    /// it even while the request is still pending.
    /// </summary>
    private bool permissionsCacheFlag = false;
    /// <summary>
    /// Holds LogEvent calls made before initialisation; onInitComplete drains it in first-in,
    /// first-out order.
    /// </summary>
    private Queue<Action> fbActions = new Queue<Action>();

    //ProfilePic keeping
    private Dictionary<string, Texture> pictureProfileDics = new Dictionary<string, Texture>();
    private Dictionary<string, bool> permissionsCache = new Dictionary<string, bool>();

    public void Init(Action callback)
    {
        permissionsCacheFlag = false;
        initCallBack = callback;
        // onInitComplete replays queued events and then calls the stored callback; onHideUnity
        // pauses game time while the game is hidden.
        FB.Init(onInitComplete, onHideUnity);
    }

    public bool IsSessionValid
    {
        get { return FB.IsInitialized && FB.IsLoggedIn; }
    }

    public bool IsInitialised
    {
        get
        {
            return FB.IsInitialized;
        }
    }

    /// <summary>
    /// https://developers.facebook.com/docs/facebook-login/permissions/v2.2
    /// </summary>
    /// <param name="callBack"></param>
    /// <param name="extraPermissions"></param>
    public void Login(Action<bool, string> callBack, string[] extraPermissions = null )
    {
        Debug.Log("login " + callBack+" ::"+FB.IsLoggedIn);
        loginDelegate = callBack;
        // An existing session skips the dialog and reports through onLoginComplete with a null
        // result, which bypasses the error check and leaves FB.IsLoggedIn to decide the outcome.
        if (FB.IsLoggedIn)
        {
            onLoginComplete(null);
        }
        else
        {
            // The joined permission string is only logged; the login below asks for
            // public_profile, email and user_friends plus any extraPermissions.
            string fbPermissions = GetPermissionsCSV();
            if (extraPermissions != null)
            {
                string extraPermissionsCSV = string.Join(", ", extraPermissions);
                fbPermissions = fbPermissions + ", " + extraPermissionsCSV;
            }
            Debug.Log("FbPermissions:" + fbPermissions);

            // Extra permissions are appended after the three fixed ones, and a null array adds
            // none. For example, {"a"} requests public_profile, email, user_friends, a.
            FB.LogInWithReadPermissions(
                new string[] { "public_profile", "email", "user_friends" }.Concat(extraPermissions ?? new string[0]),
                facebookDelegateForLogin);
        }

    }

    public void GetFriends(Action<bool, FriendDataList> callback)
    {
        // Asks for up to 1000 friends in this one request; no later page is requested.
        APICall("me/friends?limit=1000&offset=0", HttpMethod.GET, delegate (IGraphResult result)
        {
            // Success needs both an empty error and a non-empty body.
            bool isSuccess = (string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult));
            FriendDataList friends = new FriendDataList();
            if (isSuccess)
            {
                var json = Json.Deserialize(result.RawResult);
                var dict = json as IDictionary;

                // Each entry in the "data" array must carry id and name; their string forms become
                // SocialId and Name.
                foreach (IDictionary m in (IList)dict["data"])
                {
                    friends.Add(new FriendData()
                        {
                            SocialId = m["id"].ToString(),
                            Name = m["name"].ToString()
                        });
                }
            }

            // On failure the callback still gets an empty list rather than null, unlike
            // GetInviatableFriends.
            callback(isSuccess, friends);
        });
    }

    private void APICall(
        string query,
        HttpMethod method,
        FacebookDelegate<IGraphResult> callback = null,
        Dictionary<string, string> formData = null)
    {
        // Every Graph call in this class goes through here; DeleteRequest passes no callback.
        FB.API(query, method, callback, formData);
    }

    public void GetInviatableFriends(Action<bool, InvitableFriendList> callback)
    {
        // Width and height both take this config size; for example, 100 gives
        // picture.width(100).height(100).
        int picturePixelRes = PPLSDKConfig.inst.FacebookProfileSize;
        APICall("me/invitable_friends?" +
            "fields=picture.width(" + picturePixelRes + ")" +
            ".height(" + picturePixelRes + "),name",
            HttpMethod.GET,
            delegate(IGraphResult result)
            {
                bool isSuccess = (string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult));
                if (!isSuccess)
                {
                    // Failure is reported with a null list here, so callers must check for null.
                    callback(false, null);
                    return;
                }

                var json = Json.Deserialize(result.RawResult);
                var dict = json as IDictionary;

                InvitableFriendList invitableFriends = new InvitableFriendList();
                foreach (IDictionary m in (IList)dict["data"])
                {
                    // ProfilePictureUrl is read from the nested picture.data.url object of each
                    // entry.
                    invitableFriends.Add(new InvitableFriendData()
                    {
                        InvitationId = m["id"].ToString(),
                        Name = m["name"].ToString(),
                        ProfilePictureUrl = ((m["picture"] as IDictionary)["data"] as IDictionary)["url"].ToString()
                    });
                }


                callback(true, invitableFriends);
            });
    }

    public void Logout()
    {
        permissionsCache.Clear();
        FB.LogOut();
    }

    public string SocialUserId
    {
        get
        {
            // Gives an empty string, not null, when there is no current token; onInitComplete logs
            // this value.
            return Facebook.Unity.AccessToken.CurrentAccessToken == null ?
                string.Empty :
                Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
        }
    }

    public string AccessToken
    {
        get
        {
            // Empty when there is no token; onInitComplete logs only whether this is empty, not
            // the token itself.
            return Facebook.Unity.AccessToken.CurrentAccessToken == null ?
                string.Empty :
                Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
        }
    }

    public void LogEvent(string eventName, Dictionary<string, object> parameters = null, float sum = 0)
    {
        // Before initialisation the call is captured in a closure with the same name, sum and
        // parameters, and replayed by onInitComplete.
        if (FB.IsInitialized)
        {
            // The sum is always passed as a non-null value, so the default of zero still reaches
            // the SDK as 0.
            FB.LogAppEvent(
                            eventName,
                              (float?)sum,
                              parameters
                          );
        }
        else
        {
            fbActions.Enqueue(delegate ()
                {
                    FB.LogAppEvent(
                    eventName,
                      (float?)sum,
                    parameters);
                });
        }
    }

    /// <summary>
    /// eg. https://developers.facebook.com/docs/games/services/gamerequests for game request. 
    /// </summary>
    /// <param name="callback"></param>
    public void SendItem(
        string message,
        string itemId,
        string[] to,
        Action<bool, string, string[]> callback,
        string title = "")
    {
        sendRequestDelegate = callback;
        // Sends with action type SEND, itemId as the object and `to` as the recipients; the result
        // goes to onSendRequestCallback.
        FB.AppRequest(message, OGActionType.SEND, itemId, to, string.Empty,
            title, onSendRequestCallback);
    }

    public void AskItem(
        string message,
        string itemId,
        Action<bool, string, string[]> callback,
        string title = "")
    {
        sendRequestDelegate = callback;
        // Unlike SendItem, this uses ASKFOR and passes no recipient list.
        FB.AppRequest(message, OGActionType.ASKFOR, itemId, null, null, null, string.Empty,
            title, onSendRequestCallback);
    }

    public void Invite(
        string message,
        string[] to,
        Action<bool, string, string[]> callback,
        string title)
    {
        sendRequestDelegate = callback;
        // A plain request to the given recipients, with no action type or object.
        FB.AppRequest(message, to, null, null, null, string.Empty, title, onSendRequestCallback);
    }

    public void SendRequest(
        string message,
        Action<bool, string, string[]> callback,
        string title = "",
        string[] to = null,
        List<object> filters = null,
        string[] excludesIds = null)
    {
        sendRequestDelegate = callback;
        // to, filters and excludesIds may each be null and are passed through unchanged.
        FB.AppRequest(message, to, filters, excludesIds, null, string.Empty, title, onSendRequestCallback);
    }

    public void DeleteRequest(string requestId)
    {
        // No callback is given, so the outcome of the deletion is not reported.
        APICall(requestId, HttpMethod.DELETE, null, null);
    }

    private void onSendRequestCallback(IAppRequestResult result)
    {
        // Network errors count as a valid session (see isSessionValidByFBResult), so they reach
        // the error branch below and report false. Any other error starts a new login through
        // PPLSDK.Login, and the stored callback is not called.
        bool isSessionValid = isSessionValidByFBResult(result);

        if (!isSessionValid)
        {
            Debug.LogError("[FacebookHelper] FB Session is not valid: login in");
            PPLSDK.Login(null);
        }
        else
        {

            // With no stored callback, the result is dropped after the session check.
            if (sendRequestDelegate != null)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogError(result.Error);
                    sendRequestDelegate(false, null, null);
                    return;
                }

                Debug.Log("[FacebookHelper] onSendRequestCallback: " + result.RawResult);
                // A cancelled dialog, or one that names no recipients, reports failure.
                if (result.Cancelled || result.To == null)
                {
                    sendRequestDelegate(false, null, null);
                    return;
                }
                // Success hands back the request id and the recipient ids copied into an array.
                sendRequestDelegate(true, result.RequestID, result.To.ToArray());
            }

        }
    }

    private bool CheckCancelled(IDictionary dictionaryResult)
    {
        return dictionaryResult.Contains("cancelled") && bool.Parse(dictionaryResult["cancelled"].ToString());
    }

    private bool CheckPermission(string permissionId)
    {
        // Reads only the permissions recorded on the current access token and makes no network
        // call; a missing token or permission list gives false.
        if (Facebook.Unity.AccessToken.CurrentAccessToken != null &&
            Facebook.Unity.AccessToken.CurrentAccessToken.Permissions != null &&
            Facebook.Unity.AccessToken.CurrentAccessToken.Permissions.Contains(permissionId))
        {
            return true;
        }
        return false;
    }

    //    This allows the app to post on behalf of the player to their Facebook profile.
    public void PostActivityFeed(string actionString, Dictionary<string, string> parameters, Action<bool> callback = null)
    {
        // The first call requests publish_actions and then calls itself again with the same
        // callback.
        if (!permissionsCacheFlag)
        {
            // The flag is set before the request, so a second post made while the permission
            // dialog is open goes straight to the check below.
            permissionsCacheFlag = true;
            CachePermissions(delegate ()
                {
                    // The re-entry finds the flag set, so it reaches the publish_actions check
                    // instead of asking again.
                    this.PostActivityFeed(actionString, parameters, callback);
                });
        }
        else
        {
            if (CheckPermission("publish_actions"))
            {
                // Posts to "me/" plus actionString with parameters as form data; the callback gets
                // true only when the reply has no error.
                APICall("me/" + actionString, HttpMethod.POST, delegate (IGraphResult result)
                    {
                        if (callback != null)
                            callback(string.IsNullOrEmpty(result.Error));
                    },
                    parameters);
            }
            else
            {
                    // Without publish_actions nothing is posted and the callback is not invoked.
                    Debug.Log("<color=\"red\">publish_actions not permitted</color>"); 
            }
        }
    }

    private bool isSessionValidByFBResult(IAppRequestResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("[FacebookHelper] isSessionValidByFBResult Error " + result.Error);
        }
        // For example, an error containing "offline" returns true, so the caller reports the
        // failure to its callback; an error of any other text returns false and triggers a
        // re-login.
        return string.IsNullOrEmpty(result.Error)
            || result.Error.Contains("java.net.UnknownHostException")
            || result.Error.Contains("offline");
    }

    public void LoadProfilePicture(string socialId, Transform target)
    {
        // With a target, a memory or disk hit is attached here through the callback, while a fresh
        // download is attached by LoadPictureRoutine itself.
        CachePicture(GetImageUrlBySocialId(socialId), target: target, textureCallback: (texture =>
            {
                attachPicture(target, texture);
            }));
    }

    public void GetProfilePictureBySocialId(string socialId, Action<Texture> textureCallback)
    {
        // The callback runs only when a texture is found or downloaded; a failed download never
        // calls it.
        CachePicture(GetImageUrlBySocialId(socialId), target: null, textureCallback: (texture =>
            {
                textureCallback(texture);
            }));
    }


    public void GetProfilePictureByUrl(string url, Action<Texture> textureCallback)
    {
        CachePicture(url, target: null, textureCallback: (texture =>
            {
                textureCallback(texture);
            }));
    }

    public string GetImageUrlBySocialId(string socialId)
    {
        int picturePixelRes = PPLSDKConfig.inst.FacebookProfileSize;
        // The URL asks for a square of the configured size with redirect=false, and
        // LoadPictureRoutine spots that exact substring to read the reply as JSON holding the
        // image address.
        return "https://graph.facebook.com/" + socialId + "/picture?width=" + picturePixelRes + "&height=" + picturePixelRes + "&redirect=false";
    }

    private string ConvertUrlToKey(string url)
    {
        string dictKey = url.Replace("://", "_");
        dictKey = dictKey.Replace('/', '_');
        return dictKey;
    }


    private void CachePicture(string key, Action<Texture> textureCallback, Transform target = null)
    {
        string dictKey = ConvertUrlToKey(key);
        // The parameter named key is a URL here; the dictionary itself is keyed by its converted
        // form.
        Texture pic = pictureProfileDics.ContainsKey(dictKey) ? pictureProfileDics[dictKey] : null;

        if (pic == null)
        {
            pic = UserProfilePicManager.LoadPicture(dictKey + ".jpg");
            // A disk copy is fetched again when it is missing, when UserProfilePicManager reports
            // it stale, or when it is 50 pixels wide or less. A 50-pixel image is refetched, while
            // a 51-pixel one is used as is.
            if (pic == null || UserProfilePicManager.IsFBImageNeededUpdate(dictKey + ".jpg") || pic.width <= 50)
            {
                loadImageByUrlKey(key, target, delegate (Texture texture)
                    {
                        // A null texture from the download is not passed on.
                        if (texture != null)
                        {
                            textureCallback(texture);
                        }
                    });
            }
            else
            {
                // Only textures loaded from disk get their anisotropic level reset to 0.
                pic.anisoLevel = 0;
                if (textureCallback != null)
                    textureCallback(pic);
            }
        }
        else
        {
            // Memory hits are returned as stored, without the staleness or size check.
            if (textureCallback != null)
                textureCallback(pic);
        }
    }

    private void attachPicture(Transform target, Texture pic)
    {
        if (target != null)
        {
            // Any earlier "image" child is destroyed first, so repeated loads do not stack
            // pictures.
            Transform currentPicture = target.Find("image");
            if (currentPicture != null)
            {
                GameObject.Destroy(currentPicture.gameObject);
                currentPicture = null;
            }
            // A picture 50 pixels wide or less leaves the target with no image.
            if (pic != null && pic.width > 50)
            {
                GameObject pft = new GameObject("image");
                SpriteRenderer pftsr = pft.AddComponent<SpriteRenderer>();
                pftsr.sprite = Sprite.Create(pic as Texture2D, new Rect(0, 0, pic.width, pic.height), new Vector2(0.5f, 0.5f), 1);
                pftsr.sprite.name = "image";
                pft.transform.parent = target;
                // With one pixel per unit, a scale of 100/height makes the sprite 100 local units
                // tall at any resolution; for example, 200 pixels high gives a scale of 0.5.
                pft.transform.localScale = Vector3.one * 100f / pic.height;
                pft.transform.localPosition = Vector3.zero;
                pft.transform.localRotation = Quaternion.identity;
                // Copies the target's layer so the picture is rendered wherever the target is.
                pft.layer = target.gameObject.layer;
            }
        }
    }

    private void loadImageByUrlKey(string url, Transform target, Action<Texture> textureCallback)
    {
        // Runs on PPLSDK's coroutine host because this class is not a MonoBehaviour.
        PPLSDK.StartCoroutine(LoadPictureRoutine(url, target, textureCallback));
    }

    private IEnumerator LoadPictureRoutine(string url, Transform target, Action<Texture> loadedTextureCallback)
    {
        var link = new WWW(url);
        yield return link;

        // An error logs a warning and ends the routine without a callback or any caching.
        if (link.error != null)
        {
            Debug.LogWarning("WWW error: " + link.error);
        }
        else if (link.isDone)
        {
            // For redirect=false URLs the first reply is JSON, and data.url is fetched in a second
            // request. A reply without that field ends the routine with no callback.
            if (link.url.Contains( "&redirect=false"))
            {
                //image is returned through data field
                var json = Json.Deserialize(link.text) as Dictionary<string, object>;
                if (json.ContainsKey("data") && json["data"] is Dictionary<string, object> && ((Dictionary<string, object>)json["data"]).ContainsKey("url"))
                {
                    link = new WWW(((Dictionary<string, object>)json["data"])["url"].ToString());
                    yield return link;
                }
                else yield break;
            }

            Texture pic = link.texture;
            // Cached under the key of the original URL, not the second one, so CachePicture's next
            // lookup for the same URL finds it.
            string dictKey = ConvertUrlToKey(url);
            // An existing entry is replaced, so a refreshed download overrides the stale texture.
            if (pictureProfileDics.ContainsKey(dictKey))
            {
                pictureProfileDics[dictKey] = pic;
            }
            else
            {
                pictureProfileDics.Add(dictKey, pic);
            }
            // With a target the picture is attached directly, and loadedTextureCallback is not
            // called.
            if (target != null)
            {
                attachPicture(target, pic);   
            }
            else
            {
                loadedTextureCallback(pic);   
            }

            // The config flag picks between SavePictureAsync and SavePicture; both write dictKey +
            // ".jpg", the same name CachePicture reads back.
            if (PPLSDKConfig.inst.ThreadedFBPictureSave)
            {
                PPLSDK.StartCoroutine(UserProfilePicManager.SavePictureAsync(dictKey + ".jpg", pic));
            }else
            {
                PPLSDK.StartCoroutine(UserProfilePicManager.SavePicture(dictKey + ".jpg", pic));
            }
        }
    }

    private Dictionary<string, object> parseString(string jsonString)
    {
        return Json.Deserialize(jsonString) as Dictionary<string, object>;
    }

    #region Delegates

    private FBHResult createFBHResult(IGraphResult result, object someObject)
    {
        FBHResult fbHResult = new FBHResult(
            result.RawResult,
            result.Texture,
            result.Error,
            someObject
        );

        return fbHResult;
    }

    private void facebookDelegateForLogin(ILoginResult result)
    {
        Debug.Log("facebookDelegateForLogin :" + result.RawResult);
        onLoginComplete(result);
    }
    #endregion

    #region Events
    private void onLoginComplete(ILoginResult result)
    {
        // An error takes priority; otherwise FB.IsLoggedIn separates a cancelled login from a
        // successful one.
        if (result != null && result.Error != null)
        {
            Debug.Log("FacebookHelper - Error Text " + result.Error);
            if (loginDelegate != null)
                loginDelegate(false, "Error Response:\n" + result.Error);

        }
        else if (!FB.IsLoggedIn)
        {
            Debug.Log("FacebookHelper - Login Cancelled");
            if (loginDelegate != null)
                loginDelegate(false, "Login cancelled by Player");
        }
        else
        {
            Debug.Log("FacebookHelper - Login Sucess");
            if (loginDelegate != null)
                loginDelegate(true, "Login was successful!");

        }
    }

    public delegate void FacebookHelperDelegate(FBHResult result);

    #endregion

    #region Helpers

    private void CachePermissions(Action callback = null)
    {
        if (!CheckPermission("publish_actions"))
        {
            List<string> parameters = new List<string>();
            parameters.Add("publish_actions");
            // The callback runs whatever the login result, so PostActivityFeed rechecks the token
            // itself.
            FB.LogInWithPublishPermissions(parameters, result =>
            {
                if( callback != null)
                    callback();
            });
        }
        else
        {
            callback();
        }
    }

    private string GetPermissionsCSV()
    {
        return string.Join(", ", permissions);
    }
    #endregion

    #region SDKInitLoginCallbacks
    private void onInitComplete()
    {
        Debug.Log("[FacebookHelper] UserId:" + SocialUserId + " HasAccessToken:" + !string.IsNullOrEmpty(AccessToken) + " IsLoggedIn:" + FB.IsLoggedIn);

        // Queued events are replayed before initCallBack, so anything the init callback logs comes
        // after them.
        while (fbActions.Count > 0)
        {
            var action = fbActions.Dequeue();
            if (action != null)
                action();
        }

        if (initCallBack != null)
            initCallBack();
    }

    private void onHideUnity(bool isGameShown)
    {
        // Game time stops while the game is hidden and is set back to 1 when shown, replacing any
        // other time scale set before.
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    #endregion

    public enum IMAGE_SIZE
    {
        small, normal, large, square
    }
}

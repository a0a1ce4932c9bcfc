/*
 * Wraps the static Facebook Unity SDK entry points in an instance that implements IFacebookAPI, so
 * callers hold an object rather than calling FB directly. Each method passes its arguments
 * unchanged to the matching FB call, and the properties read the SDK's current access token or
 * login state. Init forwards to FB.Init and so belongs before the other calls.
 */
namespace NorneRel.Social.Facebook
{
    using global::Facebook.Unity;
    using System.Collections.Generic;
    using UnityEngine;

    public class FacebookAPI : IFacebookAPI
    {
        public FacebookAPI()
        {
        }

        public void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            FB.Init(onInitComplete, onHideUnity, authResponse);
        }

        public void Login(IEnumerable<string> scope = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // Only read permissions are requested; scope and callback are passed through as given,
            // including null.
            FB.LogInWithReadPermissions(scope, callback);
        }

        public void Logout()
        {
            FB.LogOut();
        }

        public void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null)
        {
            FB.API(query, method, callback, formData);
        }

        /// <summary>
        /// Unlike the dictionary overload, the callback has no default here, so a call with only
        /// query and method binds to the dictionary version.
        /// </summary>
        public void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            FB.API(query, method, callback, formData);
        }

        public void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            FB.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title, callback);
        }

        /// <summary>
        /// Targets an Open Graph action on objectId instead of a recipient list; the next overload
        /// combines the action with explicit recipients.
        /// </summary>
        public void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            FB.AppRequest(message, actionType, objectId, filters, excludeIds, maxRecipients, data, title, callback);
        }

        public void AppRequest(string message, OGActionType actionType, string objectId, string[] to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            FB.AppRequest(message, actionType, objectId, to, data, title, callback);
        }

        /// <summary>
        /// Falls back to an empty string when the SDK holds no current access token.
        /// </summary>
        public string UserId
        {
            get
            {
                if(global::Facebook.Unity.AccessToken.CurrentAccessToken != null)
                {
                    return global::Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
                }

                return string.Empty;
            }
        }

        public string AccessToken
        {
            get
            {
                if(global::Facebook.Unity.AccessToken.CurrentAccessToken != null)
                {
                    return global::Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Read from the SDK on every access and never cached here.
        /// </summary>
        public bool IsLoggedIn
        {
            get 
            {
                return FB.IsLoggedIn;
            }
        }
    }
}

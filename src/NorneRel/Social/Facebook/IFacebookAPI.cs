/*
 * Declares the Facebook SDK calls used for social features: start-up, sign-in and sign-out, Graph
 * API queries, app requests, and the session's user id, token and login state.
 */
namespace NorneRel.Social.Facebook
{
    using global::Facebook.Unity;
    using System.Collections.Generic;

    /// <summary>
    /// The Facebook calls FacebookSocialNetwork makes, as FacebookAPI passes them to the FB facade.
    /// </summary>
    public interface IFacebookAPI
    {
        void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null);
        void Login(IEnumerable<string> scope = null, FacebookDelegate<ILoginResult> callback = null);
        void Logout();
        /// <summary>
        /// The Graph result is handed to the callback, not returned.
        /// </summary>
        void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, Dictionary<string, string> formData = null);
        /// <summary>
        /// The AppRequest overloads differ in how recipients are given: ids or filters here, the
        /// same plus an Open Graph action and object next, and a fixed to array with an action
        /// last.
        /// </summary>
        void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null);
        void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null);
        void AppRequest(string message, OGActionType actionType, string objectId, string[] to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null);
        string UserId { get; }
        string AccessToken { get; }
        bool IsLoggedIn { get; }
    }
}

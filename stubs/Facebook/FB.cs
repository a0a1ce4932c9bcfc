// Stand-in for the Facebook Unity SDK 7.x facade (FB, AccessToken, results); builds on the SDK interfaces in src/Facebook.
// Sign-in: nobody is logged in until a test calls FB.TestLogIn (test-only); log-in calls then sign that user in again,
// otherwise they answer cancelled. Graph calls answer from FB.TestGraph (test-only, keyed by the query exactly as
// passed to FB.API, e.g. "v2.0/me/friends") or with an error. Request dialogs send to the given ids; a friend
// picker picks nobody, which means the dialog was closed.
// As in the SDK, calls other than IsInitialized/IsLoggedIn throw until FB.Init has run.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	/// <summary>
	/// Imitates the Facebook SDK facade in memory. FB keeps the signed-in user as
	/// AccessToken.CurrentAccessToken. Each call builds a wire dictionary, serializes it through
	/// MiniJSON into a ResultContainer and passes the matching result class to the callback before
	/// returning. Result properties read back from that parsed dictionary.
	/// </summary>
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public enum HttpMethod { GET, POST, DELETE }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime; Permissions = permissions.ToList();
		}
	}

	public static class AppEventName
	{
		public const string AchievedLevel = "fb_mobile_level_achieved";
		public const string CompletedTutorial = "fb_mobile_tutorial_completion";
		public const string SpentCredits = "fb_mobile_spent_credits";
		public const string UnlockedAchievement = "fb_mobile_achievement_unlocked";
		public const string ViewedContent = "fb_mobile_content_view";
	}

	public static class AppEventParameterName
	{
		public const string ContentID = "fb_content_id";
		public const string ContentType = "fb_content_type";
		public const string Success = "fb_success";
	}

	/// <summary>A result's JSON wire text and its parsed form.</summary>
	internal class ResultContainer
	{
		public readonly string RawResult;
		public readonly IDictionary<string, object> ResultDictionary;
		public ResultContainer(string raw) { RawResult = raw; ResultDictionary = Json.Deserialize(raw) as IDictionary<string, object>; }
		public ResultContainer(object wire) : this(Json.Serialize(wire)) { }
	}

	// The SDK's native message handlers; only the mobile handler interfaces in src/Facebook name them.
	internal interface IFacebookCallbackHandler { }
	internal interface IFacebookResultHandler { }

	internal class ResultBase : IResult
	{
		readonly ResultContainer container;
		internal ResultBase(ResultContainer container) { this.container = container; }
		public string RawResult { get { return container.RawResult; } }
		public IDictionary<string, object> ResultDictionary { get { return container.ResultDictionary; } }
		protected object Get(string key) { object v = null; ResultDictionary?.TryGetValue(key, out v); return v; }
		public string Error { get { var e = Get("error"); return e as string ?? (e as IDictionary<string, object>)?["message"]?.ToString(); } }
		public bool Cancelled { get { return Get("cancelled") is bool b && b; } }
	}

	internal class LoginResult : ResultBase, ILoginResult
	{
		internal LoginResult(ResultContainer c, AccessToken token) : base(c) { AccessToken = token; }
		public AccessToken AccessToken { get; private set; }
	}

	internal class GraphResult : ResultBase, IGraphResult
	{
		internal GraphResult(ResultContainer c) : base(c) { ResultList = Json.Deserialize(c.RawResult) as IList<object>; }
		public IList<object> ResultList { get; private set; }
		/// <summary>
		/// Always null, while the SDK fills it when a Graph reply is an image.
		/// </summary>
		public Texture2D Texture { get { return null; } }
	}

	internal class AppRequestResult : ResultBase, IAppRequestResult
	{
		internal AppRequestResult(ResultContainer c) : base(c) { }
		public string RequestID { get { return Get("request") as string; } }
		public IEnumerable<string> To { get { return (Get("to") as IList<object> ?? new List<object>()).Select(o => o.ToString()); } }
	}

	public static class FB
	{
		static AccessToken testUser;
		static int lastRequestId;

		/// <summary>Test-only: Graph answers (JSON text) keyed by the query as passed to FB.API.</summary>
		public static readonly Dictionary<string, string> TestGraph = new Dictionary<string, string>();

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; } }

		/// <summary>Test-only: logs this user in now; later log-in calls sign the same user in again.</summary>
		public static void TestLogIn(string userId, string tokenString, IEnumerable<string> permissions, DateTime? expirationTime = null)
		{
			AccessToken.CurrentAccessToken = testUser = new AccessToken(tokenString, userId, expirationTime ?? DateTime.UtcNow.AddDays(60), permissions ?? new string[0]);
		}

		static void CheckInit()
		{
			if (!IsInitialized) throw new NullReferenceException("Facebook object is not yet loaded.  Did you call FB.Init()?");
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(callback); }

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(callback); }

		/// <summary>
		/// Requested permissions are ignored: the test user keeps those given to TestLogIn, unlike
		/// the SDK, which asks for the requested ones.
		/// </summary>
		static void LogIn(FacebookDelegate<ILoginResult> callback)
		{
			CheckInit();
			if (testUser == null)
			{
				callback?.Invoke(new LoginResult(new ResultContainer(new Dictionary<string, object> { { "cancelled", true } }), null));
				return;
			}
			AccessToken.CurrentAccessToken = testUser;
			var wire = new Dictionary<string, object> {
				{ "user_id", testUser.UserId }, { "access_token", testUser.TokenString }, { "permissions", string.Join(",", testUser.Permissions) },
				{ "expiration_timestamp", new DateTimeOffset(testUser.ExpirationTime).ToUnixTimeSeconds().ToString() } };
			callback?.Invoke(new LoginResult(new ResultContainer(wire), testUser));
		}

		public static void LogOut()
		{
			CheckInit();
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>
		/// Method and form data are ignored, so a POST reads the same TestGraph answer as a GET;
		/// the SDK sends both to Facebook.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) { Graph(query, callback); }

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData) { Graph(query, callback); }

		static void Graph(string query, FacebookDelegate<IGraphResult> callback)
		{
			CheckInit();
			string raw;
			if (!IsLoggedIn) raw = Json.Serialize(new Dictionary<string, object> { { "error", "An active access token must be used to query information about the current user." } });
			else if (!TestGraph.TryGetValue(query, out raw)) raw = Json.Serialize(new Dictionary<string, object> { { "error", "(#803) Unknown path components: /" + query } });
			callback?.Invoke(new GraphResult(new ResultContainer(raw)));
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Request(to, callback);
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Request(null, callback);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Request(to, callback);
		}

		/// <summary>Sends to the given ids; without any, the friend picker picks nobody.</summary>
		static void Request(IEnumerable<string> to, FacebookDelegate<IAppRequestResult> callback)
		{
			CheckInit();
			var recipients = to?.ToList() ?? new List<string>();
			var wire = new Dictionary<string, object>();
			if (!IsLoggedIn) wire["error"] = "User is not logged in";
			else if (recipients.Count == 0) wire["cancelled"] = true;
			else { wire["request"] = (++lastRequestId).ToString(); wire["to"] = recipients; }
			callback?.Invoke(new AppRequestResult(new ResultContainer(wire)));
		}

		/// <summary>
		/// Only the init check runs and nothing is sent or kept, unlike the SDK; LogPurchase and
		/// ActivateApp record nothing either.
		/// </summary>
		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			CheckInit();
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			CheckInit();
		}

		public static void ActivateApp() { LogAppEvent("fb_mobile_activate_app"); }
	}
}

// The services jobs run through PPLSDK (or the class their callers use) against the game server stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Facebook.Unity;
using NorneRel.Request;
using UnityEngine;
using Xunit;

/// <summary>
/// One server for the collection, on a free port: the game's server settings, and the address the game kept from any
/// earlier start in this process (BackendURL), are pointed at it. Saves go to a fresh folder, with the Android layout.
/// </summary>
public sealed class GameServerFixture : IDisposable
{
	/// <summary>
	/// Started once for the collection and disposed in Dispose. Tests read its Log, Users and
	/// Receipts, and set its TokenLifetime.
	/// </summary>
	public readonly GameServer Server;
	/// <summary>
	/// The platform and save path are captured at construction so that Dispose can put them back
	/// after the whole collection.
	/// </summary>
	readonly RuntimePlatform platform = Application.platform;
	readonly string dataPath = Application.persistentDataPath;

	public GameServerFixture()
	{
		// Android is set before FileManager.Init, so save paths are built with the Android layout
		// inside a fresh temporary folder.
		Application.platform = RuntimePlatform.Android;
		Application.persistentDataPath = Directory.CreateTempSubdirectory("services-tests").FullName;
		FileManager.Init();
		// The server must be started before the endpoints are rewritten, because BaseUrl includes
		// the port it was given.
		Server = GameServer.Start();
		// The game's settings (and whatever an earlier start in this process kept of them) point at this server.
		Set(typeof(BackendURL), null, "hostName", Server.BaseUrl);
		var config = PPLSDKConfig.inst;
		// Each endpoint keeps its path and query but takes the server's base. For example, a path
		// of "/api/v2/" has its trailing slash trimmed and becomes BaseUrl + "/api/v2".
		config.Endpoints.ForEach(e => e.address = Server.BaseUrl + new Uri(e.address).PathAndQuery.TrimEnd('/'));
		// The cached endpoint list is cleared so that the rewritten addresses are the ones read
		// next.
		Set(typeof(PPLSDKConfig), config, "cachedEndpoints", null);
		var services = NorneRel.ServicesConfig.inst;
		services.Endpoints.ForEach(e => e.address = Server.BaseUrl + new Uri(e.address).PathAndQuery.TrimEnd('/'));
		Set(typeof(NorneRel.ServicesConfig), services, "cachedEndpoints", null);
		Set(typeof(NorneRel.ServicesConfig), services, "dataServer", null);
		// As the game prices hearts (GameConfig.CostPerHeartRefill a heart); "ticket_slot" items are heart counts.
		Server.Price = (type, item, user) => type == "ticket_slot" && item.Type == Newtonsoft.Json.Linq.JTokenType.Integer ? 2 * (int)item : (int?)null;
		// The rewards pay as the game's RewardDetailList says.
		var rewards = FileManager.LoadJson<RewardDetailList>("RewardDetailList");
		// The gold a reward pays is looked up by RewardId; an id with no entry gives null.
		Server.Reward = id => rewards.ContentList.FirstOrDefault(r => r.RewardId == id)?.GoldAmount;
	}

	static void Set(Type type, object target, string field, object value)
	{
		// One lookup covers static and instance private fields; static fields are given a null
		// target.
		type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance).SetValue(target, value);
	}

	public void Dispose()
	{
		// After the server is disposed, the static settings are reset so that a later start reads
		// them afresh. FileManager.Init runs last, so paths follow the restored
		// persistentDataPath.
		Server.Dispose();
		// A later start in this process reads its own settings and server address again.
		Set(typeof(BackendURL), null, "hostName", string.Empty);
		Set(typeof(PPLSDKConfig), null, "_inst", null);
		Set(typeof(NorneRel.ServicesConfig), null, "_inst", null);
		// A test's Facebook login is its own: a later start has nobody logged in.
		if (FB.IsInitialized) FB.LogOut();
		Application.platform = platform;
		Application.persistentDataPath = dataPath;
		FileManager.Init();
	}
}

/// <summary>
/// Ties GameServerFixture to the "services" collection, so every class marked with that collection
/// shares one instance.
/// </summary>
[CollectionDefinition("services")]
public class ServicesCollection : ICollectionFixture<GameServerFixture> { }

[Collection("services")]
public class ServicesTests
{
	readonly GameServer server;
	public ServicesTests(GameServerFixture fixture) { server = fixture.Server; }

	/// <summary>Steps frames until the condition holds (HTTP runs on real time).</summary>
	internal static void RunUntil(Func<bool> done, int ms = 15000)
	{
		// A stopwatch measures real time rather than frames, and sleeps 2 ms between steps. The
		// final assert checks the condition again, so a timeout fails with "timed out".
		var clock = Stopwatch.StartNew();
		while (!done() && clock.ElapsedMilliseconds < ms) { Engine.Step(); Thread.Sleep(2); }
		Assert.True(done(), "timed out");
	}

	/// <summary>
	/// Static for the whole process, so only the first call to SignIn does any work.
	/// </summary>
	static bool started;

	/// <summary>Starts the SDK once for these tests: a new device signs in by its device id.</summary>
	internal static void SignIn()
	{
		if (started) return;
		// The flag is set before the waits, so if a wait times out, later calls return at once
		// without signing in again.
		started = true;
		bool? init = null, progressLoaded = null;
		// As Main does: the store assets are set in the init callback.
		PPLSDK.Init("JungleCubes", "game-token", "1.00.00", ok => { PPLSDK.GoldStore.SetStoreAssets(new TALRORAStoreAssets()); init = ok; });
		RunUntil(() => init == true && PPLSDK.BackendHandler != null && PPLSDK.GoldStore != null);
		// The progress store's first sync (send, then load the server copy) ends with PlayerProgressChanged.
		PPLSDK.PlayerProgressStore.PlayerProgressChanged += () => progressLoaded = true;
		RunUntil(() => progressLoaded == true);
	}

	GameServer.User Me { get { return server.Users.First(u => u.Id.ToString() == PPLSDK.AccountId); } }

	/// <summary>Signs a player in on the server directly, as another device would, and returns their token.</summary>
	string OtherPlayer(string facebookId, string progressEvents = null)
	{
		var http = new HttpClient();
		// Registers a Facebook user on the server with the token "token-<id>" and logs in through
		// the Facebook endpoint under a device id of its own; the access token is taken from the
		// reply.
		server.AddFacebookUser("token-" + facebookId, facebookId, "Player " + facebookId);
		var login = http.PostAsync(server.BaseUrl + "/api/v2/login/facebook", new StringContent("{\"deviceId\":\"other-" + facebookId + "\",\"accessToken\":\"token-" + facebookId + "\"}")).Result;
		Assert.True(login.IsSuccessStatusCode);
		string token = (string)Newtonsoft.Json.Linq.JObject.Parse(login.Content.ReadAsStringAsync().Result)["accessToken"];
		var user = server.Users.First(u => u.FacebookId == facebookId);
		// When progress events are given, they are posted to that user's game_progress with a
		// "token <access>" Authorization header.
		if (progressEvents != null)
		{
			var req = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, server.BaseUrl + "/api/v2/users/" + user.Id + "/game_progress") { Content = new StringContent(progressEvents) };
			req.Headers.TryAddWithoutValidation("Authorization", "token " + token);
			Assert.True(http.Send(req).IsSuccessStatusCode);
		}
		return token;
	}

	[Fact]
	public void DeviceLoginMakesTheAccountOnTheServer()
	{
		SignIn();
		// Each server.Log entry reads "METHOD path status".
		Assert.Contains("POST /api/v2/login/mobile_device 200", server.Log);
		Assert.Equal(Me.ItemId.ToString(), PPLSDK.UserItemId);
		Assert.False(string.IsNullOrEmpty(Me.DeviceId));
		// A device login alone does not count as logged in; only the Facebook login in a later
		// test sets IsLoggedIn.
		Assert.False(PPLSDK.IsLoggedIn);
	}

	[Fact]
	public void PlayerFilesAreSavedAndLoaded()
	{
		var storage = new LocalStorage("files-test");
		var gold = new GoldData { Amount = 77 };
		Assert.True(storage.SaveUserData(gold));
		// Two frames are stepped before a new LocalStorage with the same name reads the file back.
		Engine.Run(2);
		Assert.Equal(77, new LocalStorage("files-test").LoadUserData<GoldData>().Amount);
	}

	[Fact]
	public void ProgressIsSentToTheServerAndLoadedBack()
	{
		SignIn();
		PPLSDK.PlayerProgressStore.UnlockLevel(4);
		PPLSDK.PlayerProgressStore.SetLevelScore(3, 1200);
		RunUntil(() => Me.Scores.ContainsKey(3) && Me.LastUnlocked >= 4);
		Assert.Equal(1200, Me.Scores[3]);

		// A store with its own empty storage gets level 3's score only from the server copy.
		var fresh = new PlayerProgressStore(new LocalStorage("progress-test"), PPLSDK.BackendHandler, true, true);
		RunUntil(() => fresh.GetPlayerProgress().AllLevelsData.ContainsKey(3));
		Assert.Equal(1200, fresh.GetPlayerProgress().AllLevelsData[3].Score);
	}

	[Fact]
	public void AHigherScoreOnTheDeviceIsKeptWhenTheServerCopyIsMerged()
	{
		SignIn();
		// The server holds 300 for level 6 while the local save holds 900. After the new store
		// loads and merges both, 900 must be kept.
		PPLSDK.PlayerProgressStore.SetLevelScore(6, 300);
		RunUntil(() => Me.Scores.ContainsKey(6));
		var storage = new LocalStorage("progress-merge-test");
		var progress = new PlayerProgress();
		progress.GenerateDefaultData();
		progress.SubmitScoreForLevel(6, 900);
		Assert.True(storage.SaveUserData(progress, "playerProgress"));
		Engine.Run(2);
		bool loaded = false;
		var store = new PlayerProgressStore(storage, PPLSDK.BackendHandler, true, true);
		store.PlayerProgressChanged += () => loaded = true;
		RunUntil(() => loaded);
		Assert.Equal(900, store.GetPlayerProgress().AllLevelsData[6].Score);
	}

	[Fact]
	public void GoldAndItsTransactionsAreSyncedWithTheServer()
	{
		SignIn();
		var gold = PPLSDK.GoldStore;
		int start = Me.Gold;
		gold.GiveGold(50);
		gold.GoldSyncController.reportAddGold(50, "test reward");
		// The balance the first load brought may land after the add; the reload after the sync puts it right.
		RunUntil(() => Me.Gold == start + 50 && gold.GetGoldLeft() == start + 50);
		Assert.True(gold.SpendGold(6));
		gold.GoldSyncController.reportBuyHearts(3);
		RunUntil(() => Me.Gold == start + 44 && gold.GetGoldLeft() == start + 44);
	}

	[Fact]
	public void BuyingAGoldPackEndsUnpaid()
	{
		SignIn();
		var gold = PPLSDK.GoldStore;
		int before = gold.GetGoldLeft();
		PurchaseResult result = null;
		// A purchase of the first gold pack must not succeed. After ten more frames the balance is
		// unchanged and the server holds no receipts.
		gold.BuyItem(gold.GetVirtualCurrencyPacks().First().ItemId, r => result = r);
		RunUntil(() => result != null);
		Assert.NotEqual(PurchaseStatus.SUCCESS, result.status);
		Engine.Run(10);
		Assert.Equal(before, gold.GetGoldLeft());
		Assert.Empty(server.Receipts);
	}

	[Fact]
	public void GiftsAreAddedAndUsedOnTheServer()
	{
		SignIn();
		var gifts = PPLSDK.GiftManager;
		gifts.AddGift("DestroyObject", null, 2);
		// The server keys gifts by type and level, with a null level here; using one gift takes
		// the count from 2 to 1.
		RunUntil(() => Me.Gifts.TryGetValue(("DestroyObject", (int?)null), out int n) && n == 2);
		Assert.True(gifts.UseGift("DestroyObject"));
		RunUntil(() => Me.Gifts[("DestroyObject", (int?)null)] == 1);
		Assert.Equal(1, gifts.GetGiftCount("DestroyObject"));
	}

	[Fact]
	public void FacebookLoginBringsFriendsProgressAndTheInbox()
	{
		SignIn();
		// The friend "200" is signed in from another device and posts a finished level 7 with
		// score 900.
		string friendToken = OtherPlayer("200", "{\"events\":[{\"eventType\":\"finishLevel\",\"attr\":[\"7\",\"900\"]}]}");
		// The test graph answers the friends query with the single friend "200", named Bob; the
		// server user "100" lists "200" as a friend.
		FB.TestGraph["me/friends?limit=1000&offset=0"] = "{\"data\":[{\"id\":\"200\",\"name\":\"Bob\"}]}";
		server.AddFacebookUser("token-100", "100", "Ann", "200");
		FB.TestLogIn("100", "token-100", new[] { "public_profile", "user_friends" });
		bool? login = null;
		PPLSDK.Login(ok => login = ok);
		RunUntil(() => login != null);
		Assert.True(login);
		Assert.True(PPLSDK.IsLoggedIn);
		Assert.Equal("100", PPLSDK.SocialUserId);
		RunUntil(() => PPLSDK.FriendStore.GetFriendProgressList().Any(p => p.FriendSocialIds.Contains("200")));
		Assert.Equal(7, PPLSDK.FriendStore.GetFriendProgressList().First(p => p.FriendSocialIds.Contains("200")).LevelId);
		Assert.Equal(900, PPLSDK.FriendStore.GetFriendScoreList().First(l => l.LevelId == 7).FriendScoreList.First().Score);
		Assert.Equal("Bob", PPLSDK.FriendStore.GetFriendDataBySocialId("200").Name);

		// A heart sent to the friend lands in their inbox; one they send back shows in ours.
		bool? sent = null;
		// Sending a heart to "200" must put exactly one message in their server inbox.
		PPLSDK.RequestCenter.SendToFriend(RequestData.ItemType.Heart, (ok, ids) => sent = ok, 0, new[] { "200" });
		RunUntil(() => sent != null);
		Assert.True(sent);
		Assert.Single(server.Users.First(u => u.FacebookId == "200").Inbox);
		var http = new HttpClient();
		// The friend posts an AskTicket request to "100"; our inbox must read it back as an Ask
		// for a Heart from "200".
		var req = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, server.BaseUrl + "/api/v2/users/" + server.Users.First(u => u.FacebookId == "200").Id + "/messages")
			{ Content = new StringContent("{\"requests\":[{\"fbRequestID\":\"9_100\",\"to\":\"100\",\"type\":\"AskTicket\",\"levelID\":0}],\"acknowledgements\":[]}") };
		req.Headers.TryAddWithoutValidation("Authorization", "token " + friendToken);
		Assert.True(http.Send(req).IsSuccessStatusCode);
		List<RequestData> inbox = null;
		PPLSDK.RequestCenter.GetMessage(list => inbox = list);
		RunUntil(() => inbox != null);
		var ask = Assert.Single(inbox);
		Assert.Equal("200", ask.fromSocialId);
		Assert.Equal(RequestData.RequestActionType.Ask, ask.actionType);
		Assert.Equal(RequestData.ItemType.Heart, ask.itemType);

		// Logging in again while logged in is answered, and so is the login after it.
		for (int i = 0; i < 2; i++)
		{
			login = null;
			PPLSDK.Login(ok => login = ok);
			RunUntil(() => login != null);
			Assert.True(login);
		}
	}

	[Fact]
	public void DataCubesAreSyncedWithTheServer()
	{
		// A backend of its own with its own SDKEngine host, separate from the signed-in SDK.
		var backend = new NorneRel.BackendHandler();
		var host = new GameObject("datacubes").AddComponent<SDKEngine>();
		backend.Init(host, "TestID", "TestToken", "TestVersion", "42");
		var sync = new NorneRel.Data.SyncController(new NorneRel.Data.DataStorage("datacubes-test"), backend);
		NorneRel.Data.ISyncRequest pushed = null, pulled = null;
		sync.SyncedToServer += r => pushed = r;
		sync.SyncedFromServer += r => pulled = r;
		// Pushes coins = 5 at revision 0. The pull must then report revision 1 and coins 5 in the
		// private data.
		sync.SyncToServer("{\"operations\":[{\"key\":\"coins\",\"value\":5,\"scope\":\"private\"}],\"revision\":0}");
		RunUntil(() => pushed != null);
		Assert.True(pushed.Successful);
		sync.SyncFromServer();
		RunUntil(() => pulled != null);
		var response = NorneRel.Data.DataResponse.Create(pulled.Result);
		Assert.Equal(1, response.revision);
		Assert.Equal(5L, Convert.ToInt64(response.data.private_data["coins"]));
	}

	[Fact]
	public void AFailedRequestStopsWhatItStarted()
	{
		var backend = new NorneRel.BackendHandler();
		backend.Init(new GameObject("failing").AddComponent<SDKEngine>(), "TestID", "TestToken", "TestVersion");
		int started = 0, stopped = 0;
		backend.RequestStarted += (url, method) => started++;
		backend.RequestStopped += (url, method) => stopped++;
		BackendResult result = null;
		// An unknown route fails, and the started and stopped events each fire exactly once.
		backend.MakeBackendRequest(server.BaseUrl + "/api/v2/no_such_route", r => result = r);
		RunUntil(() => result != null);
		Assert.False(result.Success);
		Assert.Equal((1, 1), (started, stopped));
	}

	/// <summary>A backend that answers each request before MakeBackendRequest returns.</summary>
	public class AnsweringAtOnce : System.Reflection.DispatchProxy
	{
		/// <summary>
		/// Takes the second argument as the callback and calls it before returning, with revision
		/// "2" and a small config.
		/// </summary>
		protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
		{
			((BackendCallback)args[1])(new BackendResult { Success = true, StatusCode = System.Net.HttpStatusCode.OK, Body = "{\"revision\":\"2\",\"config\":{\"a\":1}}" });
			return null;
		}
	}

	class Artifacts : NorneRel.Artifact.ArtifactManager
	{
		public string Saved;
		/// <summary>
		/// The cache returns whatever was saved last, stored as the revision, a space, then the
		/// data.
		/// </summary>
		public override string LoadCachedConfig(string id, string revision) { return Saved; }
		public override void SaveUpdatedConfig(string id, string revision, string data) { Saved = revision + " " + data; }
	}

	[Fact]
	public void AnArtifactAnsweredAtOnceIsCached()
	{
		// DispatchProxy.Create makes an IBackendHandler whose calls all go through
		// AnsweringAtOnce.Invoke.
		var artifacts = new Artifacts { backendHandler = System.Reflection.DispatchProxy.Create<IBackendHandler, AnsweringAtOnce>() };
		Assert.StartsWith("2 {", artifacts.LoadConfig("levels", "1"));
		// After the synchronous answer, the returned config starts with "2 {" and no nodes remain
		// in work.
		Assert.Equal(0, artifacts.NodesInWorkCount);
	}

	[Fact]
	public void AnInviteRequestIsReadBackAsAnInvite()
	{
		string sent = RequestData.GetRequestString(RequestData.RequestActionType.Send, RequestData.ItemType.Invite);
		Assert.Equal(RequestData.ItemType.Invite, RequestData.GetItemType(sent));
	}

	[Fact]
	public void AnalyticsEventsGoThroughTheBridgesToDeltaDNA()
	{
		SignIn();
		if (!DeltaDNA.DDNA.Instance.HasStarted) DeltaDNAPluginHelper.GetInstance().Init("1.00.00", UniqueIdentifiers.Inst.GetDeviceID());
		var manager = NorneRel.Services.GetService<NorneRel.Analytics.IAnalyticsManager>();
		manager.AddAnalyticsBridge(new NorneRel.Analytics.AnalyticsBridge_DeltaDNA());
		// Only events recorded after this count is taken are searched; the game's "001_PlayLevel"
		// must arrive named "playLevel".
		int before = DeltaDNA.DDNA.Instance.RecordedEvents.Count;
		Assert.True(AnalyticsCenter.getInstance().isEnabled);
		AnalyticsCenter.getInstance().logEventWithParameters("001_PlayLevel", new Dictionary<string, string> { { "Level", "3" } });
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents.Skip(before), e => e.Name == "playLevel");
	}

	[Fact]
	public void AdEventsReachTheTrackers()
	{
		var tracker = new AppsFlyerAdsEventTracker("dev-key", new Dictionary<string, string>(), new Dictionary<string, float>());
		AdsEventCenter.GetInstance().AddTracker(tracker);
		// Only calls logged after this count is taken are searched for "FinishTutorial".
		int before = AppsFlyer.Calls.Count;
		AdsEventCenter.GetInstance().CompletedTutorial();
		Assert.Contains(AppsFlyer.Calls.Skip(before), c => c.Contains("FinishTutorial"));
	}

	[Fact]
	public void NotificationsAreScheduledAndCancelled()
	{
		SignIn();
		var hearts = UserItemHandler.GetInstance();
		hearts.Initialize();
		// With hearts set to 1, starting notifications must schedule exactly one. Its id is the
		// text between "scheduleNotification(" and the first ':'.
		hearts.Controller.SetHeart(1);
		int before = Prime31.EtceteraAndroid.Calls.Count;
		TALRORALocalNotificationManager.GetInstance().StartNotification();
		string scheduled = Assert.Single(Prime31.EtceteraAndroid.Calls.Skip(before), c => c.StartsWith("scheduleNotification("));
		string id = scheduled.Substring("scheduleNotification(".Length).Split(':')[0];
		// The scheduled id is the one kept under NotiIdList, and cancelling all notifications
		// calls cancelNotification with it.
		Assert.Equal(id, PersistentStorage.GetString("NotiIdList"));
		TALRORALocalNotificationManager.GetInstance().CancelAllNotification();
		Assert.Contains("cancelNotification(" + id + ")", Prime31.EtceteraAndroid.Calls);
	}

	/// <summary>Only the offline branch: online, the check asks the hosts the code names.</summary>
	[Fact]
	public void TheInternetCheckReportsNoConnectivityOffline()
	{
		var reachability = Application.internetReachability;
		// Reachability is forced to NotReachable and restored in the finally block; the listener
		// must see Checking and then NoConnectivity.
		Application.internetReachability = NetworkReachability.NotReachable;
		try
		{
			var checker = new GameObject("internet").AddComponent<InternetChecker>();
			var seen = new List<InternetStatus>();
			checker.ConnectivityChanged += status => seen.Add(status);
			checker.CheckInternet();
			RunUntil(() => checker.ConnectivityStatus == InternetStatus.NoConnectivity);
			Assert.Equal(new[] { InternetStatus.Checking, InternetStatus.NoConnectivity }, seen);
		}
		finally { Application.internetReachability = reachability; }
	}

	[Fact]
	public void AnUnauthorizedReplyLogsInAgain()
	{
		SignIn();
		// Counts successful login posts and 401 replies in the server log.
		Func<int> logins = () => server.Log.Count(l => l.StartsWith("POST /api/v2/login/") && l.EndsWith(" 200"));
		Func<int> unauthorized = () => server.Log.Count(l => l.EndsWith(" 401"));
		int before = logins(), refused = unauthorized();
		// The next session the server hands out has already run out; the requests made with it are answered 401.
		server.TokenLifetime = TimeSpan.Zero;
		PPLSDK.Relogin();
		RunUntil(() => logins() > before);
		server.TokenLifetime = TimeSpan.FromDays(30);
		RunUntil(() => unauthorized() > refused && logins() > before + 1);

		// The game logged in again by itself: requests go through once more.
		bool ok = false, pending = false;
		// Keeps at most one request in flight and makes a new one after each failure, until one
		// succeeds.
		RunUntil(() =>
		{
			if (!ok && !pending)
			{
				pending = true;
				PPLSDK.BackendHandler.MakeBackendRequest(string.Format(BackendURL.GetUserItems, PPLSDK.UserItemId), r => { ok = r.Success; pending = false; });
			}
			return ok;
		});
	}
}

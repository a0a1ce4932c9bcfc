// The UI's jobs as a player does them: taps at screen pixels (and the back key) on the host's scenes, from the
// title to the map, a level's brief, the game screen and its popups; the game's own messages where a tap would
// need a played board (win, lose).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using GameHost;
using GameScenes;

public class UiJobTests
{
	/// <summary>A fresh start with its own save folder, stepped to the title, then the steps; the platform the host
	/// sets and the game's data folder are put back after, for the tests that follow.</summary>
	static void Fresh(Action steps)
	{
		var platform = Application.platform;
		var data = Application.persistentDataPath;
		var folder = typeof(FileManager).GetField("s_ApplicationPersistentDataPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		var files = folder.GetValue(null);
		try
		{
			Engine.Reset();
			FreshStatics();
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "uijob-" + Guid.NewGuid().ToString("N"));
			// The game reads the data folder once per process: this start's folder.
			FileManager.Init();
			Runner.Boot(new string[0]);
			Runner.Run(180);
			steps();
		}
		finally { Application.platform = platform; Application.persistentDataPath = data; folder.SetValue(null, files); FreshStatics(); }
	}

	/// <summary>What a fresh start of the game has not loaded yet: the achievements, the bundle list and the last start's
	/// guest data, which the SDK keeps to merge into a later login (kept once per process).</summary>
	static void FreshStatics()
	{
		typeof(AchievementManager).GetField("_isInit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		typeof(SceneBundleManager).GetField("_isInit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		typeof(PPLSDK).GetField("previousOBRAVOLocalStroage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>Title's Play → the map of world 1, where a first start opens level 1's brief by itself.</summary>
	static void ToMap() { Runner.Tap(360, 400); Runner.Run(240); }

	/// <summary>The brief's Play, then a tap on the level's intro flyer, which starts the game.</summary>
	static void BriefPlayToGame()
	{
		Runner.Tap(360, 360); Runner.Run(300);
		Runner.Tap(360, 640); Runner.Run(120);
	}

	static void Back() { Runner.Execute("key Escape", TextWriter.Null); Runner.Run(30); }
	static string Top { get { return PopupInSceneManager.inst.GetLatestPopupName(); } }
	static int Hearts { get { return UserItemHandler.GetInstance().Controller.Hearts; } }
	static float CameraY { get { return SceneManager.inst.currentScene.transform.position.y; } }
	static GameSceneState GameState { get { return GameSceneManager.inst.GameSceneCurrentState; } }
	/// <summary>The settings as saved: read back from the file.</summary>
	static GameSetting Saved { get { GameSetting.inst = null; GameSetting.LoadGameSetting(); return GameSetting.inst; } }

	[Fact]
	public void TitlePlayThenBriefPlayUsesAHeartAndStartsTheGame() => Fresh(() =>
	{
		// The title's settings slide out its music and sound switches.
		Runner.Tap(640, 80); Runner.Run(30);
		Runner.Tap(640, 320); Runner.Run(10);
		Assert.False(Saved.soundOn);
		Runner.Tap(640, 320); Runner.Run(10);
		Assert.True(Saved.soundOn);
		ToMap();
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.Equal("BriefPopup", Top);
		int hearts = Hearts;
		Runner.Tap(360, 360); Runner.Run(300);
		Assert.Equal(hearts - 1, Hearts);
		Assert.Equal("GameScreen", SceneManager.inst.currentSceneName);
		Assert.Equal("IntroFlyerPopup", Top);
		Runner.Tap(360, 640); Runner.Run(120);
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal(GameSceneState.Play, GameState);
	});

	[Fact]
	public void MapDragsAndItsLevelNodeOpensTheBrief() => Fresh(() =>
	{
		ToMap();
		Back();
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		// A drag upwards scrolls the map down to its bottom; a drag downwards scrolls it up.
		Runner.Drag(360, 300, 360, 1200, 10); Runner.Run(60);
		float bottom = CameraY;
		Runner.Drag(360, 900, 360, 600, 10); Runner.Run(30);
		Assert.True(CameraY > bottom, "the map scrolls up");
		// A locked level's node opens nothing.
		var locked = GameObject.Find("Map/Chapter1/Level3").transform.position;
		Runner.Tap(locked.x, locked.y - CameraY); Runner.Run(60);
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		// The node of level 1 at map (250, 200): on screen, less the camera's height.
		Runner.Tap(250, 200 - CameraY); Runner.Run(60);
		Assert.Equal("BriefPopup", Top);
		Assert.Equal("LEVEL 1", PopupInSceneManager.inst.GetPopupByType("BriefPopup").transform.Find("titleText").GetComponent<TextMesh>().text);
	});

	[Fact]
	public void GamePausesIntoOptionsWhoseSwitchesAndLanguageAreSaved() => Fresh(() =>
	{
		ToMap();
		BriefPlayToGame();
		Runner.Tap(663.75f, 56.25f); Runner.Run(60);
		Assert.Equal("OptionPopup", Top);
		Assert.IsType<OptionInGamePopup>(PopupInSceneManager.inst.GetPopupByType("OptionPopup"));
		Assert.Equal(GameSceneState.Pause, GameState);
		// Music and sound switches at (360, 724) and (547.5, 724).
		Runner.Tap(360, 724.4f); Runner.Run(10);
		Runner.Tap(547.5f, 724.4f); Runner.Run(10);
		Assert.Equal(0f, GameObject.Find("AudioManager/audioSourceBGM").GetComponent<AudioSource>().volume);
		var saved = Saved;
		Assert.False(saved.musicOn);
		Assert.False(saved.soundOn);
		// Language: fr-FR is the second of the popup's column (en-US, fr-FR), 50 below its centre.
		Runner.Tap(172.5f, 480.63f); Runner.Run(30);
		Assert.Equal("LanguagePopup", Top);
		Runner.Tap(360, 590); Runner.Run(30);
		Assert.Equal("fr-FR", Saved.languageCode);
		Assert.Equal("fr-FR", Localization.code);
		Assert.Equal("OptionPopup", Top);
		// Close resumes the game.
		Runner.Tap(172.5f, 358.75f); Runner.Run(60);
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal(GameSceneState.Play, GameState);
	});

	static void ToGameManager(int eventType)
	{
		SceneManager.inst.PushMessageData(new MessageData { To = (int)SceneStateManager.SceneStateType.GameManager, EventType = eventType });
	}
	/// <summary>The level on the game screen won (its score past the targets), up to its summary.</summary>
	static void WinLevel()
	{
		GameSceneManager.boardManager.Score = 100000;
		ToGameManager((int)GameSceneCommandEvent.Win);
		Runner.Run(120);
	}

	static GameServer.User Me { get { return Server.running.Users.FirstOrDefault(u => u.Id.ToString() == PPLSDK.AccountId); } }

	[Fact]
	public void WinReachesTheGameManagerThenItsSummaryAndTheMapShowsTheStars() => Fresh(() =>
	{
		ToMap();
		// One gold earned before, on the device and the server.
		PPLSDK.GoldStore.GiveGold(1);
		PPLSDK.GoldStore.GoldSyncController.reportAddGold(1, "earlier");
		BriefPlayToGame();
		GameSceneManager.boardManager.Score = 100000;
		ToGameManager((int)GameSceneCommandEvent.Win);
		Runner.Run(1);
		Assert.Equal(GameSceneState.Win, GameState);
		// Through the level-complete message to the summary.
		Runner.Run(120);
		Assert.Equal("WinPopup", Top);
		Assert.Equal(2, UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
		// Next: back to the map, where level 2's brief opens.
		Runner.Tap(360, 359.71f); Runner.Run(300);
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.Equal("LEVEL 2", PopupInSceneManager.inst.GetPopupByType("BriefPopup").transform.Find("titleText").GetComponent<TextMesh>().text);
		// Level 1's node has shown its three stars again (its star holders' clips).
		for (int s = 1; s <= 3; s++) Assert.True(GameObject.Find("Map/Chapter1/Level1/Anim/Stars/Star" + s + "/star" + s).activeSelf);
		// The summary paid the three-star reward (1 gold), which the server credits too: a heart for 2 gold goes
		// through on the server, and the balance stays 0.
		ServicesTests.RunUntil(() => Me.Gold == 2);
		Assert.Equal(2, PPLSDK.GoldStore.GetGoldLeft());
		bool? bought = null;
		GoldBuyHelper.BuyHeart(1, ok => bought = ok, Analytics.ScreenType.MapScreen);
		Assert.True(bought);
		ServicesTests.RunUntil(() => Me.Gold == 0);
		Runner.Run(30);
		Assert.Equal(0, PPLSDK.GoldStore.GetGoldLeft());
		// Nine more levels won with three stars (and the gates between passed), as the game records each win.
		var progress = UserProgressHandler.GetInstance().Controller;
		for (int id = 2; id <= 10; id++)
		{
			progress.SetLevelHighScore(id, 100000);
			int next = progress.UnlockNextLevel(id);
			if (UserProgress.IsGateLevel(next)) progress.UnlockNextLevel(next);
		}
		// A second start with the same save: level 1's node is passed, with its three stars, and the map counts ten
		// levels with three stars for Star Collector.
		var save = Application.persistentDataPath;
		Engine.Reset();
		Application.persistentDataPath = save;
		Runner.Boot(new string[0]);
		Runner.Run(180);
		ToMap();
		var node = GameObject.Find("Map/Chapter1/Level1").transform;
		Assert.Equal("green", node.Find("Anim/Sprite").GetComponent<SpriteRenderer>().sprite.name);
		for (int s = 1; s <= 3; s++) Assert.True(node.Find("Anim/Stars/Star" + s + "/star" + s).gameObject.activeSelf);
		Assert.False(GameObject.Find("Map/Chapter3/Level" + progress.GetLastUnlockedNodeId(false)).transform.Find("Anim/Stars/Star1/star1").gameObject.activeSelf);
		Assert.True(AchievementManager.AchievementList.First(a => a.Id == "achievement_star_collector").IsAchievementComplete);
	});

	[Fact]
	public void LoseReachesTheGameManagerThenFailConfirmFailSummaryAndTheMap() => Fresh(() =>
	{
		ToMap();
		BriefPlayToGame();
		ToGameManager((int)GameSceneCommandEvent.Lose);
		Runner.Run(60);
		Assert.Equal(GameSceneState.Lose, GameState);
		Assert.Equal("FailConfirmPopup", Top);
		// No more moves: close → the fail summary; its quit → the map.
		Runner.Tap(360, 358.75f); Runner.Run(60);
		Assert.Equal("FailPopup", Top);
		Runner.Tap(360, 359.71f); Runner.Run(300);
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.Equal(1, UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
	});

	[Fact]
	public void AWeekendLevelLostShowsTheProgressBarThenTheChallengesEntry() => Fresh(() =>
	{
		ToMap();
		BriefPlayToGame();
		WeekendEventManager.GetInstance().IsUserInEvent = true;
		ToGameManager((int)GameSceneCommandEvent.Lose);
		Runner.Run(60);
		Runner.Tap(360, 358.75f); Runner.Run(60);
		Assert.Equal("FailPopup", Top);
		// In the event Next (at (173.14, 481.17)) stands for Retry and Quit: the progress bar plays its step ("1fail", a
		// second), then the event is left and its entry offered again.
		Runner.Tap(173.14f, 481.17f); Runner.Run(10);
		Assert.Equal("ProgressBarPopup", Top);
		Runner.Run(60);
		Assert.Equal("EntryWeeklyChallengePopup", Top);
		Assert.False(WeekendEventManager.GetInstance().IsUserInEvent);
	});

	[Fact]
	public void MapOptionsSwitchMusicAndOpenHowToPlayThatTheBackKeyCloses() => Fresh(() =>
	{
		ToMap();
		Back();
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		var music = GameObject.Find("Camera/LevelSelectGUI/LeftPanel/BtnMusic").GetComponent<BoxCollider2D>();
		Assert.False(music.enabled);
		// The option button opens the side bar: sound, music, trophy, how to play...
		Runner.Tap(75, 1205); Runner.Run(30);
		Assert.True(music.enabled);
		Runner.Tap(75, 1055); Runner.Run(10);
		Assert.False(Saved.musicOn);
		Assert.True(Saved.soundOn);
		Runner.Tap(75, 905); Runner.Run(30);
		Assert.Equal("How2PlayPopup", Top);
		Back();
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal(SceneStateManager.SceneStateType.AdventureScene, SceneStateManager.CurrentScene);
		// With nothing on top, the back key asks whether to leave the game.
		int calls = Prime31.EtceteraAndroid.Calls.Count;
		Back();
		Assert.Contains("showAlert(Warning, Do you want to exit the game?, OK, Cancel)", Prime31.EtceteraAndroid.Calls.GetRange(calls, Prime31.EtceteraAndroid.Calls.Count - calls));
	});

	[Fact]
	public void HowToPlaysOkButtonClosesItBackToTheMap() => Fresh(() =>
	{
		ToMap();
		Back();
		Runner.Tap(75, 1205); Runner.Run(30);
		Runner.Tap(75, 905); Runner.Run(30);
		Assert.Equal("How2PlayPopup", Top);
		TapOn(GameObject.FindObjectsOfType<HowToPlayPopup>().Single().ButtonOk);
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal(SceneStateManager.SceneStateType.AdventureScene, SceneStateManager.CurrentScene);
	});

	[Fact]
	public void OutOfHeartsPlayOpensHeartRefillWhichRefillsForGold() => Fresh(() =>
	{
		ToMap();
		UserItemHandler.GetInstance().Controller.SetHeart(0);
		Runner.Tap(360, 360); Runner.Run(60);
		Assert.Equal("HeartRefillPopup", Top);
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.Equal(0, Hearts);
		Back();
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		// Again from level 1's node, now with gold to pay the refill.
		Runner.Tap(250, 200 - CameraY); Runner.Run(60);
		Runner.Tap(360, 360); Runner.Run(60);
		Assert.Equal("HeartRefillPopup", Top);
		PPLSDK.GoldStore.GiveGold(100);
		Runner.Tap(360, 359.71f); Runner.Run(60);
		Assert.Equal(UserItemHandler.GetInstance().Controller.GetHeartSlotCount(), Hearts);
		Assert.True(PPLSDK.GoldStore.GetGoldLeft() < 100);
		Assert.Equal("BriefPopup", Top);
	});

	[Fact]
	public void MapHeartBarsPlusBuysAHeartForGold() => Fresh(() =>
	{
		ToMap();
		Back();
		UserItemHandler.GetInstance().Controller.SetHeart(0);
		// The heart bar has slid down into the screen's top; its "+" at (172.5, 942.5).
		Runner.Tap(172.5f, 942.5f); Runner.Run(60);
		Assert.Equal("HeartRefillPopup", Top);
		PPLSDK.GoldStore.GiveGold(100);
		Runner.Tap(360, 359.71f); Runner.Run(60);
		Assert.Equal(UserItemHandler.GetInstance().Controller.GetHeartSlotCount(), Hearts);
		Assert.True(PPLSDK.GoldStore.GetGoldLeft() < 100);
	});

	[Fact]
	public void AStartedBundlesIconOnTheMapOpensItsOffer() => Fresh(() =>
	{
		BundlePackagemanager.StartBundle(BundleEventData.BundleType.StarterPack);
		ToMap();
		Back();
		// The starter pack's icon in the left panel's first package slot, at (206.25, 1092.5).
		Assert.NotNull(GameObject.Find("Camera/LevelSelectGUI/LeftPanel/Anim/Package_1/StarterBundleIcon(Clone)"));
		Runner.Tap(206.25f, 1092.5f); Runner.Run(60);
		Assert.Equal("GoldPackage", Top);
		var offer = Assert.IsType<StarterPackagePopup>(PopupInSceneManager.inst.GetPopupByType("GoldPackage"));
		// Its Buy: the store answers unpaid (cancelled), and nothing is bought.
		int gold = PPLSDK.GoldStore.GetGoldLeft();
		bool cancelled = false;
		var errors = new System.Collections.Generic.List<string>();
		Action<Soomla.Store.PurchasableVirtualItem> seen = item => cancelled = true;
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
		Soomla.Store.StoreEvents.OnMarketPurchaseCancelled += seen;
		Application.logMessageReceived += log;
		try { TapOn(offer.ButtonBuy); ServicesTests.RunUntil(() => cancelled || errors.Count > 0); Runner.Run(60); }
		finally { Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= seen; Application.logMessageReceived -= log; }
		Assert.Empty(errors);
		Assert.Equal("GoldPackage", Top);
		Assert.Equal(gold, PPLSDK.GoldStore.GetGoldLeft());
		Assert.Contains(BundleEventData.BundleType.StarterPack, BundlePackagemanager.GetAllAvaliableBundleInSaveData());
	});

	[Fact]
	public void ChapterGateOpensItsPopupAndPassingItUnlocksTheNextChapter() => Fresh(() =>
	{
		// Chapter 1's first levels won, as the game records each win; then level 4 from its node.
		for (int id = 1; id <= 3; id++) UserProgressHandler.GetInstance().Controller.UnlockNextLevel(id);
		ToMap();
		Back();
		Func<string, Vector3> node = n => GameObject.Find("Map/" + n).transform.position;
		Action<string> tapNode = n => { Runner.Tap(node(n).x, node(n).y - CameraY); Runner.Run(60); };
		tapNode("Chapter1/Level4");
		BriefPlayToGame();
		// Its tutorial's Next, then the win.
		Runner.Tap(360, 452.5f); Runner.Run(30);
		WinLevel();
		// The summary's Next: the map walks on to the first gate, which gives free gold first.
		Runner.Tap(360, 359.71f); Runner.Run(600);
		Assert.Equal("FreeGoldPrizePopup", Top);
		Runner.Tap(172.5f, 358.75f); Runner.Run(60);
		Assert.Equal("BuyFreeGoldPopup", Top);
		Runner.Tap(173.14f, 359.71f); Runner.Run(60);
		Assert.Equal("BuyGoldRewardPopup", Top);
		Runner.Tap(172.5f, 358.75f); Runner.Run(60);
		tapNode("Chapter1/Level10001");
		Assert.Equal("NewChapterGatePopup", Top);
		Assert.Equal(SceneStateManager.SceneStateType.ChapterGatePopup, SceneStateManager.CurrentScene);
		// No map pieces needed: the back key closes the gate and the map opens chapter 2.
		Back();
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal(5, UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
		Runner.Run(300);
		Assert.False(GameObject.Find("Map/Chapter2/Level5").GetComponent<ButtonWithStar>().disabled);
		// The map walks on to chapter 2's first level and opens its brief.
		Assert.Equal("BriefPopup", Top);
	});

	[Fact]
	public void BackKeyInTheGameAsksToGiveUpAndClosesThePopupOnTop() => Fresh(() =>
	{
		ToMap();
		BriefPlayToGame();
		Back();
		Assert.Equal("GiveupConfirmPopup", Top);
		Back();
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		// The options, paused, close on the back key and the game goes on.
		Runner.Tap(663.75f, 56.25f); Runner.Run(60);
		Assert.Equal("OptionPopup", Top);
		Back(); Runner.Run(30);
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal(GameSceneState.Play, GameState);
		Assert.Equal(SceneStateManager.SceneStateType.GamePlayScene, SceneStateManager.CurrentScene);
		// How to play from the options: the back key closes it, the game goes on and the back key still asks to give up.
		Runner.Tap(663.75f, 56.25f); Runner.Run(60);
		Runner.Tap(547.5f, 480.63f); Runner.Run(60);
		Assert.Equal("How2PlayPopup", Top);
		Assert.Equal(GameSceneState.Pause, GameState);
		Back(); Runner.Run(30);
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal(GameSceneState.Play, GameState);
		Back();
		Assert.Equal("GiveupConfirmPopup", Top);
	});

	[Fact]
	public void LevelFoursTutorialHoldsTheInputUntilItsNextButton() => Fresh(() =>
	{
		ToMap();
		// Level 1's brief goes; the map's level jump opens level 4, whose flyer a tap takes away.
		Back();
		foreach (var key in new[] { "Alpha4", "Return" }) Runner.Execute("key " + key, TextWriter.Null);
		Runner.Run(300);
		Runner.Tap(360, 640); Runner.Run(120);
		Assert.Equal(4, GameSceneManager.inst.CurrentLevelData.id);
		Assert.True(TutorialManager.inst.IsOn());
		// The pause button is not reached while the tutorial holds the input.
		Runner.Tap(663.75f, 56.25f); Runner.Run(30);
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		// Its panel's Next, at the screen's centre less 187.5, ends it.
		Runner.Tap(360, 452.5f); Runner.Run(30);
		Assert.False(TutorialManager.inst.IsOn());
		Runner.Tap(663.75f, 56.25f); Runner.Run(60);
		Assert.Equal("OptionPopup", Top);
	});

	[Fact]
	public void LevelThreeFromTheMapStartsWithTheBoosterUnlockedAfterLevelTwo() => Fresh(() =>
	{
		ToMap();
		for (int level = 1; level <= 2; level++)
		{
			BriefPlayToGame();
			WinLevel();
			// Next: back to the map, which unlocks the next level and opens its brief.
			Runner.Tap(360, 359.71f); Runner.Run(600);
		}
		Assert.Equal(BoosterTypeDef.ShuffleBoard, BoosterManager.inst.LatestInGameBoosterUnlock);
		var errors = new System.Collections.Generic.List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
		Application.logMessageReceived += log;
		try { BriefPlayToGame(); Runner.Run(120); }
		finally { Application.logMessageReceived -= log; }
		Assert.Empty(errors);
		Assert.Equal(3, GameSceneManager.inst.CurrentLevelData.id);
		// The unlocked booster's tutorial was asked for once, at the start.
		Assert.Equal(BoosterTypeDef.NoBooster, BoosterManager.inst.LatestInGameBoosterUnlock);
		Assert.True(GameSceneManager.IsRunning);
	});

	[Fact]
	public void TheMapsWelcomeImageMessageTappedGivesItsGold() => Fresh(() =>
	{
		// A fresh start asks for the welcome message on its first map (once a process).
		typeof(LevelSelect).GetField("hasShownWelcomeMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		ToMap();
		var button = GameObject.Find("DeltaDNA Image Message").transform.GetChild(0).position;
		int gold = PPLSDK.GoldStore.GetGoldLeft();
		Runner.Tap(button.x, button.y - CameraY); Runner.Run(10);
		Assert.Equal(gold + 5, PPLSDK.GoldStore.GetGoldLeft());
		Assert.Null(GameObject.Find("DeltaDNA Image Message"));
		ServicesTests.RunUntil(() => Me.Gold == gold + 5);
	});

	[Fact]
	public void ABriefsBoosterBeyondItsGoldOpensTheShopWhosePackIsCreditedOnce() => Fresh(() =>
	{
		// Levels 1 to 11 won and their gates passed, as the game records them: level 12's brief offers boosters.
		var progress = UserProgressHandler.GetInstance().Controller;
		for (int id = 1; id <= 11; id++)
		{
			progress.UnlockNextLevel(id);
			if (UserProgress.IsGateLevel(progress.GetLastUnlockedNodeId(false))) progress.UnlockNextLevel(progress.GetLastUnlockedNodeId(false));
		}
		ToMap();
		Back();
		TapOn(GameObject.Find("Map/Chapter3/Level12").transform);
		var booster = PopupInSceneManager.inst.GetPopupByType("BriefPopup").transform.Find("Boosters/ButtonBooster1");
		// A booster dearer than the gold opens the shop, which is closed without buying.
		TapOn(booster);
		Assert.Equal("GoldStorePopup", Top);
		TapOn(PopupInSceneManager.inst.GetPopupByType("GoldStorePopup").transform.Find("closeButton"));
		Assert.Equal("BriefPopup", Top);
		// Opened again, a pack bought there (the store adds its gold, then the shop hears of it) is credited once.
		TapOn(booster);
		int gold = BoosterManager.inst.CurrentTemporaryGold;
		PPLSDK.GoldStore.GiveGold(100);
		GoldStoreManager.Instance.OnGoldAdded.Invoke("pack", 100);
		Assert.Equal(gold + 100, BoosterManager.inst.CurrentTemporaryGold);
	});

	[Fact]
	public void GoldPacksFromTheShopPassTheInternetCheckAndTheStoreAnswersCancelled() => Fresh(() =>
	{
		// The welcome message (once a process) is not on the map: its gold is not the store's.
		typeof(LevelSelect).GetField("hasShownWelcomeMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
		ToMap();
		Back();
		var cancelled = new System.Collections.Generic.List<string>();
		Action<Soomla.Store.PurchasableVirtualItem> seen = item => cancelled.Add(item.ItemId);
		Soomla.Store.StoreEvents.OnMarketPurchaseCancelled += seen;
		try
		{
			Runner.Tap(645, 1205); Runner.Run(30);
			Assert.Equal("GoldStorePopup", Top);
			var packs = GameObject.FindObjectsOfType<GoldStoreSlot>().OrderByDescending(p => p.transform.position.y).Take(2).ToList();
			foreach (var pack in packs)
			{
				var at = pack.Button.transform.position;
				int before = cancelled.Count;
				Runner.Tap(at.x, at.y - CameraY);
				// The reconnect popup checks the connection (through the proxy to this machine), then the order goes to
				// the store, which answers cancelled.
				ServicesTests.RunUntil(() => cancelled.Count > before);
				Runner.Run(30);
				Assert.Equal("GoldStorePopup", Top);
			}
			// Opened a second time, the shop takes taps on its own packs.
			Back(); Runner.Run(30);
			Runner.Tap(645, 1205); Runner.Run(30);
			var again = GameObject.FindObjectsOfType<GoldStoreSlot>().OrderByDescending(p => p.transform.position.y).First().Button.transform.position;
			int seenBefore = cancelled.Count;
			Runner.Tap(again.x, again.y - CameraY);
			ServicesTests.RunUntil(() => cancelled.Count > seenBefore);
		}
		finally { Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= seen; }
		Assert.Equal(2, cancelled.Distinct().Count());
		Assert.Contains("PROXY GET http://www.google.com/ 200", Server.running.Log);
		Assert.Equal(0, PPLSDK.GoldStore.GetGoldLeft());
	});

	[Fact]
	public void AGoldPacksBuyThroughTheReconnectPopupOrdersOnce() => Fresh(() =>
	{
		ToMap();
		Back();
		int orders = 0;
		Action<Soomla.Store.PurchasableVirtualItem> seen = item => orders++;
		Soomla.Store.StoreEvents.OnMarketPurchaseCancelled += seen;
		try
		{
			Runner.Tap(645, 1205); Runner.Run(30);
			var at = GameObject.FindObjectsOfType<GoldStoreSlot>().OrderByDescending(p => p.transform.position.y).First().Button.transform.position;
			Runner.Tap(at.x, at.y - CameraY);
			ServicesTests.RunUntil(() => orders > 0);
			// Time for a second checker (one started as the popup heard the app run) to order again.
			Runner.Run(600);
		}
		finally { Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= seen; }
		Assert.Equal(1, orders);
	});

	/// <summary>A tap on an object's position on screen: its world position less the camera's.</summary>
	static void TapOn(Component c) { var p = c.transform.position; Runner.Tap(p.x, p.y - CameraY); Runner.Run(60); }

	[Fact]
	public void WorldOnesLastGateLeadsThroughTheBundleDownloadToWorldTwosMap() => Fresh(() =>
	{
		// World 1 won up to its last gate, as the game records each win and passed gate.
		var progress = UserProgressHandler.GetInstance().Controller;
		int lastGate = LevelDataManager.GetGateIdsByWorldId(1).Max();
		foreach (var chapter in LevelDataManager.adventureData.Where(c => c.WorldId == 1))
		{
			for (int id = chapter.FirstLevelId; id <= chapter.LastLevelId; id++) progress.UnlockNextLevel(id);
			if (chapter.GateId != lastGate) progress.UnlockNextLevel(chapter.GateId);
		}
		ToMap();
		Back();
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.Equal(lastGate, UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
		// The last gate needs world 2's bundle: its warning leads to the download, then back to the map.
		TapOn(GameObject.Find("Map/Chapter6/Level" + lastGate).transform);
		Assert.Equal("AssetBundleWarningPopup", Top);
		TapOn(PopupInSceneManager.inst.GetPopupByType("AssetBundleWarningPopup").GetComponent<AssetBundleWarningPopup>().ButtonOk);
		Runner.Run(600);
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.True(SceneBundleManager.inst.CheckAssetsBundleLoaded());
		// Now the gate itself: it needs no map piece, and closing it passes it to world 2's first level.
		TapOn(GameObject.Find("Map/Chapter6/Level" + lastGate).transform);
		Assert.Equal("NewChapterGatePopup", Top);
		Back(); Runner.Run(300);
		int first = LevelDataManager.GetMinLevelIdByWorldId(2);
		Assert.Equal(first, UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
		// The map flies on by its forward button to world 2's map, with its nodes from the adventure data.
		Runner.Run(300);
		Assert.Equal("LevelSelect2", SceneManager.inst.currentSceneName);
		Assert.False(GameObject.Find("Map/Chapter" + LevelDataManager.GetChapterNo(first) + "/Level" + first).GetComponent<ButtonWithStar>().disabled);
	});

	[Fact]
	public void TheWeekendChallengeIsEnteredFromTheMapOnceLevelTenIsCleared() => Fresh(() =>
	{
		ToMap();
		Back();
		var weekendButton = GameObject.Find("Camera/LevelSelectGUI/RightPanel/BtnWeekend").GetComponent<Button2D>();
		// The challenge runs until this weekend's end, not years on.
		Assert.Matches(@"^([1-6] DAYS?|\d+ HOURS|\d+ MINS?)$", GameObject.Find("Camera/LevelSelectGUI/RightPanel/TxtWeekendTimeCount").GetComponent<TextCtrl>().Text);
		Func<EntryWeeklyChallengePopup> entry = () => PopupInSceneManager.inst.GetPopupByType("EntryWeeklyChallengePopup").GetComponent<EntryWeeklyChallengePopup>();
		// Before level 10 is cleared the challenge is locked: its OK only closes it.
		TapOn(weekendButton);
		Assert.Equal("EntryWeeklyChallengePopup", Top);
		TapOn(entry().BtnOK);
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		// Levels 1 to 10 won and their gates passed, as the game records them: now OK enters its first level.
		var progress = UserProgressHandler.GetInstance().Controller;
		for (int id = 1; id <= 10; id++)
		{
			progress.UnlockNextLevel(id);
			if (UserProgress.IsGateLevel(progress.GetLastUnlockedNodeId(false))) progress.UnlockNextLevel(progress.GetLastUnlockedNodeId(false));
		}
		TapOn(weekendButton);
		TapOn(entry().BtnOK);
		Runner.Run(300);
		Assert.Equal("GameScreen", SceneManager.inst.currentSceneName);
		Assert.True(WeekendEventManager.GetInstance().IsUserInEvent);
		Assert.Same(WeekendLevelDataManager.GetLevelDataByName(LevelDataManager.GetSelectedLevelData().name), LevelDataManager.GetSelectedLevelData());
		// Its three levels, each started from its flyer and won, the summary's Next going on through the progress bar:
		// then the reward popup shows the challenge's reward.
		var reward = WeekendEventManager.GetInstance().SelectedReward.Single();
		for (int level = 1; level <= 3; level++)
		{
			Runner.Tap(360, 640); Runner.Run(120);
			WinLevel();
			Runner.Tap(360, 359.71f); Runner.Run(300);
		}
		Assert.Equal("WeekendRewardPopup", Top);
		Assert.Equal("x" + reward.Value, PopupInSceneManager.inst.GetPopupByType("WeekendRewardPopup").transform.Find("RewardBox1/Anim/Amount").GetComponent<TextMesh>().text);
		// Its OK leaves the challenge for the map, which looks at the player's own next level.
		TapOn(PopupInSceneManager.inst.GetPopupByType("WeekendRewardPopup").transform.Find("ButtonOK"));
		Runner.Run(300);
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.InRange(GameObject.Find("Map/Chapter3/Level" + progress.GetLastUnlockedNodeId(false)).transform.position.y - CameraY, 0, 1280);
	});

	[Fact]
	public void TheSecondGateAsksForAMapPieceAndItsSearchRunsTheLotto() => Fresh(() =>
	{
		// Chapters 1 and 2 won and the first gate passed, as the game records them.
		var progress = UserProgressHandler.GetInstance().Controller;
		for (int id = 1; id <= 8; id++)
		{
			progress.UnlockNextLevel(id);
			if (id == 4) progress.UnlockNextLevel(10001);
		}
		Assert.Equal(10002, progress.GetLastUnlockedNodeId(false));
		ToMap();
		Back();
		TapOn(GameObject.Find("Map/Chapter2/Level10002").transform);
		Assert.Equal("NewChapterGatePopup", Top);
		Assert.False(progress.CanPassGate(10002));
		// No video to watch: the search button draws the lotto, whose result comes when its time is up.
		var gate = PopupInSceneManager.inst.GetPopupByType("NewChapterGatePopup").GetComponent<ChapterGatePopup>();
		TapOn(gate.ButtonSearch);
		Assert.Equal(LottoResult.LottoStatus.Pending, progress.GetLottoResult().Status);
		Assert.True(progress.GetLottoResult().EndTime > DateTime.UtcNow);
		// Or the piece is bought with gold, at the game's price for the one piece still needed (on the device and
		// the server): the gate passes and closes, and its next chapter opens.
		int price = GameConfig.inst.GetMapPiecePrice(1);
		PPLSDK.GoldStore.GiveGold(price);
		PPLSDK.GoldStore.GoldSyncController.reportAddGold(price, "earlier");
		ServicesTests.RunUntil(() => Me.Gold >= price);
		int gold = Me.Gold;
		TapOn(gate.ButtonBuy);
		Runner.Run(300);
		Assert.True(progress.CanPassGate(10002));
		Assert.Equal(9, progress.GetLastUnlockedNodeId(false));
		ServicesTests.RunUntil(() => Me.Gold == gold - price);
		Assert.Equal(gold - price, Me.Gold);
	});

	[Fact]
	public void WinningLevelThreeOpensTheBoosterChestOnLevelFoursNode() => Fresh(() =>
	{
		var progress = UserProgressHandler.GetInstance().Controller;
		progress.UnlockNextLevel(1);
		progress.UnlockNextLevel(2);
		ToMap();
		Back();
		TapOn(GameObject.Find("Map/Chapter1/Level3").transform);
		BriefPlayToGame();
		WinLevel();
		int boosters = BoosterManager.inst.GetNumberBooster(BoosterTypeDef.ShuffleBoard);
		// The summary's Next: the map walks on to level 4, whose chest opens and gives its booster.
		Runner.Tap(360, 359.71f); Runner.Run(360);
		Assert.Equal("BoosterChestPopup", Top);
		Assert.Equal(boosters + 1, BoosterManager.inst.GetNumberBooster(BoosterTypeDef.ShuffleBoard));
		TapOn((Component)P.Get(PopupInSceneManager.inst.GetPopupByType("BoosterChestPopup"), "buttonOK"));
		Runner.Run(120);
		// Then level 4's brief.
		Assert.Equal("LEVEL 4", PopupInSceneManager.inst.GetPopupByType("BriefPopup").transform.Find("titleText").GetComponent<TextMesh>().text);
	});

	[Fact]
	public void AFinishedLottoForWorldTwosGateLeavesWorldOnesMapRunning() => Fresh(() =>
	{
		// Worlds 1 and 2 won up to world 2's gate, as the game records each win and passed gate; world 2's bundle is
		// not downloaded, so the map is world 1's.
		var progress = UserProgressHandler.GetInstance().Controller;
		foreach (var chapter in LevelDataManager.adventureData.Where(c => c.ChapterId <= 7))
		{
			for (int id = chapter.FirstLevelId; id <= chapter.LastLevelId; id++) progress.UnlockNextLevel(id);
			if (chapter.ChapterId < 7) progress.UnlockNextLevel(chapter.GateId);
		}
		Assert.Equal(10007, progress.GetLastUnlockedNodeId(false));
		// The gate's lotto, drawn a minute ago, is over.
		PersistentStorage.SetString("Lotto", DateTime.UtcNow.AddMinutes(-1).ToString() + ";True");
		ToMap();
		Back();
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.True(PopupInSceneManager.inst.IsClean());
		var errors = new System.Collections.Generic.List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
		Application.logMessageReceived += log;
		try { Runner.Run(60); }
		finally { Application.logMessageReceived -= log; }
		Assert.Empty(errors);
		Assert.Equal(LottoResult.LottoStatus.Finished, progress.GetLottoResult().Status);
	});
}

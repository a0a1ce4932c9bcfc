// The meta jobs on the shipped data (Assets/StreamingAssets): achievements, the weekend challenge, holiday rewards,
// the chapter-gate lotto, gold rewards, localization, config, booster chests, bundle offers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Joins the "services" collection, so this class shares the one GameServerFixture with
/// ServicesTests, and xUnit does not run its tests in parallel with theirs. Any SDK, achievement or
/// reward state a test leaves behind is what the next test in the collection sees.
/// </summary>
[Collection("services")]
public class MetaTests
{
	readonly GameServer server;
	public MetaTests(GameServerFixture fixture) { server = fixture.Server; }

	/// <summary>
	/// Delegates to ServicesTests.RunUntil, which steps frames until the condition holds or the
	/// time runs out, and then asserts the condition.
	/// </summary>
	static void RunUntil(Func<bool> done, int ms = 15000) { ServicesTests.RunUntil(done, ms); }

	/// <summary>
	/// ServicesTests.SignIn is guarded by a static flag, so the SDK starts only once for the whole
	/// collection, whichever test calls it first.
	/// </summary>
	static void SignIn() { ServicesTests.SignIn(); }

	/// <summary>
	/// The server's record for the account the SDK signed in as, matched on the id as a string;
	/// First throws when no user on the server has that id.
	/// </summary>
	GameServer.User Me { get { return server.Users.First(u => u.Id.ToString() == PPLSDK.AccountId); } }

	static void StartDeltaDNA()
	{
		// Init is skipped when the instance already reports HasStarted, so tests that both call
		// this share one start.
		if (!DeltaDNA.DDNA.Instance.HasStarted) DeltaDNAPluginHelper.GetInstance().Init("1.00.00", UniqueIdentifiers.Inst.GetDeviceID());
	}

	/// <summary>The date the time server answers (DateTimeUtil keeps it as dd/MM/yyyy).</summary>
	static void ServerDateIs(string date)
	{
		// Server checks are turned on before the private serverDate field is written through
		// reflection; a wrong field name makes GetField return null and the SetValue call throw.
		DateTimeUtil.Inst.AllowServerChecks = true;
		typeof(DateTimeUtil).GetField("serverDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(DateTimeUtil.Inst, date);
	}

	[Fact]
	public void AnAchievementAdvancesUnlocksAndIsSaved()
	{
		// The loop starts from the event's current point count, so it sends only the hearts still
		// needed to reach 9. For example, from 4 points it sends 5 SendHeart events.
		AchievementManager.Init();
		var hearts = AchievementManager.AchievementList.First(a => a.Id == "achievement_good_friend");
		for (int i = hearts.AchievementEventList[0].CurrentPoint; i < 9; i++) AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.SendHeart, string.Empty);
		AchievementManager.SaveAchievementStatus();
		Assert.False(hearts.IsAchievementComplete);
		Assert.Equal(9, hearts.AchievementEventList[0].CurrentPoint);
		// The tenth heart completes good_friend. The UnlockLevel "4" event is sent alongside it,
		// and first_steps must still be incomplete afterwards.
		AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.SendHeart, string.Empty);
		AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.UnlockLevel, "4");
		AchievementManager.SaveAchievementStatus();
		Assert.True(hearts.IsAchievementComplete);
		Assert.False(AchievementManager.AchievementList.First(a => a.Id == "achievement_first_steps").IsAchievementComplete);
		// The bundled AchievementData.xml is converted and passed through
		// LoadAchievementStatusData; good_friend being complete there shows the save above reached
		// storage.
		var saved = AchievementConversion.LoadAchievementStatusData(AchievementConversion.LoadAchievementFromApp(XML.LoadAppBundleXmlDocument("AchievementData.xml")));
		Assert.True(saved.First(a => a.Id == "achievement_good_friend").IsAchievementComplete);
	}

	[Fact]
	public void TheWeekendChallengeStartsPicksThreeLevelsAndPaysAfterTheThirdWin()
	{
		SignIn();
		UserItemHandler.GetInstance().Initialize();
		StartDeltaDNA();
		var weekend = new WeekendEventManager();
		CampaignResponse response = null;
		// The campaign answer arrives through the callback. RunUntil waits for it, and the answer
		// must be a WeekendEventResponse before the manager reports itself active.
		CampaignController.RequestCampaign(DecisionPoint.checkWeekendEvent, r => response = r);
		RunUntil(() => response != null);
		Assert.IsType<WeekendEventResponse>(response);
		Assert.True(weekend.IsActive());
		// Builds the level names Level_A_001, Level_B_001 and Level_C_001 from 'A' + i. Select is
		// lazy, so the selections only run when Assert.All enumerates them.
		var levels = Enumerable.Range(0, 3).Select(i => { LevelDataManager.SelectWeekendLevelByName("Level_" + (char)('A' + i) + "_001"); return LevelDataManager.GetSelectedLevelData(); });
		Assert.All(levels, Assert.NotNull);
		var reward = Assert.Single(weekend.SelectedReward);
		// The gift count is keyed by the reward type's name; it is read before any win so the
		// payout can be measured against it.
		int before = PPLSDK.GiftManager.GetGiftCount(reward.RewardType.ToString());
		// Set directly so that the LevelSuccess calls below count toward the event.
		weekend.IsUserInEvent = true;
		weekend.LevelSuccess();
		weekend.LevelSuccess();
		// Nothing is paid after two wins. The third win completes the event and adds exactly
		// reward.Value gifts.
		Assert.Equal(before, PPLSDK.GiftManager.GetGiftCount(reward.RewardType.ToString()));
		weekend.LevelSuccess();
		Assert.True(weekend.IsEventComplete);
		Assert.Equal(before + reward.Value, PPLSDK.GiftManager.GetGiftCount(reward.RewardType.ToString()));
		// A failure after the event is complete leaves the cooldown unfinished.
		weekend.LevelFailure();
		Assert.False(weekend.IsCooldownTimeFinish());
	}

	[Fact]
	public void AHolidayCampaignIsActiveOnlyOnItsDays()
	{
		SignIn();
		// As Main builds it once the SDK is up.
		var holiday = new HolidayEventRewardManager(PPLSDK.GoldStore.RewardManager, PPLSDK.GiftManager);
		try
		{
			// The first date lies outside the campaign's days and the second inside them. The
			// finally block resets the date and turns server checks off again, so later tests
			// never see either date.
			ServerDateIs("01/11/2026");
			Assert.False(holiday.IsCampaignActive("Holloween"));

			ServerDateIs("27/10/2026");
			Assert.True(holiday.IsCampaignActive("Holloween"));
		}
		finally { ServerDateIs(""); DateTimeUtil.Inst.AllowServerChecks = false; }
	}

	[Fact]
	public void TheChapterGateLottoRunsAndItsResultIsKept()
	{
		SignIn();
		LevelDataManager.Init(TALRORALevelDataLoaderDelegate.LoadLevelDataPack);
		UserProgressHandler.GetInstance().Initialize(LevelDataManager.adventureData, LevelDataManager.levelDataPack);
		var controller = UserProgressHandler.GetInstance().Controller;
		// Cleared first, so the status is NoLotto whatever an earlier test left behind; it is
		// cleared again at the end for the same reason.
		controller.ClearLotto();
		Assert.Equal(LottoResult.LottoStatus.NoLotto, controller.GetLottoResult().Status);
		// The result of the draw made with this generator must be kept as Pending, with the same
		// true Result.
		var drawn = controller.SetupLotto(new TALRORALottoGenerator(10002));
		Assert.True(drawn.Result);
		var kept = controller.GetLottoResult();
		Assert.Equal(LottoResult.LottoStatus.Pending, kept.Status);
		Assert.True(kept.Result);
		controller.ClearLotto();
	}

	[Fact]
	public void GoldRewardsArePaidOnceAndRedeemedToTheServer()
	{
		SignIn();
		var rewards = PPLSDK.GoldStore.RewardManager;
		// The expected gain is 12: threeStars pays 1 on level 3, then 0 when repeated on level 3,
		// then 1 on level 4; firstGate pays 8 and dailyGold pays 2.
		int gold = PPLSDK.GoldStore.GetGoldLeft();
		Assert.Equal(1, rewards.RedeemReward("threeStars", 3));
		Assert.Equal(0, rewards.RedeemReward("threeStars", 3));
		Assert.Equal(1, rewards.RedeemReward("threeStars", 4));
		Assert.Equal(8, rewards.RedeemReward("firstGate"));
		Assert.False(rewards.IsRewardAvailable("firstGate"));
		Assert.Equal(2, rewards.RedeemReward("dailyGold"));
		Assert.False(rewards.IsRewardAvailable("dailyGold"));
		Assert.Equal(gold + 12, PPLSDK.GoldStore.GetGoldLeft());
		// The server records redemptions asynchronously. The wait is for two threeStars entries
		// (levels 3 and 4) and one dailyGold entry; firstGate is not checked there.
		RunUntil(() => Me.Rewards.Count(r => (string)r["eventId"] == "threeStars") == 2 && Me.Rewards.Any(r => (string)r["eventId"] == "dailyGold"));
		// A per-level reward for gate nodes pays once on each gate.
		var gateRewards = new RewardManager(new LocalStorage("gate-rewards"), null, PPLSDK.GoldStore);
		// The private rewardDetailList is reached through reflection to add a gate-node detail.
		// This manager has its own LocalStorage, so its redemptions stay apart from the shared
		// one.
		var details = (RewardDetailList)typeof(RewardManager).GetField("rewardDetailList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gateRewards);
		details.ContentList.Add(new AllLevelRewardDetail { RewardId = "gateStars", IsGateNode = true });
		gateRewards.RedeemReward("gateStars", 10001);
		// Redeeming on 10001 uses up only that node; the same reward stays available on 10002.
		Assert.False(gateRewards.IsRewardAvailable("gateStars", 10001));
		Assert.True(gateRewards.IsRewardAvailable("gateStars", 10002));
	}

	[Fact]
	public void AnOldSavesProgressConvertsWithItsGatesAndPermanentBoosters()
	{
		var old = new UserProgress();
		var gate = new UserGate(10001, true);
		gate.BuyMapPieces(1);
		gate.AddMapPiece("friend");
		old.UserGateList.Add(gate);
		old.PermanentBoosterList.Add("charm");
		// The conversion must carry over the gate's id, its bought map pieces, its friend list and
		// the permanent boosters.
		var converted = old.ConvertToPlayerProgress();
		var data = Assert.Single(converted.AllGateData);
		Assert.Equal(10001, data.GateId);
		Assert.Equal(1, data.BoughtMapPieces);
		Assert.Equal(new[] { "friend" }, data.FriendList);
		Assert.Equal(new[] { "charm" }, converted.PermanentBoosterList);
	}

	[Fact]
	public void TextIsShownInTheChosenLanguage()
	{
		var localization = new GameObject("Localization").AddComponent<Localization>();
		// The font list and size multipliers get one entry each before Init runs.
		localization.fontList = new[] { new Font() };
		localization.fontSizeMultipliers = new[] { 1f };
		localization.Init("fr-FR");
		Assert.Equal("fr-FR", Localization.code);
		Assert.Equal("PLUS DE CŒURS !", Localization.T("OutOfHearts"));
		// The tag lookup returns the translated format string, with its {0} placeholder left
		// unfilled.
		Assert.Equal("Chapitre {0}", XmlTaglocalization.GetLocalizationTextFromTag("[ChapterX]"));
		// Calling Init again switches the static strings back to English.
		localization.Init("en-US");
		Assert.Equal("OUT OF HEARTS!", Localization.res.OutOfHearts);
	}

	[Fact]
	public void GameConfigBoosterChestsAndBundleOffersLoad()
	{
		GameConfig.LoadGameConfig();
		Assert.True(GameConfig.inst.HeartSlot > 0);
		Assert.NotEmpty(XML.DeserializeObject<CubesConfigData>(FileManager.LoadAppFile("CubeConfig/CubeConfig.xml")).cubesConfig);
		BoosterChestUtil.LoadData();
		// Level 8's booster chest holds DestroyObject.
		Assert.Equal(BoosterTypeDef.DestroyObject, BoosterChestUtil.GetDataFromLevelID(8).BoosterType);
		BundlePackagemanager.Init();
		var bundle = BundlePackagemanager.GetExistBundleFromCurrentLevel(10);
		Assert.Equal(BundleEventData.BundleType.StarterPack, bundle.BundlePackageType);
		BundlePackagemanager.StartBundle(bundle.BundlePackageType);
		// Read just after StartBundle, the time left must lie between 23.9 and 24 hours, which
		// leaves 6 minutes of slack for the time the test takes.
		var left = BundlePackagemanager.GetTimeDifferentFromStartTime(bundle.BundlePackageType);
		Assert.InRange(left.TotalHours, 23.9, 24);
	}

	[Fact]
	public void MusicAndSoundEffectsFollowTheirSwitches()
	{
		// The object is inactive while the component is added and its fields are set. Unity defers
		// Awake until SetActive(true), so the component only wakes with its fields already in
		// place.
		var go = new GameObject("AudioManager");
		go.SetActive(false);
		var audio = go.AddComponent<AudioManager>();
		audio.bgm = new[] { new AudioClip(), new AudioClip() };
		audio.CommonSounds = new[] { new CommonSFX { SFXEnum = COMMON_SOUNDS.MainPopUpOut, Audio = new AudioClip() } };
		// Every sound table is assigned, even when empty, before the object is activated.
		audio.AdventureSounds = new AdventureSFX[0]; audio.GameplaySounds = new GameplaySFX[0]; audio.BoosterSounds = new BoosterSFX[0];
		audio.BossSounds = new BossSFX[0]; audio.ComboSounds = new ComboSFX[0]; audio.AnimationSounds = new BaseSFX[0];
		audio.EnvironmentalSounds = new List<BaseEnvSound>();
		audio.AudioSourceHolder = go;
		audio.audioSourceBGM = go.AddComponent<AudioSource>();
		go.SetActive(true);
		GameSetting.LoadGameSetting();
		GameSetting.SetSwitch(GameSettingSwtichType.Music, true);
		audio.PlayBGM(BGM.GAMEPLAY, false);
		// The clip is picked by the enum's integer value as an index into bgm.
		Assert.Same(audio.bgm[(int)BGM.GAMEPLAY], audio.audioSourceBGM.clip);
		Assert.Equal(1f, audio.audioSourceBGM.volume);
		// Turning music off drops the volume of the BGM source that is already playing.
		GameSetting.SetSwitch(GameSettingSwtichType.Music, false);
		Assert.Equal(0f, audio.audioSourceBGM.volume);
		GameSetting.SetSwitch(GameSettingSwtichType.Sound, false);
		// With sound off, PlaySound still adds a source carrying the clip, but at volume 0. Last
		// takes the newest AudioSource on the object.
		audio.PlaySound(SupportItemUtil.btnClick);
		var source = go.GetComponents<AudioSource>().Last();
		Assert.Same(audio.CommonSounds[0].Audio, source.clip);
		Assert.Equal(0f, source.volume);
		GameSetting.SetSwitch(GameSettingSwtichType.Sound, true);
		audio.PlaySound(SupportItemUtil.btnClick);
		Assert.Contains(go.GetComponents<AudioSource>(), s => s.clip == audio.CommonSounds[0].Audio && s.volume == 1f);
		// Reloading the settings shows the switches were saved: music off and sound on.
		GameSetting.LoadGameSetting();
		Assert.False(GameSetting.inst.musicOn);
		Assert.True(GameSetting.inst.soundOn);
	}

	[Fact]
	public void AssetBundlesLoadFromTheFolderTheDeveloperAddressNames()
	{
		// Init runs once a process (a static flag); this test starts it afresh and leaves it unset.
		var once = typeof(SceneBundleManager).GetField("_isInit", BindingFlags.NonPublic | BindingFlags.Static);
		// The flag is cleared before the run and again in the finally block, so neither this test
		// nor a later one depends on the other.
		once.SetValue(null, false);
		try { LoadBundles(); }
		finally { once.SetValue(null, false); }
	}

	static void LoadBundles()
	{
		var bundles = new GameObject("SceneBundleManager").AddComponent<SceneBundleManager>();
		// One frame is stepped so the new component's lifecycle runs before Init is called.
		Engine.Step();
		SceneBundleManager.inst.Init();
		RunUntil(() => bundles.AssetBundleNames != null);
		// Only the world2 bundle is named.
		Assert.Equal(new[] { "world2" }, bundles.AssetBundleNames);
		NorneRel.AssetBundle.ILoadResult loaded = null;
		NorneRel.AssetBundle.AssetBundleManager.GetInstance().LoadAssetBundles(bundles.AssetBundleNames, p => { }, r => loaded = r);
		RunUntil(() => loaded != null);
		// The loader's error message is passed to the assert, so a failure shows why.
		Assert.True(loaded.IsSuccess, loaded.ErrorMessage);
		GameObject map = null;
		// Waits until WorldMap2 arrives from the world2 bundle.
		NorneRel.AssetBundle.AssetBundleManager.GetInstance().LoadAsset<GameObject>("world2", "WorldMap2", p => { }, (r, asset) => map = asset);
		RunUntil(() => map != null);
	}
}

// Scenes, popups and message routing: the scene reads the pointer, popups show and close, the back key
// and the game manager's ids reach what their receivers poll, and the language popup saves its choice.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ProbeScene : BaseScene
{
	public List<string> calls = new List<string>();
	public override bool ProcessInput(bool pressed, bool hold, bool released, Vector2 p, int finger)
	{
		if (pressed || hold || released) calls.Add((pressed ? "P" : "") + (hold ? "H" : "") + (released ? "R" : "") + "@" + p.x + "," + p.y + "#" + finger);
		return false;
	}
	public override void Update() { ProcessInput(); }
}

public class ProbePopup : BasePopup
{
	public Element el;
	void Start() { ToShowList.Add(el); toShow = true; }
}

public class UiTests
{
	[Fact]
	public void SceneReadsPointerAsFingerZero()
	{
		Engine.Reset();
		var go = new GameObject("Camera", typeof(Camera), typeof(ProbeScene));
		var scene = go.GetComponent<ProbeScene>();
		Engine.Step();
		Assert.True(scene.isDone);
		var f = new Input.Frame { pointerDown = true, position = new Vector2(10, 20) };
		Input.Enqueue(f);
		Engine.Step();
		Input.Enqueue(new Input.Frame { pointerDown = false, position = new Vector2(10, 20) });
		Engine.Step();
		Assert.Equal(new[] { "P@10,20#0", "R@10,20#0" }, scene.calls);
	}

	[Fact]
	public void PopupShowsItsElementsAfterTheDelay()
	{
		Engine.Reset();
		var el = new GameObject("El", typeof(Animator), typeof(Element)).GetComponent<Element>();
		var popup = new GameObject("P", typeof(ProbePopup)).GetComponent<ProbePopup>();
		popup.el = el;
		Engine.Step();
		Assert.False(el.anim.GetBool("Show"));
		for (int i = 0; i < 20; i++) Engine.Step();
		Assert.True(el.anim.GetBool("Show"));
		Assert.False(popup.IsFinishedDestroy());
		popup.DespawnPopup();
		Assert.True(popup.IsFinishedDestroy());
	}

	[Fact]
	public void BackKeyReachesWhatEachScreenPolls()
	{
		SceneStateManager.Init();
		var polls = new Dictionary<SceneStateManager.SceneStateType, int>
		{
			{ SceneStateManager.SceneStateType.OptionScene, (int)SceneStateManager.SceneStateType.OptionScene },
			{ SceneStateManager.SceneStateType.HowToPlayScene, (int)Target.HowToPlay },
			{ SceneStateManager.SceneStateType.BriefingScene, (int)SceneStateManager.SceneStateType.BriefingScene },
			{ SceneStateManager.SceneStateType.ShopPopup, (int)SceneStateManager.SceneStateType.ShopPopup },
			{ SceneStateManager.SceneStateType.GoldStorePopup, 12 },
			{ SceneStateManager.SceneStateType.StarterPackagePopup, 40 },
			{ SceneStateManager.SceneStateType.HeartRefillPopup, (int)SceneStateManager.SceneStateType.HeartRefillPopup },
			{ SceneStateManager.SceneStateType.ChapterGatePopup, (int)SceneStateManager.SceneStateType.ChapterGatePopup },
			{ SceneStateManager.SceneStateType.EntryWeeklyChallengePopup, SceneStateManager.SceneStateDestination.EntryWeeklyChallengePopup },
			{ SceneStateManager.SceneStateType.WeekendRewardPopup, SceneType.WEEKEND_POPUP_REWARD },
			{ SceneStateManager.SceneStateType.AdventureScene, (int)SceneStateManager.MessageDestination.UseInSceneMapChapter },
			{ SceneStateManager.SceneStateType.GamePlayScene, (int)SceneStateManager.SceneStateType.GameManager },
		};
		foreach (var kv in polls)
		{
			SceneStateManager.SetCurrentSceneState(kv.Key);
			SceneStateManager.PressBackButton();
			var got = SceneStateManager.GetMessageDataListFromDestination(kv.Value);
			Assert.True(got.Count == 1, kv.Key.ToString());
		}
		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.GamePlayScene);
		SceneStateManager.PressBackButton();
		Assert.Equal((int)GameScenes.GameSceneCommandEvent.SpawnPopup, SceneStateManager.GetMessageDataListFromDestination(4)[0].EventType);
		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.AdventureScene);
		SceneStateManager.PressBackButton();
		Assert.Equal((int)NormalSceneMessage.CloseApp, SceneStateManager.GetMessageDataListFromDestination(6)[0].EventType);
	}

	[Fact]
	public void GameManagerIdsAreFourAndItsEvents()
	{
		Assert.Equal(4, (int)SceneStateManager.SceneStateType.GameManager);
		Assert.Equal(4, SceneStateManager.SceneState.GameScreen);
		Assert.Equal(4, (int)SceneManager.SceneID.GameScene);
		Assert.Equal(4, (int)SceneManager.SceneIndex.GameScene);
		Assert.Equal(4, SceneType.GameScreen);
		Assert.Equal(4, SceneStateManager.SceneStateDestination.BoardSystem);
		Assert.Equal(4, GameScenes.Destination.MAIN_GAME);
		Assert.Equal(4, (int)SceneManager.ScenceMessageControl.GamePlayScene);
		Assert.Equal(1, SceneEvent.Close); Assert.Equal(1, SceneEventDef.Resume);
		Assert.Equal(4, (int)GameManagerEvent.Clear); Assert.Equal(5, (int)GameManagerEvent.MoveOut);
		Assert.Equal(6, (int)SceneStateManager.SceneEvent.GameStart); Assert.Equal(6, (int)SceneManager.GameEvent.EnableFirstClick);
		Assert.Equal(7, (int)GameScenes.GameSceneManager.MessageType.GameReset);
		Assert.Equal(9, (int)BasicMessageEvent.CONFIRM_POPUP); Assert.Equal(9, (int)BasicMessageEvent.CONFIRM_POPUP_VIDEO);
		Assert.Equal(4, (int)GameScenes.GameSceneCommandEvent.Win); Assert.Equal(5, (int)GameScenes.GameSceneCommandEvent.Lose);
		Assert.Equal(SceneStateManager.SceneState.Popup, MessageData.ID.PopupInScene);
		Assert.Equal(SceneStateManager.SceneState.LevelSelect, (int)SceneStateManager.SceneStateType.LevelSelectGUI);
		Assert.Equal(SceneStateManager.SceneState.LevelSelect, SceneType.MapScreen);
	}
}

public class LanguagePopupTests
{
	static Transform Btn(string name, Transform parent)
	{
		var b = new GameObject(name, typeof(BoxCollider2D), typeof(Button2D));
		b.GetComponent<BoxCollider2D>().size = new Vector2(80, 40);
		var anim = new GameObject("Anim", typeof(Animator));
		anim.transform.parent = b.transform;
		var text = new GameObject("Text", typeof(MeshRenderer), typeof(TextMesh), typeof(TextCtrl));
		text.transform.parent = anim.transform;
		if (parent != null) b.transform.parent = parent;
		return b.transform;
	}

	[Fact]
	public void ChoosingALanguageSavesAndLoadsIt()
	{
		Engine.Reset();
		// FileManager reads app files from StreamingAssets on this platform.
		var platform = Application.platform;
		Application.platform = RuntimePlatform.WP8Player;
		try
		{
			SceneStateManager.Init();
			GameSetting.inst = new GameSetting();
			var loc = new GameObject("Localization", typeof(Localization)).GetComponent<Localization>();
			loc.fontList = new[] { new Font() }; loc.fontSizeMultipliers = new[] { 1f };
			new GameObject("Popups", typeof(PopupInSceneManager));
			Transform prefab;
			using (Engine.PrefabScope()) prefab = Btn("LangButton", null);
			var root = new GameObject("LanguagePopup", typeof(LanguagePopup));
			var node = new GameObject("TransformNode"); node.transform.parent = root.transform;
			Btn("ButtonClose", node.transform).localPosition = new Vector3(300, 300, 0);
			var title = new GameObject("Title", typeof(MeshRenderer), typeof(TextMesh), typeof(TextCtrl)); title.transform.parent = node.transform;
			var popup = root.GetComponent<LanguagePopup>();
			popup.languageButtonPrefab = prefab;
			Engine.Step();
			Assert.Equal("en-US", Localization.code);
			Assert.Equal("LANGUAGES", title.GetComponent<TextMesh>().text);
			// en-US on top (y 50), fr-FR below (y -50).
			var ray = new Ray(new Vector3(0, -50, -10), Vector3.forward);
			popup.ProcessInput(true, true, false, ray);
			Assert.True(popup.ProcessInput(false, false, true, ray));
			Assert.Equal("fr-FR", GameSetting.inst.languageCode);
			Assert.Equal("fr-FR", Localization.code);
			Assert.True(popup.toDestroy);
			GameSetting.inst = null;
			GameSetting.LoadGameSetting();
			Assert.Equal("fr-FR", GameSetting.inst.languageCode);
		}
		finally { Application.platform = platform; }
	}
}

public class BezierPathTests
{
	[Fact]
	public void PathRunsThroughTheNodesInOrder()
	{
		var path = new BezierPath();
		// The second point is too close to the first and is dropped; the long last gap is split in two.
		path.SamplePoints(new List<Vector3> { new Vector3(0, 0, 0), new Vector3(5, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 200, 0) }, 100f, 1000f * 10f, 0.3f);
		var points = path.GetDrawingPoints1(10);
		Assert.Equal(31, points.Count);
		Assert.Equal(new Vector3(0, 0, 0), points[0]);
		Assert.Equal(new Vector3(100, 0, 0), points[10]);
		Assert.Equal(new Vector3(100, 100, 0), points[20]);
		Assert.Equal(new Vector3(100, 200, 0), points[30]);
	}
}

public class PopupManagerTests
{
	[Fact]
	public void SpawnedPopupIsDestroyedAfterItCloses()
	{
		Engine.Reset();
		var sm = new GameObject("SceneManager", typeof(SceneManager)).GetComponent<SceneManager>();
		sm.currentScene = new GameObject("Camera", typeof(Camera), typeof(BaseScene));
		var pm = new GameObject("Popups", typeof(PopupInSceneManager)).GetComponent<PopupInSceneManager>();
		Transform prefab;
		using (Engine.PrefabScope()) prefab = new GameObject("ProbePopup", typeof(ProbePopup)).transform;
		pm.popupPrefabs = new[] { prefab };
		Engine.Step();
		var popup = pm.SpawnPopup("ProbePopup");
		Assert.NotNull(popup);
		Assert.Null(pm.SpawnPopup("ProbePopup"));
		Assert.False(pm.IsClean());
		Engine.Step();
		pm.DespawnPopup(popup);
		Engine.Step(); Engine.Step();
		Assert.True(pm.IsClean());
		Assert.NotNull(pm.SpawnPopup("ProbePopup"));
	}
}

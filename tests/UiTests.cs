// Message routing and popups: the back key reaches what each screen polls, and the popup manager's cycle; the loader's mini game.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Both tests start by resetting shared static state (SceneStateManager.Init or Engine.Reset), so a
/// message or object left by an earlier test does not change what they see.
/// </summary>
public class UiTests
{
	[Fact]
	public void BackKeyReachesWhatEachScreenPolls()
	{
		SceneStateManager.Init();
		// Each key is a screen state, and each value is the destination id where that screen's
		// back-key message must arrive; the values come as raw ints, as other enum values or as
		// the state's own number.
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
		// Each pass makes one state current, presses back once, and expects exactly one message at
		// the paired destination; the key's name is the assert message, so a failure names the
		// screen.
		foreach (var kv in polls)
		{
			SceneStateManager.SetCurrentSceneState(kv.Key);
			SceneStateManager.PressBackButton();
			var got = SceneStateManager.GetMessageDataListFromDestination(kv.Value);
			Assert.True(got.Count == 1, kv.Key.ToString());
		}
		// These two presses check what kind of event is delivered, not only that one arrives: in
		// gameplay the back key must ask for a popup to spawn, and in the adventure scene it must
		// request closing the app.
		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.GamePlayScene);
		SceneStateManager.PressBackButton();
		Assert.Equal((int)GameScenes.GameSceneCommandEvent.SpawnPopup, SceneStateManager.GetMessageDataListFromDestination(4)[0].EventType);
		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.AdventureScene);
		SceneStateManager.PressBackButton();
		Assert.Equal((int)NormalSceneMessage.CloseApp, SceneStateManager.GetMessageDataListFromDestination(6)[0].EventType);
	}

	[Fact]
	public void TheLoadersMiniGameTakesPressesAfterAQueuedCubeIsDestroyedElsewhere()
	{
		Engine.Reset();
		// The CubePool pool is created before the LoaderGameManager is added to the camera object.
		PathologicalGames.PoolManager.Pools.Create("CubePool");
		var game = new GameObject("Camera", typeof(Camera)).AddComponent<LoaderGameManager>();
		// The cube template is built inside PrefabScope and carries a BoxCollider2D and a
		// Transition.
		using (Engine.PrefabScope()) game.CubePrefab = new[] { new GameObject("Cube", typeof(BoxCollider2D), typeof(Transition)).transform };
		game.StartPoint = new GameObject("Start").transform;
		game.FinishPoint = new GameObject("Finish").transform;
		// A cube falls in after two seconds; it leaves the ground (queued for despawn), then its object goes.
		for (int i = 0; i < 70; i++) Engine.Step();
		var cube = GameObject.Find("Cube001");
		// The manager is told about the cube by name first, then the object is destroyed at once,
		// so the manager still holds a queued entry whose object is gone; the extra step lets that
		// queue run.
		game.DestroyCubeByName(cube.name);
		Object.DestroyImmediate(cube);
		Engine.Step();
		// A press at the zero position must return false even though the queued cube no longer
		// exists.
		Assert.False(game.ProcessInput(true, false, false, Vector2.zero, 0));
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
		using (Engine.PrefabScope()) prefab = new GameObject("ProbePopup", typeof(BasePopup)).transform;
		pm.popupPrefabs = new[] { prefab };
		Engine.Step();
		var popup = pm.SpawnPopup("ProbePopup");
		Assert.NotNull(popup);
		// A second spawn under a name that is already open returns null.
		Assert.Null(pm.SpawnPopup("ProbePopup"));
		Assert.False(pm.IsClean());
		Engine.Step();
		pm.DespawnPopup(popup);
		// Two steps after the despawn must leave the manager clean, and the same name can then be
		// spawned again.
		Engine.Step(); Engine.Step();
		Assert.True(pm.IsClean());
		Assert.NotNull(pm.SpawnPopup("ProbePopup"));
	}

	/// <summary>
	/// Counts DidBecomeActive calls, so a test can see which popup became active.
	/// </summary>
	class ActivationProbe : BasePopup { public int Activations; public override void DidBecomeActive() { Activations++; } }

	[Fact]
	public void ClosingTheNewestOfThreePopupsActivatesTheOneBelowIt()
	{
		Engine.Reset();
		var sm = new GameObject("SceneManager", typeof(SceneManager)).GetComponent<SceneManager>();
		sm.currentScene = new GameObject("Camera", typeof(Camera), typeof(BaseScene));
		var pm = new GameObject("Popups", typeof(PopupInSceneManager)).GetComponent<PopupInSceneManager>();
		using (Engine.PrefabScope()) pm.popupPrefabs = new[] { "First", "Second", "Third" }.Select(n => new GameObject(n, typeof(ActivationProbe)).transform).ToArray();
		Engine.Step();
		var first = (ActivationProbe)pm.SpawnPopup("First");
		var second = (ActivationProbe)pm.SpawnPopup("Second");
		var third = pm.SpawnPopup("Third");
		Engine.Step();
		// The counts are read after a step, so activations caused by spawning are excluded;
		// closing the third popup must raise the second's count by exactly one and leave the
		// first's count unchanged.
		int firstBefore = first.Activations, secondBefore = second.Activations;
		pm.DespawnPopup(third);
		Engine.Step(); Engine.Step();
		Assert.Equal(secondBefore + 1, second.Activations);
		Assert.Equal(firstBefore, first.Activations);
	}
}

// The start: from LoaderScene, through Main's start-up and the title's Play, to the map of world 1.
using System.IO;
using UnityEngine;
using Xunit;

public class HostTests
{
	[Fact]
	public void StartStepsToTheMapOfWorldOne()
	{
		Engine.Reset();
		// A fresh start has no level selected; other tests in this process may have left one.
		typeof(LevelDataManager).GetField("selectedLevelData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		var platform = Application.platform;
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "host-test-" + System.Guid.NewGuid().ToString("N"));
		try { Steps(); }
		finally { Application.platform = platform; }
	}

	static void Steps()
	{
		GameHost.Runner.Boot(new string[0]);
		GameHost.Runner.Run(180);
		Assert.NotNull(GameObject.Find("Camera/TitleScreen/MidGrp/PlayButton"));
		GameHost.Runner.Tap(360, 400);
		GameHost.Runner.Run(240);
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.Equal(SceneManager.ScenceState.Normal, SceneManager.inst.state);
		Assert.NotNull(GameObject.Find("Camera").GetComponent("LevelSelect"));
		Assert.NotNull(GameObject.Find("Map/Chapter1/Level1"));
		Assert.Contains("Level1 @(250,200)", GameHost.Runner.Screen());
	}
}

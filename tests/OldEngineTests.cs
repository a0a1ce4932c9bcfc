// The older board engine (GameScene on GameBoard) in its standalone scene on the shipped JSON level, and the virtual
// player that plays it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class OldEngineTests : IDisposable
{
	readonly RuntimePlatform platform = Application.platform;
	readonly string dataPath = Application.persistentDataPath;
	public void Dispose()
	{
		Application.platform = platform;
		Application.persistentDataPath = dataPath;
	}

	/// <summary>The standalone scene as the host starts it with "oldengine [LEVEL]" ("AdvScene1": GameScene with
	/// StandAlone set on the level, BasicLevel unless named, and the virtual player); without <paramref name="autoPlay"/>
	/// the host's hand on the virtual player's Play button is taken away before it presses.</summary>
	static GameScene Open(bool autoPlay, string level = null)
	{
		foreach (var root in Engine.RootObjects(null)) UnityEngine.Object.DestroyImmediate(root);
		Engine.Reset();
		Application.platform = RuntimePlatform.Android;
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "old-engine-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Application.persistentDataPath);
		UnityEngine.Random.seed = 1;
		GameHost.Runner.Boot(level == null ? new[] { "oldengine" } : new[] { "oldengine", level });
		Engine.Step();
		var holder = GameObject.Find("SceneHolder");
		if (!autoPlay) UnityEngine.Object.DestroyImmediate(holder.GetComponent<GameHost.StartVirtualPlayer>());
		return holder.GetComponent<GameScene>();
	}

	static int TypeAt(GameScene scene, int x, int y)
	{
		var cube = GameScene.GetCubeFromGameTile(scene.GameBoard[x, y], GameScene.TILE_LAYER_CUBE);
		return cube ? cube.Type : -1;
	}

	static void Settle(GameScene scene)
	{
		for (int i = 0, idle = 0; i < 2000 && idle < 10; i++)
		{
			Engine.Step();
			idle = scene.GetCurrentGameState() == (int)Match3Flow.GameState.WaitForUserInput ? idle + 1 : 0;
		}
	}

	static int Moves(GameScene scene)
	{
		int n = 0;
		scene.FindAllPossibleMoves(m => n++);
		return n;
	}

	static Dictionary<string, int> Stats(GameScene scene)
	{
		var list = new List<VirtualPlayer.CollectedStat>();
		scene.FillGatheredStatistics(list);
		return list.GroupBy(s => s.Name).ToDictionary(g => g.Key, g => (int)g.First().Value);
	}

	[Fact]
	public void StandaloneEngineSwapsMatchesRefillsHintsAndEndsTheLevel()
	{
		var scene = Open(false);
		GameStats cleared = null, outOfMoves = null;
		scene.SetupLevelEndDelegates(s => cleared = s, s => outOfMoves = s);
		Settle(scene);
		// The JSON level: 10 moves, collect 6 of cube 0; row 0 of its cube grid is "Cube0,Cube0,Cube1,Cube2,Cube3,Cube0".
		Assert.Equal(10, scene.levelData.movesAvailable);
		Assert.Equal(new[] { 0, 0, 1, 2, 3, 0 }, Enumerable.Range(0, 6).Select(x => TypeAt(scene, x, 0)));
		Assert.Equal(2, TypeAt(scene, 0, 1));

		// Idle for the hint delay: the tiles of a possible move are hinted (logged, as no hint effect is set).
		var hints = new List<string>();
		Application.LogCallback log = (text, trace, type) => { if (text.StartsWith("HINT: ")) hints.Add(text.Substring(6)); };
		Application.logMessageReceived += log;
		Engine.Run((int)((GameScene.MOVE_HINT_DELAY - 0.5f) / Time.frameStep));
		Assert.Empty(hints);
		Engine.Run((int)(1f / Time.frameStep));
		Application.logMessageReceived -= log;
		Assert.True(hints.Count >= 2, string.Join(" ", hints));

		// Swapping (2,0) with (2,1) makes row 0 read 0,0,0: the three clear (collected in one combination and one move) and new cubes
		// fill the row.
		Assert.Equal(0, TypeAt(scene, 2, 1));
		Assert.True(scene.EmulatePlayerMove(scene.GameBoard[2, 0], scene.GameBoard[2, 1]));
		Assert.Equal(0, TypeAt(scene, 2, 0));
		Settle(scene);
		var stats = Stats(scene);
		Assert.Equal(1, stats["Move Count"]);
		Assert.Equal(1, stats["Combination Count"]);
		Assert.Equal(3, stats["Cube0"]);
		Assert.Equal(1, TypeAt(scene, 2, 1));
		Assert.All(Enumerable.Range(0, 42), i => Assert.True(GameScene.GetCubeFromGameTile(scene.GameBoard[i % 6, i / 6], GameScene.TILE_LAYER_CUBE)));

		// Moves until the level ends: won (6 of cube 0) or out of moves, reported to the level-end delegates.
		for (int m = 0; m < 12 && cleared == null && outOfMoves == null; m++)
		{
			IGameBoard.Move move = null;
			scene.FindAllPossibleMoves(found => { if (move == null) move = found; });
			Assert.NotNull(move);
			Assert.True(scene.EmulatePlayerMove(move.From, move.To));
			Settle(scene);
		}
		var end = cleared ?? outOfMoves;
		Assert.NotNull(end);
		Assert.True(end.MoveUsed > 1 && end.MoveUsed <= 10);
		Assert.True(cleared == null || end.GetStat(0) >= 6);
	}

	[Fact]
	public void VirtualPlayerPlaysItsAttemptsAndExportsStatistics()
	{
		Open(true);
		var director = GameObject.Find("SceneHolder").GetComponent<VirtualPlayer.VPlayerDirector>();
		Engine.Run(3);
		Assert.True(director.IsPlaying);
		for (int i = 0; i < 60000 && director.IsPlaying; i++) Engine.Step();
		Assert.False(director.IsPlaying);
		var file = Directory.GetFiles(Application.persistentDataPath, "*BasicLevel.json").Single();
		var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
		Assert.Equal(3, (int)json.SelectToken("$..Attempts"));
		Assert.Equal("BasicLevel", (string)json.SelectToken("$..LevelName"));
		// One record per attempt, each played to its end (a win or all 10 moves), and the overall statistics.
		var games = (Newtonsoft.Json.Linq.JObject)json.SelectToken("$..Games");
		Assert.Equal(new[] { "Game_0", "Game_1", "Game_2", "OveralStats" }, games.Properties().Select(p => p.Name).OrderBy(n => n));
		Assert.All(new[] { 0, 1, 2 }, i =>
		{
			var game = games["Game_" + i];
			int moves = (int)(float)game["Move Count"];
			Assert.True(moves > 0 && moves <= 10 && ((bool)game["Win"] || moves == 10), game.ToString());
		});
	}

	[Fact]
	public void StuckBoardShufflesOnPress()
	{
		// NoMoveLevel, on its 4x4 board: the one move swaps (3,0) with (3,1) to clear 0,0,0 in row 0; its fixed drops refill
		// a board with no move left.
		var scene = Open(false, "NoMoveLevel");
		Assert.Equal(new[] { 4, 4 }, new[] { scene.BoardWidth, scene.BoardHeight });
		Settle(scene);
		Assert.Equal(1, Moves(scene));
		Assert.True(scene.EmulatePlayerMove(scene.GameBoard[3, 0], scene.GameBoard[3, 1]));
		Settle(scene);
		Func<string> cubes = () => string.Concat(Enumerable.Range(0, 16).Select(i => TypeAt(scene, i % 4, i / 4)).OrderBy(t => t));
		var before = cubes();
		Assert.Equal("0000111112222233", before);
		Assert.Equal(0, Moves(scene));
		Assert.Equal(0, Stats(scene)["Shuffle Count"]);
		Assert.Contains(GUI.Drawn, d => d.EndsWith("\"NO MORE MOVES!\\nClick to shuffle.\""));

		// A stuck board waits for a press, then shuffles the same cubes into a board with a move.
		Input.Enqueue(new Input.Frame { pointerDown = true });
		Input.Enqueue(new Input.Frame());
		Engine.Run(200);
		Settle(scene);
		Assert.Equal(1, Stats(scene)["Shuffle Count"]);
		Assert.True(Moves(scene) > 0);
		Assert.Equal(before, cubes());
	}

	[Fact]
	public void AFixedDropOfTheRandomMarkerDropsARandomCube()
	{
		// NoMoveLevel with "r" (a random cube) as column 1's fixed drop: the one move's refill drops a cube there.
		var scene = Open(false, "NoMoveLevel");
		scene.levelData.fixedCubeDrops = new[] { "", "r", "Cube0", "Cube1" };
		scene.Restart();
		Settle(scene);
		var errors = new List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
		Application.logMessageReceived += log;
		try
		{
			Assert.True(scene.EmulatePlayerMove(scene.GameBoard[3, 0], scene.GameBoard[3, 1]));
			Settle(scene);
		}
		finally { Application.logMessageReceived -= log; }
		Assert.Empty(errors);
		Assert.All(Enumerable.Range(0, 16), i => Assert.True(GameScene.GetCubeFromGameTile(scene.GameBoard[i % 4, i / 4], GameScene.TILE_LAYER_CUBE)));
	}
}

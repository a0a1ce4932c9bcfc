// The live board engine: GameSceneManager and BoardManager as the GameScreen scene holds them, on the shipped levels.
using System;
using System.IO;
using System.Linq;
using GameScenes;
using GameScenes.Utils.Board;
using UnityEngine;
using Xunit;

/// <summary>Opens a shipped level on the GameScreen scene as the game does, and plays it with the pointer.</summary>
static class Live
{
	public static BoardManager Board { get { return GameSceneManager.boardManager; } }
	public static GameSceneManager Game { get { return GameSceneManager.inst; } }

	/// <summary>The game from its first scene to the map of world 1, then level <paramref name="id"/> on the GameScreen
	/// scene through the map's level jump (its digits, then Enter); the intro flyer is tapped away and the board waits
	/// for input. Refills are drawn from a seeded random sequence. <paramref name="onMap"/> runs on the map first.</summary>
	public static void Open(int id, Action onMap = null)
	{
		Map();
		onMap?.Invoke();
		UnityEngine.Random.seed = 1;
		foreach (var key in id.ToString().Select(d => "Alpha" + d).Append("Return")) GameHost.Runner.Execute("key " + key, Console.Out);
		for (int i = 0; i < 600 && !(Game != null && Game.isDone && SceneManager.inst.state == SceneManager.ScenceState.Normal); i++) Engine.Step();
		Assert.Equal("GameScreen", SceneManager.inst.currentSceneName);
		Engine.Run(300);
		GameHost.Runner.Tap(360, 600);
		Settle();
		Assert.True(GameSceneManager.IsRunning);
		Assert.Equal(id, Game.CurrentLevelData.id);
	}

	/// <summary>The game from its first scene to the map of world 1.</summary>
	public static void Map()
	{
		// The last test's scenes go as on quitting, so that their pools leave the pool manager.
		foreach (var root in Engine.RootObjects(null)) UnityEngine.Object.DestroyImmediate(root);
		Engine.Reset();
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "live-board-" + Guid.NewGuid().ToString("N"));
		// The game reads the data folder once per process: this start's folder, so no test's progress carries over.
		FileManager.Init();
		// The welcome message (once a process) is not over the board's taps.
		typeof(LevelSelect).GetField("hasShownWelcomeMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
		GameHost.Runner.Boot(new string[0]);
		GameHost.Runner.Run(180);
		GameHost.Runner.Tap(360, 400);
		GameHost.Runner.Run(240);
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
	}

	/// <summary>Steps until the board has waited for input for 20 frames (at most 900 frames).</summary>
	public static void Settle()
	{
		for (int i = 0, ready = 0; i < 900 && ready < 20; i++)
		{
			Engine.Step();
			ready = Board.GetCurrentGameState() == Match3Flow.GameState.WaitForUserInput && Board.IsBoardReady() ? ready + 1 : 0;
		}
	}

	public static GameScenes.Data.Board.GenericBoardTileData Tile(int x, int y) { return Board.GetCurrentBoardData().TileList[y][x]; }

	public static CubeType? Cube(int x, int y, TileLayer layer = TileLayer.Mid)
	{
		var c = Tile(x, y).GetCubeData(layer);
		return c == null ? (CubeType?)null : c.Type;
	}

	public static Vector2 Screen(int x, int y)
	{
		var p = GameObject.Find("Camera").GetComponent<Camera>().WorldToScreenPoint(Tile(x, y).TileSceneObject.position);
		return new Vector2(p.x, p.y);
	}

	/// <summary>Presses the cube on the first tile, drags it through the others in order and lets go; then settles.</summary>
	public static void Drag(params (int x, int y)[] path)
	{
		var from = Screen(path[0].x, path[0].y);
		Input.Enqueue(new Input.Frame { pointerDown = true, position = from });
		foreach (var step in path.Skip(1))
		{
			var to = Screen(step.x, step.y);
			for (int k = 1; k <= 8; k++) Input.Enqueue(new Input.Frame { pointerDown = true, position = from + (to - from) * (k / 8f) });
			from = to;
		}
		Input.Enqueue(new Input.Frame { pointerDown = false, position = from });
		Engine.Run(path.Length * 8 + 2);
		Settle();
	}

	/// <summary>The longest line of one colour through (x, y) on a board of colour numbers (-1: no colour cube).</summary>
	static int LineAt(int[,] g, int x, int y, int dx, int dy)
	{
		int c = g[x, y], n = 1;
		if (c < 0) return 0;
		for (int i = 1; x + dx * i < 6 && y + dy * i < 7 && g[x + dx * i, y + dy * i] == c; i++) n++;
		for (int i = 1; x - dx * i >= 0 && y - dy * i >= 0 && g[x - dx * i, y - dy * i] == c; i++) n++;
		return n;
	}

	/// <summary>A drag path over colour cubes (at most <paramref name="tiles"/> tiles) after which some cube stands in
	/// lines as <paramref name="want"/> asks (its place, colour, horizontal and vertical run lengths); the path crosses
	/// no wall. Null when there is none.</summary>
	public static (int x, int y)[] FindPath(Func<int, int, CubeType, int, int, bool> want, int tiles = 4)
	{
		var g = new int[6, 7];
		for (int x = 0; x < 6; x++) for (int y = 0; y < 7; y++)
			{
				var c = Tile(x, y) == null ? null : Cube(x, y);
				g[x, y] = c != null && (int)c.Value <= 6 && Tile(x, y).GetCubeData(TileLayer.Top) == null ? (int)c.Value : -1;
			}
		var path = new System.Collections.Generic.List<(int x, int y)>();
		Func<bool> search = null;
		search = () =>
		{
			if (path.Count > 1)
				for (int x = 0; x < 6; x++) for (int y = 0; y < 7; y++)
						if (g[x, y] >= 0 && want(x, y, (CubeType)g[x, y], LineAt(g, x, y, 1, 0), LineAt(g, x, y, 0, 1))) return true;
			if (path.Count == tiles) return false;
			var (px, py) = path[path.Count - 1];
			foreach (var (dx, dy) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
			{
				int nx = px + dx, ny = py + dy;
				if (nx < 0 || ny < 0 || nx >= 6 || ny >= 7 || g[nx, ny] < 0 || path.Contains((nx, ny))) continue;
				var here = new Vector2(px, py);
				if (WallManager.GetWallAtDirection(here, WallManager.GetDirecionFromPosition(here, new Vector2(nx, ny))) != null) continue;
				(g[px, py], g[nx, ny]) = (g[nx, ny], g[px, py]);
				path.Add((nx, ny));
				if (search()) return true;
				path.RemoveAt(path.Count - 1);
				(g[px, py], g[nx, ny]) = (g[nx, ny], g[px, py]);
			}
			return false;
		};
		for (int x = 0; x < 6; x++) for (int y = 0; y < 7; y++)
			{
				if (g[x, y] < 0) continue;
				path.Clear(); path.Add((x, y));
				if (search()) return path.ToArray();
			}
		return null;
	}
}

public class LiveBoardTests : IDisposable
{
	/// <summary>Statics that a fresh start of the game has empty, as the next test's start expects: the selected level,
	/// the asset bundle manager and the last start's guest data, which the SDK keeps to merge into a later login.</summary>
	static void FreshStart()
	{
		LevelDataManager.ClearSelectedLevleData();
		typeof(NorneRel.AssetBundle.AssetBundleManager).GetField("inst", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		typeof(PPLSDK).GetField("previousOBRAVOLocalStroage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}
	readonly RuntimePlatform platform = Application.platform;
	readonly string dataPath = Application.persistentDataPath;
	public LiveBoardTests() { FreshStart(); }
	public void Dispose()
	{
		FreshStart();
		Application.platform = platform;
		Application.persistentDataPath = dataPath;
		FileManager.Init();
	}

	[Fact]
	public void DragPathMakesLineOfThreeWhichClearsRefillsScoresAndSpendsMove()
	{
		Live.Open(1);
		var bm = Live.Board;
		Assert.Equal(CubeType.Amethyst, Live.Cube(0, 0));
		Assert.Equal(CubeType.Heart, Live.Cube(0, 1));
		Assert.Equal(20f, bm.GameConstraint);
		// The amethyst at (2,1) goes left through (1,1) to (0,1): column 0 holds three amethysts at rows 0-2.
		Live.Drag((2, 1), (1, 1), (0, 1));
		Assert.Equal(1, bm.MoveUsed);
		Assert.Equal(19f, bm.GameConstraint);
		Assert.Equal(CubeType.Heart, Live.Cube(1, 1));
		Assert.Equal(CubeType.Ruby, Live.Cube(2, 1));
		// Cleared and refilled from the top: rows 3-6 of column 0 stay as they were, rows 0-2 hold new cubes.
		Assert.Equal(new CubeType?[] { CubeType.Heart, CubeType.Amethyst, CubeType.Heart, CubeType.Amethyst }, Enumerable.Range(3, 4).Select(y => Live.Cube(0, y)));
		Assert.All(Enumerable.Range(0, 3), y => Assert.NotNull(Live.Cube(0, y)));
		Assert.Equal(30, bm.Score);
		Assert.Equal(0, bm.GameTarget[0]);
	}

	[Fact]
	public void AutoPathPastTheTileLimitStopsWithTheHeldCubeOnItsLastTile()
	{
		// Level 1's paths hold 4 tiles: the cube pressed at (0,3) and jumped to (5,3) is carried along row 3 to (3,3),
		// where its stand-in (the ghost, in no tile before) stays while the touch is held; (4,3) and (5,3) keep theirs.
		Live.Open(1);
		Func<int, object> at = x => Live.Tile(x, 3).GetCubeData(TileLayer.Mid);
		var before = Enumerable.Range(0, 6).Select(at).ToList();
		Vector2 from = Live.Screen(0, 3), to = Live.Screen(5, 3);
		for (int k = 0; k < 4; k++) Input.Enqueue(new Input.Frame { pointerDown = true, position = from + (Live.Screen(1, 3) - from) * (k / 8f) });
		for (int k = 0; k < 40; k++) Input.Enqueue(new Input.Frame { pointerDown = true, position = to });
		Engine.Run(30);
		for (int k = 0; k < 4; k++)
		{
			Engine.Step();
			Assert.Equal(new[] { 1, 2, 3, -1, 4, 5 }, Enumerable.Range(0, 6).Select(x => before.IndexOf(at(x))));
		}
	}

	/// <summary>Plays lines of the wanted colour (else any line) until the game stops running or moves run out.</summary>
	static void PlayLines(CubeType colour, int moves)
	{
		for (int m = 0; m < moves && GameSceneManager.IsRunning; m++)
		{
			var path = Live.FindPath((x, y, c, h, v) => c == colour && (h >= 3 || v >= 3)) ?? Live.FindPath((x, y, c, h, v) => h >= 3 || v >= 3);
			Assert.NotNull(path);
			Live.Drag(path);
		}
	}

	[Fact]
	public void CollectingTheTargetWinsWithEndGameBonusScoreAndStars()
	{
		Live.Open(1);
		var bm = Live.Board;
		int moves = 0;
		while (bm.GameTarget[0] < 10 && moves < 20)
		{
			PlayLines(CubeType.Ruby, 1);
			moves++;
			if (bm.GameTarget[0] < 10) Assert.Equal(20 - moves, (int)bm.GameConstraint);
		}
		Assert.True(bm.GameTarget[0] >= 10, "rubies collected: " + bm.GameTarget[0]);
		Engine.Run(900);
		// The objective is reached: the moves left turn into bonus bombs (the constraint ends at 0 with moves unused,
		// and their blasts lift the score past the third star), then the win goes to the game manager, which keeps
		// the high score and its stars (targets 1000/2000/3000) and unlocks the next level.
		Assert.Equal(GameSceneState.Win, Live.Game.GameSceneCurrentState);
		Assert.Equal(0f, bm.GameConstraint);
		Assert.True(bm.MoveUsed < 20);
		Assert.True(bm.Score >= 3000, "score " + bm.Score);
		var progress = UserProgressHandler.GetInstance().Controller;
		Assert.Equal(bm.Score, progress.GetLevelHighScore(1));
		Assert.Equal(3, progress.GetLevelStar(1));
		Assert.Equal(2, progress.GetLastUnlockedNodeId(true));
	}

	static GameScenes.Data.GameObject.Cubes.GenericCube TimeBomb()
	{
		for (int x = 0; x < 6; x++) for (int y = 0; y < 7; y++)
			{
				var c = Live.Tile(x, y).GetCubeData(TileLayer.Mid);
				if (c != null && CubeManager.IsTimeBomb(c.Type)) return c;
			}
		return null;
	}

	[Fact]
	public void TimeBombCountsDownEachMoveAndLosesTheLevelAtZero()
	{
		Live.Open(2);
		Assert.Equal(5, TimeBomb().BombValue);
		for (int m = 1; m <= 4; m++)
		{
			// Lines of any colour but the bomb's own (ruby), so the bomb stays on the board.
			Live.Drag(Live.FindPath((x, y, c, h, v) => c != CubeType.Ruby && (h >= 3 || v >= 3)));
			Assert.Equal(5 - m, TimeBomb().BombValue);
			Assert.Equal(GameSceneState.Play, Live.Game.GameSceneCurrentState);
		}
		Live.Drag(Live.FindPath((x, y, c, h, v) => c != CubeType.Ruby && (h >= 3 || v >= 3)));
		Engine.Run(300);
		Assert.Equal(GameSceneState.Lose, Live.Game.GameSceneCurrentState);
		Assert.True(Live.Board.GameConstraint > 0);
		Assert.NotNull(GameObject.Find("FailConfirmPopup(Clone)"));
	}

	[Fact]
	public void TimeAttackRunsTheClockDownAndLosesBelowTheTargetScore()
	{
		Live.Open(2);
		var bm = Live.Board;
		float start = bm.GameConstraint;
		Assert.True(start > 55f && start <= 60f, "time left " + start);
		Engine.Run(600);
		Assert.True(bm.GameConstraint < start - 5f, "time left " + bm.GameConstraint);
		Assert.Equal(GameSceneState.Play, Live.Game.GameSceneCurrentState);
		// A move released just after the clock stopped spends one more, -0.03 becomes -1.03: the level ends.
		bm.GameConstraint = -1.03f;
		Engine.Run(60);
		Assert.Equal(GameSceneState.Lose, Live.Game.GameSceneCurrentState);
		Assert.NotNull(GameObject.Find("FailConfirmPopup(Clone)"));
	}

	[Fact]
	public void WallsStopTheDragCagesHoldAndBreakAndThePortalFeedsItsColumn()
	{
		Live.Open(3);
		var bm = Live.Board;
		Func<int, int, object> at = (x, y) => Live.Tile(x, y).GetCubeData(TileLayer.Mid);
		Assert.Equal(CubeType.StandardCage, Live.Cube(0, 5, TileLayer.Top));
		Assert.Equal(CubeType.StandardBlocker2, Live.Cube(5, 5));
		Assert.IsType<GameScenes.Data.Board.EmptyBoardTile>(Live.Tile(0, 0));

		// A wall right of (4,1): the cube dragged up from (4,2) and on to the right stops at (4,1).
		object a = at(4, 2), b = at(4, 1), c = at(5, 1);
		Live.Drag((4, 2), (4, 1), (5, 1));
		Assert.Same(a, at(4, 1));
		Assert.Same(b, at(4, 2));
		Assert.Same(c, at(5, 1));
		Assert.Equal(24f, bm.GameConstraint);

		// The caged cube does not move and no move is spent.
		object caged = at(0, 5), beside = at(1, 5);
		Live.Drag((0, 5), (1, 5));
		Assert.Same(caged, at(0, 5));
		Assert.Same(beside, at(1, 5));
		Assert.Equal(24f, bm.GameConstraint);

		// A line through the caged cube breaks the cage: the level's first target.
		Assert.Equal(CubeType.Topaz, Live.Cube(1, 3));
		Live.Drag((1, 3), (1, 4), (0, 4));
		Assert.Null(Live.Cube(0, 5, TileLayer.Top));
		Assert.Equal(new[] { 1, 0 }, bm.GameTarget);
		Assert.Equal(23f, bm.GameConstraint);

		// Column 4 starts at the portal's exit (4,0) and gets no new cubes from above: cubes cleared from it are
		// replaced through the portal from the bottom of column 1 (1,6), whose cubes move down.
		var path = Live.FindPath((x, y, colour, h, v) => x == 4 && v >= 3);
		Assert.DoesNotContain(path, p => p.x == 1);
		var column1 = Enumerable.Range(0, 7).Select(y => at(1, y)).ToArray();
		var column4 = Enumerable.Range(0, 7).Select(y => at(4, y)).ToArray();
		Live.Drag(path);
		int cleared = column4.Count(o => !Enumerable.Range(0, 7).Any(y => at(4, y) == o));
		Assert.True(cleared >= 3, "cleared in column 4: " + cleared);
		Assert.All(Enumerable.Range(0, 7), y => Assert.NotNull(at(4, y)));
		Assert.DoesNotContain(column1[6], Enumerable.Range(0, 7).Select(y => at(1, y)));
		Assert.Contains(at(1, 6), column1.Take(6));
	}

	[Fact]
	public void TheLevelsWallsStandWithoutTheirDestroyAnimation()
	{
		Live.Open(3);
		Assert.NotEmpty(CubeManager.inst.wallList);
		Assert.All(CubeManager.inst.wallList, w => Assert.False(w.animator.GetBool("DestroyWall")));
	}

	[Fact]
	public void ASecondLayerWallBreaksToAOneLayerWallListedOnce()
	{
		// A two-layer wall left of (1,1), destroyed as a blast destroys it: a one-layer wall takes its place, listed
		// once, and goes when destroyed again.
		Live.Open(3);
		var walls = CubeManager.inst.wallList;
		WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, new Vector2(1, 1), WallManager.WallSide.Left, (int)CubeType.WallVertical2);
		var two = walls.Last();
		WallManager.AddWallDataToDestroyList(two, new Vector2(1, 1));
		WallManager.DestroyAllWallInDestroyList(CubeManager.inst.DeSpawnWall);
		var one = Assert.Single(walls, w => w.PositionInGrid == two.PositionInGrid);
		Assert.Equal(CubeType.WallVertical1, one.Type);
		WallManager.AddWallDataToDestroyList(one, new Vector2(1, 1));
		WallManager.DestroyAllWallInDestroyList(CubeManager.inst.DeSpawnWall);
		Assert.DoesNotContain(one, walls);
	}

	[Fact]
	public void PortalBoardKeepsTakingMovesWithPooledCubesBackIdle()
	{
		Live.Open(3);
		var bm = Live.Board;
		Func<GameScenes.Data.GameObject.Cubes.GenericCube[]> cubes = () => Enumerable.Range(0, 42).Select(i => Live.Tile(i % 6, i / 6))
			.Where(t => t != null && !(t is GameScenes.Data.Board.EmptyBoardTile)).Select(t => t.GetCubeData(TileLayer.Mid)).Where(c => c != null).ToArray();
		// Cubes cleared go back to the pool and come out again for the refill: each comes back idle, so the ones that
		// reach the portal warp and every drag is taken, until the level ends.
		for (int m = 1; m <= 30 && GameSceneManager.IsRunning; m++)
		{
			var before = cubes();
			Live.Drag(Live.FindPath((x, y, c, h, v) => h >= 3 || v >= 3));
			if (!GameSceneManager.IsRunning) break;
			Assert.Equal(m, bm.MoveUsed);
			Assert.Equal(Match3Flow.GameState.WaitForUserInput, bm.GetCurrentGameState());
			Assert.All(cubes().Except(before).Where(c => c.IsNormalCube()), c => Assert.True(c.IsInIdleState()));
		}
		Assert.True(bm.MoveUsed >= 20, "moves taken " + bm.MoveUsed);
	}

	[Fact]
	public void DebugCanvasWinsWithThreeStarsAndTheGoldRewardLandsBeforeNextIsTaken()
	{
		Live.Open(1);
		int gold = PPLSDK.GoldStore.GetGoldLeft();
		// The development build's debug canvas: its toggle opens the panel, whose game-screen group wins with three stars.
		GameHost.Runner.Tap(640, 1265);
		GameHost.Runner.Tap(360, 870);
		// Next is tapped again and again from the start: it is taken only once the three-star gold has landed.
		for (int i = 0; i < 100 && SceneManager.inst.currentSceneName == "GameScreen"; i++) GameHost.Runner.Tap(360, 360);
		Engine.Run(200);
		Assert.Equal("LevelSelect1", SceneManager.inst.currentSceneName);
		Assert.Equal(gold + 1, PPLSDK.GoldStore.GetGoldLeft());
	}

	[Fact]
	public void LineOfFourMakesTileBombWhoseBlastClearsItsLine()
	{
		Live.Open(3);
		var bm = Live.Board;
		Live.Drag(Live.FindPath((x, y, c, h, v) => h >= 4 || v >= 4));
		var bombs = (from x in Enumerable.Range(0, 6) from y in Enumerable.Range(0, 7)
					 let t = Live.Cube(x, y, TileLayer.TileBomb) where t != null select (x, y, type: t.Value)).ToList();
		var bomb = Assert.Single(bombs);
		Assert.Contains(bomb.type, new[] { CubeType.HorizontalTilebomb, CubeType.VerticalTilebomb });
		bool across = bomb.type == CubeType.HorizontalTilebomb;

		// A line through the bomb's tile sets it off: every plain cube along its row (horizontal) or column (vertical)
		// is blasted and replaced, well beyond the three of the line.
		var line = Enumerable.Range(0, across ? 6 : 7).Select(i => across ? (x: i, y: bomb.y) : (x: bomb.x, y: i))
			.Where(p => Live.Tile(p.x, p.y) is GameScenes.Data.Board.NormalBoardTile && Live.Cube(p.x, p.y) <= CubeType.Topaz && Live.Cube(p.x, p.y, TileLayer.Top) == null).ToList();
		var before = line.Select(p => Live.Tile(p.x, p.y).GetCubeData(TileLayer.Mid)).ToList();
		int score = bm.Score;
		Live.Drag(Live.FindPath((x, y, c, h, v) => x == bomb.x && y == bomb.y && (h >= 3 || v >= 3)));
		Assert.True(line.Count >= 4);
		Assert.All(line, p => Assert.DoesNotContain(Live.Tile(p.x, p.y).GetCubeData(TileLayer.Mid), before));
		Assert.NotEqual(bomb.type, Live.Cube(bomb.x, bomb.y, TileLayer.TileBomb));
		Assert.True(bm.Score - score > 30 * line.Count / 3, "blast score " + (bm.Score - score));
	}

	[Fact]
	public void LoneLineOfFourMakesItsBombBesideAnotherLineOfItsColour()
	{
		Live.Open(3);
		// A row of four and, apart from it, a column of three of the same colour in one resolve.
		var row = new CombineCubeData { CombineAxis = CombineCubeData.Axis.Horizontal };
		row.AddTileListData(Enumerable.Range(0, 4).Select(x => Live.Tile(x, 0)).ToList());
		var column = new CombineCubeData { CombineAxis = CombineCubeData.Axis.Vertical };
		column.AddTileListData(Enumerable.Range(3, 3).Select(y => Live.Tile(5, y)).ToList());
		var patterns = TilebombPatternUtil.CreateCombinePatternFromCombineList(new System.Collections.Generic.List<CombineCubeData> { row, column });
		Assert.Contains(patterns, p => p.IsCombineIsAlreadyInside(row));
	}

	[Fact]
	public void LinesOnJellyTilesClearTheJelly()
	{
		Live.Open(5);
		var bm = Live.Board;
		Func<int> jellies = () => Enumerable.Range(0, 42).Count(i => Live.Cube(i % 6, i / 6, TileLayer.Bottom) == CubeType.TargetTile1);
		Assert.Equal(12, jellies());
		Assert.Equal(12, bm.JellyCount);
		for (int m = 1; m <= 3; m++)
		{
			Live.Drag(Live.FindPath((x, y, c, h, v) => y >= 5 && Live.Cube(x, y, TileLayer.Bottom) != null && (h >= 3 || v >= 3)));
			Assert.Equal(jellies(), bm.JellyCount);
		}
		Assert.True(bm.JellyCount <= 12 - 3, "jelly left " + bm.JellyCount);
		Assert.Equal(GameSceneState.Play, Live.Game.GameSceneCurrentState);
	}

	[Fact]
	public void GhostHoldsItsCubeOutOfPathsAndLinesAndFliesToATargetAfterAMove()
	{
		Live.Open(6);
		var bm = Live.Board;
		Func<(int x, int y)[]> possessed = () => (from x in Enumerable.Range(0, 6) from y in Enumerable.Range(0, 7)
			where Live.Tile(x, y).GetCubeData(TileLayer.Mid).Status == GameScenes.Data.GameObject.Cubes.GenericCube.CubeStatus.Possessed select (x, y)).ToArray();
		// The ghost blocker leaves the top layer at setup and possesses the amethyst below it.
		Assert.Null(Live.Cube(0, 0, TileLayer.Top));
		Assert.Equal(new[] { (0, 0) }, possessed());
		var ghostCube = Live.Tile(0, 0).GetCubeData(TileLayer.Mid);
		// A possessed cube cannot start a path: dragging it moves nothing and spends no move.
		Live.Drag((0, 0), (1, 0));
		Assert.Equal(0, bm.MoveUsed);
		Assert.Same(ghostCube, Live.Tile(0, 0).GetCubeData(TileLayer.Mid));
		Assert.Equal(CubeType.Sapphire, Live.Cube(1, 0));
		// Level 1's line: the amethyst goes to (0,1), between the possessed one and the one at (0,2). The possessed cube
		// is left out, so the move makes no line; after the move the ghost flies to a ruby (the level's target) and
		// the cube it leaves now completes the line of three, which clears: one line's score.
		Live.Drag((2, 1), (1, 1), (0, 1));
		Assert.Equal(1, bm.MoveUsed);
		var now = Assert.Single(possessed());
		Assert.Equal(CubeType.Ruby, Live.Cube(now.x, now.y));
		Assert.Equal(GameScenes.Data.GameObject.Cubes.GenericCube.CubeStatus.Normal, ghostCube.Status);
		Assert.NotSame(ghostCube, Live.Tile(0, 0).GetCubeData(TileLayer.Mid));
		Assert.Equal(30, bm.Score);
	}
}

/// <summary>Boosters on the live board, bought with gold from the game's server stand-in at the game's own prices.</summary>
public class BoosterTests : IDisposable
{
	readonly LiveBoardTests fresh = new LiveBoardTests();
	public void Dispose() { fresh.Dispose(); }

	static GameServer.User Me { get { return GameHost.Server.running.Users.FirstOrDefault(u => u.Id.ToString() == PPLSDK.AccountId); } }

	/// <summary>The player's gold on the server and on the device before the test's own.</summary>
	static int serverGold, deviceGold;

	/// <summary>Levels 1-9 won (or as many as asked), as the game saves each win (the in-game boosters come after
	/// levels 2-8, the start-game ones after 10-14), and 100 gold given as a reward is, on the device and the server.</summary>
	static void Progress() { Progress(9); }
	static void Progress(int won)
	{
		for (int id = 1; id <= won; id++) UserProgressHandler.GetInstance().Controller.SetLevelUnlocked(id + 1, true);
		for (int i = 0; i < 600 && Me == null; i++) Engine.Step();
		serverGold = Me.Gold;
		deviceGold = PPLSDK.GoldStore.GetGoldLeft();
		PPLSDK.GoldStore.GiveGold(100);
		PPLSDK.GoldStore.GoldSyncController.reportAddGold(100, "test reward");
		for (int i = 0; i < 600 && Me.Gold < serverGold + 100; i++) Engine.Step();
		Assert.Equal(serverGold + 100, Me.Gold);
		Assert.Equal(deviceGold + 100, PPLSDK.GoldStore.GetGoldLeft());
	}

	/// <summary>Taps the in-game booster button that holds the type, then the board tile it aims at.</summary>
	static void Use(BoosterTypeDef type, int x, int y)
	{
		var button = GameObject.Find("GUIManager").GetComponentsInChildren<ButtonBooster>().First(b => b.BoosterType == type);
		var at = GameObject.Find("Camera").GetComponent<Camera>().WorldToScreenPoint(button.transform.position);
		GameHost.Runner.Tap(at.x, at.y);
		Assert.Equal(type, BoosterManager.inst.CurrentActiveIngameBooster.BoosterType);
		Live.Settle();
		var p = Live.Screen(x, y);
		GameHost.Runner.Tap(p.x, p.y);
	}

	/// <summary>The cost the game's booster data gives, charged on the device and on the server.</summary>
	static void Charged(BoosterTypeDef type)
	{
		int cost = BoosterManager.inst.GetCostFromBoosterType(type);
		Assert.True(cost > 0);
		Assert.Equal(deviceGold + 100 - cost, PPLSDK.GoldStore.GetGoldLeft());
		for (int i = 0; i < 600 && Me.Gold != serverGold + 100 - cost; i++) Engine.Step();
		Assert.Equal(serverGold + 100 - cost, Me.Gold);
	}

	static CubeType?[] Cubes() { return Enumerable.Range(0, 42).Select(i => Live.Cube(i % 6, i / 6)).ToArray(); }

	[Fact]
	public void ShuffleBoosterRearrangesTheSameCubes()
	{
		Live.Open(1, Progress);
		var before = Cubes();
		Use(BoosterTypeDef.ShuffleBoard, 2, 3);
		Live.Settle();
		var after = Cubes();
		Assert.NotEqual(before, after);
		Assert.Equal(before.OrderBy(c => c), after.OrderBy(c => c));
		Charged(BoosterTypeDef.ShuffleBoard);
		Assert.Equal(20f, Live.Board.GameConstraint);
	}

	static object At(int x, int y) { return Live.Tile(x, y).GetCubeData(TileLayer.Mid); }

	[Fact]
	public void DestroyObjectBoosterRemovesTheCubeItAimsAt()
	{
		Live.Open(1, Progress);
		object aimed = At(2, 3), beside = At(5, 6);
		Use(BoosterTypeDef.DestroyObject, 2, 3);
		Live.Settle();
		Assert.NotSame(aimed, At(2, 3));
		Assert.NotNull(At(2, 3));
		Assert.Same(beside, At(5, 6));
		Charged(BoosterTypeDef.DestroyObject);
		Assert.Equal(20f, Live.Board.GameConstraint);
	}

	[Fact]
	public void DestroyObjectBoosterOnAJellyTileClearsTheJelly()
	{
		Live.Open(5, Progress);
		Assert.Equal(CubeType.TargetTile1, Live.Cube(0, 5, TileLayer.Bottom));
		Use(BoosterTypeDef.DestroyObject, 0, 5);
		Live.Settle();
		Assert.Null(Live.Cube(0, 5, TileLayer.Bottom));
		Assert.Equal(11, Live.Board.JellyCount);
		Charged(BoosterTypeDef.DestroyObject);
	}

	[Fact]
	public void RemoveColourBoosterClearsEveryCubeOfTheAimedColour()
	{
		Live.Open(1, Progress);
		var colour = Live.Cube(2, 3).Value;
		var ofColour = Enumerable.Range(0, 42).Where(i => Live.Cube(i % 6, i / 6) == colour).Select(i => At(i % 6, i / 6)).ToList();
		Assert.True(ofColour.Count >= 3);
		Use(BoosterTypeDef.RemoveColorCube, 2, 3);
		Live.Settle();
		var now = Enumerable.Range(0, 42).Select(i => At(i % 6, i / 6)).ToList();
		Assert.All(ofColour, c => Assert.DoesNotContain(c, now));
		Assert.All(now, Assert.NotNull);
		Charged(BoosterTypeDef.RemoveColorCube);
	}

	/// <summary>Presses the cube on the first tile of a path that makes a line, drags it to the second and holds it
	/// there for 4 seconds; whether the board still holds it then; then drags it on through the rest, lets go and
	/// settles.</summary>
	static bool SlowDrag()
	{
		var path = Live.FindPath((x, y, c, h, v) => h >= 3 || v >= 3).Select(t => Live.Screen(t.x, t.y)).ToArray();
		Action<Vector2, Vector2> move = (from, to) => { for (int k = 1; k <= 8; k++) Input.Enqueue(new Input.Frame { pointerDown = true, position = from + (to - from) * (k / 8f) }); };
		Input.Enqueue(new Input.Frame { pointerDown = true, position = path[0] });
		move(path[0], path[1]);
		for (int k = 0; k < 240; k++) Input.Enqueue(new Input.Frame { pointerDown = true, position = path[1] });
		Engine.Run(250);
		bool holding = Live.Board.IsHoldingCubeExist();
		for (int i = 2; i < path.Length; i++) move(path[i - 1], path[i]);
		Input.Enqueue(new Input.Frame { pointerDown = false, position = path[path.Length - 1] });
		Engine.Run(path.Length * 8 + 2);
		Live.Settle();
		return holding;
	}

	[Fact]
	public void NoTimeLimitBoosterLiftsTheDragTimeLimitUntilALineClears()
	{
		// Level 2 lets the player hold a dragged cube for 2 seconds.
		Live.Open(2, Progress);
		Use(BoosterTypeDef.NoTimeLimitation, 0, 3);
		Live.Settle();
		Charged(BoosterTypeDef.NoTimeLimitation);
		Assert.True(SlowDrag());
		Assert.False(SlowDrag());
	}

	[Fact]
	public void StartGameBoostersChosenOnTheBriefArePaidAndPlacedOnTheBoard()
	{
		Live.Map();
		// The first start's brief (level 1's) goes; with 14 levels won and gold, level 1's node opens it again.
		GameHost.Runner.Execute("key Escape", TextWriter.Null);
		GameHost.Runner.Run(30);
		Progress(14);
		GameHost.Runner.Tap(250, 200 - SceneManager.inst.currentScene.transform.position.y);
		GameHost.Runner.Run(60);
		Assert.Equal("BriefPopup", PopupInSceneManager.inst.GetLatestPopupName());
		var button = GameObject.FindObjectsOfType<ButtonBooster>().First(b => b.BoosterType == BoosterTypeDef.Random_Line_Tilebombs);
		var at = Camera.main.WorldToScreenPoint(button.transform.position);
		GameHost.Runner.Tap(at.x, at.y);
		Assert.Equal(BoosterState.Selected, BoosterManager.inst.GetBoosterStatus(BoosterTypeDef.Random_Line_Tilebombs).CurrentState);
		// Play, then the intro flyer.
		GameHost.Runner.Tap(360, 360);
		GameHost.Runner.Run(300);
		Assert.Equal("GameScreen", SceneManager.inst.currentSceneName);
		GameHost.Runner.Tap(360, 600);
		Live.Settle();
		var bombs = Enumerable.Range(0, 42).Select(i => Live.Cube(i % 6, i / 6, TileLayer.TileBomb)).Where(c => c != null).ToList();
		// The line booster is a horizontal and a vertical tile bomb.
		Assert.Equal(new CubeType?[] { CubeType.HorizontalTilebomb, CubeType.VerticalTilebomb }, bombs.OrderBy(c => c));
		Charged(BoosterTypeDef.Random_Line_Tilebombs);
	}

	/// <summary>Taps an object's centre on the screen.</summary>
	static void TapOn(Component c)
	{
		var at = Camera.main.WorldToScreenPoint(c.transform.position);
		GameHost.Runner.Tap(at.x, at.y);
		GameHost.Runner.Run(60);
	}

	[Fact]
	public void PermanentGoldIdolBoughtInTheShopLengthensTheDrag()
	{
		Live.Open(1, () =>
		{
			// The first start's brief goes; the map's shop sells the Heart Bucket (more heart slots, filled at once), then with 100 gold
			// more the idol, each through its own buy button and confirmed with OK, whose popup closes by itself once the
			// icon's purchase animation has ended.
			GameHost.Runner.Execute("key Escape", TextWriter.Null);
			GameHost.Runner.Run(30);
			Progress();
			TapOn(GameObject.Find("BtnShop").transform);
			Action<BoosterTypeDef> buy = type =>
			{
				TapOn(GameObject.FindObjectsOfType<PanelPermanantBooster>().First(p => p.BoosterType == type).PurchaseIcon);
				TapOn(GameObject.FindObjectsOfType<ShopConfirmPopup>().Single().ButtonOK);
				Assert.Equal("ShopPopup", PopupInSceneManager.inst.GetLatestPopupName());
				Charged(type);
			};
			buy(BoosterTypeDef.PlusMaxHeart);
			Assert.Equal(PPLSDKConfig.inst.ExtraHeartSlot, UserItemHandler.GetInstance().Controller.Hearts);
			Progress();
			buy(BoosterTypeDef.GoldIdol);
			Assert.Contains("goldTouch", UserProgressHandler.GetInstance().Controller.GetPermanentBoosters());
			for (int i = 0; i < 4 && !PopupInSceneManager.inst.IsNoPopupOpen(); i++) { GameHost.Runner.Execute("key Escape", TextWriter.Null); GameHost.Runner.Run(30); }
		});
		// The level's paths hold 4 tiles; with the idol the cube dragged along row 3 goes one tile further, to (4,3).
		var row = Enumerable.Range(0, 6).Select(x => Live.Screen(x, 3)).ToArray();
		var before = Enumerable.Range(0, 6).Select(x => At(x, 3)).ToList();
		Input.Enqueue(new Input.Frame { pointerDown = true, position = row[0] });
		for (int i = 1; i < 6; i++) for (int k = 1; k <= 8; k++) Input.Enqueue(new Input.Frame { pointerDown = true, position = row[i - 1] + (row[i] - row[i - 1]) * (k / 8f) });
		Engine.Run(50);
		Assert.Equal(new[] { 1, 2, 3, 4 }, Enumerable.Range(0, 4).Select(x => before.IndexOf(At(x, 3))));
		Assert.Same(before[5], At(5, 3));
	}

	[Fact]
	public void MoreTimeBoughtOnTheFailConfirmPopupResumesTheLevel()
	{
		Live.Open(2, Progress);
		Engine.Run(60 * 70);
		Assert.Equal(GameSceneState.Lose, Live.Game.GameSceneCurrentState);
		Assert.Equal(0, (int)Live.Board.GameConstraint);
		var popup = GameObject.FindObjectsOfType<FailConfirmPopup>().Single();
		// Its title, and its offer of the seconds that the game adds (15).
		Assert.Equal("Out of time!", popup.TextTitle.Text);
		Assert.Equal("Add +15 Seconds for", popup.TextDescription.Text);
		TapOn(popup.ButtonAddMore);
		Engine.Run(120);
		// The popup goes (message 9 to the board) and the clock runs again with the 15 seconds bought, once.
		Assert.True(PopupInSceneManager.inst.IsNoPopupOpen());
		Assert.Equal(GameSceneState.Play, Live.Game.GameSceneCurrentState);
		float left = Live.Board.GameConstraint;
		Assert.True(left > 5f && left <= 15f, "time left " + left);
		Engine.Run(120);
		Assert.True(Live.Board.GameConstraint < left);
		Charged(BoosterTypeDef.AddMoreTime);
		// When it runs out again, the popup's Close gives up: no time is added.
		Engine.Run(30 * 20);
		Assert.Equal(GameSceneState.Lose, Live.Game.GameSceneCurrentState);
		TapOn(GameObject.FindObjectsOfType<FailConfirmPopup>().Single().ButtonClose);
		Engine.Run(120);
		Assert.Equal(0, (int)Live.Board.GameConstraint);
		Assert.Equal(GameSceneState.Lose, Live.Game.GameSceneCurrentState);
		Assert.Equal("FailPopup", PopupInSceneManager.inst.GetLatestPopupName());
	}

	[Fact]
	public void TheBossAttacksWithABlockerAndTheBoardPlaysOn()
	{
		Live.Open(4);
		var bm = Live.Board;
		// The level's tutorial ends with its Next button.
		Assert.True(TutorialManager.inst.IsOn());
		GameHost.Runner.Tap(360, 452.5f);
		Live.Settle();
		Func<int> blockers = () => Enumerable.Range(0, 42).Count(i => Live.Cube(i % 6, i / 6) == CubeType.StandardBlocker1);
		int before = blockers();
		for (int m = 1; m <= 3; m++)
		{
			Live.Drag(Live.FindPath((x, y, c, h, v) => h >= 3 || v >= 3));
			Engine.Run(120);
			Live.Settle();
			// It winds up after the first turn and attacks after the second (Attack, then Attack2 drops the blocker);
			// then it goes back to idle and the board takes the third move.
			Assert.Equal(30f - m, bm.GameConstraint);
			Assert.Equal(before + (m >= 2 ? 1 : 0), blockers());
		}
	}
}

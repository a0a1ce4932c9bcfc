using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>Counters of one old-engine game: score, moves, matches, shuffles and per-kind collected pieces.</summary>
public class GameStats
{
	readonly Dictionary<int, int> stats = new Dictionary<int, int>();

	public int Score { get; private set; }
	public int MoveUsed { get; private set; }
	public int CombinationCount { get; private set; }
	public int ShuffleCount { get; private set; }
	/// <summary>Time.time of the last settled move.</summary>
	public float LastMoveTime { get; private set; }

	public int GetStat(int index)
	{
		int count;
		return stats.TryGetValue(index, out count) ? count : 0;
	}

	public void TrackStat(int index) { stats[index] = GetStat(index) + 1; }

	public void TrackScore(int score) { Score += score; }

	public void TrackMove() { MoveUsed++; }

	public void TrackCombination() { CombinationCount++; }

	public void TrackShuffle() { ShuffleCount++; }

	public void ResetMoveTime() { LastMoveTime = Time.time; }
}

/// <summary>A straight run of matching tiles.</summary>
public class LineMatch<T>
{
	public List<GameTile<T>> Tiles = new List<GameTile<T>>();
}

/// <summary>Runs of one cube type that share tiles (a line, an L, a T or a cross).</summary>
public class Combination<T>
{
	readonly List<LineMatch<T>> matches = new List<LineMatch<T>>();

	public IEnumerable<LineMatch<T>> Matches { get { return matches; } }

	internal int Type;

	internal void Add(LineMatch<T> match) { matches.Add(match); }

	internal bool Touches(LineMatch<T> match) { return matches.Any(m => m.Tiles.Intersect(match.Tiles).Any()); }
}

/// <summary>Gathers the runs a board scan reports into combinations.</summary>
public class CombinationManager<T>
{
	readonly GameBoard<T> board;
	readonly List<Combination<T>> combinations = new List<Combination<T>>();

	public CombinationManager(GameBoard<T> board) { this.board = board; }

	public IEnumerable<Combination<T>> Combinations { get { return combinations; } }

	/// <summary>Adds the run of count tiles from start in direction (xDir, yDir), joining the combinations of its type it touches.</summary>
	public void AddCombination(GameTile<T> start, int count, int xDir, int yDir, GameBoard<T>.GetCubeTypeDelegate getType)
	{
		LineMatch<T> match = new LineMatch<T>();
		for (int i = 0; i < count; i++)
		{
			match.Tiles.Add(board[(int)start.X + i * xDir, (int)start.Y + i * yDir]);
		}
		int type = getType(start);
		List<Combination<T>> touched = combinations.Where(c => c.Type == type && c.Touches(match)).ToList();
		Combination<T> combination = touched.Count > 0 ? touched[0] : new Combination<T> { Type = type };
		if (touched.Count == 0)
		{
			combinations.Add(combination);
		}
		foreach (Combination<T> other in touched.Skip(1))
		{
			foreach (LineMatch<T> m in other.Matches)
			{
				combination.Add(m);
			}
			combinations.Remove(other);
		}
		combination.Add(match);
	}

	public void Clear() { combinations.Clear(); }
}

/// <summary>
/// Reads the board (share of each cube type, chance of it lying next to its kind) and adjusts the drop
/// chance of each type by the level's DropAISettings. Chance arrays are indexed by cube type.
/// </summary>
public class BoardAnalyzer<T>
{
	GameBoard<T> board;
	int[] cubeTypes;
	float[] baseChance, adjustedChance, cubeRatio, combineChance;

	public void Init(GameBoard<T> board, int[] cubeTypes, float[] chances)
	{
		this.board = board;
		this.cubeTypes = cubeTypes;
		int size = cubeTypes.Length == 0 ? 0 : cubeTypes.Max() + 1;
		baseChance = new float[size];
		for (int i = 0; i < cubeTypes.Length; i++)
		{
			baseChance[cubeTypes[i]] = chances[i];
		}
		adjustedChance = (float[])baseChance.Clone();
		cubeRatio = new float[size];
		combineChance = new float[size];
	}

	public void Analyze(GameBoard<T>.GetCubeTypeDelegate getType, GameBoard<T>.CanHoldCubeInTileDelegate canHold,
		GameBoard<T>.IsEmptyTileDelegate isEmpty, GameBoard<T>.IsCubeCombinableDelegate isCombinable)
	{
		int[] count = new int[baseChance.Length];
		int[] paired = new int[baseChance.Length];
		int total = 0;
		foreach (GameTile<T> tile in board.AllTilesByRow())
		{
			if (!canHold(tile) || isEmpty(tile))
			{
				continue;
			}
			int type = getType(tile);
			if (type < 0 || type >= count.Length)
			{
				continue;
			}
			total++;
			count[type]++;
			foreach (GameTile<T> next in board.AdjacentTiles((int)tile.X, (int)tile.Y))
			{
				if (canHold(next) && !isEmpty(next) && isCombinable(next) && getType(next) == type)
				{
					paired[type]++;
					break;
				}
			}
		}
		for (int type = 0; type < count.Length; type++)
		{
			cubeRatio[type] = total == 0 ? 0f : (float)count[type] / total;
			combineChance[type] = count[type] == 0 ? 0f : (float)paired[type] / count[type];
		}
	}

	public float[] GetAdjustedDropChance() { return adjustedChance; }

	public void AdjustDropChance(int type, int movesAvailable, int movesUsed, int minObjective, int collected, DropAISettings settings)
	{
		float total = baseChance.Sum();
		float optimalRatio = total > 0f ? baseChance[type] / total : 0f;
		float adjustment;
		bool adjust = (settings ?? DropAISettings.Default).ShouldAdjustDropChance(cubeRatio[type], optimalRatio, combineChance[type],
			movesAvailable, movesUsed, minObjective, collected, out adjustment);
		adjustedChance[type] = adjust ? Mathf.Max(0f, baseChance[type] + adjustment) : baseChance[type];
	}

	public override string ToString()
	{
		StringBuilder text = new StringBuilder();
		foreach (int type in cubeTypes)
		{
			text.AppendFormat("{0}: ratio {1:0.00} combine {2:0.00} drop {3:0.0}/{4:0.0}\n", type, cubeRatio[type], combineChance[type], adjustedChance[type], baseChance[type]);
		}
		return text.ToString();
	}
}

/// <summary>Runs events after a delay in old-engine time (M3Time), at most capacity waiting at once.</summary>
public class DelayManager<T>
{
	public delegate void OnExecuteDelegate(int id, T data);

	class DelayedEvent
	{
		public float delay;
		public int id;
		public T data;
	}

	readonly int capacity;
	readonly OnExecuteDelegate onExecute;
	readonly List<DelayedEvent> events;

	public DelayManager(int capacity, OnExecuteDelegate onExecute)
	{
		this.capacity = capacity;
		this.onExecute = onExecute;
		events = new List<DelayedEvent>(capacity);
	}

	/// <summary>Queues the event; when the queue is full it runs at once.</summary>
	public void AddEvent(float delay, int id, T data)
	{
		if (events.Count >= capacity)
		{
			onExecute(id, data);
			return;
		}
		events.Add(new DelayedEvent { delay = delay, id = id, data = data });
	}

	public void Update()
	{
		float dt = M3Time.deltaTime;
		List<DelayedEvent> due = new List<DelayedEvent>();
		foreach (DelayedEvent e in events)
		{
			e.delay -= dt;
			if (e.delay <= 0f)
			{
				due.Add(e);
			}
		}
		foreach (DelayedEvent e in due)
		{
			events.Remove(e);
			onExecute(e.id, e.data);
		}
	}

	public void Clear() { events.Clear(); }
}

/// <summary>Shortest path over the board's normal tiles (4-way steps), for dragging a cube along.</summary>
public class PathFinder
{
	/// <summary>A step of a path.</summary>
	public class PathTile : SettlersEngine.IPathNode<object>
	{
		public GameTile<Transform> gameTile;

		public bool IsWalkable(object context)
		{
			Tile tile = GameScene.GetTileFromObject(gameTile.UserData);
			return tile != null && tile.IsNormal;
		}
	}

	readonly GameBoard<Transform> board;

	public PathFinder(GameBoard<Transform> board) { this.board = board; }

	/// <summary>The tiles from start to end, both included; null when no path exists.</summary>
	public LinkedList<PathTile> Search(int startX, int startY, int endX, int endY)
	{
		if (!board.IsPositionValid(startX, startY) || !board.IsPositionValid(endX, endY))
		{
			return null;
		}
		Dictionary<GameTile<Transform>, GameTile<Transform>> cameFrom = new Dictionary<GameTile<Transform>, GameTile<Transform>>();
		GameTile<Transform> start = board[startX, startY], end = board[endX, endY];
		Queue<GameTile<Transform>> open = new Queue<GameTile<Transform>>();
		cameFrom[start] = null;
		open.Enqueue(start);
		while (open.Count > 0)
		{
			GameTile<Transform> tile = open.Dequeue();
			if (tile == end)
			{
				LinkedList<PathTile> path = new LinkedList<PathTile>();
				for (GameTile<Transform> t = end; t != null; t = cameFrom[t])
				{
					path.AddFirst(new PathTile { gameTile = t });
				}
				return path;
			}
			foreach (GameTile<Transform> next in board.AdjacentTiles((int)tile.X, (int)tile.Y))
			{
				if (!cameFrom.ContainsKey(next) && new PathTile { gameTile = next }.IsWalkable(null))
				{
					cameFrom[next] = tile;
					open.Enqueue(next);
				}
			}
		}
		return null;
	}
}

/// <summary>Reuses instances of prefabs: despawned ones are deactivated and handed out again by Spawn.</summary>
public class ObjectPool
{
	readonly Dictionary<Transform, Stack<Transform>> free = new Dictionary<Transform, Stack<Transform>>();
	readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();

	public void CreatePool(Transform prefab)
	{
		if (!free.ContainsKey(prefab))
		{
			free[prefab] = new Stack<Transform>();
		}
	}

	public void PrecreateInstances(Transform prefab, int count)
	{
		CreatePool(prefab);
		for (int i = 0; i < count; i++)
		{
			Transform instance = UnityEngine.Object.Instantiate(prefab);
			prefabOf[instance] = prefab;
			instance.gameObject.SetActive(false);
			free[prefab].Push(instance);
		}
	}

	public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
	{
		CreatePool(prefab);
		Transform instance;
		if (free[prefab].Count > 0)
		{
			instance = free[prefab].Pop();
			instance.position = position;
			instance.rotation = rotation;
		}
		else
		{
			instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
			prefabOf[instance] = prefab;
		}
		instance.gameObject.SetActive(true);
		return instance;
	}

	/// <summary>Returns a spawned instance to its pool; an instance of no pool is destroyed.</summary>
	public void Despawn(Transform instance)
	{
		Transform prefab;
		if (!prefabOf.TryGetValue(instance, out prefab))
		{
			UnityEngine.Object.Destroy(instance.gameObject);
			return;
		}
		instance.gameObject.SetActive(false);
		free[prefab].Push(instance);
	}

	/// <summary>Destroys every instance the pools made.</summary>
	public void DestroyPools()
	{
		foreach (Transform instance in prefabOf.Keys)
		{
			if (instance != null)
			{
				UnityEngine.Object.Destroy(instance.gameObject);
			}
		}
		prefabOf.Clear();
		free.Clear();
	}
}

/// <summary>Old-engine levels as JSON app files BoardData/&lt;level&gt;.json.</summary>
public static class GameBoardData
{
	public static T LoadFromJsonFile<T>(string level)
	{
		return FileManager.LoadJson<T>("BoardData/" + level);
	}

	/// <summary>Writes the level through write into the app's StreamingAssets/BoardData/&lt;level&gt;.json.</summary>
	public static void SaveToJsonFile(GameScene scene, string level, Action<JsonFx.Json.JsonWriter, GameScene> write)
	{
		JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter(Application.streamingAssetsPath + "/BoardData/" + level + ".json",
			new JsonFx.Json.JsonWriterSettings { PrettyPrint = true });
		write(writer, scene);
		writer.TextWriter.Flush();
		writer.TextWriter.Close();
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// When StandAlone is set, Start registers this scene with VirtualPlayer.VPlayer as its bridge, so
/// an automated player can query tiles and submit swaps through EmulatePlayerMove on the same board
/// a human plays.
/// </summary>
public class GameScene : M3BaseScene, VirtualPlayer.VPlayerBridge
{
    //Play Style is a variable to define how you can match cubes on the board.
    public enum PlayStyle { Standard, DragLink, DragSwap };
    /// <summary>
    /// Start reads playStyle once to choose the ProcessInput and ResolveCombination callbacks;
    /// changing it later only alters the Pick/Select and Drop/Idle state names used by
    /// OnCubeSelected and OnCubeDeselected.
    /// </summary>
    public PlayStyle playStyle;

    /// <summary>
    /// StandAlone makes Start set up input and the virtual player bridge itself and lets Update run
    /// without Init; otherwise the level comes from LevelDataManager and Update stays idle until
    /// Init.
    /// </summary>
    public bool StandAlone;
    /// <summary>
    /// FastPlay is passed to every cube Move call and makes adjustCubeSpeed use MAX_CUBE_SPEED.
    /// </summary>
    public bool FastPlay;
    /// <summary>
    /// SmartSwipe turns a drag longer than SWIPE_THRESHOLD pixels into a one-tile swap direction,
    /// makes Awake size that threshold from screen DPI, and makes ProcessInput check a swap without
    /// waiting for release.
    /// </summary>
    public bool SmartSwipe;
    public bool ImprovedHints = true;
    /// <summary>
    /// When set, OnGUI draws DrawBoardAnalyzerData instead of the whole stats panel.
    /// </summary>
    public bool ShowBoardAnalyzerData;
    /// <summary>
    /// LevelName is the key used to load and save the level JSON through GameBoardData; LoadLevel
    /// and SaveLevel log an error and do nothing when it is empty.
    /// </summary>
    public string LevelName;
    /// <summary>
    /// AllowInvalidMove lets a swap that makes no match go on to ResolveCombination instead of
    /// being swapped back.
    /// </summary>
    public bool AllowInvalidMove;
    /// <summary>
    /// UnlimitedMoves makes createGameBoard set levelData.movesAvailable to 0, which OutOfMoves
    /// treats as no limit, and it also stops the per-frame drop chance adjustment.
    /// </summary>
    public bool UnlimitedMoves;
    /// <summary>
    /// CubeSpeedUpRate is the per-second growth of Cube.CubeSpeedMultiplier in adjustCubeSpeed,
    /// capped at MAX_CUBE_SPEED_MULTIPLIER.
    /// </summary>
    public float CubeSpeedUpRate;

    /// <summary>
    /// tilePrefabs are matched by name against boardTilesData cells, and the matching array
    /// position is stored in tilesIndexData.
    /// </summary>
    public Transform[] tilePrefabs;
    /// <summary>
    /// cubePrefabs take indices 0 to Length-1 of the combined index space built by
    /// GetCubeIndexFromPrefabName; their order also indexes cubesDropChance, collectCubesObjectives
    /// and cubeTypes.
    /// </summary>
    public Transform[] cubePrefabs;
    /// <summary>
    /// obstaclePrefabs follow the cube prefabs in that index space, and the cage, lower and bottom
    /// grids and breakObstaclesObjectives index them directly from 0.
    /// </summary>
    public Transform[] obstaclePrefabs;
    /// <summary>
    /// fxPrefabs are indexed by spawnFx, by hintFxPrefab and by the fx argument of
    /// despawnDestroyedCube.
    /// </summary>
    public Transform[] fxPrefabs;
    /// <summary>
    /// setupWalls uses the horizontal prefab for top and bottom edges and the vertical one for left
    /// and right edges.
    /// </summary>
    public Transform horizontalWallPrefab;
    public Transform verticalWallPrefab;

    /// <summary>
    /// levelData holds the loaded level; LoadLevel replaces it and pads missing arrays, and
    /// setupSelectedLevelData and createGameBoard then overwrite some of its fields.
    /// </summary>
    public BasicLevelData levelData;
    /// <summary>
    /// Entries are looked up by Name through dropAISettingsLookup; two entries sharing a Name make
    /// Dictionary.Add throw while parsing.
    /// </summary>
    public DropAISettings[] dropAISettings;
    /// <summary>
    /// Gates the adjustDropChances call that WaitForUserInput makes every frame.
    /// </summary>
    public bool enableAdjustDropChances = true;

    /// <summary>
    /// Board size is fixed by these fields; each level grid needs BoardHeight rows of at least
    /// BoardWidth cells, because parsing indexes them directly.
    /// </summary>
    public int BoardWidth = 6;
    public int BoardHeight = 7;
    /// <summary>
    /// createGameBoard copies CubeMoveSpeed and ScaleCubeSpeedBasedOnDistance into static Cube
    /// settings, so they apply to every cube.
    /// </summary>
    public float CubeMoveSpeed = 2.0f;
    /// <summary>
    /// Speed factor that swapCubes passes to both cubes' Move calls.
    /// </summary>
    public float CubeSwapSpeedMultiplier = 2.0f;
    public bool ScaleCubeSpeedBasedOnDistance = true;
    /// <summary>
    /// Index into fxPrefabs; a negative value makes playHintForTile log the hint position instead
    /// of spawning an effect.
    /// </summary>
    public int hintFxPrefab = -1;

    /// <summary>
    /// setupCamera adds CameraOffset after centring the camera over the board.
    /// </summary>
    public Vector2 CameraOffset;

    /// <summary>
    /// The setter is empty, so assignments through this property are discarded, and the board stays
    /// the instance created in Awake.
    /// </summary>
    public GameBoard<Transform> GameBoard
    {
        get { return gameBoard; }
        private set { }
    }

    /// <summary>
    /// As with GameBoard, the setter ignores assignment; wallGrid is created once in Awake.
    /// </summary>
    public WallGrid<Transform> WallGrid
    {
        get { return wallGrid; }
        private set { }
    }

    protected GameBoard<Transform> gameBoard;
    protected WallGrid<Transform> wallGrid;

    /// <summary>
    /// Update steps gameFlow every frame, and Start registers all of its per-state callbacks.
    /// </summary>
    protected Match3Flow gameFlow;
    /// <summary>
    /// Collects the matches reported by processMatchCallback until updateCubeCombinations processes
    /// them and clears the manager.
    /// </summary>
    protected CombinationManager<Transform> combinationManager;
    protected GameStats gameStats;
    protected ObjectPool objectPool;
    protected PathFinder pathFinder;
    protected BoardAnalyzer<Transform> boardAnalyzer;
    /// <summary>
    /// Holds effect spawns requested with a positive delay; Update advances it, and due events
    /// reach onExecuteDelayedSpawnEvent.
    /// </summary>
    protected DelayManager<SpawnDelayData> spawnDelayManager;

    /// <summary>
    /// The two tiles of the latest swap: a non-null first entry tells updateProcessInputCallback
    /// that a swap is waiting to be judged, and revertInvalidMove swaps the pair back.
    /// </summary>
    protected GameTile<Transform>[] lastSwappedCubes;

    /// <summary>
    /// hasValidMoves fills hintTiles and hintSwap with one valid move found on the board, and
    /// showHint plays effects on hintTiles.
    /// </summary>
    protected List<GameTile<Transform>> hintTiles;
    protected List<GameTile<Transform>> hintSwap;
    /// <summary>
    /// Keeps ProcessInput waiting until a reverted swap has finished animating before it returns to
    /// WaitForUserInput.
    /// </summary>
    protected bool invalidMove;
    /// <summary>
    /// Recomputed each time WaitForUserInput is entered; while it is set CanMove is false and the
    /// next press shuffles the board.
    /// </summary>
    protected bool noMoreMoves;
    /// <summary>
    /// Seconds left before the next hint; it counts down while waiting for input, and showHint
    /// fires once it drops below zero.
    /// </summary>
    protected float moveHintDelay;
    /// <summary>
    /// The tile whose cube the player selected; trySelectCube sets it, or clears it when the cube
    /// there cannot be picked.
    /// </summary>
    protected GameTile<Transform> pickedGameTile;

    /// <summary>
    /// cubeTypes[i] is the Cube.Type of cubePrefabs[i], filled in parseBoardData; getRandomCubeType
    /// uses it to convert between types and prefab indices.
    /// </summary>
    protected int[] cubeTypes;
    /// <summary>
    /// The index grids are stored [y, x], row first, matching the row strings in BasicLevelData.
    /// </summary>
    protected int[,] tilesIndexData;
    protected int[,] cubesIndexData;
    protected int[,] cagesIndexData;
    protected int[,] lowerCubesIndexData;
    protected int[,] bottomCubesIndexData;
    /// <summary>
    /// Keeps each cell's raw wall text, which setupWalls reads character by character.
    /// </summary>
    protected string[,] wallsIndexData;
    /// <summary>
    /// cubesDropChance scaled to percentages; boardAnalyzer is initialised with it.
    /// </summary>
    protected float[] cubeDropChances;
    /// <summary>
    /// One queue per column of prefab indices to spawn before random drops begin; it stays null
    /// when the level lists no fixed drops.
    /// </summary>
    protected Queue<int>[] cubeDropsQueue;
    protected Dictionary<string, DropAISettings> dropAISettingsLookup;

    /// <summary>
    /// Maps blocker and objective tile object names to their stat index, so the prefab search in
    /// getStatIndex runs once per name.
    /// </summary>
    private Dictionary<string, int> cachedStatIndex;

    /// <summary>
    /// Screen position where the current press began; postProcessInputPosForSwipeBehaviour measures
    /// the drag from here.
    /// </summary>
    private Vector2 swipeStartPoint;
    private const float SWIPE_THRESHOLD_FACTOR = 0.1f;
    /// <summary>
    /// Measured in screen pixels; it stays 30 unless SmartSwipe makes Awake recompute it.
    /// </summary>
    private int SWIPE_THRESHOLD = 30;

    /// <summary>
    /// Request flag: Restart sets it, and Update keeps calling restartBoard until the board is
    /// still enough to rebuild.
    /// </summary>
    private bool restarting;
    private const string LEVEL_DATA_PACK_FILE = "LevelDataPack";
    private const string LEVEL_NAME_PREFIX = "Board";

    protected GUIStyle cubeTextStyle;
    protected GUIStyle statsTextStyle;

    /// <summary>
    /// Scratch counters reset just before the counting callbacks run, so their values are only
    /// meaningful right after those calls.
    /// </summary>
    protected int combinationsCount;
    protected int tileMoveCount;
    protected int spawnNewCubesCount;

    /// <summary>
    /// Ordered chain built in DragLink mode, first linked tile first.
    /// </summary>
    private List<GameTile<Transform>> linkedGameTiles;
    /// <summary>
    /// In DragSwap mode this is the tile where the dragged cube currently sits; it follows the cube
    /// after every path step.
    /// </summary>
    private GameTile<Transform> startDragTile;
    /// <summary>
    /// A drag path with more nodes than this is ignored.
    /// </summary>
    private const int MAX_PATH_FIND_DISTANCE = 5;
    /// <summary>
    /// Seconds left before the picked-up cube switches to its Hold state; zero or less means no
    /// countdown is running.
    /// </summary>
    private float holdCubeDelay;
    private Cube pickedUpCube;
    /// <summary>
    /// Records each displaced cube during a shuffle; while it is non-null, WaitForUserInput waits
    /// for the shuffle animation to end.
    /// </summary>
    private Transform[,] shufflingCubes;

    /// <summary>
    /// Splits every comma-separated row of level data; all splits drop empty entries, so trailing
    /// commas are harmless.
    /// </summary>
    public static readonly string[] DataSeparator = new string[] { "," };

    public const string DefaultDataItem = "r"; // r - Randomize cube
    public const string EmptyDataItem = "e"; // e - Empty Cube Slot
    /// <summary>
    /// Negative indices mark random (r) and empty (e) cube cells; any name that matches no prefab
    /// also becomes DEFAULT_DATA_INDEX.
    /// </summary>
    public const int DEFAULT_DATA_INDEX = -1;
    public const int EMPTY_DATA_INDEX = -2;

    /// <summary>
    /// Layer constants are slot indices into a Tile and also serve as the base z of objects spawned
    /// into that slot; TILE_LAYER_MAX is the number of slots.
    /// </summary>
    public const int TILE_LAYER_TOP = 0;
    public const int TILE_LAYER_CUBE = 1;
    public const int TILE_LAYER_LOWER = 2;
    public const int TILE_LAYER_BOTTOM = 3;
    public const int TILE_LAYER_MAX = 4;

    /// <summary>
    /// Upper bound of Cube.CubeSpeedMultiplier from adjustCubeSpeed when FastPlay is off.
    /// </summary>
    public const float MAX_CUBE_SPEED_MULTIPLIER = 3.0f;

    /// <summary>
    /// Seconds without input before a hint is shown, and the interval between repeated hints.
    /// </summary>
    public const float MOVE_HINT_DELAY = 3.5f;

    /// <summary>
    /// Multiplier adjustCubeSpeed uses when FastPlay is on.
    /// </summary>
    public const float MAX_CUBE_SPEED = 10.0f;

    [Serializable]
    public class BasicLevelData
    {
        public string[] boardTilesData;
        public string[] boardCubesData;
        public string[] boardCagesData;
        public string[] boardLowerCubesData;
        public string[] boardBottomCubesData;
        public string[] boardWallsData;
        /// <summary>
        /// Per-column lists of prefab names to drop in order before random drops.
        /// </summary>
        public string[] fixedCubeDrops;
        /// <summary>
        /// Relative weights per cube prefab; parseBoardData scales them to percentages.
        /// </summary>
        public int[] cubesDropChance;
        public int[] collectCubesObjectives;
        public int[] breakObstaclesObjectives;
        public int[] starsRequirements;
        /// <summary>
        /// Number of objective tiles that must be fully collected; 0 makes that objective pass at
        /// once.
        /// </summary>
        public int collectObjectiveTile;
        public int scoreObjective;
        /// <summary>
        /// 0 means unlimited moves for OutOfMoves.
        /// </summary>
        public int movesAvailable;
        /// <summary>
        /// Names the DropAISettings entry passed to the board analyzer; empty means none.
        /// </summary>
        public string dropAISetting;
    }

    /// <summary>
    /// Carries what onExecuteDelayedSpawnEvent needs to instantiate a delayed effect.
    /// </summary>
    protected class SpawnDelayData
    {
        public const int EVENT_ID_SPAWN_FX = 1;
        public Transform prefab;
        public Vector3 position;
        public Quaternion rotation;
    }

    /// <summary>
    /// Raised together with the delegates from SetupLevelEndDelegates, and both receive the current
    /// gameStats object, which restartBoard later replaces with a new one instead of resetting it.
    /// </summary>
    protected event Action<GameStats> LevelWon;
    protected event Action<GameStats> LevelLost;

    public delegate void OnLevelClearedDelegate(GameStats EndGameStats);
    public delegate void OnOutOfMovesDelegate(GameStats EndGameStats);

    protected OnLevelClearedDelegate m_OnLevelClearDlg = null;
    protected OnLevelClearedDelegate m_OnNoMoreMovesDlg = null;

    /// <summary>
    /// Replaces, rather than adds to, the previously set delegates; passing null disables that
    /// callback. The events set through SetupEndLevelActions stack instead.
    /// </summary>
    public void SetupLevelEndDelegates( OnLevelClearedDelegate lvlClear, OnLevelClearedDelegate noMoves )
    {
        m_OnLevelClearDlg = lvlClear;
        m_OnNoMoreMovesDlg = noMoves;
    }

    /// <summary>
    /// Called from waitForUserInputTransitionCallback when the settled board clears the level, just
    /// before a restart is requested; the events fire first, then the single delegate.
    /// </summary>
    protected virtual void OnLevelCleared()
    {
        if ( LevelWon != null )
        {
            LevelWon( gameStats );
        }

        if ( m_OnLevelClearDlg != null )
             m_OnLevelClearDlg( gameStats );
    }
    #region Public Functions

    /// <summary>
    /// Sets LevelName and hands off to the parameterless LoadLevel; the return value is false in
    /// every case, so callers cannot use it to detect success.
    /// </summary>
    public virtual bool LoadLevel(string levelName)
    {
        LevelName = levelName;

        LoadLevel();

        return false;
    }

    /// <summary>
    /// A move is allowed only when nothing is moving, shuffling or combining, no restart is
    /// pending, a valid move exists, the level is neither won nor out of moves and the flow is idle
    /// in WaitForUserInput.
    /// </summary>
    public virtual bool CanMakeMove()
    {
        return 
            CanMove()  && 
            (LevelCleared() == false) &&
            (OutOfMoves() == false) &&
            (GetCurrentGameState() == (int)Match3Flow.GameState.WaitForUserInput);
    }
    #endregion

    #region M3SceneView Functions

    /// <summary>
    /// Uses +=, so each call adds another pair of handlers, and nothing here removes earlier ones.
    /// </summary>
    public virtual void SetupEndLevelActions( Action<GameStats> OnLevelCleared, Action<GameStats> OnLevelFailed )
    {
        LevelWon += OnLevelCleared;
        LevelLost += OnLevelFailed;
    }

    /// <summary>
    /// Only the tile returned through the out parameter is used, not the cube. The tile counts only
    /// while it still has levels and the level's objective tile target is not yet reached.
    /// </summary>
    public virtual bool IsObjectiveTile( IGameTile tile )
    {
        GameTile<Transform> gameTile = tile as GameTile<Transform>;
        Tile t;
        GetCubeFromGameTile( gameTile, TILE_LAYER_CUBE, out t );

        ObjectiveTile ob = t as ObjectiveTile;

        return (IsObjectiveTilesCleared() == false) && ob != null && ob.Level > 0;
    }

    /// <summary>
    /// True for a live cage in the top layer that a match can break.
    /// </summary>
    public virtual bool IsBlocker( IGameTile tile )
    {
        GameTile<Transform> gameTile = tile as GameTile<Transform>;
        Blocker b = GetCubeFromGameTile( gameTile, TILE_LAYER_TOP ) as Blocker;
        return b != null && false == b.IsDestroyed && b.IsCombinable;
    }

    /// <summary>
    /// Unlike IsBlocker, this checks the cube layer for an active obstacle that matches cannot
    /// combine but that a combination next to it breaks, the kind breakBlockerByCombineRadius
    /// handles.
    /// </summary>
    public virtual bool IsBreakableObstacle( IGameTile tile )
    {
        GameTile<Transform> gameTile = tile as GameTile<Transform>;
        Blocker b = GetCubeFromGameTile( gameTile, TILE_LAYER_CUBE ) as Blocker;
        return b != null && false == b.IsDestroyed 
          && b.BreakableByCombineRadius 
          && b.isActiveAndEnabled 
          && false == b.IsCombinable;
    }

    /// <summary>
    /// The coordinates are truncated to int before the wall grid is asked; any wall direction other
    /// than None counts.
    /// </summary>
    public virtual bool HaveWallBetween( IGameTile a, IGameTile b )
    {
        return ( Wall.Dir.None != WallGrid.GetWallInBetween( (int)a.X, (int)a.Y, (int)b.X, (int)b.Y ) );
    }

    public virtual IGameBoard GetGameBoard()
    {
        return GameBoard;
    }

    public virtual string GetLevelName()
    {
        return LevelName;
    }

    /// <summary>
    /// Stats are appended in a fixed order: move, combination, shuffle and score counts, then one
    /// entry per cube prefab named after the prefab, the cube total, one entry per active objective
    /// and finally the mean completion.
    /// </summary>
    public virtual void FillGatheredStatistics( List<VirtualPlayer.CollectedStat> Stats )
    {
        Stats.Add(new VirtualPlayer.CollectedStat(VirtualPlayer.CollectedStat.c_StatisticNames[VirtualPlayer.CollectedStat.StatisticTypes.ST_MoveCount], MovesUsed()));
        Stats.Add(new VirtualPlayer.CollectedStat(VirtualPlayer.CollectedStat.c_StatisticNames[VirtualPlayer.CollectedStat.StatisticTypes.ST_CombinationCount], gameStats.CombinationCount));
        Stats.Add(new VirtualPlayer.CollectedStat(VirtualPlayer.CollectedStat.c_StatisticNames[VirtualPlayer.CollectedStat.StatisticTypes.ST_ShuffleCount], gameStats.ShuffleCount));
        Stats.Add(new VirtualPlayer.CollectedStat(VirtualPlayer.CollectedStat.c_StatisticNames[VirtualPlayer.CollectedStat.StatisticTypes.ST_Score], gameStats.Score));

        int CubesCollected = 0;
        for (int i = 0; i < cubePrefabs.Length; ++i)
        {
            // Type comes from the prefab's Cube component, so the count matches the stat index
            // that getStatIndex(int) gives for that type.
            int type = GetCubeFromObject(cubePrefabs[i]).Type;
            int cubesCount = gameStats.GetStat(getStatIndex(type));

            Stats.Add(new VirtualPlayer.CollectedStat(cubePrefabs[i].name, cubesCount));

            CubesCollected += cubesCount;
        }
        Stats.Add(new VirtualPlayer.CollectedStat(VirtualPlayer.CollectedStat.c_StatisticNames[VirtualPlayer.CollectedStat.StatisticTypes.ST_CubesCollected], CubesCollected));

        List<ObjectiveData> Objectives = new List<ObjectiveData>();
        FillObjectivesStats(Objectives);
        int MPC = 0;
        foreach (ObjectiveData Objective in Objectives)
        {
            // Completion percent is truncated: 7 collected of 20 required gives 35, and anything
            // at or above the requirement is capped at 100.
            int percent = (Objective.iCollected < Objective.iRequired) ? (int)(((float)Objective.iCollected / Objective.iRequired) * 100.0f) : 100;
            Stats.Add(new VirtualPlayer.CollectedStat(VirtualPlayer.CollectedStat.c_StatisticNames[VirtualPlayer.CollectedStat.StatisticTypes.ST_Objective] + Objective.sName, percent));
            MPC += percent;
        }
        // The mean uses integer division, so objectives at 35 and 100 give 67; with no objectives
        // MPC stays 0.
        if (Objectives.Count > 0)
        {
            MPC /= Objectives.Count;
        }
        Stats.Add(new VirtualPlayer.CollectedStat(VirtualPlayer.CollectedStat.c_StatisticNames[VirtualPlayer.CollectedStat.StatisticTypes.ST_MPC], MPC));
    }

    /// <summary>
    /// Fired when the settled board has used its move limit; the caller requests a restart right
    /// after.
    /// </summary>
    protected virtual void OnNoMoreMoves()
    {
        if ( LevelLost != null )
        {
            LevelLost( gameStats );
        }

        if ( m_OnNoMoreMovesDlg != null )
            m_OnNoMoreMovesDlg( gameStats );

    }
    #endregion


    /// <summary>
    /// Numeric id of the current flow state, comparable to casts of Match3Flow.GameState values.
    /// </summary>
    public int GetCurrentGameState()
    { 
        return gameFlow.CurrentState.Id;
    }

    /// <summary>
    /// Builds every helper object before Start uses them, since Start's createGameBoard and flow
    /// wiring depend on them.
    /// </summary>
    protected virtual void Awake()
    {
        // This is a mobile project and it's expected to be played on 60Hz device.
        // Application is setting the target frame rate. 
        // If we use higher frequency it will just burn the battery without any noticeable benefits.
        Application.targetFrameRate = 60;

        if(SmartSwipe == true)
        {
            // The threshold is a tenth of the screen DPI, truncated: 326 DPI gives 32 pixels, and
            // a reported DPI of 0 falls back to 306, giving 30.
            SWIPE_THRESHOLD = (int)(SWIPE_THRESHOLD_FACTOR * ( ( Screen.dpi != 0 ) ? Screen.dpi : 306f ));
        }

        gameBoard = new GameBoard<Transform>();
        wallGrid = new WallGrid<Transform>();
        boardAnalyzer = new BoardAnalyzer<Transform>();
        gameFlow = new Match3Flow();
        combinationManager = new CombinationManager<Transform>(gameBoard);
        gameStats = new GameStats();
        objectPool = new ObjectPool();
        // The delay manager receives the board's cell count, 42 for the default 6 by 7, and routes
        // each due event to onExecuteDelayedSpawnEvent.
        spawnDelayManager = new DelayManager<SpawnDelayData>(BoardWidth * BoardHeight,
            new DelayManager<SpawnDelayData>.OnExecuteDelegate(onExecuteDelayedSpawnEvent));
        // Two fixed slots, one per swapped tile.
        lastSwappedCubes = new GameTile<Transform>[2];
        hintTiles = new List<GameTile<Transform>>();
        hintSwap = new List<GameTile<Transform>>();
        linkedGameTiles = new List<GameTile<Transform>>();
        cachedStatIndex = new Dictionary<string, int>();

        cubeTextStyle = new GUIStyle { alignment = TextAnchor.MiddleCenter, fontSize = 20 };
        statsTextStyle = new GUIStyle { alignment = TextAnchor.UpperLeft, fontStyle = FontStyle.Bold, normal = { textColor = Color.white }, fontSize = 30 };
    }

    /// <summary>
    /// Uses the stored position as it is; spawnFx already negated y before queuing, so the effect
    /// lands in world space.
    /// </summary>
    protected virtual void onExecuteDelayedSpawnEvent( int id, SpawnDelayData data )
    {
        Instantiate( data.prefab, data.position, data.rotation );
    }
    
    /// <summary>
    /// Converts the text grids of levelData into index grids and drop data. createGameBoard calls
    /// it after sizing the board, because createTileCallback reads tilesIndexData.
    /// </summary>
    protected virtual void parseBoardData()
    {
        // Rebuilt on every call from the prefabs' Cube components.
        cubeTypes = new int[cubePrefabs.Length];
        for (int i = 0; i < cubePrefabs.Length; i++)
        {
            Cube cube = GetCubeFromObject(cubePrefabs[i]);
            cubeTypes[i] = cube.Type;
        }

        //load tiles
        tilesIndexData = new int[BoardHeight, BoardWidth];
        for (int y = 0; y < BoardHeight; y++)
        {
            // A row shorter than BoardWidth cells makes line[x] throw.
            string[] line = levelData.boardTilesData[y].Split(DataSeparator, StringSplitOptions.RemoveEmptyEntries);
            for (int x = 0; x < BoardWidth; x++)
            {
                // iCheck ends at the position of the first tile prefab whose name equals the cell
                // text, or at tilePrefabs.Length when none matches.
                int iCheck = 0;
                foreach (Transform tile in tilePrefabs)
                {
                    if (line[x] == tile.name)
                        break;
                    iCheck++;
                }
                tilesIndexData[y,x] = iCheck;
            }
        }

        //load cubes
        cubesIndexData = new int[BoardHeight, BoardWidth];
        for (int y = 0; y < BoardHeight; y++ )
        {
            string[] line = levelData.boardCubesData[y].Split(DataSeparator, StringSplitOptions.RemoveEmptyEntries);
            for (int x = 0; x < BoardWidth; x++)
            {
                // Cells become cube prefab indices, shifted obstacle indices, or the random and
                // empty markers, as GetCubeIndexFromPrefabName produces.
                cubesIndexData[y,x] = GetCubeIndexFromPrefabName(line[x]);
            }
        }

        //load cages
        cagesIndexData = new int[BoardHeight, BoardWidth];

        //load lowerCubes
        lowerCubesIndexData = new int[BoardHeight, BoardWidth];

        //load bottomCubes
        bottomCubesIndexData = new int[BoardHeight, BoardWidth];

        for (int y = 0; y < BoardHeight; y++)
        {
            string[] cageLine = levelData.boardCagesData[y].Split(DataSeparator, StringSplitOptions.RemoveEmptyEntries);
            string[] lowerCubesLine = levelData.boardLowerCubesData[y].Split(DataSeparator, StringSplitOptions.RemoveEmptyEntries);
            string[] bottomCubesLine = levelData.boardBottomCubesData[y].Split(DataSeparator, StringSplitOptions.RemoveEmptyEntries);

            for (int x = 0; x < BoardWidth; x++)
            {
                // Every layer starts at -1, meaning nothing there; iCheck is incremented before
                // the comparisons, so the first obstacle prefab gets index 0.
                int iCheck = -1;
                cagesIndexData[y,x] = iCheck;
                lowerCubesIndexData[y,x] = iCheck;
                bottomCubesIndexData[y,x] = iCheck;

                foreach (Transform cube in obstaclePrefabs )
                {
                    iCheck++;
                    if (cageLine[x] == cube.name)
                            cagesIndexData[y,x] = iCheck;
                    if (lowerCubesLine[x] == cube.name)
                            lowerCubesIndexData[y,x] = iCheck;
                    if (bottomCubesLine[x] == cube.name)
                        bottomCubesIndexData[y, x] = iCheck;

                    // The loop stops once all three layers have matched a prefab, so a cell whose
                    // layers name different prefabs records each of them.
                    if (cagesIndexData[y,x] >= 0 && lowerCubesIndexData[y,x] >= 0 && bottomCubesIndexData[y,x] >= 0)
                        break;                    
                }
            }
        }

        //load walls
        wallsIndexData = new string[BoardHeight, BoardWidth];
        for (int y = 0; y < BoardHeight; y++)
        {
            string[] line = levelData.boardWallsData[y].Split(DataSeparator, StringSplitOptions.RemoveEmptyEntries);
            for (int x = 0; x < BoardWidth; x++)
            {
                // The raw text is kept; setupWalls reads four characters from each cell.
                wallsIndexData[y,x] = line[x];
            }
        }

        //fixed cube drops
        if( (levelData.fixedCubeDrops != null) &&
            (levelData.fixedCubeDrops.Length > 0) )
        {
            // The queue array exists only when fixedCubeDrops has entries, and then fixedCubeDrops
            // needs an entry, possibly null or empty, for each of BoardWidth columns.
            cubeDropsQueue = new Queue<int>[BoardWidth];
            for (int x = 0; x < BoardWidth; x++)
            {
                cubeDropsQueue[x] = new Queue<int>();

                if ( string.IsNullOrEmpty(levelData.fixedCubeDrops[x])) continue;

                string[] line = levelData.fixedCubeDrops[x].Split(DataSeparator, StringSplitOptions.RemoveEmptyEntries);
                foreach(string cube in line)
                {
                    // An obstacle name or "r"/"e" enqueues an index that spawnNewCubesCallback
                    // later replaces with a random cube.
                    cubeDropsQueue[x].Enqueue( GetCubeIndexFromPrefabName( cube ) );
                }
            }
        }

        //parse drop chance
        {
            // Weights are scaled so that they sum to 100: weights 1, 1 and 2 give 25, 25 and 50.
            int total = levelData.cubesDropChance.Sum();
            cubeDropChances = new float[levelData.cubesDropChance.Length];
            for (int i = 0; i < levelData.cubesDropChance.Length; i++)
            {
                cubeDropChances[i] = levelData.cubesDropChance[i] * (100.0f / total);
            }

            if (dropAISettings != null)
            {
                // The lookup is rebuilt on each parse, but only when dropAISettings is set;
                // adjustDropChances reads it under that same condition plus a non-empty
                // levelData.dropAISetting.
                dropAISettingsLookup = new Dictionary<string, DropAISettings>();
                foreach (DropAISettings dropAI in dropAISettings)
                {
                    dropAISettingsLookup.Add( dropAI.Name, dropAI );
                }
            }
        }
    }

    /// <summary>
    /// Maps a level data name to one index: cube prefabs give 0 to n-1, obstacle prefabs n to
    /// n+m-1, "e" gives EMPTY_DATA_INDEX and anything else DEFAULT_DATA_INDEX. With 5 cubes and 3
    /// obstacles, the second obstacle gives 6.
    /// </summary>
    private int GetCubeIndexFromPrefabName(string prefabName)
    {
        int cubeIndex = 0;
        foreach (Transform cube in cubePrefabs)
        {
            if (prefabName == cube.name)
                break;
            cubeIndex++;
        }

        // The obstacle search runs only when no cube matched, and it keeps counting on from
        // cubePrefabs.Length.
        if (cubeIndex == cubePrefabs.Length)
        {
            foreach (Transform cube in obstaclePrefabs)
            {
                if (prefabName == cube.name)
                    break;
                cubeIndex++;
            }
        }

        // Reaching n+m means no prefab matched; only then is the name compared with the empty
        // marker, so a prefab named "e" would take precedence over the marker.
        if (cubeIndex == (cubePrefabs.Length + obstaclePrefabs.Length))
            cubeIndex = (prefabName == EmptyDataItem ? EMPTY_DATA_INDEX : DEFAULT_DATA_INDEX);

        return cubeIndex;
    }

    /// <summary>
    /// Each cube prefab's pool is prewarmed with one instance per cell, and each obstacle prefab's
    /// with half that plus one: 42 and 22 on a 6 by 7 board.
    /// </summary>
    protected virtual void initializeObjectPool()
    {
        foreach (Transform cubePrefab in cubePrefabs)
        {
            objectPool.CreatePool(cubePrefab);
            objectPool.PrecreateInstances(cubePrefab, BoardWidth * BoardHeight);
        }
        foreach (Transform obstaclePrefab in obstaclePrefabs)
        {
            objectPool.CreatePool(obstaclePrefab);
            objectPool.PrecreateInstances(obstaclePrefab, (BoardWidth * BoardHeight) / 2 + 1);
        }
    }

    /// <summary>
    /// Rebuilds the board from levelData: static cube speed settings, fresh tiles and wall grid,
    /// parsed data, tile objects through createTileCallback, the analyzer and the path finder.
    /// Start and restartBoard call it, and setupStartingCubes calls it again after rejecting a
    /// generated board.
    /// </summary>
    protected virtual void createGameBoard()
    {
        Cube.CubeMoveSpeed = CubeMoveSpeed;
        Cube.ScaleCubeSpeedBasedOnDistance = ScaleCubeSpeedBasedOnDistance;

        moveHintDelay = MOVE_HINT_DELAY;
        noMoreMoves = false;
        gameStats.ResetMoveTime();

        gameBoard.CreateSquareBoard( (uint)BoardWidth, (uint)BoardHeight );
        wallGrid.CreateGrid( (uint)BoardWidth, (uint)BoardHeight );

        // Parsing must come before SetTilesUserData, because createTileCallback reads
        // tilesIndexData.
        parseBoardData();

        gameBoard.SetTilesUserData(createTileCallback);

        // Re-initialised each time with the freshly parsed cube types and drop chances.
        boardAnalyzer.Init( gameBoard, cubeTypes, cubeDropChances );
        
        initPathFindingData();

        // Drops any delayed effects still queued from the previous board.
        spawnDelayManager.Clear();

        if (UnlimitedMoves)
        {
            levelData.movesAvailable = 0; // 0 is unlimited moves
        }
    }

    /// <summary>
    /// Loads the level named by LevelDataManager's selected entry, then overrides moves and
    /// objectives from that entry; this order matters because LoadLevel replaces levelData
    /// entirely.
    /// </summary>
    protected void loadAndSetupSelectedLevelData()
    {
        LevelData selLvlData = LevelDataManager.GetSelectedLevelData();
        LevelName = selLvlData.name;

        LoadLevel();

        setupSelectedLevelData();
    }

    /// <summary>
    /// Level data is loaded before the pool and board are built, the flow callbacks are registered
    /// before gameFlow.Start enters InitializeBoard, and the camera is placed once the board
    /// exists.
    /// </summary>
    protected virtual void Start()
    {
        if(StandAlone)
        {
            // Standalone scenes initialise input with the main camera and hand this scene to the
            // virtual player as its bridge.
            M3InputManager.GetInstance().Init(MainCamera);
            VirtualPlayer.VPlayer.SetupBridge(this);
        }
        else
        {
            loadAndSetupSelectedLevelData();
        }

        initializeObjectPool();
        createGameBoard();

        // Callbacks shared by every play style: the first fill, idle input handling, move counting
        // on entering ResolveCombination, and refilling.
        gameFlow.SetTransitionDelegate(initializeBoardTransitionCallback,
            Match3Flow.GameState.InitializeBoard);
        gameFlow.SetUpdateDelegate(initializeBoardUpdateCallback,
            Match3Flow.GameState.InitializeBoard);
        gameFlow.SetTransitionDelegate(waitForUserInputTransitionCallback,
            Match3Flow.GameState.WaitForUserInput);
        gameFlow.SetUpdateDelegate(updateWaitForUserInputCallback,
            Match3Flow.GameState.WaitForUserInput);
        gameFlow.SetTransitionDelegate(resolveCombinationTransitionCallback,
            Match3Flow.GameState.ResolveCombination);
        gameFlow.SetUpdateDelegate(updateRefillBoardCallback,
            Match3Flow.GameState.RefillBoard);

        // The play style picks the ProcessInput callbacks. DragLink also uses a ResolveCombination
        // update that never searches for new matches, so chains combine only when the player lets
        // go.
        switch (playStyle)
        {
            case PlayStyle.Standard:
                gameFlow.SetTransitionDelegate(processInputTransitionCallback,
                    Match3Flow.GameState.ProcessInput);
                gameFlow.SetUpdateDelegate(updateProcessInputCallback,
                    Match3Flow.GameState.ProcessInput);
                gameFlow.SetUpdateDelegate(updateResolveCombinationCallback,
                    Match3Flow.GameState.ResolveCombination);
                break;
            case PlayStyle.DragLink:
                gameFlow.SetTransitionDelegate(matchByLinkProcessInputTransitionCallback,
                    Match3Flow.GameState.ProcessInput);
                gameFlow.SetUpdateDelegate(matchByLinkUpdateProcessInputCallback,
                    Match3Flow.GameState.ProcessInput);
                gameFlow.SetUpdateDelegate(noAutoCombineUpdateResolveCombinationCallback,
                    Match3Flow.GameState.ResolveCombination);
                break;
            case PlayStyle.DragSwap:
                gameFlow.SetTransitionDelegate(matchByDragProcessInputTransitionCallback,
                    Match3Flow.GameState.ProcessInput);
                gameFlow.SetUpdateDelegate(matchByDragUpdateProcessInputCallback,
                    Match3Flow.GameState.ProcessInput);
                gameFlow.SetUpdateDelegate(updateResolveCombinationCallback,
                    Match3Flow.GameState.ResolveCombination);
                break;
            default:
                // A value outside the three enum members throws here, before the flow is started.
                throw new ArgumentOutOfRangeException();
        }

        gameFlow.Start(Match3Flow.GameState.InitializeBoard);

        setupCamera();

        if (StandAlone)
        {
            // activate camera
            MainCamera.gameObject.SetActive(true);

            // the board coordinates are flipped to work with Unity world coordinates.
            // we need to flip it back after displaying the board.
            flipBoardCoordinates();
        }

        // Left false so that, outside standalone mode, Update stays idle until Init runs.
        initialized = false;
    }

    /// <summary>
    /// Copies the selected LevelData's move count, score targets and collect targets over the
    /// values from the level file; the first score target becomes the score objective, and all of
    /// them become star requirements.
    /// </summary>
    protected virtual void setupSelectedLevelData()
    {
        LevelData selLvlData = LevelDataManager.GetSelectedLevelData();
        levelData.movesAvailable = selLvlData.objConfig;

        levelData.scoreObjective = selLvlData.scoreTarget[0];

        levelData.collectCubesObjectives = selLvlData.targetNumber.ToArray();
        levelData.starsRequirements = selLvlData.scoreTarget.ToArray();
    }

    protected bool initialized;

    /// <summary>
    /// After the base initialisation, flips the board once into world space and then lets Update
    /// run.
    /// </summary>
    public override void Init(string param = null)
    {
        base.Init(param);

        // Since we're going to show the game only after all asset will be loaded, we will flip 
        // The board coordination right here
        flipBoardCoordinates();

        initialized = true;
    }

    /// <summary>
    /// Each frame switches to board space, performs any pending restart, advances animations,
    /// delayed spawns and the flow, then switches back; the two flips must stay paired, or every
    /// object ends the frame mirrored.
    /// </summary>
    protected virtual void Update()
    {
        if (!StandAlone && !initialized)
            return;

        flipBoardCoordinates();

        if (restarting)
        {
            restartBoard();
        }

        UpdateCubesTransform();
        spawnDelayManager.Update();

        // A false result from the flow is taken as the board having no moves left, and a restart
        // is requested.
        if (!gameFlow.Update())
        {
            // no more moves
            Restart();
        }

        flipBoardCoordinates();
    }

    /// <summary>
    /// Calls UpdateTransform on every object in every layer of normal tiles and on every wall; it
    /// runs in board space, between Update's two flips.
    /// </summary>
    protected virtual void UpdateCubesTransform()
    {
        foreach (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
        {
            Transform gameObject = gameTile.UserData;
            Tile tile = GetTileFromObject(gameObject);
            if ( false == tile.IsNormal )
            {
                continue;
            }

            for ( int i = 0; i < TILE_LAYER_MAX; ++i )
            {
                Transform obj = tile.GetObject(i);

                if (null == obj )
                {
                    continue;    
                }

                Cube cube = GetCubeFromObject( obj );
                cube.UpdateTransform();

            }
        }

        foreach (Transform wallObject in wallGrid.AllWallObjects())
        {
            Wall wall = GetWallFromObject(wallObject);
            wall.UpdateTransform();
        }
    }
    #region SaveLoad Functions

    /// <summary>
    /// Writes levelData as JSON under LevelName through writeLevelData.
    /// </summary>
    public void SaveLevel()
    {
        if (string.IsNullOrEmpty(LevelName))
        {
            Debug.LogError("Failed to save level: Level Name is not set, please use the inspector to set the 'Level Name' field for the GameScene object");
            return;
        }

        GameBoardData.SaveToJsonFile(this, LevelName, writeLevelData );
    }

    public virtual void writeLevelData(JsonFx.Json.JsonWriter writer, GameScene gameScene )
    {
        writer.Write( levelData );
    }

    /// <summary>
    /// Replaces levelData with whatever GameBoardData loads for LevelName; LoadLevel pads missing
    /// parts afterwards.
    /// </summary>
    protected virtual void loadLevelData()
    {
        levelData = GameBoardData.LoadFromJsonFile<BasicLevelData>(LevelName);
    }

    /// <summary>
    /// A missing or short grid is replaced by one row per board line of "r" cells, for example
    /// "r,r,r," at width 3; unless an obstacle prefab has that name, such cells parse to -1,
    /// meaning nothing on that layer.
    /// </summary>
    private void validateBoardData(ref string[] boardData )
    {
        if (boardData == null || boardData.Length < BoardHeight)
        {
            boardData = new string[BoardHeight];
            for (var i = 0; i < BoardHeight; i++)
            {
                boardData[i] = string.Empty;
                for (var j = 0; j < BoardWidth; j++)
                {
                    boardData[i] += "r" + DataSeparator[0];
                }
            }
        }
    }

    /// <summary>
    /// Loads the file, then pads optional data so that parsing finds every row: layers default to
    /// "r" cells, walls to "0000" (no walls), drop weights to 1 each and objectives to 0. A grid
    /// that exists but is too short is replaced entirely, not extended, and the tile and cube grids
    /// are not padded at all.
    /// </summary>
    public virtual void LoadLevel()
    {
        if (string.IsNullOrEmpty(LevelName))
        {
            Debug.LogError("Failed to load level: Level Name is not set, please use the inspector to set the 'Level Name' field for the GameScene object");
            return;
        }

        loadLevelData();

        validateBoardData(ref levelData.boardCagesData);
        validateBoardData(ref levelData.boardLowerCubesData);
        validateBoardData(ref levelData.boardBottomCubesData);

        if (levelData.boardWallsData == null || levelData.boardWallsData.Length < BoardHeight)
        {
            levelData.boardWallsData = new string[BoardHeight];
            for (var i = 0; i < BoardHeight; i++)
            {
                levelData.boardWallsData[i] = string.Empty;
                for (var j = 0; j < BoardWidth; j++)
                {
                    levelData.boardWallsData[i] += "0000" + DataSeparator[0];
                }
            }
        }

        if (levelData.cubesDropChance == null || levelData.cubesDropChance.Length < cubePrefabs.Length)
        {
            levelData.cubesDropChance = new int[cubePrefabs.Length];
            for (int i = 0; i < cubePrefabs.Length; i++)
            {
                levelData.cubesDropChance[i] = 1;
            }
        }

        if (levelData.collectCubesObjectives == null || levelData.collectCubesObjectives.Length < cubePrefabs.Length)
        {
            levelData.collectCubesObjectives = new int[cubePrefabs.Length];
            for (int i = 0; i < cubePrefabs.Length; i++)
            {
                levelData.collectCubesObjectives[i] = 0;
            }
        }

        if (levelData.breakObstaclesObjectives == null || levelData.breakObstaclesObjectives.Length < obstaclePrefabs.Length)
        {
            levelData.breakObstaclesObjectives = new int[obstaclePrefabs.Length];
            for (int i = 0; i < obstaclePrefabs.Length; i++)
            {
                levelData.breakObstaclesObjectives[i] = 0;
            }
        }

        // In standalone play, a reload requests a restart so that the running board picks up the
        // new data.
        if (Application.isPlaying && StandAlone)
        {
            Restart();
        }
    }

    /// <summary>
    /// Only sets a flag; the rebuild happens in Update once the board is still.
    /// </summary>
    public virtual void Restart()
    {
        restarting = true;
    }

    public virtual void UpdateLevelDataPack()
    {

    }

    protected virtual void updateLevelDataFromBoardData(LevelData lvlData, object boardData)
    {
        Debug.Log("updating [" + lvlData.name + "] level data...");
    }

    /// <summary>
    /// Refuses to rebuild while cubes move or combine, leaving restarting set so that Update
    /// retries next frame; otherwise it tears down the board, resets stats and re-enters
    /// InitializeBoard.
    /// </summary>
    private void restartBoard()
    {
        if (isCubesMoving() || isCubesCombining())
        {
            Debug.LogError("please wait until the board is stable before restarting");
            return;
        }

        clearBoardData();
        // A new GameStats replaces the old one, so anything still holding the previous instance,
        // such as end-level handlers, keeps the old numbers.
        gameStats = new GameStats();

        createGameBoard();


        restarting = false;
        gameFlow.Start(Match3Flow.GameState.InitializeBoard);
    }

    /// <summary>
    /// Kills every layer object of normal tiles and returns it to the pool, destroys every tile
    /// object and removes all walls; afterwards each GameTile has null UserData until
    /// createGameBoard assigns new tiles.
    /// </summary>
    private void clearBoardData()
    {
        foreach (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
        {
            Tile tile = GetTileFromObject(gameTile.UserData);
            if (tile.IsNormal )
            {
                // 4 equals TILE_LAYER_MAX, so every layer is covered.
                for (int i = 0; i < 4; ++i )
                {
                    Transform gameObject = tile.GetObject(i);

                    // Comparing with false uses Unity's object truth test, which also skips slots
                    // whose object has been destroyed.
                    if ( false == gameObject )
                    {
                        continue;
                    }

                    Cube cube = GetCubeFromObject(gameObject);

                    cube.Kill();

                    despawnCube(gameObject, tile, i);
                }
            }

            Destroy(gameTile.UserData.gameObject);
            gameTile.UserData = null;
        }

        foreach (Transform wallObject in wallGrid.AllWallObjectsForDelete())
        {
            Wall wall = GetWallFromObject(wallObject);
            wall.Kill();

            despawnWall(wallObject);
        }
    }

    /// <summary>
    /// Switches to the scene named "AdvScene1" through M3SceneManager.
    /// </summary>
    public virtual void ExitLevel()
    {
        M3SceneManager.GetInstance().LoadScene("AdvScene1");
    }

    /// <summary>
    /// Destroys the remaining tile objects and walls, then all pools; tiles cleared earlier have
    /// null UserData and are skipped.
    /// </summary>
    protected virtual void OnDestroy()
    {
        foreach (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
        {
            if ( (null != gameTile.UserData) && (null != gameTile.UserData.gameObject) )
            {
                Destroy( gameTile.UserData.gameObject );
            }
        }

        foreach (Transform wallObject in wallGrid.AllWallObjectsForDelete())
        {
            if ( null == wallObject || null == wallObject.gameObject )
            {
                continue;
            }

            Wall wall = GetWallFromObject( wallObject );
            wall.Kill();

            despawnWall( wallObject );
        }

        objectPool.DestroyPools();
    }

    /// <summary>
    /// OnGUI runs outside Update's pair of flips, so positions here are already in world space and
    /// WorldToScreenPoint applies directly; GUI y grows downward, hence Screen.height minus the
    /// screen y.
    /// </summary>
    protected virtual void OnGUI()
    {
        foreach (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
        {
            Tile tile = GetTileFromObject(gameTile.UserData);
            if (false == tile.IsNormal)
            {
                continue;
            }

            // Objective tiles and blockers show their ToString text just above their screen
            // position.
            if ( tile is ObjectiveTile )
            {
                Vector3 pos = gameTile.UserData.position;
                Vector3 screenPos = MainCamera.WorldToScreenPoint(pos);
                GUI.Label(new Rect(screenPos.x - 50, Screen.height - screenPos.y - 75, 100, 100),
                    new GUIContent(tile.ToString()), cubeTextStyle);
            }

            for (int i = 0; i < TILE_LAYER_MAX; ++i )
            {
                Transform gameObject = tile.GetObject(i);
                if (false == gameObject)
                {
                    continue;
                }
                Cube cube = GetCubeFromObject(gameObject);

                if (cube is Blocker)
                {
                    Vector3 pos = gameObject.position;
                    Vector3 screenPos = MainCamera.WorldToScreenPoint(pos);

                    GUI.Label(new Rect(screenPos.x - 50, Screen.height - screenPos.y - 50, 100, 100),
                        new GUIContent(cube.ToString()), cubeTextStyle);
                }
            }
        }

        foreach (Transform wallObject in wallGrid.AllWallObjects())
        {
            Vector3 pos = wallObject.position;
            Vector3 screenPos = MainCamera.WorldToScreenPoint(pos);

            Wall wall = GetWallFromObject(wallObject);
            GUI.Label(new Rect(screenPos.x - 20, Screen.height - screenPos.y - 50, 40, 100),
                new GUIContent(wall.ToString()), cubeTextStyle);
        }

        // The analyzer view replaces the usual stats panel.
        if (ShowBoardAnalyzerData)
        {
            DrawBoardAnalyzerData(0, 0);
        }
        else
        {
            // The shared statsTextStyle is resized and realigned before each group of labels.
            statsTextStyle.fontSize = 25;
            statsTextStyle.alignment = TextAnchor.UpperLeft;
            GUI.Label(new Rect(20, 20, 100, 50), new GUIContent("Move Used:" + gameStats.MoveUsed + "/" + levelData.movesAvailable), statsTextStyle);
            GUI.Label(new Rect(20, 50, 100, 50), new GUIContent("Score:" + CalculateScore() + "/" + levelData.scoreObjective), statsTextStyle);

            statsTextStyle.fontSize = 15;
            statsTextStyle.alignment = TextAnchor.UpperRight;
            // One right-aligned line per cube prefab, 18 pixels apart, showing collected and
            // required counts.
            for (var i = 0; i < cubePrefabs.Length; ++i)
            {
                Cube cube = GetCubeFromObject(cubePrefabs[i]);
                int type = cube.Type;
                int cubesCount = gameStats.GetStat( getStatIndex(type) );
                int objective = levelData.collectCubesObjectives[i];
                GUI.Label(new Rect(MainCamera.pixelWidth - 120, 20 + 18 * i, 100, 50), new GUIContent(cubePrefabs[i].name + ": " + cubesCount + "/" + objective), statsTextStyle);
            }

            for (var i = 0; i < obstaclePrefabs.Length; ++i)
            {
                Blocker cube = GetCubeFromObject(obstaclePrefabs[i]) as Blocker;
                int blocakerCount = gameStats.GetStat( getStatIndex(cube) );
                int objective = levelData.breakObstaclesObjectives[i];
                GUI.Label(new Rect(MainCamera.pixelWidth - 280, 20 + 18 * i, 100, 50), new GUIContent(obstaclePrefabs[i].name + ": " + blocakerCount + "/" + objective), statsTextStyle);
            }

            // index counts only objective tile prefabs, so their lines stack without gaps, and the
            // tile objective line goes just below them.
            int index = 0;
            for (var i = 0; i < tilePrefabs.Length; ++i)
            {
                ObjectiveTile objectiveTile = GetTileFromObject(tilePrefabs[i]) as ObjectiveTile;
                if (false == objectiveTile)
                {
                    continue;
                }
                int objTileCount = gameStats.GetStat( getStatIndex(objectiveTile) );
                GUI.Label(new Rect(MainCamera.pixelWidth - 380, 20 + 18 * index, 100, 50), new GUIContent(tilePrefabs[i].name + ": " + objTileCount), statsTextStyle);
                index++;
            }

            if (levelData.collectObjectiveTile > 0)
            {
                // Collected objective tiles are those whose level has reached 0.
                int objTileCount = totalObjectiveTiles() - remainingObjectiveTiles();
                GUI.Label(new Rect(MainCamera.pixelWidth - 380, 20 + 18 * index, 100, 50), new GUIContent("Objective Tile: " + objTileCount + "/" + levelData.collectObjectiveTile), statsTextStyle);
            }

            // Only the first true condition is shown: a cleared level wins over out of moves,
            // which wins over no moves.
            string endLevelText = null;
            if (LevelCleared())
            {
                endLevelText = "LEVEL CLEARED";
            }
            else if (OutOfMoves())
            {
                endLevelText = "OUT OF MOVES";
            }
            else if (noMoreMoves)
            {
                endLevelText = "NO MORE MOVES!\nClick to shuffle.";
            }
            if (endLevelText != null)
            {
                statsTextStyle.fontSize = 50;
                statsTextStyle.alignment = TextAnchor.MiddleCenter;
                GUI.Label(new Rect(0, 0, MainCamera.pixelWidth, MainCamera.pixelHeight), new GUIContent(endLevelText), statsTextStyle);
            }

            // The close button appears only when the scene was opened from a level selection, not
            // standalone.
            if (StandAlone == false)
            {
                if (GUI.Button(new Rect(0, 0, 23, 23), new GUIContent("X")))
                {
                    ExitLevel();
                }
            }
        }
    }

    /// <summary>
    /// Lists the cube prefabs whose drop chance is above float.Epsilon, next to the analyzer's own
    /// text.
    /// </summary>
    protected virtual void DrawBoardAnalyzerData(int x = 0, int y = 0)
    {
        var cubes = new StringBuilder();
        for (var i = 0; i < cubePrefabs.Length; i++)
        {
            if(cubeDropChances[i] > float.Epsilon)
            {
                cubes.Append(cubePrefabs[i].name);
                cubes.Append("\n");
            }
        }
        GUI.Box(new Rect(x, y, 120, 100), cubes.ToString());
        GUI.Box(new Rect(x + 120, y, 500, 100), boardAnalyzer.ToString());
    }
    #endregion

    #region GameBoard Callback Functions
    /// <summary>
    /// Instantiates the tile prefab chosen in tilesIndexData at (x, y) in board space with z 4,
    /// behind the layer objects whose z values sit around 0 to 3.
    /// </summary>
    protected virtual Transform createTileCallback(uint x, uint y)
    {
        var index = tilesIndexData[y, x];
        return Instantiate(tilePrefabs[index], new Vector3((int)x, (int)y, 4.0f), Quaternion.identity);
    }

    /// <summary>
    /// Generates the starting layout in up to 20 attempts. Each attempt spawns configured or random
    /// cubes and obstacles, replaces matched cubes in repeated passes, and is kept only if no match
    /// remains and a valid move exists; otherwise the whole board is cleared and rebuilt for the
    /// next attempt. After the 20th rejection, which is also followed by a clear and rebuild, the
    /// loop ends with a warning.
    /// </summary>
    protected virtual void setupStartingCubes()
    {
        for (var i = 0; i < 20; ++i)
        {
            foreach (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
            {
                Tile tile = GetTileFromObject(gameTile.UserData);
                if (false == tile.IsNormal)
                {
                    continue;
                }

                int x = (int)gameTile.X;
                int y = (int)gameTile.Y;

                var cubeIndex = cubesIndexData[y, x];

                if ( cubeIndex == DEFAULT_DATA_INDEX ){
                    cubeIndex = getRandomCubeType();
                }
                else if ( cubeIndex == EMPTY_DATA_INDEX ){
                    // keep tile empty, no cube
                    continue;
                }
                // Indices past the cube prefabs are obstacles occupying the cube layer;
                // subtracting the cube count gives the obstacle prefab index.
                if (cubeIndex >= cubePrefabs.Length)
                {
                    cubeIndex -= cubePrefabs.Length;
                    // The spawn z starts at the layer number, and spawnObject adjusts it by row.
                    spawnCube(obstaclePrefabs[cubeIndex], gameTile, new Vector3((int)gameTile.X, (int)gameTile.Y, TILE_LAYER_CUBE));
                }
                else
                {
                    spawnCube(cubePrefabs[cubeIndex], gameTile, new Vector3((int)gameTile.X, (int)gameTile.Y, TILE_LAYER_CUBE));
                }

                // Cage, lower and bottom layers hold obstacle indices directly, with -1 meaning
                // none.
                cubeIndex = cagesIndexData[y, x];
                if ( cubeIndex >= 0)
                {
                    spawnObstacle( cubeIndex, gameTile, TILE_LAYER_TOP );
                }

                cubeIndex = lowerCubesIndexData[y, x];
                if (cubeIndex >= 0)
                {
                    spawnObstacle( cubeIndex, gameTile, TILE_LAYER_LOWER );
                }

                cubeIndex = bottomCubesIndexData[y,x];
                if ( cubeIndex >= 0 )
                {
                    spawnObstacle( cubeIndex, gameTile, TILE_LAYER_BOTTOM );
                }
            }

            for (var j = 0; j < 20; j++) // do 20 tries to remove combos
            {
                // Reset on every pass, so the acceptance check below sees only the result of the
                // last pass.
                combinationsCount = 0;
                checkForCombinations(removeMatchCallback);
                if (combinationsCount == 0)
                    break;
            }

            if (hasValidMoves() && combinationsCount == 0)
            {
                // this setup doesn't have a match and there is at least one valid move, 
                // so we stop generating the board
                setupWalls();
                // Walls are created only for the accepted layout, so rejected layouts never spawn
                // walls.
                return;
            }

            // the board has a match (or no moves left), clear the board and try again
            clearBoardData();
            // Recreating reparses the level data and makes new tile objects, so the next attempt
            // starts from the same configured cells with fresh random choices.
            createGameBoard();
        }

        Debug.LogWarning("Couldn't create a board with a valid move and no combination.");
    }

    /// <summary>
    /// An obstacle is spawned with its own layer number as z and stored in that layer.
    /// </summary>
    private void spawnObstacle(int prefabIndex, GameTile<Transform> gameTile, int layer)
    {
        spawnObject(obstaclePrefabs[prefabIndex], gameTile, new Vector3((int)gameTile.X, (int)gameTile.Y, layer), layer);
    }

    /// <summary>
    /// Each cell's wall text is read as four characters for the left, right, top and bottom edges,
    /// where '0' means none. In board space rows grow downward, so a top wall sits at y - 0.5 and a
    /// bottom wall at y + 0.5.
    /// </summary>
    private void setupWalls()
    {
        foreach (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
        {
            var x = (int) gameTile.X;
            var y = (int) gameTile.Y;

            var walls = wallsIndexData[y, x];
            if (walls[0] != '0')
            {
                createWall(Wall.Dir.Left, walls[0], x, y, verticalWallPrefab,
                    new Vector3(x - 0.5f, y, 1.0f));
            }
            if (walls[1] != '0')
            {
                createWall(Wall.Dir.Right, walls[1], x, y, verticalWallPrefab,
                    new Vector3(x + 0.5f, y, 1.0f));
            }
            if (walls[2] != '0')
            {
                createWall(Wall.Dir.Top, walls[2], x, y, horizontalWallPrefab,
                    new Vector3(x, y - 0.5f, 1.0f));
            }
            if (walls[3] != '0')
            {
                createWall(Wall.Dir.Bottom, walls[3], x, y, horizontalWallPrefab,
                    new Vector3(x, y + 0.5f, 1.0f));
            }
        }
    }

    /// <summary>
    /// Places a wall on one edge of cell (x, y): a digit character becomes its MaxLevel, so '2'
    /// gives a wall of level 2, and any other non-zero character makes it unbreakable. If the grid
    /// already reports a wall there, the new one is skipped with a warning and nothing is
    /// instantiated.
    /// </summary>
    private void createWall(Wall.Dir wallDir, char type, int x, int y, Transform wallPrefab, Vector3 pos)
    {
        if (wallGrid.HasWall(wallDir, x, y))
        {
            Debug.LogWarning("Cannot create wall (" + wallDir + ") at: [" + x + "," + y + "] - Wall already exist");
            return;
        }

        if(wallDir == Wall.Dir.Top)
        {
            // z is 1, minus a hundredth per row, minus half a hundredth; a top wall uses the
            // previous row, so it gets the same z as the bottom wall of the row above. At y 3 both
            // come out as 0.975, while the bottom wall of row 3 gets 0.965.
            pos.z = Mathf.Round(pos.z) - ((y - 1) * 0.01f) - 0.005f; // setting decimal precision to up to 100 tiles.
        } else {
            pos.z = Mathf.Round(pos.z) - (y * 0.01f) - 0.005f; // setting decimal precision to up to 100 tiles.
        }

        Transform wallObject = Instantiate(wallPrefab, pos, Quaternion.identity);
        Wall wall = GetWallFromObject(wallObject);

        int wallMaxLevel;
        // TryParse on a single character succeeds only for a digit.
        if (int.TryParse(type.ToString(), out wallMaxLevel) )
        {
            wall.MaxLevel = wallMaxLevel;
            wall.Reset();
        }
        else
        {
            wall.Unbreakable = true;
        }

        wallGrid.AddWall(wallDir, x, y, wallObject);
    }


    /// <summary>
    /// Entering InitializeBoard generates the starting layout; its update callback then waits for
    /// the cubes to land.
    /// </summary>
    protected virtual void initializeBoardTransitionCallback(GameFlow.State fromState)
    {
        setupStartingCubes();
    }

    /// <summary>
    /// Entering the idle state resets the move timer, cube speed, hint timer and selection, then
    /// checks for valid moves.
    /// </summary>
    protected virtual void waitForUserInputTransitionCallback(GameFlow.State fromState)
    {
        gameStats.ResetMoveTime();
        Cube.CubeSpeedMultiplier = 1;
        moveHintDelay = MOVE_HINT_DELAY;

        if ( pickedGameTile != null ) {
           OnCubeDeselected(GetCubeFromGameTile(pickedGameTile, TILE_LAYER_CUBE));
        }

        pickedGameTile = null;
        lastSwappedCubes[0] = null;
        lastSwappedCubes[1] = null;

        // hasValidMoves also refills hintTiles and hintSwap, so hints always describe the current
        // board.
        noMoreMoves = !hasValidMoves();

        // A settled board ends the level when it is won or out of moves, and the level starts again.
        if (LevelCleared()) { OnLevelCleared(); Restart(); }
        else if (OutOfMoves()) { OnNoMoreMoves(); Restart(); }
    }

    /// <summary>
    /// Once nothing falls, the new board passes through ResolveCombination before input is
    /// accepted.
    /// </summary>
    protected virtual GameFlow.State initializeBoardUpdateCallback()
    {
        // wait for all the cubes to stop falling
        if (isCubesMoving())
        {
            return gameFlow.GetState(Match3Flow.GameState.InitializeBoard);
        }

        return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
    }

    /// <summary>
    /// Each entry from RefillBoard counts a move and clears the selected tile; entries from other
    /// states, such as the first one after InitializeBoard, leave them alone.
    /// </summary>
    protected virtual void resolveCombinationTransitionCallback(GameFlow.State fromState)
    {
        if (fromState.Id == (int)Match3Flow.GameState.RefillBoard)
        {
            gameStats.TrackMove();
            pickedGameTile = null;
        }
    }

    /// <summary>
    /// While no cube is still combining, collects all matches and starts combining them; blockers
    /// next to combined cubes are broken and destroyed objects despawned every frame. It stays in
    /// this state until combining ends, then goes idle if nothing needs to fall, spawn or was just
    /// removed, and otherwise refills.
    /// </summary>
    protected virtual GameFlow.State updateResolveCombinationCallback()
    {
        if (false == isCubesCombining())
        {
            checkForCombinations(processMatchCallback);

            updateCubeCombinations();
        }

        breakBlockerByCombineRadius();
        bool isCubesDestroyed = despawnDestroyedCube();

        if (isCubesCombining())
        {
            return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
        }

        // isCubesMovementNeeded and isBoardRefillNeeded are dry runs with counting callbacks;
        // nothing moves or spawns here.
        return ( false == isCubesMovementNeeded() && false == isBoardRefillNeeded() && false == isCubesDestroyed )
            ? gameFlow.GetState(Match3Flow.GameState.WaitForUserInput)
            : gameFlow.GetState(Match3Flow.GameState.RefillBoard);
    }

    /// <summary>
    /// DragLink version: matches combine when the player releases a chain, so this only despawns
    /// finished objects and waits for combining to end before choosing the next state the same way
    /// as the standard version.
    /// </summary>
    protected virtual GameFlow.State noAutoCombineUpdateResolveCombinationCallback()
    {
        //====================================================
        //we dont need remove cubes automatically any more.
        //We check matches when finish in Drag List Mode.
        //====================================================

        bool isCubesDestroyed = despawnDestroyedCube();

        if (isCubesCombining())
        {
            return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
        }

        return (false == isCubesMovementNeeded() && false == isBoardRefillNeeded() && false == isCubesDestroyed)
            ? gameFlow.GetState(Match3Flow.GameState.WaitForUserInput)
            : gameFlow.GetState(Match3Flow.GameState.RefillBoard);
    }

    /// <summary>
    /// Turns every match gathered in combinationManager into combining cubes, then empties the
    /// manager so the next search starts fresh.
    /// </summary>
    protected virtual void updateCubeCombinations()
    {
        foreach (Combination<Transform> combination in combinationManager.Combinations)
        {
            foreach (LineMatch<Transform> match in combination.Matches)
            {
                ProcessMatch(match.Tiles);
            }
        }

        combinationManager.Clear();
    }

    /// <summary>
    /// Breaks any wall lying between the matched tiles that is not already breaking, then processes
    /// each tile on its own.
    /// </summary>
    protected virtual void ProcessMatch(List<GameTile<Transform>> gameTiles)
    {
        // check if the match have a wall in betweens
        foreach ( Transform wallObject in wallGrid.WallsInBetween(gameTiles))
        {
            Wall wall = GetWallFromObject( wallObject );

            if (false == wall.IsBreaking)
            {
                breakWall( wall );
            }
        }

        // remove the cubes
        foreach (var gameTile in gameTiles)
        {
            ProcessMatch(gameTile);
        }
    }

    /// <summary>
    /// A cage on top absorbs the match; otherwise a cube that is not already combining is combined,
    /// after the objective tile under it is collected.
    /// </summary>
    protected virtual void ProcessMatch(GameTile<Transform> gameTile)
    {
        if ( tryBreakCombinableCage( gameTile ) )
        {
            return;
        }

        Cube cube =  GetCubeFromGameTile(gameTile, TILE_LAYER_CUBE );
        if ( false == CanCombine( cube ) )
        {
            return;
        }

        Combine(gameTile, cube);
    }

    protected virtual bool CanCombine( Cube cube )
    {
        return ( cube != null ) && ( false == cube.IsCombining );
    }

    protected virtual void Combine( GameTile<Transform> gameTile, Cube cube )
    {
        tryCollectObjectiveTile(gameTile);
        CombineCube(cube);
    }

    /// <summary>
    /// Starts the cube's combine with a fixed 0.5 argument.
    /// </summary>
    protected virtual void CombineCube( Cube cube )
    {
        cube.Combine(0.5f);
    }

    /// <summary>
    /// Returns true whenever a cage component is present, even one already combining or flagged
    /// destroyed, so the caged cube below is not combined by that match; only a cage that is
    /// neither combining nor destroyed is told to break.
    /// </summary>
    protected virtual bool tryBreakCombinableCage( GameTile<Transform> gameTile )
    {
        Blocker Cage = GetCubeFromGameTile(gameTile, TILE_LAYER_TOP) as Blocker;

        if (false == Cage)
        {
            return false;
        }

        if ( false == Cage.IsCombining
          && false == Cage.IsDestroyed )
        {
            Cage.Break( 0 );
        }

        return true;
    }



    /// <summary>
    /// Collects one level from an objective tile that still has levels; a level of 0 means it is
    /// already collected.
    /// </summary>
    protected virtual bool tryCollectObjectiveTile(GameTile<Transform> gameTile)
    {
        Tile tile = GetTileFromObject(gameTile.UserData);
        ObjectiveTile objectiveTile = tile as ObjectiveTile;
        if (null == objectiveTile || objectiveTile.Level == 0)
        {
            return false;
        }

        objectiveTile.Collect();
        return true;
    }

    /// <summary>
    /// Each frame moves cubes down or sideways and spawns new ones above empty places; it returns
    /// to ResolveCombination only after a frame where nothing moved, either before or after
    /// spawning.
    /// </summary>
    protected GameFlow.State updateRefillBoardCallback()
    {
        updateCubesFall(moveTileCallback);

        // Captured before spawning: the check below needs both this value and the later one to be
        // false, so cubes still falling and cubes just spawned both keep the state in RefillBoard.
        bool moving = isCubesMoving();
        gameBoard.FillBoardWithNewCubes(spawnNewCubesCallback,
            canHoldCubeInTileCallback, isEmptyTileCallback, isBlockedTileCallback, isPassThroughTileCallback, getTileFeatureCallback);

        if (false == moving && false == isCubesMoving())
        {
            return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
        }

        return gameFlow.GetState(Match3Flow.GameState.RefillBoard);
    }

    /// <summary>
    /// Runs the refill search with a callback that only counts the tiles needing a cube.
    /// </summary>
    protected bool isBoardRefillNeeded()
    {
        spawnNewCubesCount = 0;
        gameBoard.FillBoardWithNewCubes(countSpawnNewCubesCallback,
            canHoldCubeInTileCallback, isEmptyTileCallback, isBlockedTileCallback, isPassThroughTileCallback, getTileFeatureCallback);

        return (spawnNewCubesCount > 0);
    }

    /// <summary>
    /// Runs the fall and slide search with a callback that counts moves without performing them.
    /// </summary>
    protected bool isCubesMovementNeeded()
    {
        tileMoveCount = 0;
        updateCubesFall(countMoveTileCallback);

        return (tileMoveCount > 0);
    }

    /// <summary>
    /// Despawns every destroyed object in any layer of normal tiles and every destroyed wall, and
    /// reports whether any tile object was despawned. The optional fx index into fxPrefabs is
    /// spawned only for objects on the cube layer.
    /// </summary>
    protected bool despawnDestroyedCube(int fx = -1)
    {
        bool isDestroyed = false;
        foreach  (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
        {
            Tile tile = GetTileFromObject( gameTile.UserData );
            if (false == tile.IsNormal)
            {
                continue;
            }

            for (int i = 0; i < TILE_LAYER_MAX; ++i )
            {
                if ( tryDespawnDestroyedCube( tile, i ) )
                {
                    isDestroyed = true;
                    if (i == TILE_LAYER_CUBE && fx >= 0)
                    {
                        spawnFx(fx, tile.transform.position);
                    }
                }
            }
        }

        foreach ( Transform wallObject in wallGrid.AllWallObjectsForDelete())
        {
            Wall wall = GetWallFromObject( wallObject );
            if (wall.IsDestroyed)
            {
                despawnWall( wallObject );
            }
        }

        return isDestroyed;
    }

    /// <summary>
    /// Only non-blocker cubes are counted as collected, and only before the level is cleared;
    /// blockers are counted when broken, in breakBlocker.
    /// </summary>
    private bool tryDespawnDestroyedCube(Tile tile, int layer )
    {
        Transform gameObject = tile.GetObject(layer);

        if ( false == gameObject )
        { 
            return false;
        }

        Cube cube = GetCubeFromObject(gameObject);

        if ( false == cube || false == cube.IsDestroyed )
        {
            return false;
        }

        if ( false == LevelCleared() && !(cube is Blocker) )
        {
            gameStats.TrackStat( getStatIndex( cube ) );
        }
        
        despawnCube( gameObject, tile, layer);

        return true;
    }

    /// <summary>
    /// Runs the fall pass and then the slide pass with the same callbacks, and returns true if
    /// either reports a moving cube.
    /// </summary>
    protected bool updateCubesFall(GameBoard<Transform>.MoveTileDelegate moveTile)
    {
        int cubesMoving = gameBoard.CalculateCubesFall(isBlockedTileCallback,
            hasMovableCubeCallback, isEmptyTileCallback, isPassThroughTileCallback, moveTile, getTileFeatureCallback);
        int cubesSliding = gameBoard.CalculateCubesSlide(isBlockedTileCallback,
            hasMovableCubeCallback, isEmptyTileCallback, isPassThroughTileCallback, moveTile, getTileFeatureCallback);

        return (cubesMoving + cubesSliding > 0);
    }

    /// <summary>
    /// Runs the horizontal and then the vertical match search, reporting each run through
    /// processMatch.
    /// </summary>
    protected void checkForCombinations(GameBoard<Transform>.ProcessMatchDelegate processMatch)
    {
        gameBoard.CalculateHorizontalMatches(getCubeTypeCallback,
            canHoldCubeInTileCallback, isEmptyTileCallback, isCombinableCallback, processMatch );
        gameBoard.CalculateVerticalMatches(getCubeTypeCallback,
            canHoldCubeInTileCallback, isEmptyTileCallback, isCombinableCallback, processMatch );
    }

    /// <summary>
    /// Rolls a cube prefab index weighted by the analyzer's adjusted chances, which are indexed by
    /// cube type. With weights 20, 30 and 50 for the three types in cubeTypes order and a roll of
    /// 45, the intervals are [0,20), [20,50) and [50,100), so index 1 is chosen. If no interval
    /// holds the roll, the last prefab index is returned.
    /// </summary>
    private int getRandomCubeType()
    {
        var dropChance = boardAnalyzer.GetAdjustedDropChance();
        var dropChanceTotal = dropChance.Sum();
        var rnd = UnityEngine.Random.Range(0, dropChanceTotal);
        float res = 0;
        for (var i = 0; i < cubeTypes.Length; i++)
        {
            var nextIndex = cubeTypes[i];
            float a = res; // set the left boundary
            res += dropChance[nextIndex]; // set the right boundary

            if (rnd >= a && rnd < res)
            {
                return i;
            }
        }
        return cubeTypes.Length - 1;
    }

    /// <summary>
    /// Re-analyses the board, then, for each cube with a collect objective, asks the analyzer to
    /// adjust its drop chance from the moves available and used, the objective and the count
    /// collected so far, optionally shaped by the named DropAISettings. It runs every frame while
    /// waiting for input.
    /// </summary>
    protected virtual void adjustDropChances()
    {
        boardAnalyzer.Analyze(getCubeTypeCallback,
            canHoldCubeInTileCallback, isEmptyTileCallback, isCombinableCallback);

        for (var i = 0; i < cubePrefabs.Length; i++)
        {
            int minObjective = levelData.collectCubesObjectives[i];
            if (minObjective == 0)
                continue;

            int cubeType = cubeTypes[i];
            int cubesCnt = gameStats.GetStat( getStatIndex( cubeType ) );

            DropAISettings dropAI = null;
            if ( (dropAISettings != null) && (dropAISettings.Length > 0) && (false == string.IsNullOrEmpty(levelData.dropAISetting)) )
            {
                // The indexer throws if the level names a setting that is not in the lookup.
                dropAI = dropAISettingsLookup[levelData.dropAISetting];
            }

            boardAnalyzer.AdjustDropChance(cubeType, levelData.movesAvailable, gameStats.MoveUsed, minObjective, cubesCnt, dropAI );
        }
    }

    /// <summary>
    /// Completion callbacks set animation states: spawned and fallen cubes bump, while shuffled,
    /// swapped and moved cubes go idle.
    /// </summary>
    protected virtual void CubeSpawnComplete(Cube cube, bool isHorizontal)
    {
        cube.ChangeState("Bump");
    }

    protected virtual void CubeFallComplete(Cube cube, bool isHorizontal)
    {
        cube.ChangeState("Bump");
    }

    protected virtual void CubeShuffleComplete(Cube cube, bool isHorizontal)
    {
        cube.ChangeState("Idle");
    }

    protected virtual void CubeSwapComplete(Cube cube, bool isHorizontal)
    {
        cube.ChangeState("Idle");
    }

    protected virtual void CubeMoveComplete(Cube cube, bool isHorizontal)
    {
        cube.ChangeState("Idle");
    }

    /// <summary>
    /// The dragged cube gets a 0.25 second countdown after each move, after which
    /// updatePickedUpCube switches it to Hold.
    /// </summary>
    protected virtual void SelectedCubeMoveComplete(Cube cube, bool isHorizontal)
    {
        holdCubeDelay = 0.25f;
    }

    /// <summary>
    /// Spawns one cube per tile the board asks to fill, stacking the spawn points above the board:
    /// with getDropHeightForRow returning -1, the first tile after reversal starts at row -2, the
    /// next at -3 and so on, and each falls to its own tile.
    /// </summary>
    private void spawnNewCubesCallback(List<GameTile<Transform>> tiles)
    {
        // spawn new cube on top out side the board
        int outOffset = 0;
        tiles.Reverse();
        foreach (var tile in tiles)
        {
            // get the x-Position
            var x = (int)tile.X;

            // A column with queued fixed drops takes the next queued index; otherwise, or when
            // that index is an obstacle or a marker, a random cube is rolled.
            bool isFixedCubeStack = ( cubeDropsQueue != null ) && ( cubeDropsQueue[x].Count > 0 );

            var nextCubeIndex = isFixedCubeStack ? cubeDropsQueue[x].Dequeue() : getRandomCubeType();
            if ( nextCubeIndex < 0 || nextCubeIndex >= cubePrefabs.Length )
            {
                nextCubeIndex = getRandomCubeType();
            }

            outOffset++;
            spawnCube(cubePrefabs[nextCubeIndex], tile, new Vector3(x, getDropHeightForRow(x) - outOffset, TILE_LAYER_CUBE));
        }
    }

    private Transform spawnCube(Transform prefab, GameTile<Transform> gameTile, Vector3 spawnPos)
    {
        return spawnObject( prefab, gameTile, spawnPos, TILE_LAYER_CUBE );
    }

    /// <summary>
    /// Places a prefab in the top layer, the slot used for cages.
    /// </summary>
    private Transform spawnCage(Transform prefab, GameTile<Transform> gameTile, Vector3 spawnPos)
    {
        return spawnObject( prefab, gameTile, spawnPos, TILE_LAYER_TOP );
    }
    
    /// <summary>
    /// Takes a pooled instance, resets it, sets it falling toward the tile's cell and stores it in
    /// the tile layer at once, so the board treats it as present while it is still animating in.
    /// </summary>
    private Transform spawnObject(Transform prefab, GameTile<Transform> gameTile, Vector3 spawnPos, int tileLayer)
    {
        int x = (int)gameTile.X;
        int y = (int)gameTile.Y;

        // z becomes the layer minus a hundredth per row of the spawn position, so lower rows of
        // the same layer get slightly smaller z: a cube-layer object spawned at row 4 gets 0.96,
        // and one spawned above the board at row -2 gets 1.02.
        spawnPos.z = Mathf.Round(spawnPos.z) - (spawnPos.y * 0.01f);

        Transform gameObject = objectPool.Spawn(prefab, spawnPos, Quaternion.identity);
        Cube cube = GetCubeFromObject(gameObject);
        cube.Reset();
        cube.ChangeState("Fall");
        cube.Move(x, y, CubeSpawnComplete, FastPlay);


        Tile tile = GetTileFromObject(gameTile.UserData);
        tile.SetObject(gameObject, tileLayer);
        return gameObject;
    }

    /// <summary>
    /// Effects are outside the board flip, so y is negated here to turn the board-space position
    /// into world space; with a positive delay the spawn is queued and null is returned.
    /// </summary>
    protected virtual Transform spawnFx(int prefabIndex, Vector3 spawnPos, float delay = 0.0f, object extraData = null )
    {
        Transform prefab = fxPrefabs[prefabIndex];

        spawnPos.y = -spawnPos.y;

        if (delay <= 0)
        {
            return Instantiate(prefab, spawnPos, Quaternion.identity);
        }

        delaySpawn(prefab, spawnPos, Quaternion.identity, delay);
        return null;
    }

    /// <summary>
    /// Variant that takes a rotation and lets the caller decide whether to negate y.
    /// </summary>
    protected virtual Transform spawnFx(int prefabIndex, Vector3 spawnPos, Quaternion rotation, bool flipY, float delay = 0.0f)
    {
        Transform fxPrefab = fxPrefabs[prefabIndex];

        if(flipY == true)
            spawnPos.y = - spawnPos.y;


        if (delay <= 0)
        {
            return Instantiate(fxPrefab, spawnPos, rotation );
        }

        delaySpawn(fxPrefab, spawnPos, rotation, delay );
        return null;
    }

    /// <summary>
    /// Queues the effect under EVENT_ID_SPAWN_FX so that spawnDelayManager instantiates it after
    /// the delay.
    /// </summary>
    protected void delaySpawn( Transform prefab, Vector3 spawnPos, Quaternion rotation, float delay )
    {
        var spawnData = new SpawnDelayData()
        {
            prefab = prefab,
            position = spawnPos,
            rotation = rotation
        };

        spawnDelayManager.AddEvent(delay, SpawnDelayData.EVENT_ID_SPAWN_FX, spawnData);
    }

    /// <summary>
    /// Returns the object to the pool and clears the tile slot, so the board sees that layer as
    /// empty.
    /// </summary>
    protected void despawnCube(Transform cubeObject, Tile tile, int layer )
    {
        objectPool.Despawn(cubeObject);
        tile.SetObject(null, layer);
    }

    /// <summary>
    /// Finds the wall's direction and cell in the grid, unregisters it and destroys the object;
    /// walls are not pooled.
    /// </summary>
    protected void despawnWall(Transform wallObject)
    {
        int x;
        int y;
        int z;
        int t;
        Wall.Dir walldir =  wallGrid.GetWallCoordinate( wallObject, out x, out y, out z, out t );

        wallGrid.RemoveWall(walldir, x, y);
        Destroy(wallObject.gameObject);
    }

    /// <summary>
    /// Breaks the wall on that edge only if one exists and it is neither breaking nor destroyed.
    /// </summary>
    protected void breakWall(Wall.Dir wallDir, int x, int y)
    {
        if ( false == wallGrid.HasWall( wallDir,  x,  y ) )
        {
            return;
        }

        Transform wallObject = wallGrid.GetUserData(wallDir, x, y);
        Wall wall = GetWallFromObject( wallObject );

        if ( false == wall.IsBreaking && false == wall.IsDestroyed )
        {
            breakWall( wall );
        }
    }

    protected virtual void breakWall( Wall wall )
    {
        wall.Break();
    }


    /// <summary>
    /// Exchanges the cube-layer objects of two tiles in the board data at once and animates both
    /// cubes across at CubeSwapSpeedMultiplier. The tiles are recorded, so calling this again with
    /// the same pair reverts the swap.
    /// </summary>
    protected virtual void swapCubes(GameTile<Transform> gameTileA, GameTile<Transform> gameTileB)
    {
        Tile tileA = GetTileFromObject(gameTileA.UserData);
        Tile tileB = GetTileFromObject(gameTileB.UserData);

        Transform cubeObject1 = tileA.GetObject(TILE_LAYER_CUBE);
        Transform cubeObject2 = tileB.GetObject(TILE_LAYER_CUBE);
        Cube cube1 = GetCubeFromObject(cubeObject1);
        Cube cube2 = GetCubeFromObject(cubeObject2);

        // Both slots are cleared before being reassigned crosswise.
        tileA.SetObject(null, TILE_LAYER_CUBE);
        tileB.SetObject(null, TILE_LAYER_CUBE);

        cube1.ChangeState("Switch");
        cube2.ChangeState("Switch");

        cube1.Move((int)gameTileB.X, (int)gameTileB.Y, CubeSwapSpeedMultiplier, CubeSwapComplete, FastPlay);
        cube2.Move((int)gameTileA.X, (int)gameTileA.Y, CubeSwapSpeedMultiplier, CubeSwapComplete, FastPlay);

        tileA.SetObject(cubeObject2, TILE_LAYER_CUBE);
        tileB.SetObject(cubeObject1, TILE_LAYER_CUBE);

        lastSwappedCubes[0] = gameTileA;
        lastSwappedCubes[1] = gameTileB;
    }

    /// <summary>
    /// Detaches and returns the object without despawning it; the caller must place it somewhere.
    /// </summary>
    protected Transform removeObjectFromTile( GameTile<Transform> gameTile, int layer )
    {
        Tile tile = GetTileFromObject( gameTile.UserData);
        Transform cubeObject = tile.GetObject(layer);
        tile.SetObject(null, layer);

        return cubeObject;
    }

    /// <summary>
    /// Selects the tile at (x, y) only if its cube layer holds a non-blocker cube and no cage is on
    /// top; otherwise pickedGameTile ends up null. Returns the selectable cube or null.
    /// </summary>
    protected Cube trySelectCube(int x, int y)
    {
        pickedGameTile = gameBoard[x, y];

        Cube cube = GetCubeFromGameTile( pickedGameTile, TILE_LAYER_CUBE );
        Cube Cage = GetCubeFromGameTile( pickedGameTile, TILE_LAYER_TOP ) as Blocker;

        if (cube != null && !(cube is Blocker) && Cage == null )
        {
            return cube;
        }

        pickedGameTile = null;
        return null;
    }

    /// <summary>
    /// Puts an object already lifted out of its tile into the target slot and animates it there;
    /// with forceMove, any animation still running is ended before the new Move starts.
    /// </summary>
    private void moveSelectedCube(Transform movingCubeObj, GameTile<Transform> toGameTile, int toLayer,  bool forceMove, float speedMultiplier)
    {
        Tile toTile = GetTileFromObject(toGameTile.UserData);

        toTile.SetObject(movingCubeObj, toLayer);
        Cube cube = GetCubeFromObject( movingCubeObj );
        if ( cube.IsMoving )
        {
            if ( forceMove )
            {
                cube.EndMove();
            }
        }

        cube.ChangeState("Move");
        cube.Move((int) toGameTile.X,(int)toGameTile.Y, speedMultiplier, SelectedCubeMoveComplete, FastPlay );
    }

    /// <summary>
    /// Moves a layer object between two tiles in the data immediately, then animates it with
    /// CubeMoveComplete; used to shift cubes along a drag path.
    /// </summary>
    private void moveCube(GameTile<Transform> fromGameTile, GameTile<Transform> toGameTile, int fromLayer, int toLayer, bool forceMove, float speedMultiplier)
    {  
        Tile fromTile = GetTileFromObject(fromGameTile.UserData);
        Tile toTile = GetTileFromObject(toGameTile.UserData);

        Transform movingCubeObj = fromTile.GetObject(fromLayer);
        toTile.SetObject(movingCubeObj, toLayer);
        fromTile.SetObject(null, fromLayer);

        Cube cube = GetCubeFromObject( movingCubeObj );

        if ( cube.IsMoving )
        {
            if ( forceMove )
            {
                cube.EndMove();
            }
        }

        cube.ChangeState("Move");
        cube.Move((int) toGameTile.X,(int)toGameTile.Y, speedMultiplier, CubeMoveComplete, FastPlay );   
    }

    /// <summary>
    /// Sets the object's z to the layer number plus offset, replacing the row-based adjustment that
    /// spawnObject applied.
    /// </summary>
    protected void offsetZOrder(GameTile<Transform> gameTile, int layer, float offset)
    {
        Tile tile = GetTileFromObject(gameTile.UserData);
        Transform transform = tile.GetObject(layer);
        var pos = transform.position;
        pos.z = layer + offset;
        transform.position = pos;
    }
    #endregion
    #region Board Analysis

    /// <summary>
    /// Row from which spawned cubes are stacked; the first spawned cube sits one row above this
    /// value. Subclasses can override it per column.
    /// </summary>
    protected virtual float getDropHeightForRow(int x)
    {
        return -1.0f;
    }
    #endregion

    #region Cube/Tile Callback Functions
    /// <summary>
    /// Blocked and blank tiles can never hold a cube.
    /// </summary>
    private bool canHoldCubeInTileCallback(GameTile<Transform> gameTile)
    {
        Tile tile = GetTileFromObject(gameTile.UserData);
        return tile.IsBlocked == false && tile.IsBlank == false;
    }

    /// <summary>
    /// Empty means a tile that can hold a cube but has nothing in its cube layer right now.
    /// </summary>
    private bool isEmptyTileCallback(GameTile<Transform> tile)
    {
        if (canHoldCubeInTileCallback(tile) == false)
            return false;

        Tile t = GetTileFromObject(tile.UserData);
        return t.IsEmpty(TILE_LAYER_CUBE);
    }

    /// <summary>
    /// A tile blocks movement when the tile itself is blocked, when its cube layer holds a
    /// stationary blocker, or when a cage sits over a cube; a non-stationary blocker returns false
    /// right away, even under a cage.
    /// </summary>
    private bool isBlockedTileCallback(GameTile<Transform> tile)
    {
        Tile t = GetTileFromObject(tile.UserData);
        if (t.IsBlocked)
        {
            return true;
        }

        Cube cube = GetCubeFromGameTile( tile, TILE_LAYER_CUBE );
        if (cube is Blocker)
        {
            var c = (Blocker)cube;
            return c.IsStationary;
        }

        Blocker cageCube = GetCubeFromGameTile( tile, TILE_LAYER_TOP ) as Blocker;

        return ( ( cageCube != null ) && ( cube != null ) ) ;

    }

    /// <summary>
    /// Blank tiles are passed through by moving cubes.
    /// </summary>
    private bool isPassThroughTileCallback(GameTile<Transform> gameTile)
    {
        Tile tile = GetTileFromObject(gameTile.UserData);
        return tile.IsBlank;
    }

    /// <summary>
    /// A cube can move if it exists, is not a stationary blocker and is not caged.
    /// </summary>
    protected bool hasMovableCubeCallback(GameTile<Transform> tile)
    {
        if (canHoldCubeInTileCallback(tile) == false)
            return false;

        Cube cube = GetCubeFromGameTile( tile, TILE_LAYER_CUBE );
        bool isCubeStationary = false;
        if ( cube is Blocker )
        {
                isCubeStationary = ( (Blocker)cube ).IsStationary;
        }


        Blocker cageCube = GetCubeFromGameTile( tile, TILE_LAYER_TOP ) as Blocker;

        return (cube != null && false == isCubeStationary && cageCube == null);
    }

    /// <summary>
    /// Combinable unless the cube is a blocker or a cage that cannot combine sits over it; an empty
    /// cube slot still counts as combinable here.
    /// </summary>
    private bool isCombinableCallback(GameTile<Transform> tile)
    {
        if (!canHoldCubeInTileCallback(tile))
            return false;

        Cube cube = GetCubeFromGameTile( tile, TILE_LAYER_CUBE );
        Blocker Cage = GetCubeFromGameTile( tile, TILE_LAYER_TOP ) as Blocker;

        return cube is Blocker == false && (Cage == null || Cage.IsCombinable);
    }

    /// <summary>
    /// Reads Type without a null check, so it must only be used on tiles whose cube layer is
    /// occupied.
    /// </summary>
    private int getCubeTypeCallback(GameTile<Transform> tile)
    {
        Cube cube = GetCubeFromGameTile( tile, TILE_LAYER_CUBE );
        return cube.Type;
    }

    /// <summary>
    /// Performs one fall, slide or portal step planned by the GameBoard: a cube still animating is
    /// skipped and false is returned, a change of column slides at double speed, and a move within
    /// the column falls. The cube is moved in the tile data right away, before its animation ends.
    /// </summary>
    private bool moveTileCallback(GameTile<Transform> gameTile, bool portalWarp)
    {
        Tile tile = GetTileFromObject(gameTile.UserData);
        Transform cubeObject = tile.GetObject(TILE_LAYER_CUBE);
        Cube cube = GetCubeFromObject(cubeObject);
        if (cube.IsMoving)
        {
            return false;
        }

        if ( portalWarp )
        {
            var targetPortalTile = checkPortalWarp(gameTile);
            if (targetPortalTile == null)
                return false;
            WarpCubeThroughPortal(gameTile, targetPortalTile);
            return true;
        }

        var targetX = (int)gameTile.TargetX;
        var targetY = (int)gameTile.TargetY;

        if (gameTile.X != gameTile.TargetX)
        {
            cube.ChangeState("Slide");
            cube.Move(targetX, targetY, 2.0f, CubeFallComplete, FastPlay);
        } else
        {
            cube.ChangeState("Fall");
            cube.Move(targetX, targetY, CubeFallComplete, FastPlay);
        }

        Tile targetTile = GetTileFromObject(gameBoard[targetX, targetY].UserData);

        tile.SetObject(null, TILE_LAYER_CUBE);
        targetTile.SetObject(cubeObject, TILE_LAYER_CUBE );
        return true;
    }

    /// <summary>
    /// Returns the first tile, scanning row by row, whose lower-layer portal has an exit with
    /// exitId equal to the entry portal's entryId, or null if there is none.
    /// </summary>
    protected GameTile<Transform> getPortalExitTile(Portal entryPortal)
    {
        foreach (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
        {
            var portal = GetCubeFromGameTile(gameTile, TILE_LAYER_LOWER) as Portal;

            if ( portal != null 
              && portal.HasExit 
              && portal.exitId == entryPortal.entryId)
            {
                return gameTile;
            }
        }

        return null;
    }

    /// <summary>
    /// A warp is allowed only when the exit tile's cube layer is empty.
    /// </summary>
    private GameTile<Transform> checkPortalWarp(GameTile<Transform> gameTile)
    {
        Portal entryPortal = GetCubeFromGameTile(gameTile, TILE_LAYER_LOWER) as Portal;
        GameTile<Transform> targetTile = getPortalExitTile(entryPortal);
        Tile exitTile = GetTileFromObject(targetTile.UserData);

        if (true == exitTile.IsEmpty(TILE_LAYER_CUBE))
        {
            return targetTile;
        }
        return null;
    }

    /// <summary>
    /// Retargets the entrance tile to the exit's target, starts a fast move at speed 5 with no
    /// completion callback, and moves the cube object from the entrance tile's cube slot into the
    /// exit tile's.
    /// </summary>
    protected virtual void WarpCubeThroughPortal(GameTile<Transform> gameTile, GameTile<Transform> exitTile)
    {
        gameTile.SetTarget(exitTile.TargetX, exitTile.TargetY);

        var targetX = (int)exitTile.TargetX;
        var targetY = (int)exitTile.TargetY;
        Tile entranceTile;
        Cube cube = GetCubeFromGameTile( gameTile, TILE_LAYER_CUBE, out entranceTile );


        cube.Move(targetX, targetY, 5f, null, FastPlay);

        Transform cubeObject = entranceTile.GetObject(TILE_LAYER_CUBE);

        entranceTile.SetObject(null, TILE_LAYER_CUBE);

        Tile targetTile = GetTileFromObject(exitTile.UserData);
        targetTile.SetObject(cubeObject, TILE_LAYER_CUBE );
    }

    /// <summary>
    /// Runs shorter than three are ignored; each longer run is recorded as a combination and
    /// counted in the stats.
    /// </summary>
    private void processMatchCallback(GameTile<Transform> startTile, int matchCount, int xDir, int yDir)
    {
        if (matchCount < 3)
            return;

        combinationManager.AddCombination(startTile, matchCount, xDir, yDir, getCubeTypeCallback);

        gameStats.TrackCombination();
    }

    protected void countMatchCallback(GameTile<Transform> startTile, int matchCount, int xDir, int yDir)
    {
        if (matchCount < 3)
            return;

        combinationsCount++;
    }

    /// <summary>
    /// Used while generating the board: for each run of three or more, replaces one randomly chosen
    /// cube of the run with a new random cube in place. For a run of 3 starting at (1, 2) going
    /// right, index 2 replaces the cube at (3, 2).
    /// </summary>
    private void removeMatchCallback(GameTile<Transform> startTile, int matchCount, int xDir, int yDir)
    {
        if (matchCount < 3)
            return;

        combinationsCount++;

        // The integer Random.Range excludes its maximum, so index runs from 0 to matchCount - 1.
        var index = UnityEngine.Random.Range(0, matchCount);
        int targetX = (int)(startTile.X + xDir * index);
        int targetY = (int)(startTile.Y + yDir * index);
        GameTile<Transform> gameTile = gameBoard[targetX, targetY];
        Tile tile = GetTileFromObject(gameTile.UserData);

        Transform gameObject = tile.GetObject(TILE_LAYER_CUBE);
        Vector3 pos = gameObject.position;

        Cube cube = GetCubeFromObject( gameObject );
        cube.Kill();

        despawnCube( gameObject, tile, TILE_LAYER_CUBE );
        spawnCube(cubePrefabs[getRandomCubeType()], gameTile, pos);
    }

    /// <summary>
    /// Counts a planned move, except a portal warp whose exit is occupied, which is reported as
    /// failed.
    /// </summary>
    protected bool countMoveTileCallback(GameTile<Transform> gameTile, bool portalWarp)
    {
        if( portalWarp && (checkPortalWarp(gameTile) == null ) )
        {
            return false;
        }

        tileMoveCount++;

        return true;
    }

    protected void countSpawnNewCubesCallback(List<GameTile<Transform>> tiles)
    {
        spawnNewCubesCount += tiles.Count;
    }

    /// <summary>
    /// Builds one tile's feature flags for the GameBoard: a cage on top, portal entry and exit from
    /// the lower layer, and one flag per wall edge. Non-normal tiles report none.
    /// </summary>
    private TileFeature getTileFeatureCallback(GameTile<Transform> gameTile)
    {
        TileFeature features = TileFeature.None;
        Tile tile = GetTileFromObject( gameTile.UserData );

        if ( false == tile.IsNormal )
        {
            return features;
        }

        Transform gameObject = tile.GetObject(TILE_LAYER_TOP);

        if ( gameObject )
        {
            features |= TileFeature.Cage;
        }

        Transform cubeBelow = tile.GetObject(TILE_LAYER_LOWER);

        if ( cubeBelow )
        {
            Cube cube = GetCubeFromObject(cubeBelow);
            var portal = cube as Portal;
            // Portal derives from Cube, a component, so this test is false both for null and for a
            // destroyed object.
            if ( portal )
            {
                if ( portal.HasEntry )
                {
                    features |= TileFeature.PortalIn;
                }

                if ( portal.HasExit )
                {
                    features |= TileFeature.PortalOut;
                }
            }
        }


        int X = (int)gameTile.X;
        int Y = (int)gameTile.Y;

        if ( wallGrid.HasWall(Wall.Dir.Left, X,Y) )
        {
            features |= TileFeature.WallLeft;
        }

        if ( wallGrid.HasWall(Wall.Dir.Right, X,Y ) )
        {
            features |= TileFeature.WallRight;
        }

        if ( wallGrid.HasWall(Wall.Dir.Top, X,Y ) )
        {
            features |= TileFeature.WallTop;
        }

        if ( wallGrid.HasWall(Wall.Dir.Bottom, X,Y ) )
        {
            features |= TileFeature.WallBottom;
        }

        return features;
    }
    #endregion

    #region Input

    /// <summary>
    /// Rounds the input position to a cell and negates y, so rows count downward as on the board:
    /// (2.3, -3.6) becomes (2, 4).
    /// </summary>
    protected Vector2 getInputPosition()
    {
        var input = M3InputManager.GetInstance().GetInputPosition();
        return new Vector2( Mathf.Round(input.x), -Mathf.Round(input.y) );
    }

    private bool getInputPressed()
    {
        return M3InputManager.GetInstance().GetInputPressed();
    }

    private bool getInputReleased()
    {
        return M3InputManager.GetInstance().GetInputReleased();
    }

    private bool getInputHold()
    {
        return M3InputManager.GetInstance().GetInputHold();
    }
    #endregion

    #region Selected Cube Callback Fucntion

    /// <summary>
    /// DragSwap uses the Pick and Drop states; the other styles use Select and Idle.
    /// </summary>
    protected virtual void OnCubeSelected( Cube cube )
    {
        cube.ChangeState(playStyle == PlayStyle.DragSwap ? "Pick" : "Select");
    }

    protected virtual void OnCubeDeselected( Cube cube )
    {
        cube.ChangeState(playStyle == PlayStyle.DragSwap ? "Drop" : "Idle");
    }
    #endregion

    #region Wait For User Input Functions
    /// <summary>
    /// Idle state: finishes a pending shuffle, adjusts drop chances, shuffles on request when no
    /// moves remain, selects a cube on press, moves to ProcessInput once a selected cube is held,
    /// and shows hints after MOVE_HINT_DELAY seconds.
    /// </summary>
    protected virtual GameFlow.State updateWaitForUserInputCallback()
    {
        // A finished shuffle goes to ResolveCombination so that any match it created is handled
        // before input resumes.
        if (shufflingCubes != null)
        {
            if (isCubesShuffling())
            {
                return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
            }

            shufflingCubes = null;
            return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
        }

        if (UnlimitedMoves == false && enableAdjustDropChances)
        {
            adjustDropChances();
        }

        var hold = getInputHold();
        var down = getInputPressed();
        var up = getInputReleased();

        if ( noMoreMoves && shouldShuffleBoard() )
        {
            shuffleBoard();
            noMoreMoves = false;
            return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
        }

        // This check runs before the current frame's press is handled, so a cube selected by this
        // press leads to ProcessInput on a later frame.
        if (hold && pickedGameTile != null)
        {
            return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
        }

        if (down)
        {
            Vector2 pos = getInputPosition();
            int x = (int)pos.x;
            int y = (int)pos.y;

            // A press clears the old selection first; trySelectCube sets it again only when the
            // pressed cell holds a selectable cube.
            pickedGameTile = null;
            if (gameBoard.IsPositionValid(x, y))
            {
                resetStartSwipePosition();

                trySelectCube(x, y);
            }
        }

        if (up == true)
        {
            pickedGameTile = null;
        }

        // The timer counts down by M3Time.deltaTime, and showHint resets it, so hints repeat every
        // MOVE_HINT_DELAY seconds while the player is idle.
        if ( moveHintDelay < 0 )
        {
            showHint();
        } else  {
            moveHintDelay -= M3Time.deltaTime;
        }

        return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
    }

    /// <summary>
    /// Override point; by default any press triggers the shuffle.
    /// </summary>
    protected virtual bool shouldShuffleBoard()
    {
        return getInputPressed();
    }
    #endregion

    #region ProcessInput By Draged and Link Functions
    /// <summary>
    /// On entering from the idle state, the selected tile starts the chain.
    /// </summary>
    private void matchByLinkProcessInputTransitionCallback(GameFlow.State fromState)
    {
        if (fromState.Id == (int) Match3Flow.GameState.WaitForUserInput)
        {
            linkedGameTiles.Add(pickedGameTile);
            OnCubeSelected(GetCubeFromGameTile(pickedGameTile, TILE_LAYER_CUBE));
        }
    }

    /// <summary>
    /// While the input is held, extends the chain to the neighbour of its last tile that lies under
    /// the finger, if that tile is normal, not locked by a non-combinable cage, holds a non-blocker
    /// cube of the first cube's type and is not yet linked. Moving back onto the second-to-last
    /// tile drops the last one. Releasing ends the chain.
    /// </summary>
    private GameFlow.State matchByLinkUpdateProcessInputCallback()
    {
        var hold = getInputHold();

        if (hold == false)
        {
            return finishLinkingCubes();
        }

        var pos = getInputPosition();
        var posX = (int)pos.x;
        var posY = (int)pos.y;

        
        var firstGameTile = linkedGameTiles.First();
        var firstCube = GetCubeFromGameTile(firstGameTile, TILE_LAYER_CUBE);
        var lastTile = linkedGameTiles.Last();
        foreach (var nextTile in gameBoard.SurroundingTiles((int)lastTile.X, (int)lastTile.Y))
        {

            if (nextTile.X != posX || nextTile.Y != posY)
            {
                continue;
            }

            Tile NextTile = GetTileFromObject(nextTile.UserData);

            if ( false == NextTile.IsNormal )
            {
                continue;
            }

            Transform CageObject = NextTile.GetObject(TILE_LAYER_TOP);
            if ( CageObject )
            {
                Blocker Cage = GetCubeFromObject(CageObject) as Blocker;

                if ( Cage &&  Cage.IsCombinable == false )
                {
                    continue;
                }
            }

            Transform cubeObject = NextTile.GetObject(TILE_LAYER_CUBE);
            if (null == cubeObject)
            {
                continue;
            }

            Cube nextCube = GetCubeFromObject(cubeObject);
            if ( nextCube is Blocker )
            {
                //dont move over blocker cube
                continue;
            }

            if (nextCube.Type != firstCube.Type)
            {
                continue;
            }

            if (linkedGameTiles.Contains(nextTile))
            {
                // remove last link if we moved the finger backwards
                if (linkedGameTiles.Count > 1)
                {
                    var lastTileIndex = linkedGameTiles.Count;
                    var lastTileIndex1 = lastTileIndex - 1;
                    var lastTileIndex2 = lastTileIndex - 2;
                    // Example: with chain A, B, C and the finger back on B, C is removed and
                    // deselected; moving onto A instead changes nothing.
                    if (nextTile == linkedGameTiles.ElementAt(lastTileIndex2))
                    {
                        var lastCube = GetCubeFromGameTile(linkedGameTiles[lastTileIndex1], TILE_LAYER_CUBE);
                        linkedGameTiles.RemoveAt(lastTileIndex1);
                        OnCubeDeselected(lastCube);
                    }
                }
            }
            else
            {
                linkedGameTiles.Add(nextTile);
                OnCubeSelected(nextCube);
                break;
            }
        }

        return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
    }

    /// <summary>
    /// Chains of fewer than three are deselected and dropped; longer chains are combined at once,
    /// with walls between them and nearby breakable blockers broken, and ResolveCombination then
    /// handles removal and refill.
    /// </summary>
    protected virtual GameFlow.State finishLinkingCubes()
    {
        if (linkedGameTiles.Count < 3)
        {
            //do nothing - dont combine when its less than 3 in a row
            foreach (var gameTile in linkedGameTiles)
            {
                var cube = GetCubeFromGameTile(gameTile, TILE_LAYER_CUBE);
                OnCubeDeselected(cube);
            }
            linkedGameTiles.Clear();
            return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
        }

        preProcessMatch(linkedGameTiles);

        ProcessMatch( linkedGameTiles );
        linkedGameTiles.Clear();
        breakBlockerByCombineRadius();
        return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
    }

    /// <summary>
    /// Hook for subclasses to act on the chain before it is combined; it does nothing here.
    /// </summary>
    protected virtual void preProcessMatch(List<GameTile<Transform>> linkedGameTiles )
    {

    }

    /// <summary>
    /// On entering from idle, records where the drag starts and picks the cube up.
    /// </summary>
    private void matchByDragProcessInputTransitionCallback(GameFlow.State fromState)
    {
        if (fromState.Id == (int) Match3Flow.GameState.WaitForUserInput)
        {
            startDragTile = pickedGameTile;
            holdCubeDelay = 0f;
            pickedUpCube = GetCubeFromGameTile(pickedGameTile, TILE_LAYER_CUBE);
            OnCubeSelected(pickedUpCube);
        }
    }

    private void initPathFindingData()
    {
        pathFinder = new PathFinder(gameBoard);
    }

    /// <summary>
    /// Counts holdCubeDelay down; when it crosses zero the cube switches to Hold once, and no
    /// further countdown runs until the next completed move sets it again.
    /// </summary>
    private void updatePickedUpCube()
    {
        if (holdCubeDelay <= 0)
        {
            return;
        }

        holdCubeDelay -= Time.deltaTime;
        if ( holdCubeDelay <= 0 )
        {
            pickedUpCube.ChangeState("Hold");
        }
    }

    /// <summary>
    /// While the input is held, each time the finger reaches another selectable cube within
    /// MAX_PATH_FIND_DISTANCE path nodes, the cubes along the path shift one node back and the
    /// dragged cube lands on the finger's tile. A release once all movement has stopped hands over
    /// to ResolveCombination.
    /// </summary>
    private GameFlow.State matchByDragUpdateProcessInputCallback()
    {
        var hold = getInputHold();

        if ( hold == false && false == isCubesMoving() )
            return finishedDraggingCube();

        updatePickedUpCube();

        Vector2 pos = getInputPosition();
        int posX = (int)pos.x;
        int posY = (int)pos.y;
        int startX = (int)startDragTile.X;
        int startY = (int)startDragTile.Y;

        // trySelectCube also overwrites pickedGameTile; a finger on the same tile, off the board,
        // or over an empty, caged, blocker or non-normal tile leaves the cube where it is.
        if ( ( posX == startX && posY == startY ) || 
            false == gameBoard.IsPositionValid( posX, posY ) ||
            null == trySelectCube(posX, posY) )
        {
            return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
        }

        LinkedList<PathFinder.PathTile> path = pathFinder.Search(startX, startY, posX, posY);

        if ( null == path || path.Count > MAX_PATH_FIND_DISTANCE )
        {
            return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
        }

        // For path nodes P0, P1, P2: P0's object is lifted out, P1's cube moves to P0, P2's cube
        // moves to P1, and the lifted object is then placed on P2.
        GameTile<Transform> toGameTile = null;
        Transform movingObject = null;
        foreach (var node in path)
        {
            if (toGameTile == null)
            {
                movingObject = removeObjectFromTile(node.gameTile, TILE_LAYER_CUBE);
            } else
            {
                moveCube(node.gameTile, toGameTile, TILE_LAYER_CUBE, TILE_LAYER_CUBE, true, 4f);
            }
            toGameTile = node.gameTile;

        }

        moveSelectedCube( movingObject, toGameTile, TILE_LAYER_CUBE, true, 4f );

        // The drag continues from the cube's new tile.
        startDragTile = toGameTile;

        return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
    }

    /// <summary>
    /// Drops the cube on its current tile and lets ResolveCombination look for matches; this mode
    /// makes no swap validity check.
    /// </summary>
    private GameFlow.State finishedDraggingCube()
    {
        var cube = GetCubeFromGameTile(startDragTile, TILE_LAYER_CUBE);
        OnCubeDeselected(cube);

        return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
    }
    #endregion

    #region ProcessInput By Standard Function
    /// <summary>
    /// Entering ProcessInput from idle shows the picked cube as selected.
    /// </summary>
    private void processInputTransitionCallback(GameFlow.State fromState)
    {
        if (fromState.Id == (int) Match3Flow.GameState.WaitForUserInput)
        {
            OnCubeSelected( GetCubeFromGameTile( pickedGameTile, TILE_LAYER_CUBE) );
        }
    }
    #endregion
    #region Smart Swipe Logic
    /// <summary>
    /// With SmartSwipe on, turns the drag since the press into a one-step direction: the longer
    /// axis wins if it exceeds SWIPE_THRESHOLD pixels, and the screen y is negated to match board
    /// rows. A drag from (100, 500) to (100, 440) with threshold 30 gives (0, 1), one row down;
    /// equal axes or short drags give zero.
    /// </summary>
    protected Vector2 postProcessInputPosForSwipeBehaviour()
    {
        if (SmartSwipe)
        {
            int dirX = 0;
            int dirY = 0;

            var screenPos = M3InputManager.GetInstance().GetScreenInputPosition();
            var dragVec = screenPos - swipeStartPoint;

            if (Mathf.Abs(dragVec.x) > SWIPE_THRESHOLD && Mathf.Abs(dragVec.x) > Mathf.Abs(dragVec.y))
            {
                dirX = System.Math.Sign(dragVec.x);
            }
            else if (Mathf.Abs(dragVec.y) > SWIPE_THRESHOLD && Mathf.Abs(dragVec.y) > Mathf.Abs(dragVec.x))
            {
                dirY = System.Math.Sign(-dragVec.y);
            }
            else
            {
                return Vector2.zero;
            }

            return new Vector2(dirX, dirY);
        }
        return Vector2.zero;
    }
    /// <summary>
    /// Records, in screen pixels, where the current press started.
    /// </summary>
    protected void resetStartSwipePosition() {
        swipeStartPoint = M3InputManager.GetInstance().GetScreenInputPosition();
    }
    #endregion
    #region GameScene Public Functions

    /// <summary>
    /// Besides the animation checks, this is also false while a restart is pending or no valid
    /// moves remain.
    /// </summary>
    public virtual bool CanMove()
    {
        return false == isCubesMoving()
            && false == isCubesShuffling()
            && false == isCubesCombining()
            && false == restarting
            && false == noMoreMoves;
    }

    /// <summary>
    /// Progress of one objective, as filled in by FillObjectivesStats.
    /// </summary>
    public struct ObjectiveData
    {
        public int iRequired;
        public int iCollected;
        public string sName;
    }

    /// <summary>
    /// Appends only objectives that are set: cube and obstacle targets above 0, tile collection
    /// when the board has objective tiles, and score when its target is above 0. Tile progress uses
    /// the number of objective tiles on the board as the requirement, not
    /// levelData.collectObjectiveTile.
    /// </summary>
    public virtual void FillObjectivesStats( List<ObjectiveData> Objectives )
    {
        //cubes objectives
        for (int i = 0; i < cubePrefabs.Length; ++i)
        {
            int type = cubeTypes[i];
            int cubesCounter = gameStats.GetStat( getStatIndex(type) );
            int objectiveCount = levelData.collectCubesObjectives[i];
            if (objectiveCount > 0)
            {
                var data = new ObjectiveData();
                data.iCollected = cubesCounter;
                data.iRequired = objectiveCount;
                data.sName = cubePrefabs[i].name + " collected";

                Objectives.Add( data );
            }
        }

        //blockers objectives
        for (int i = 0; i < obstaclePrefabs.Length; ++i)
        {
            Blocker cube = GetCubeFromObject(obstaclePrefabs[i]) as Blocker;
            int blockersCnt = gameStats.GetStat( getStatIndex(cube) );
            int objective = levelData.breakObstaclesObjectives[i];
            if (objective > 0)
            {
                var data = new ObjectiveData();
                data.iCollected = blockersCnt;
                data.iRequired = objective;
                data.sName = obstaclePrefabs[i].name + " collected";

                Objectives.Add( data );
            }
        }

        //objective tiles
        int total = totalObjectiveTiles();
        int collected = totalObjectiveTiles() - remainingObjectiveTiles();
        if ( total > 0 )
        {
            var data = new ObjectiveData();
            data.iCollected = collected;
            data.iRequired = total;
            data.sName = "Tiles collected";

            Objectives.Add( data );

        }

        int iRequired = levelData.scoreObjective;
        int iCollected = CalculateScore();
        if (iRequired > 0)
        {
            var data = new ObjectiveData();
            data.iCollected = iCollected;
            data.iRequired = iRequired;
            data.sName = "Score collected";

            Objectives.Add( data );
        }
    }
    /// <summary>
    /// Virtual player move: selects the source cube, swaps it with the adjacent tile at the
    /// destination if isSwapValid allows, and sends the flow straight to ResolveCombination. A
    /// refused swap sends the flow back to WaitForUserInput and returns false. Whether the swap
    /// makes a match is not checked here.
    /// </summary>
    public virtual bool EmulatePlayerMove( IGameTile SwapFrom, IGameTile SwapTo )
    {
        GameTile<Transform> gameTile = SwapFrom as GameTile<Transform>;

        bool IsValidMove = false;
        trySelectCube((int)SwapFrom.X, (int)SwapFrom.Y);  

        int posX = (int)SwapTo.X;
        int posY = (int)SwapTo.Y;
        if (shouldSwipe(posX, posY))
        {
            foreach (var nextTile in gameBoard.AdjacentTiles((int)SwapFrom.X, (int)SwapFrom.Y))
            {
                if (!isSwapValid(posX, posY, gameTile, nextTile))
                {
                    continue;
                }

                OnCubeDeselected(GetCubeFromGameTile(pickedGameTile, TILE_LAYER_CUBE));

                IsValidMove = true;
                swapCubes(gameTile, nextTile);
                break;
            }

            if(false == IsValidMove )
            {
                gameFlow.ChangeToState((int)Match3Flow.GameState.WaitForUserInput);
                return false;
            }
        }

        gameFlow.ChangeToState( (int)Match3Flow.GameState.ResolveCombination );
        return true;
    }
    /// <summary>
    /// Standard mode: once a swap is made and its animation has stopped, it is kept if it creates a
    /// match or AllowInvalidMove is set; otherwise it is reverted and the state waits for the
    /// revert to finish. Before any swap, the held finger or a swipe chooses the neighbour to swap
    /// with, and a press on a cell that is not a valid neighbour reselects there or returns to
    /// idle.
    /// </summary>
    protected virtual GameFlow.State updateProcessInputCallback()
    {
        var hold = getInputHold();
        var down = getInputPressed();
        var up = getInputReleased();

        var isBusy = isCubesMoving(); 
        if (invalidMove)
        {
            if (isBusy)
            {
                return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
            }
            invalidMove = false;
            return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
        }

        // With SmartSwipe, a pending swap is judged without waiting for release.
        if ( SmartSwipe || hold == false || up == true)
        {
            if (isBusy == false && lastSwappedCubes[0] != null)
            {
                combinationsCount = 0;
                // A dry count of matches on the swapped board decides whether the swap stands.
                checkForCombinations(countMatchCallback);
                if (AllowInvalidMove || combinationsCount > 0)
                {
                    return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
                }

                //return to sender
                invalidMove = true;
                revertInvalidMove();
                return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
            }
        }



        if (isBusy == false)
        {
            if (hold == true && lastSwappedCubes[0] == null)
            {
                Vector2 pos = getInputPosition();
                int posX = (int)pos.x;
                int posY = (int)pos.y;

                bool IsValidMove = false;


                
                if ( down )
                {
                    resetStartSwipePosition();
                }

                // A recognised swipe replaces the finger cell with the selected tile plus one
                // step, so a swipe toward a neighbour counts before the finger reaches it.
                var delta = postProcessInputPosForSwipeBehaviour();

                if (delta != Vector2.zero)
                {
                    posX = (int)(pickedGameTile.X + delta.x);
                    posY = (int)(pickedGameTile.Y + delta.y);
                }

                if (shouldSwipe(posX, posY))
                {
                    // Only the adjacent tile equal to the target cell can pass isSwapValid, so at
                    // most one swap happens.
                    foreach (var nextTile in gameBoard.AdjacentTiles((int)pickedGameTile.X, (int)pickedGameTile.Y))
                    {
                        if (!isSwapValid(posX, posY, pickedGameTile, nextTile))
                        {
                            continue;
                        }

                        IsValidMove = true;

                        OnCubeDeselected(GetCubeFromGameTile(pickedGameTile, TILE_LAYER_CUBE));

                        swapCubes(pickedGameTile, nextTile);
                        break;
                    }

                    if (IsValidMove == false)
                    {
                        // A press that matched no neighbour is taken as a new selection attempt on
                        // the pressed cell.
                        if ( down )
                        {
                            OnCubeDeselected(GetCubeFromGameTile(pickedGameTile, TILE_LAYER_CUBE));

                            if (gameBoard.IsPositionValid(posX, posY))
                            {
                                Cube trySelect = trySelectCube(posX, posY);

                                if (trySelect != null)
                                {
                                    OnCubeSelected(GetCubeFromGameTile(pickedGameTile, TILE_LAYER_CUBE));
                                    resetStartSwipePosition();
                                    return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
                                }
                                else
                                {
                                    return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
                                }
                            }
                            else
                            {
                                    return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
                            }
                        }
                    }
                }
            }
        }
        return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
    }

    /// <summary>
    /// Override point for vetoing a swap attempt; it always allows one here.
    /// </summary>
    protected virtual bool shouldSwipe(int x, int y)
    {
        return true;
    }

    /// <summary>
    /// A swap target must be the cell under the input, a normal tile holding a non-blocker cube,
    /// with no blocker on top and no wall on the shared edge.
    /// </summary>
    protected virtual bool isSwapValid( int inputX, int inputY, GameTile<Transform> selectedTile, GameTile<Transform> swapTile)
    {
        Cube cube = GetCubeFromGameTile( swapTile, TILE_LAYER_CUBE );

        if ( null == cube )
        {
            return false;
        } 

        if (swapTile.X != inputX || swapTile.Y != inputY)
        {
            return false;
        }

        if (false == GetTileFromObject(swapTile.UserData).IsNormal)
        {
            return false;
        }

        if (cube is Blocker)
        {
            return false;
        }

        Cube Cage = GetCubeFromGameTile( swapTile, TILE_LAYER_TOP );
        if ( Cage is Blocker)
        {
            return false;
        }

        var wall = wallGrid.GetWallInBetween(
            (int)selectedTile.X, (int)selectedTile.Y, (int)swapTile.X, (int)swapTile.Y);
        if (wall != Wall.Dir.None)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Swaps the same pair back; swapCubes records them again as the last swap.
    /// </summary>
    protected virtual void revertInvalidMove()
    {
        swapCubes(lastSwappedCubes[0], lastSwappedCubes[1]);
    }

    /// <summary>
    /// Only the cube layer is checked, and destroyed cubes do not count as moving.
    /// </summary>
    protected bool isCubesMoving()
    {
        foreach (var gameTile in gameBoard.AllTilesByRow())
        {
            var cube = GetCubeFromGameTile( gameTile, TILE_LAYER_CUBE );
            if ( cube != null && cube.IsMoving && false == cube.IsDestroyed )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Override point; by default shuffling means any cube is still moving.
    /// </summary>
    protected virtual bool isCubesShuffling()
    {
        return isCubesMoving();
    }

    /// <summary>
    /// Any layer object that is combining, or destroyed but not yet despawned, counts.
    /// </summary>
    protected bool isCubesCombining()
    {
        foreach (var gameTile in gameBoard.AllTilesByRow())
        {
            for ( int i = 0; i < TILE_LAYER_MAX; ++i )
            {
                var cube = GetCubeFromGameTile( gameTile, i );

                if ( cube != null )
                {
                    if ( cube.IsCombining || cube.IsDestroyed )
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// These static helpers fetch components from board objects and do not check their input for
    /// null.
    /// </summary>
    public static Tile GetTileFromObject(Transform gameObject)
    {
        return gameObject.GetComponent<Tile>();
    }

    public static Cube GetCubeFromObject(Transform gameObject)
    {
        return gameObject.GetComponent<Cube>();
    }

    /// <summary>
    /// Returns null for a non-normal tile or an empty slot, but always sets tile to the Tile
    /// component, even for non-normal tiles.
    /// </summary>
    public static Cube GetCubeFromGameTile( GameTile<Transform> gameTile, int tileLayer, out Tile tile )
    {
        Transform gameObject = gameTile.UserData;
        tile = GetTileFromObject( gameObject );
        if ( false == tile.IsNormal )
        {
            return null;

        }

        Transform cubeObject = tile.GetObject(tileLayer);

        return ( false == cubeObject) ? null : GetCubeFromObject(cubeObject);
    }

    public static Cube GetCubeFromGameTile(GameTile<Transform> gameTile, int tileLayer)
    {
        Tile tile;
        return GetCubeFromGameTile( gameTile, tileLayer, out tile );
    }

    public static Wall GetWallFromObject(Transform wallObject)
    {
        return wallObject.GetComponent<Wall>();
    }
    /// <summary>
    /// Speed grows linearly with the seconds since the last move and is capped at
    /// MAX_CUBE_SPEED_MULTIPLIER: with CubeSpeedUpRate 0.5, 2 seconds gives 2.0 and 10 seconds
    /// gives 3. FastPlay uses MAX_CUBE_SPEED instead.
    /// </summary>
    protected void adjustCubeSpeed()
    {
        var time = Time.time - gameStats.LastMoveTime;
        if (FastPlay == false)
        {
            Cube.CubeSpeedMultiplier = Mathf.Min(1 + (time * CubeSpeedUpRate), MAX_CUBE_SPEED_MULTIPLIER);
        } else {
            Cube.CubeSpeedMultiplier = MAX_CUBE_SPEED;
        }
    }

    /// <summary>
    /// Moves are delivered through newFound, and the return value is 0 in every case.
    /// </summary>
    public virtual int FindAllPossibleMoves(IGameBoard.OnNewMoveFoundDelegate newFound)
    {
        gameBoard.FindAllPossibleMoves(getCubeTypeCallback, hasMovableCubeCallback,
            canHoldCubeInTileCallback, isEmptyTileCallback, isCombinableCallback, getTileFeatureCallback, newFound );
        return 0;
    }

    /// <summary>
    /// Also stores the move it finds in hintTiles and hintSwap for showHint.
    /// </summary>
    protected virtual bool hasValidMoves()
    {
        return gameBoard.FindValidMoveBySwap( getCubeTypeCallback, hasMovableCubeCallback,
            canHoldCubeInTileCallback, isEmptyTileCallback, isCombinableCallback, getTileFeatureCallback, hintTiles, hintSwap );
    }

    /// <summary>
    /// Resets the delay and plays a hint on each tile of the stored move.
    /// </summary>
    protected virtual void showHint()
    {
        moveHintDelay = MOVE_HINT_DELAY;
        foreach (var gameTile in hintTiles)
        {
            playHintForTile( gameTile );
        }
    }

    /// <summary>
    /// The effect position is in board space, and spawnFx converts it to world space.
    /// </summary>
    protected virtual void playHintForTile(GameTile<Transform> gameTile)
    {
        if ( hintFxPrefab >= 0)
        {
            spawnFx( hintFxPrefab, new Vector3((int)gameTile.X, (int)gameTile.Y, 0));
        } else {
            Debug.Log("HINT: ["+gameTile.X+","+gameTile.Y+"]");
        }

        Cube cube = GetCubeFromGameTile( gameTile, TILE_LAYER_CUBE );
        cube.ChangeState("Hint", 1);
    }

    public virtual int CountCollectedCube(Cube cube)
    {
        return gameStats.GetStat( getStatIndex(cube) );
    }

    /// <summary>
    /// Stat indices: cube types use their Type value, blockers start at cubePrefabs.Length + 1, and
    /// objective tiles follow the obstacles. With 5 cubes and 3 obstacles, the third obstacle maps
    /// to 8 and the first objective tile prefab to 9.
    /// </summary>
    public virtual int getStatIndex(Cube cube)
    {
        if (cube is Blocker)
        {
            return getStatIndex( cube as Blocker );
        }

        return getStatIndex(cube.Type);
    }

    /// <summary>
    /// A cube type's stat index is the type value itself.
    /// </summary>
    public virtual int getStatIndex( int cubeType )
    {
        return cubeType;
    }

    /// <summary>
    /// Matches the blocker by prefab name or by the name Unity gives an instantiated copy, the
    /// prefab name plus "(Clone)"; results are cached under the object's name, and -1 is returned
    /// when no obstacle prefab matches.
    /// </summary>
    public virtual int getStatIndex(Blocker blocker)
    {
        if ( cachedStatIndex.ContainsKey(blocker.name) )
        {
            return cachedStatIndex[blocker.name];
        }
        int index = cubePrefabs.Length + 1;
        for (int i = 0; i < obstaclePrefabs.Length; i++)
        {
            if (obstaclePrefabs[i].name == blocker.name || obstaclePrefabs[i].name + "(Clone)" == blocker.name )
            {
                cachedStatIndex[blocker.name] = index+i;
                return cachedStatIndex[blocker.name];
            }
        }

        return -1;
    }

    public virtual int getStatIndex(ObjectiveTile tile)
    {
        if ( cachedStatIndex.ContainsKey(tile.name) )
        {
            return cachedStatIndex[tile.name];
        }
        // j counts only objective tile prefabs, so other tile prefabs between them leave no gaps
        // in the index range.
        int index = cubePrefabs.Length + obstaclePrefabs.Length + 1;
        for (int i = 0, j = 0; i < tilePrefabs.Length; i++)
        {
            ObjectiveTile otile = GetTileFromObject(tilePrefabs[i]) as ObjectiveTile;
            if (false == otile)
            {
                continue;
            }

            if (tilePrefabs[i].name == tile.name || tilePrefabs[i].name + "(Clone)" == tile.name )
            {
                cachedStatIndex[tile.name] = index+j;
                return cachedStatIndex[tile.name];
            }
            ++j;
        }

        return -1;
    }

    /// <summary>
    /// Every cube prefab must reach its target, and a target of 0 passes at once.
    /// </summary>
    protected virtual bool collectCubesObjectivesCleared()
    {
        for (var i = 0; i < cubePrefabs.Length; i++)
        {
            int type = cubeTypes[i];
            int cubesCounter = gameStats.GetStat( getStatIndex(type) );
            int objectiveCount = levelData.collectCubesObjectives[i];
            if (cubesCounter < objectiveCount)
                return false;
        }

        return true;

    }

    protected virtual bool breakObstaclesObjectivesCleared()
    {
        for (var i = 0; i < obstaclePrefabs.Length; i++)
        {
            Blocker cube = GetCubeFromObject(obstaclePrefabs[i]) as Blocker;
            int blockersCnt = gameStats.GetStat( getStatIndex(cube) );
            int objective = levelData.breakObstaclesObjectives[i];
            if (blockersCnt < objective)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The number of fully collected tiles must reach collectObjectiveTile; with a target of 0 this
    /// always passes.
    /// </summary>
    protected virtual bool collectObjectiveTilesCleared()
    {
        var remaining = totalObjectiveTiles() - remainingObjectiveTiles();
        return remaining >= levelData.collectObjectiveTile;
    }

    public bool IsObjectiveTilesCleared()
    {
        return collectObjectiveTilesCleared();
    }

    protected virtual bool scoreObjectiveCleared()
    {
        return CalculateScore() >= levelData.scoreObjective;
    }

    public virtual int CalculateScore()
    {
        return gameStats.Score;
    }

    /// <summary>
    /// Counts the objective tiles on the board; remainingObjectiveTiles counts those with Level
    /// above 0, and the Level variants sum MaxLevel or Level instead.
    /// </summary>
    protected int totalObjectiveTiles()
    {
        int count = 0;
        foreach (var gameTile in gameBoard.AllTilesByRow())
        {
            var tile = GetTileFromObject(gameTile.UserData) as ObjectiveTile;
            if (tile)
            {
                count++;
            }
        }
        return count;
    }

    protected int totalObjectiveTilesLevel()
    {
        int count = 0;
        foreach (var gameTile in gameBoard.AllTilesByRow())
        {
            var tile = GetTileFromObject(gameTile.UserData) as ObjectiveTile;
            if (tile)
            {
                count += tile.MaxLevel;
            }
        }
        return count;
    }

    protected int remainingObjectiveTiles()
    {
        int count = 0;
        foreach (var gameTile in gameBoard.AllTilesByRow())
        {
            var tile = (GetTileFromObject(gameTile.UserData) as ObjectiveTile);
            if (tile && tile.Level > 0)
            {
                count++;
            }
        }
        return count;
    }

    protected int remainingObjectiveTilesLevel()
    {
        int count = 0;
        foreach (var gameTile in gameBoard.AllTilesByRow())
        {
            var tile = GetTileFromObject(gameTile.UserData) as ObjectiveTile;
            if (tile)
            {
                count += tile.Level;
            }
        }
        return count;
    }

    public int CountCollectedObjectiveTiles()
    {
        return totalObjectiveTiles() - remainingObjectiveTiles();
    }

    /// <summary>
    /// A limit of 0 never runs out.
    /// </summary>
    public virtual bool OutOfMoves()
    {
        return levelData.movesAvailable > 0 && gameStats.MoveUsed >= levelData.movesAvailable;
    }

    public virtual int MovesUsed()
    {
        return gameStats.MoveUsed;
    }

    /// <summary>
    /// With unlimited moves (0 available) this goes negative as moves are used.
    /// </summary>
    public virtual int MovesLeft()
    {
        return levelData.movesAvailable - gameStats.MoveUsed;
    }

    /// <summary>
    /// All four objective checks must pass; targets left at 0 do not stand in the way.
    /// </summary>
    public virtual bool LevelCleared()
    {
        return
            scoreObjectiveCleared() &&
            collectCubesObjectivesCleared() &&
            breakObstaclesObjectivesCleared() &&
            collectObjectiveTilesCleared();
    }

    /// <summary>
    /// Shuffles the movable cubes up to 20 times until the result has a valid move and no match.
    /// Each try stops running cube animations, clears targets, starts a new shufflingCubes grid and
    /// lets the board assign new positions through shuffleCube. After 20 failures the last shuffle
    /// stays and a warning is logged.
    /// </summary>
    protected virtual void shuffleBoard()
    {
        gameStats.TrackShuffle();

        for (int i = 0; i < 20; i++) // do 20 tries to avoid combos
        {
            foreach (var gameTile in gameBoard.AllTilesByRow())
            {
                gameTile.ClearTarget();
                var cube = GetCubeFromGameTile(gameTile, TILE_LAYER_CUBE);
                if (cube && cube.IsMoving)
                {
                    cube.ResetMovement();
                }
            }

            shufflingCubes = new Transform[BoardHeight, BoardWidth];
            gameBoard.ShuffleBoard( hasMovableCubeCallback, shuffleCube );

            var hasValidMoves = false;
            hasValidMoves = this.hasValidMoves();

            combinationsCount = 0;
            checkForCombinations(countMatchCallback);

            if (hasValidMoves && combinationsCount == 0)
            {
                return;
            }
        }

        Debug.LogWarning("Couldn't shuffle board and avoid combination.");
    }

    /// <summary>
    /// Moves one cube to its target cell in a way that survives cycles: the cube already at the
    /// target is saved in shufflingCubes before being replaced, and a source whose cube was saved
    /// earlier supplies that saved cube. For a two-tile cycle A to B and B to A, moving A saves B's
    /// cube, puts A's cube in B and clears A; moving B then takes the saved B cube into A and
    /// leaves B holding A's cube.
    /// </summary>
    private void shuffleCube(GameTile<Transform> gameTile )
    {
        int fromX = (int)gameTile.X;
        int fromY = (int)gameTile.Y;
        int targetX = (int)gameTile.TargetX;
        int targetY = (int)gameTile.TargetY;

        Tile fromTile = GetTileFromObject(gameBoard[fromX, fromY].UserData);
        Tile toTile = GetTileFromObject(gameBoard[targetX, targetY].UserData);

        Transform gameObject1 = toTile.GetObject(TILE_LAYER_CUBE);
        shufflingCubes[targetY, targetX] = gameObject1;
        toTile.SetObject(null, TILE_LAYER_CUBE);

        Transform gameObject2 = shufflingCubes[fromY, fromX] ?? fromTile.GetObject(TILE_LAYER_CUBE);

        Cube cube2 = GetCubeFromObject(gameObject2);
        moveCubeForShuffle(cube2, (int)gameTile.TargetX, (int)gameTile.TargetY);
        toTile.SetObject(gameObject2, TILE_LAYER_CUBE);

        // A saved entry means this cell has already received another cube, so it must not be
        // cleared.
        if (shufflingCubes[fromY, fromX] == null)
        {
            fromTile.SetObject(null, TILE_LAYER_CUBE);
        }
    }

    protected virtual void moveCubeForShuffle(Cube cube, int targetX, int targetY)
    {
        cube.ChangeState("Shuffle");
        cube.Move(targetX, targetY, CubeShuffleComplete, FastPlay );
    }

    /// <summary>
    /// Breaks each cube-layer blocker that is breakable by combine radius and not already breaking
    /// when any adjacent non-blocker cube has just combined.
    /// </summary>
    protected void breakBlockerByCombineRadius()
    {
        foreach(GameTile<Transform> tile in gameBoard.AllTilesByRow() )
        {
            Blocker blocker = GetCubeFromGameTile( tile, TILE_LAYER_CUBE ) as Blocker;
            if ( null == blocker || false == blocker.BreakableByCombineRadius )
            {
                continue;
            }

            foreach(GameTile<Transform> nextTile in gameBoard.AdjacentTiles( (int)tile.X, (int)tile.Y) )
            {
                var cube = GetCubeFromGameTile(nextTile, TILE_LAYER_CUBE );
                if ( null == cube
                  || cube is Blocker )
                {
                    continue;
                }

                if ( cube.JustCombined && false == blocker.IsBreaking )
                {
                    breakBlocker( blocker );
                }
            }
        }
    }

    /// <summary>
    /// Adds the score returned by Break, and counts the blocker as destroyed only once its level
    /// reaches 0.
    /// </summary>
    protected virtual void breakBlocker(Blocker blocker, float delay = 0f)
    {
        gameStats.TrackScore(blocker.Break(delay));

        if ( blocker.Level <= 0 )
        {
            gameStats.TrackStat( getStatIndex(blocker) );
        }
    }

    /// <summary>
    /// Returns 0 when no cube prefab has that name.
    /// </summary>
    protected int getCubeTypeFromName(string prefabName)
    {
        foreach (Transform cubeObj in cubePrefabs)
        {
            if (cubeObj.name != prefabName)
                continue;

            var cube = GetCubeFromObject(cubeObj);
            return cube.Type;
        }

        return 0;
    }

    /// <summary>
    /// Centres the camera over the board in world space, where rows run along negative y: on a 6 by
    /// 7 board it moves to (2.5, -3) before CameraOffset is added, and z is kept.
    /// </summary>
    protected virtual void setupCamera()
    {
        MainCamera.transform.position = new Vector3(BoardWidth / 2f - 0.5f, -(BoardHeight / 2f - 0.5f), MainCamera.transform.position.z);
        MainCamera.transform.position += (Vector3) CameraOffset;
    }

    /// <summary>
    /// Negates the y of every tile object, of every object in every layer of normal tiles and of
    /// every wall, switching between board space and world space; running it twice restores the
    /// original positions, which is why Update calls it in pairs.
    /// </summary>
    public virtual void flipBoardCoordinates()
    {
        foreach (GameTile<Transform> gameTile in gameBoard.AllTilesByRow())
        {
            var gameObject = gameTile.UserData;

            var position = gameObject.position;
            position.y = -position.y;
            gameObject.position = position;

            Tile tile = GetTileFromObject(gameObject);
            if ( false == tile.IsNormal )
            {
                continue;
            }

            for (int i = 0; i < TILE_LAYER_MAX; ++i )
            {
                Transform cubeObject = tile.GetObject(i);

                if ( null == cubeObject )
                {
                    continue;
                }

                position = cubeObject.position;
                position.y = -position.y;
                cubeObject.position = position;
            }
        }

        foreach (Transform wallObject in wallGrid.AllWallObjects() )
        {
            var position = wallObject.position;
            position.y = -position.y;
            wallObject.position = position;

        }
    }
    #endregion
    #region Screenshot

    /// <summary>
    /// Hooks for hiding and restoring the UI around a screenshot; both are empty here.
    /// </summary>
    public virtual void DisableGUI()
    {
    }
    
    public virtual void EnableGUI()
    {
    }

    private bool takingScreenshot = false;
    
    /// <summary>
    /// Coroutine: hides the UI unless includeUI is set, waits one second and then for the end of
    /// the frame so the frame is fully rendered, saves the screen as a PNG in dir named with the
    /// current local time, then restores the UI.
    /// </summary>
    System.Collections.IEnumerator ScreenshotTaker(string dir, bool includeUI)
    {
        takingScreenshot = true;
        
        if (!includeUI)
        {
            DisableGUI();
        }
        
        // wait for UI disappear
        yield return new WaitForSeconds(1.0f);
        
        yield return new WaitForEndOfFrame();
        
        int width = Screen.width;
        int height = Screen.height;
        // CreateDirectory does nothing when dir already exists.
        System.IO.Directory.CreateDirectory(dir);
        var fileName = string.Format(dir + "/screenshot_{0}.png", System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
        
        
        // The saved image comes from screenShot, read from the screen at the end of the frame and
        // encoded to PNG bytes.
        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        screenShot.ReadPixels( new Rect(0,0, width, height), 0, 0 );
        byte[] bytes = screenShot.EncodeToPNG();
        
        System.IO.File.WriteAllBytes( fileName, bytes );
        
        Debug.Log(string.Format("Took screenshot to: {0}", fileName));
        
        
        if (!includeUI)
        {
            EnableGUI();
        }
        
        takingScreenshot = false;
    }
    
    /// <summary>
    /// Starts the screenshot coroutine; the file is written a little over a second later.
    /// </summary>
    public void TakeScreenshot(string dir, bool includeUI)
    {
        StartCoroutine( ScreenshotTaker(dir, includeUI));
    }
    #endregion
}

/*
 * Loads a level's board and drives it as a Unity component. LoadBoardData reads the board file and
 * builds a GameBoard grid whose tiles resolve to the loaded tile data. It then registers per-state
 * update and transition callbacks on a Match3Flow state machine, starts it, and sets up the boss,
 * start board, scene transforms, drop points and per-level counters. Awake creates the shared
 * lists and pools first, so public collections exist before any board loads; LoadBoardData later
 * replaces them. Each frame, Update refreshes the on-screen layout when asked, builds cube objects
 * once tiles exist, and advances three short timers behind the isDelay properties.
 */
using GameScenes.Data.Board;
using GameScenes.Data.Board.Interface;
using GameScenes.Data.GameObject.Cubes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using PathologicalGames;
namespace GameScenes.Utils.Board
{
    public partial class BoardManager : MonoBehaviour
    {
        #region static variable
        public const float MAXTIME_CALL_TO_ACTION = 10f;
        public const int MINIMUM_MUD_TOSHOW_GOALREMINDER = 10;
        /// <summary>
        /// Seconds before the path-line delay ends: Update adds Time.deltaTime to currentDelayCount
        /// until it reaches this, and isDelayAfterDestroyPathLine stays true until then.
        /// </summary>
        const float MAXRESET_COUNT = 0.4f;
        /// <summary>
        /// Zeroed by LoadBoardData, and held at zero by Update while the bomb-sequence timer is
        /// still running.
        /// </summary>
        float currentDelayCount = 0.0f;
        /// <summary>
        /// Counts up to MAXRESET_BEACHBALLDROP (one second) in Update; isDelayBeachBallDrop is true
        /// while it is below that.
        /// </summary>
        float currentBeachballCount = 0.0f;
        const float MAXRESET_BEACHBALLDROP = 1.0f;
        const float MAX_MOVECOMPENSATION_TIME = 5.0f;
        /// <summary>
        /// A 0.05 second window; while currentBombSequenceCount is under it, Update also pins
        /// currentDelayCount to zero, so the 0.4 second path-line delay only begins after this
        /// window closes.
        /// </summary>
        const float MAXRESET_BOMBSEQUENCECOUNT = 0.05f;
        float currentBombSequenceCount = 0.0f;
        const int MOVE_COMPENSATION_SCORE = 3000;
        const int RANDOMCUBEMAXATTEMP_COUNT = 30;
        const int TIMECONSTRAIN_TO_TILEBOMB_CONVERSIONRATE = 10;
        private bool isFallToLeftSide;

        #endregion
        #region private variable
        /// <summary>
        /// -1 marks a boundary not yet seen; ScanBoardBoundary fills these in, and CenterBoard and
        /// GetCenterBoardPosition read them as tile column and row indices.
        /// </summary>
        int leftBoundary = -1;
        int rightBoundary = -1;
        int topBoundary = -1;
        int bottomBoundary = -1;

        /// <summary>
        /// Half the on-screen size of one board object image after Main's object scale is applied.
        /// </summary>
        float halfHeightOffset = Main.BOARD_OBJECTIMAGESIZE * 0.5f * Main.BOARD_OBJECTSCALE;
        /// <summary>
        /// World-space z depths: UpdateLayout writes boardTileZPos, cubeZPos and consequenceZPos
        /// into the z of the tile, cube and consequence containers.
        /// </summary>
        int boardTileZPos = 850;
        int cubeZPos = 700;
        int linePathZPos = 775;
        int consequenceZPos = 830;

        private BoardData boardData;
        private GameBoard<GenericBoardTileData> gameBoard;
        private Match3Flow gameFlow;
        private BossManager boss;

        private bool isInitTile = false;
        private bool isInitCube = false;
        private bool isInitObstacle = false;
        /// <summary>
        /// Both dictionaries are keyed by int and recreated empty in LoadBoardData just before
        /// InitialiseCubeDropPoint and InitialiseCubeButtomPoint run.
        /// </summary>
        private Dictionary<int, int> cubeDropPointDictionary = null;
        private Dictionary<int, int> cubeButtomPointDictionary = null;
        private List<int> totalDropForEachColumn = null;
        
        //temp variable
        private Vector2 lastPathtilePosition =Vector2.zero;



        private List<MessageData> boardMessageData = new List<MessageData>();


        #endregion

        #region public variable

        public Transform[] TilePrefab;
        public Transform[] TileMaskPrefab;
        public Transform[] CubePrefab;
        public Transform[] ObstaclePrefab;
        public Transform[] PortalPrefab;
        public Transform LinePrefab;
        public Transform LineAnchorPrefab;
        public Transform ConsequencePrefab;
        public Transform FingerIndicator;
        public Transform BonusCubePrefab;

        /// <summary>
        /// shareScale, offsetX and offsetY are computed by CenterBoard and applied to the container
        /// transforms by UpdateLayout.
        /// </summary>
        float shareScale;
        float offsetX;
        float offsetY;
        private SpawnPool tilePool;
        private SpawnPool fingerPool;
        public int Score = 0;
        public float GameConstraint = 0;
        public int JellyCount=0;
        public int JellyMaxCount=0;
        bool hasMoveCompensationStarted = false;

        private List<List<NormalBoardTile>> hintList;
        #endregion

        #region boosters
        private bool isProcessMoveConsation;

        private bool isRemoveingCubeBooster;
        private bool isSwapingCubeBooster;
        private bool isShuffleBoardBooster;
        private bool isDestroyObstacleBooster;

        #endregion

        #region boss bomb

        bool isDestroyBombLastTurn = false;

        #endregion

        #region level score board

        public List<int> GameTarget = new List<int>();

        #endregion
        #region board stat

        public float TimeSpent;
        public int MoveUsed;
        public int resetBoardCount =0;

        #endregion

        #region list

        private List<CombineCubeData> _combineListForDestroy = new List<CombineCubeData>();
        private List<GenericBoardTileData> _revertPathLine = new List<GenericBoardTileData>();
        private List<GenericCube> cubeAnimList = new List<GenericCube>();
        private List<GenericCube> flyingCubeList = new List<GenericCube>();
        private List<CubeBonusObject> cubeBonusObject = new List<CubeBonusObject>();
        private List<GenericCube> toDeleteFlyingCube = new List<GenericCube>();
        private List<CubeBonusObject> toDeleteFlyingBonus = new List<CubeBonusObject>();
        Dictionary<Vector2, CubeType> ChangingCubeTypeList = new Dictionary<Vector2, CubeType>();
        /// <summary>
        /// Built once per instance from Enum.GetValues, so these lists hold every defined value of
        /// the enum.
        /// </summary>
        private List<WallManager.DirectionFromBoardPosition> directionFromBoardPositions = Enum.GetValues(typeof(WallManager.DirectionFromBoardPosition)).Cast<WallManager.DirectionFromBoardPosition>().ToList();
        private List<TileLayer> allTileLayers = Enum.GetValues(typeof(TileLayer)).Cast<TileLayer>().ToList();
        private List<GameTile<GenericBoardTileData>> justPossessed = new List<GameTile<GenericBoardTileData>>();
        private List<GameTile<GenericBoardTileData>> ghostTargets = new List<GameTile<GenericBoardTileData>>();

        #endregion

        #region spawn pool

        private SpawnPool pathPool;
        private SpawnPool consequencePool;
        private SpawnPool bonusCubePool;
        #endregion

        #region cube moving speed calculation

        private GenericBoardTileData _previousSwaptileData = null; //---record the previous tile of swaped tile
        private GenericBoardTileData _currentHoldTileData = null; //--previous holding tile
        private GenericBoardTileData _lastHoldTileData = null; //-- the last hold tile
        private GenericCube _currentHoldCubeData = null; //--previous holding cube
        private List<CombinePatternData> _bombPatternList = new List<CombinePatternData>();
        private Vector2? _origianlCubePickupPoint = null; //--原始pickup点，用于回滚到此点
        private float _currentTimeCount = 0.0f; //--当前计时
        #endregion

        #region cube swapping process
        private GenericCube _currentGhostCubeData = null; //--the ghost position cube, it is previous tile of the swaping tile
        private List<GenericBoardTileData> _previousPathList = new List<GenericBoardTileData>(); //--使用之前的PathList作为参考的列表
        private List<GenericBoardTileData> _newAutoPathLine = new List<GenericBoardTileData>();
        #endregion

        #region master flag

        /// <summary>
        /// Only this class can change it; Awake and LoadBoardData both turn it back on.
        /// </summary>
        public bool EnableRecieveTouchInput { get; private set; }
        public bool EnableForceReleaseInput { get; set; }
        /// <summary>
        /// Static, so every BoardManager shares one value; Awake and LoadBoardData reset it to
        /// false.
        /// </summary>
        public static bool EnableCountTimeForTimeLimitation { get; private set; }
        public static float TimeLimitationCount { get; set; }
        public bool EnableCubeCombine { get; set; }
        private bool isBoosterTrigger = false;
        /// <summary>
        /// Each of these three flags is true while its counter is still below its limit; Update
        /// raises the counters with frame time, so each delay ends on its own once enough time
        /// passes.
        /// </summary>
        private bool isDelayAfterDestroyPathLine
        {
            get
            {
                return currentDelayCount < MAXRESET_COUNT;
            }
        }
        
        private bool isDelayBeachBallDrop
        {
            get
            {
                return currentBeachballCount < MAXRESET_BEACHBALLDROP;
            }
        }
        private bool isDelayForBombSequence
        {
            get
            {
                return currentBombSequenceCount < MAXRESET_BOMBSEQUENCECOUNT;
            }
        }
        #endregion

        #region ob

        /// <summary>
        /// These list properties get new, empty instances in Awake and again in LoadBoardData, so a
        /// reference kept from before a load points at the old list afterwards.
        /// </summary>
        public List<GenericBoardTileData> PathList
        {
            get;
            private set;
        }
        public List<GenericBoardTileData> TileDrawRadiantList
        {
            get;
            private set;
        }
        public List<GenericBoardTileData> TilePathBombSequenceList
        {
            get;
            private set;
        }
        public List<GenericBoardTileData> TileBlastList
        {
            get;
            private set;
        }
        public List<GenericBoardTileData> TilePathBombNoneSequenceList
        {
            get;
            private set;
        }
        public IBombSequence TempStartTileBlast
        {
            get;
            private set;
        }
        public List<GenericBoardTileData> AllBlastListForCheck
        {
            get;
            private set;
        }
        public MoveRangeData CurrentMoveRange
        {
            get;
            set;
        }
        private RegrowCageManager regrowCageManager;
        #endregion

        #region IBomb

        /// <summary>
        /// Keyed by Vector2; the pools and ProcessBombList are recreated empty in Awake and again
        /// in LoadBoardData.
        /// </summary>
        public Dictionary<Vector2, IBombSequence> BombSequencePool = new Dictionary<Vector2, IBombSequence>();
        public Dictionary<Vector2, IBombSequence> TempBombSequencePool = new Dictionary<Vector2, IBombSequence>();
        public List<IBombSequence> ProcessBombList = new List<IBombSequence>();
        public Dictionary<Vector2, Transform> ConsequenceList = new Dictionary<Vector2, Transform>();

        #endregion

        #region user data
        List<GenericBoardTileData> _destroyTileList = new List<GenericBoardTileData>();
        private int defaultLevelMoveLimitation = 0;
        /// <summary>
        /// Static and shared across instances; LoadBoardData sets it from the level's
        /// moveLimitationConfig.
        /// </summary>
        static int currentMoveLimitation = 0;    
        private bool isNoTimeLimitBoosterUsed = false;
        Dictionary<CubeType, bool> targetCubeIsMetRequirement = new Dictionary<CubeType, bool>();
        #endregion

        #region indicator
        private FingerIndicator fingerIndicator;
        #endregion

        #region scoring unit
        private int overAllCombo = 0;
        private int cubeSpawnCount = 0;
        private List<CombinationData> combinationList = new List<CombinationData>();
        private int combinationCount = 0;
        #endregion
        private BoosterFlow currentBooster;
        #region status variable

        bool justToggleTrapWalls = false;
        bool isReceivingInput = false;
        int combineEscalation = 0;
        /* Start moveCompensationDelayTime with a negative number so that it is not
        * considered to be "in progress" until we're explicitly in the
        * ResolveBooster state and increment it during Update */
        private float moveCompensationDelayTime = -1.0f;
        /* The last time anything fell, used for scoring fall bonuses */
        float timeSinceLastCubeFell = 0.0f;
        /* Frames since the last thing fell - also used for scoring. If we're over
        * one frame without a new fall, we want to award a fall bonus */
        int framesSinceLastCubeFell = 0;
        /* Just spent a move. We set this every time we spend a move, so we can use
        * it for things like checking the board in CheckBoard */
        bool justSpentMove = false;
        #endregion
        /// <summary>
        /// Gives every list and pool a fresh instance before any board loads. It also looks up
        /// "BonusCubePool" by name, so that pool must already be registered with PoolManager.
        /// </summary>
        private void Awake()
        {
            GameScenes.Utils.GameObject.PortalManager.InitPortalManager();
            PathList = new List<GenericBoardTileData>();
            TileDrawRadiantList = new List<GenericBoardTileData>();
            TilePathBombSequenceList = new List<GenericBoardTileData>();
            TilePathBombNoneSequenceList = new List<GenericBoardTileData>();
            cubeDropPointDictionary = new Dictionary<int, int>();
            cubeButtomPointDictionary = new Dictionary<int, int>();
            TileBlastList = new List<GenericBoardTileData>();
            cubeAnimList = new List<GenericCube>();
            flyingCubeList = new List<GenericCube>();
            BombSequencePool = new Dictionary<Vector2, IBombSequence>();
            TempBombSequencePool = new Dictionary<Vector2, IBombSequence>();
            ConsequenceList = new Dictionary<Vector2, Transform>();
            ProcessBombList = new List<IBombSequence>();
            AllBlastListForCheck = new List<GenericBoardTileData>();
            _destroyTileList = new List<GenericBoardTileData>();
            EnableRecieveTouchInput = true;
            EnableForceReleaseInput = false;
            EnableCountTimeForTimeLimitation = false;
            TimeLimitationCount = 0.0f;
            _bombPatternList = new List<CombinePatternData>();
            CurrentMoveRange = new MoveRangeData();
            _combineListForDestroy = new List<CombineCubeData>();
            _currentTimeCount = 0;
            _currentGhostCubeData = null;
            _previousPathList = new List<GenericBoardTileData>();
            _newAutoPathLine = new List<GenericBoardTileData>();
            EnableCubeCombine = true;
            isBoosterTrigger = false;
            isNoTimeLimitBoosterUsed = false;
            bonusCubePool = PathologicalGames.PoolManager.Pools["BonusCubePool"];
           
        }

        /// <summary>
        /// Widens the stored bounding box to include (x, y); left and top keep the minimum, right
        /// and bottom keep the maximum, and -1 counts as unset. Example: calls with (3,2), (1,5),
        /// (6,0) leave left 1, right 6, top 0, bottom 5.
        /// </summary>
        private void ScanBoardBoundary(int x, int y)
        {
            if (x < leftBoundary || leftBoundary == -1)
            {
                leftBoundary = x;
            }
            if (topBoundary == -1)
            {
                topBoundary = y;
            }
            else if (topBoundary >= y)
            {
                topBoundary = y;
            }
            if (x > rightBoundary)
            {
                rightBoundary = x;
            }
            if (y > bottomBoundary)
            {
                bottomBoundary = y;
            }
            else if (bottomBoundary <= y)
            {
                bottomBoundary = y;
            }
        }
        /// <summary>
        /// Computes the scale and the screen offsets that place the board's bounding box at the
        /// middle of the screen. Landscape uses a different board scale.
        /// </summary>
        private void CenterBoard(int topBoundary, int bottomBoundary, int leftBoundary, int rightBoundary)
        {
            shareScale = Main.IsLandscape() ? Main.BOARD_SCALE_LANDSCAPE : Main.BOARD_SCALE;

            //testing offset for (0,0) coordinate
            float centerX = (leftBoundary + rightBoundary) * 0.5f;
            float centerY = (topBoundary + bottomBoundary) * 0.5f;
            offsetX += (4f - centerX) * (Main.BOARD_TILESIZE * shareScale);
            offsetY += (centerY - 4f) * (Main.BOARD_TILESIZE * shareScale);
            // Offsets are assigned fresh here from a base that puts the middle of a 9-tile-wide
            // grid (4.5 tiles from its corner) at the middle of the screen, with screen size
            // divided by APP_SCALE.
            offsetX = -Main.BOARD_TILESIZE * 4.5f * shareScale + Screen.width / (2 * Main.APP_SCALE);
            offsetY = -Main.BOARD_TILESIZE * 4.5f * shareScale + Screen.height / (2 * Main.APP_SCALE);

            // Shifts by how far the box center sits from tile index 4. Example: left 0 and right 6
            // give centerX 3, so x moves one scaled tile width; top 1 and bottom 7 give centerY 4,
            // so y does not move. The y term's sign is reversed.
            offsetX += (4f - centerX) * (Main.BOARD_TILESIZE * shareScale);
            offsetY += (centerY - 4f) * (Main.BOARD_TILESIZE * shareScale);
            // Landscape adds a fixed extra shift on top of the computed offsets.
            if (Main.IsLandscape())
            {
                offsetX += 182.3f;
                offsetY += -55.6f;
            }
        }
        /// <summary>
        /// Returns the midpoint of the scene positions of the tiles at the floor and ceiling of the
        /// bounding-box center. Example: centerX 3.5 and centerY 4 average TileList[4][3] and
        /// TileList[4][4]; a whole-number center reads the same tile twice. Gives Vector3.zero
        /// before a board is loaded.
        /// </summary>
        public Vector3 GetCenterBoardPosition()
        {
            if (boardData == null)
                return Vector3.zero;
            float centerX = (leftBoundary + rightBoundary) * 0.5f;
            float centerY = (topBoundary + bottomBoundary) * 0.5f;
            var startTile = boardData.TileList[Mathf.FloorToInt(centerY)][Mathf.FloorToInt(centerX)];
            var endTile = boardData.TileList[Mathf.CeilToInt(centerY)][Mathf.CeilToInt(centerX)];

            var startPos = startTile.GlobalPositionInScene;
            var endPos = endTile.GlobalPositionInScene;
            var centerPos = (startPos + endPos) * 0.5f;
            return centerPos;
        }

        /// <summary>
        /// Just gets the time limitation enable status. It does not tell difference from two different level time setting
        /// This function is for after gametime is ticking, and the status cannot be changed back,
        /// so we only track the game time limitation initial enable status
        /// </summary>
        /// <returns></returns>
        public static bool GetTimeLimitationEnableStatus()
        {
            return EnableCountTimeForTimeLimitation;
        }

        public static int GetCurrentMoveLimitation()
        {
            return currentMoveLimitation;
        }

        /// <summary>
        /// True once LoadBoardData has assigned boardData.
        /// </summary>
        public bool IsBoardReady()
        {
            return (boardData != null) ? true : false;
        }
        /// <summary>
        /// Formats a tile for LogBoardData: the tile data's board position when present, otherwise
        /// the raw grid X,Y.
        /// </summary>
        private String printTileDataCallback(GameTile<GenericBoardTileData> tile)
        {
            if (tile.UserData != null)
                return tile.UserData.PositionInBoard.ToString();
            return tile.X + "," + tile.Y;
        }
        /// <summary>
        /// Maps a grid coordinate to the loaded tile data. TileList is row-major, so y picks the
        /// row and x the column.
        /// </summary>
        private GenericBoardTileData getTileUserDataCallback(uint x, uint y)
        {
            return boardData.TileList[(int)y][(int)x];
        }

        /// <summary>
        /// Just check when the status is not appearred , we do this when add more time
        /// it is for the avarage time calculation
        /// </summary>
        /// <returns></returns>

        public float GetElapsedTimeForGameState(Match3Flow.GameState gameState)
        {
            // Reads the average elapsed time of the given state from gameFlow, which exists only
            // after LoadBoardData.
            return gameFlow.GetState(gameState).GetAverageElapsedTime();
        }

        /// <summary>
        /// Replace CheckNoTimeLimitationAvailableInLevel
        /// Just mark it is using booster
        /// </summary>
        /// <returns></returns>
        public bool CheckNoTimeLimitationBooster()
        {
            return isNoTimeLimitBoosterUsed;
        }


        /// <summary>
        /// Sets up a whole level. The order of calls matters: managers are reset, the file is
        /// loaded, the grid and state machine are built and started, then boss, board contents,
        /// scene objects and drop points are set up. Last, every per-level counter and list is
        /// cleared.
        /// </summary>
        public void LoadBoardData(string boardName)
        {
            WallManager.Init();
            regrowCageManager = new RegrowCageManager();
            regrowCageManager.SetupCheckNormalTileCallback(isTileContainNormalCube);
            GUIManager.inst.ResetStarGaugeVariables();
            GUIManager.inst.StopHourGlass(100f);
            BoosterManager.inst.SetupSelectedInGameBoosterCallBack(triggerSelectedBoosterCallBack, triggerDeSelectedBoosterCallBack);
            GUIManager.inst.UpdateBoosterDataAndGui();
            BoosterManager.inst.EnableAllBooster();

            // During the weekend event, the board file is read from the WeekendChallenge folder
            // instead.
            if (WeekendEventManager.GetInstance().IsUserInEvent)
            {
                boardName = "WeekendChallenge/" + boardName;
            }

           
            boardData = BoardDataFilesUtil.LoadBoardDataFromFile(boardName);
            CubeManager.inst.TimeBombCountDown = boardData.TimeBombCountDown;
            fingerIndicator = new FingerIndicator();
            gameBoard = new GameBoard<GenericBoardTileData>();

            // Height is the number of rows and width is the length of row 0, so the grid is built
            // as a rectangle sized by the first row.
            uint height = (uint)boardData.TileList.Count;
            uint width = (uint)boardData.TileList[0].Count;

            gameBoard.CreateSquareBoard(width, height);
            gameBoard.SetTilesUserData(getTileUserDataCallback);

            gameBoard.LogBoardData(printTileDataCallback);

            gameFlow = new Match3Flow();

            // Callbacks must be registered before Start, so that each state has its handlers when
            // the flow reaches it.
            gameFlow.SetUpdateDelegate(updateWaitForUserInputCallback, Match3Flow.GameState.WaitForUserInput);
            gameFlow.SetTransitionDelegate(transitionToWaitForUserInputCallback, Match3Flow.GameState.WaitForUserInput);
            gameFlow.SetUpdateDelegate(updateProcessInputCallback, Match3Flow.GameState.ProcessInput);
            gameFlow.SetUpdateDelegate(updateResolveBoosterCallback, Match3Flow.GameState.ResolveBooster);
            gameFlow.SetTransitionDelegate(transitionToResolveBoosterCallback, Match3Flow.GameState.ResolveBooster);
            gameFlow.SetUpdateDelegate(updateResolveCombinationCallback, Match3Flow.GameState.ResolveCombination);
            gameFlow.SetUpdateDelegate(updateRefillBoardCallback, Match3Flow.GameState.RefillBoard);

            gameFlow.Start(Match3Flow.GameState.InitializeBoard);

            setupBoss();

            CheckIsCubeCombineInBoardExist(true);
      
            SetupStartBoard();

            //tranform pool
            GenerateBoardTranformInScene();

            generateBoardFingerIndicator();

            setupObjectiveCubeDropControl();

            // Replaces the lists made in Awake, so each load starts from empty path and drop-point
            // data.
            PathList = new List<GenericBoardTileData>();
            TilePathBombSequenceList = new List<GenericBoardTileData>();
            TilePathBombNoneSequenceList = new List<GenericBoardTileData>();
            cubeDropPointDictionary = new Dictionary<int, int>();
            cubeButtomPointDictionary = new Dictionary<int, int>();

            InitialiseCubeDropPoint();
            InitialiseCubeButtomPoint();

            InitGhosts();

            // Restarts the path-line delay, so input is held back for 0.4 seconds after loading.
            currentDelayCount = 0.0f;
        
            TileBlastList = new List<GenericBoardTileData>();
            BombSequencePool = new Dictionary<Vector2, IBombSequence>();
            TempBombSequencePool = new Dictionary<Vector2, IBombSequence>();
            ProcessBombList = new List<IBombSequence>();
            AllBlastListForCheck = new List<GenericBoardTileData>();
            _destroyTileList = new List<GenericBoardTileData>();
            EnableRecieveTouchInput = true;
            EnableForceReleaseInput = false;
            EnableCountTimeForTimeLimitation = false;
            TimeLimitationCount = 0.0f;
            _bombPatternList = new List<CombinePatternData>();
            CurrentMoveRange = new MoveRangeData();
            _combineListForDestroy = new List<CombineCubeData>();
            _currentTimeCount = 0;
            _currentGhostCubeData = null;
            _previousPathList = new List<GenericBoardTileData>();
            _newAutoPathLine = new List<GenericBoardTileData>();
            EnableCubeCombine = true;
            isBoosterTrigger = false;
            currentMoveLimitation = GameSceneManager.inst.CurrentLevelData.moveLimitationConfig;

            checkAndSetupPermanantBooster();

            //store default move number base on level loaded
            defaultLevelMoveLimitation = currentMoveLimitation;
            setupHourGlass();

            GUIManager.inst.ResetDefaultValue();

            //Make sure all bosters are deactivate unless special function booster or some booster is use, it can activate
            deActivateNoTimeLimitBooster();
            // Cleared after deActivateNoTimeLimitBooster, so the booster-used flag always starts
            // the level false.
            isNoTimeLimitBoosterUsed = false;

            targetCubeIsMetRequirement = new Dictionary<CubeType, bool>();
            overAllCombo = 0;

            justSpentMove = false;

            justToggleTrapWalls = false;
            ComboManager.Init();
            BuyGoldPopup.SetupReleaseMouseCallBack(ReleaseDragMouse);
            LevelStatUtil.Init();
            cubeBonusObject = new List<CubeBonusObject>();
        }

        /// <summary>
        /// Recomputes scale and offsets, then applies them to four containers found by name. The
        /// tile, cube and consequence containers get scale, local position and then a world z
        /// depth; setting position after localPosition keeps x and y and only replaces z. The bomb
        /// container gets scale only.
        /// </summary>
        private void UpdateLayout()
        {
            CenterBoard(topBoundary, bottomBoundary, leftBoundary, rightBoundary);
            GetCenterBoardPosition();
            var tileContainerTransform = UnityEngine.GameObject.Find("1_BoardTile").transform;
            var cubeContainerTransform = UnityEngine.GameObject.Find("3_Cubes").transform;
            var bombContainerTransform = UnityEngine.GameObject.Find("4_Bombs").transform;
            var conseqContainerTransform = UnityEngine.GameObject.Find("6_Consequence").transform;

            tileContainerTransform.localScale = new Vector3(shareScale, shareScale, 1f);
            tileContainerTransform.localPosition = new Vector3(offsetX, offsetY, 20f);
            tileContainerTransform.position = new Vector3(tileContainerTransform.position.x, tileContainerTransform.position.y, boardTileZPos);


            bombContainerTransform.localScale = new Vector3(shareScale, shareScale, 1f);

            cubeContainerTransform.localScale = new Vector3(shareScale, shareScale, 1f);
            cubeContainerTransform.localPosition = new Vector3(offsetX, offsetY, 20f);
            cubeContainerTransform.position = new Vector3(cubeContainerTransform.position.x, cubeContainerTransform.position.y, cubeZPos);

            conseqContainerTransform.localScale = new Vector3(shareScale, shareScale, 1f);
            conseqContainerTransform.localPosition = new Vector3(offsetX, offsetY, -10f);
            conseqContainerTransform.position = new Vector3(conseqContainerTransform.position.x, conseqContainerTransform.position.y, consequenceZPos);
        }


        /// <summary>
        /// Runs every frame. Cube objects are generated once tile setup has finished but cube setup
        /// has not, and the three timers stop growing once they pass their limits.
        /// </summary>
        private void Update()
        {
            if (Main.doUpdateLayout)
            {
                UpdateLayout();
            }

            if (isInitTile && !isInitCube)
            {
                GenerateAllCubeTranformInScene();
            }

            if (currentDelayCount < MAXRESET_COUNT)
            {
                currentDelayCount += Time.deltaTime;
            }
            if (currentBeachballCount < MAXRESET_BEACHBALLDROP)
            {
                currentBeachballCount += Time.deltaTime;
            }
            if (currentBombSequenceCount < MAXRESET_BOMBSEQUENCECOUNT)
            {
                currentBombSequenceCount += Time.deltaTime;
                // Holding this at zero while the bomb timer runs means the path-line delay counts
                // only from the end of the bomb window.
                currentDelayCount = 0;
            }

            // fingerIndicator is null until LoadBoardData creates it.
            if (fingerIndicator != null) fingerIndicator.Update();
        }

        /// <summary>
        /// Passes extra constraint to the boss only on DefeatBoss levels; on other levels setupBoss
        /// leaves boss null.
        /// </summary>
        public void SetupNewConstraintForBoss(int newConstraint)
        {
            if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
                boss.AddMoreConstraint(newConstraint);
        }

        /// <summary>
        /// On DefeatBoss levels, puts the boss at the average x and y of the scene objects of the
        /// mid-layer cubes on boss tiles. Example: two boss cubes at x 100 and 140 place the boss
        /// at x 120. The z value comes from the last boss cube visited.
        /// </summary>
        private void setupBoss()
        {
            if (GameSceneManager.inst.CurrentLevelData.objective != TALRORALevelData.OBJECTIVE.DefeatBoss)
            {
                boss = null;
                return;
            }

            boss = GetComponent<BossManager>();
            boss.Reset();
            boss.EnableBoss(true);
            boss.SetBossParent(CubeManager.inst.transform);

            Vector3 bossSceneObjectPositionAverage = Vector3.zero;
            int totalCubeUnderBoss = 0;

            foreach (var item in gameBoard.AllTilesByRow())
            {
                if (!boardData.IsBossCube(item))
                {
                    continue;
                }
                var boardTileData = item.UserData;

                var bossCubeData = boardTileData.GetCubeData(TileLayer.Mid);

                bossSceneObjectPositionAverage.x += bossCubeData.SceneObject.gameObject.transform.position.x;
                bossSceneObjectPositionAverage.y += bossCubeData.SceneObject.gameObject.transform.position.y;
                bossSceneObjectPositionAverage.z = bossCubeData.SceneObject.gameObject.transform.position.z;
                totalCubeUnderBoss++;
            }

            bossSceneObjectPositionAverage.x = bossSceneObjectPositionAverage.x / totalCubeUnderBoss;
            bossSceneObjectPositionAverage.y = bossSceneObjectPositionAverage.y / totalCubeUnderBoss;

            boss.SetBossPosition(bossSceneObjectPositionAverage);

            // The boss needs the sum of all target numbers, and each target type becomes a boss
            // objective. Example: targets of 20 and 15 set CubesRequired to 35.
            int bossConstraint = 0;
            for (int i = 0; i < GameSceneManager.inst.CurrentLevelData.targetType.Count; ++i)
            {
                var tempType = convertTargetTypeToCubeType(GameSceneManager.inst.CurrentLevelData.targetType[i]);

                boss.AddObjective(tempType);
                bossConstraint += GameSceneManager.inst.CurrentLevelData.targetNumber[i];
            }

            boss.CubesRequired = bossConstraint;
           
        }

        /// <summary>
        /// Candidates are normal tiles holding a normal mid-layer cube, with no top-layer cube and
        /// no tile bomb. Tiles in the current or reverting path line, or with a regrown cage on
        /// top, are left out. One candidate is chosen uniformly; Random.Range with ints excludes
        /// the upper bound. A random boss obstacle type is spawned into it, and boss FX plays at
        /// the tile's position. Needs boss to be set, which only happens on DefeatBoss levels.
        /// </summary>
        public void ReplaceRandomCubeWithObstacle()
        {
            List<GameTile<GenericBoardTileData>> availableTile = new List<GameTile<GenericBoardTileData>>();
            foreach (var item in gameBoard.AllTilesByRow())
            {
                var boardTileData = item.UserData;
                

                if ((boardTileData is NormalBoardTile) && boardTileData.HasCubeData())
                {
                    var topCube = boardTileData.GetCubeData(TileLayer.Top);
                    var midCube = boardTileData.GetCubeData(TileLayer.Mid);
                    var tileBombCube = boardTileData.GetCubeData(TileLayer.TileBomb);
                    if (topCube == null && midCube != null && tileBombCube == null
                        && midCube.IsNormalCube())
                    {
                        //check it is not in the path list
                        if (!(PathList.Contains(boardTileData) ||
                        _revertPathLine.Contains(boardTileData) ||
                        RegrowCageManager.GetInstance().IsTopLayerIsRegrownCage(boardTileData.PositionInBoard)))
                        availableTile.Add(item);
                    }
                }
            }

            // Nothing changes when no tile qualifies.
            if (availableTile.Count == 0)
            {
                return;
            }
            int rndTileIndex = Random.Range(0, availableTile.Count);



            var targetBoardTile = availableTile[rndTileIndex].UserData;

            // The boss may have no obstacle types; then nothing is spawned, even though a tile was
            // already picked.
            if (boss.ObstaclesTypes.Length <= 0)   
                return;

            int rndObstacleIndex = Random.Range(0, boss.ObstaclesTypes.Length);
            CubeManager.inst.SpawnCubeInTile(boss.ObstaclesTypes[rndObstacleIndex], targetBoardTile);

            var boardTileTransform = targetBoardTile.TileSceneObject.transform;
            SFXManager.inst.PlayBossFX(BOSS_FX_TYPE.REPLACETILE_WITH_OBSTACLE, boardTileTransform.position.x, boardTileTransform.position.y, 1f);


        }
    }
}

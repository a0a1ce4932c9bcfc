using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;

namespace VirtualPlayer 
{
    /// <summary>
    /// Possible move class
    /// </summary>  
    public class PossibleMove
    {
        /// <summary>
        /// Importance level of the move. If there are a lot of possible moves
        /// then we can use the importance of these moves as a score in order 
        /// to find the best move based on a score. Bigger number means that the 
        /// move is more suitable to make. 
        /// </summary>
        public int iImportanceLevel;

        /// <summary>
        /// Make the move. Return true, if the move was performed successfully
        /// </summary>
        /// <param name="bridge">Bridge object</param>
        /// <returns>Success</returns>
        virtual public bool MakeMove(VPlayerBridge bridge)
        {
            return false;
        }
    }

    /// <summary>
    /// A move class used by the move generetor 
    /// </summary>
    public class CubesMove : PossibleMove
    {
        /// <summary>
        /// Move object that is the instance of game class Board.Move
        /// </summary>
        public IGameBoard.Move Move;

        /// <summary>
        /// Make the move. Return true, if the move was performed successfully
        /// </summary>
        /// <param name="bridge">Bridge object</param>
        /// <returns>Success</returns>
        override public bool MakeMove(VPlayerBridge bridge)
        {
            IGameTile From = Move.From;
            IGameTile To = Move.To;

            bridge.EmulatePlayerMove(From, To);
            return true;
        }
    }

    /// <summary>
    /// A custom move class. Used for custom implementation of the game, its not strictly
    /// tied to the 'real' 2/3/4-cubes movement. So we can use this class instead.
    /// </summary>
    public class CustomMove : PossibleMove
    {
        public event Action<VPlayerBridge> OnMove;
        
        /// <summary>
        /// Make the move. Return true, if the move was performed successfully
        /// </summary>
        /// <param name="bridge">Bridge object</param>
        /// <returns>Success</returns>
        override public bool MakeMove(VPlayerBridge bridge)
        {
            OnMove(bridge);
            return true;
        }
    }

    /// <summary>
    /// Base class for Virtual Player. User can use from existing VPlayer or 
    /// derive a new class from this one.
    /// </summary>
    public class VPlayer : MonoBehaviour
    {
        /// <summary>
        /// Number of attempts in a single row
        /// </summary>
        [Range(1, 100)]
        public int m_Attempts = 10;

        /// <summary>
        /// Collect stats also for won attempts?
        /// </summary>
        public bool m_CollectForWins = true;
        /// <summary>
        /// Collect stats also for failed attemps?
        /// </summary>
        public bool m_CollectForLoses = true;

        [Information]
        public int m_UsedAttempts = 0;
        [Information]
        public int m_WinCount = 0;
        [Information]
        public float m_WinRate = 0;

        protected VPlayerBridge m_Bridge;

        /// <summary>
        /// Tells if the player is playing or is alredy complete the task.
        /// </summary>
        protected bool m_bPlaying = false;

        /// <summary>
        /// And a list of the moves that are stored for the following decision stage
        /// </summary>
        protected List<PossibleMove> m_CurrentMoves;

        /// <summary>
        /// List of move filters
        /// </summary>
        protected List<MoveFilter> m_Filters;

        /// <summary>
        /// Statistic collection for each move frame. Consider that every move frame may produce
        /// several special actions like shuffling the board or combining.
        /// </summary>
        protected List<List<CollectedStat>> m_FramesStatisticCollection;
        public List<List<CollectedStat>> StatisticCollection
        {
            get { return m_FramesStatisticCollection; }
            private set {}
        }

        /// <summary>
        /// Setup the bridge to the specific game board. The bridge
        /// will be used for communication between the virtual player object 
        /// and the game scene. This should be call once per game board.
        /// </summary>
        /// <param name="bridge">Bridge object gives access to the game logic.</param>
        public static void SetupBridge(VPlayerBridge bridge)
        {
            // FindObjectsOfType returns only active loaded VPlayer objects, so a player created or
            // enabled after this call keeps a null bridge until SetupBridge runs again.
            VPlayer[] objects = UnityEngine.Object.FindObjectsOfType<VPlayer>();
            if (objects != null)
            {
                foreach (VPlayer obj in objects)
                {
                    obj.SetBridge(bridge);
                } 
            }
        }

        protected void SetBridge(VPlayerBridge bridge)
        {
            m_Bridge = bridge;
            // The end-level callbacks are registered here, so without a bridge the attempt
            // counters never advance and Stop is never reached.
            m_Bridge.SetupEndLevelActions(OnLevelCleared, OnNoMoreMoves);
        }
        
        protected void Start() {
            Initialize(); 
        }
        
        private void ResetStatistics() 
        {
            m_UsedAttempts = 0;
            m_WinCount = 0;
            m_WinRate = 0;

            // The null check covers a call to ResetStatistics before Start has run Initialize and
            // created the collection.
            m_FramesStatisticCollection?.Clear(); 
        }

        protected bool Initialize()
        {
            // Initialize replaces the lists rather than clearing them, so a list reference taken
            // earlier keeps the old contents.
            m_CurrentMoves = new List<PossibleMove>();
            m_FramesStatisticCollection = new List<List<CollectedStat>>();
            InitFilters();

            return true;
        }

        /// <summary>
        /// Add a new move filter to the filter collection.
        /// </summary>
        /// <param name="Filter">Filter object</param>
        public void AddFilter(MoveFilter Filter)
        {
            m_Filters.Add(Filter);
        }

        /// <summary>
        /// Clear the filter collection
        /// </summary>
        public void ClearFilters()
        {
            m_Filters.Clear();
        }

        /// <summary>
        /// Get a list of filters
        /// </summary>
        public List<MoveFilter> GetFilters()
        {
            return m_Filters;
        }

        /// <summary>
        /// Initialize all filters retrieved by the MoveFilter component.
        /// This method should be called once when the system has started the playing.
        /// </summary>
        public bool InitFilters()
        {
            List<MoveFilter> FilterComponents = new List<MoveFilter>();
            // Only MoveFilter components on this same GameObject are picked up, in the order
            // GetComponents returns them.
            this.GetComponents<MoveFilter>(FilterComponents);
                
            // A new list is made rather than clearing the old one, so a list handed out earlier by
            // GetFilters is left unchanged.
            m_Filters = new List<MoveFilter>();

            foreach (MoveFilter filter in FilterComponents)
            {
                AddFilter(filter);
            }

            return true;
        }

        /// <summary>
        /// Looking into the overall statistic collection and producing the high-functional
        /// statistic result! 
        /// Overall statistics are such things as following:
        /// 1. Minimum Moves
        /// 2. Median Moves
        /// 3. Maximum Moves
        /// 4. Minimum Score
        /// 5. Median Score
        /// 6. Maximum Score
        /// </summary>
        public List<OverallStatValue> CalculateOverallStatistics()
        {
            List<OverallStatValue> OverallStatisticsArray = new List<OverallStatValue>();

            // Every game's stats are flattened and grouped by name. A name missing from some games
            // is averaged only over the games that have it.
            var OverallStatValueCollection = StatisticCollection
                .SelectMany(x => x)         // select all CollectedStats from all Statistics list
                .GroupBy(x => x.Name)       // group in accordance to the name
                .Select(grp =>
                {
                    OverallStatValue os = new OverallStatValue();

                    os.Name = grp.Key;
                    os.Value = (float)grp.Average(y => y.Value);
                    // Max and Min are cast to int, which truncates, so a fractional stat such as
                    // 2.7 reports 2 as its maximum.
                    os.Maximum = (int)grp.Max(max => max.Value);
                    os.Minimum = (int)grp.Min(min => min.Value);

                    return os;
                }).ToList();

            // convert to the list
            OverallStatisticsArray = new List<OverallStatValue>(OverallStatValueCollection);

            if (OverallStatisticsArray.Count > 0)
            {
                OverallStatValue Tempos;
                float Median;

                // Moves stats
                Tempos = OverallStatValueCollection.First(x => x.Name == CollectedStat.c_StatisticNames[CollectedStat.StatisticTypes.ST_MoveCount]);
                if (Tempos != null)
                {
                    // This is the midpoint of min and max, not a true median. For example, min 12
                    // and max 30 give 21 whatever the values in between are.
                    Median = (Tempos.Maximum + Tempos.Minimum) * 0.5f;
                    OverallStatisticsArray.Add(new OverallStatValue { Name = "Minimum Moves", Value = Tempos.Minimum, Maximum = -1, Minimum = -1 });
                    OverallStatisticsArray.Add(new OverallStatValue { Name = "Median Moves", Value = Median, Maximum = -1, Minimum = -1 });
                    OverallStatisticsArray.Add(new OverallStatValue { Name = "Maximum Moves", Value = Tempos.Maximum, Maximum = -1, Minimum = -1 });
                }

                // Score stats
                Tempos = OverallStatValueCollection.First(x => x.Name == CollectedStat.c_StatisticNames[CollectedStat.StatisticTypes.ST_Score]);
                if (Tempos != null)
                {
                    Median = (Tempos.Maximum + Tempos.Minimum) * 0.5f;
                    OverallStatisticsArray.Add(new OverallStatValue { Name = "Minimum Score", Value = Tempos.Minimum, Maximum = -1, Minimum = -1 });
                    OverallStatisticsArray.Add(new OverallStatValue { Name = "Median Score", Value = Median, Maximum = -1, Minimum = -1 });
                    OverallStatisticsArray.Add(new OverallStatValue { Name = "Maximum Score", Value = Tempos.Maximum, Maximum = -1, Minimum = -1 });
                }
            }

            return OverallStatisticsArray;
        }

        /// <summary>
        /// Export all stats to the JSON file that can be further loaded in the spreadsheer application, or whatever.
        /// </summary>
        /// <param name="FileName">JSON file name with the path</param>
        public bool ExportStatisticsToJSON(string FileName)
        {
            // Nothing is written and false is returned when no game was collected, for example
            // when both collect flags are off.
            if (m_FramesStatisticCollection != null && m_FramesStatisticCollection.Count > 0)
            {
                JSONObject json = new JSONObject();
                JSONObject mainObj = new JSONObject();
                json.SetField("Main", mainObj);

                // Collecting the stats on each game into the JSON-Object[]
                JSONObject gamesJO = new JSONObject();
                foreach(var collection in m_FramesStatisticCollection.Select((value, i) => new {i, value}))
                {
                    JSONObject gameJO = new JSONObject();

                    // A game counts as a win only when its MPC stat equals exactly 100. First
                    // throws if a game has no MPC stat.
                    gameJO.SetField("Win", collection.value.First(x => x.Name.Equals(CollectedStat.c_StatisticNames[CollectedStat.StatisticTypes.ST_MPC])).Value == 100);

                    foreach (var calcStat in collection.value)
                    {
                        // A stat name that repeats within one game is set again on the same field
                        // of the game object.
                        gameJO.SetField(calcStat.Name, calcStat.Value);
                    }
                    gamesJO.SetField("Game_" + collection.i, gameJO);
                }

                JSONObject oveallJO = new JSONObject();
                List<OverallStatValue> overallStats = CalculateOverallStatistics();
                // The win rate is written as a 0..1 fraction, while the per-game Win field is a
                // boolean.
                oveallJO.SetField("Win", m_WinRate);
                foreach (var overallStat in overallStats)
                {
                    oveallJO.SetField(overallStat.Name, overallStat.Value);
                }
                gamesJO.SetField("OveralStats", oveallJO);
                mainObj.SetField("Games", gamesJO);

                // Adding settings of the player that were used to collect the data
                JSONObject settingsJO = new JSONObject();

                JSONObject filtersJO = new JSONObject();
                foreach (var filter in m_Filters.Select((value, i) => new { i, value }))
                {
                    JSONObject filterJO = new JSONObject();
                    filterJO.SetField("Name", filter.value.Name);
                    filterJO.SetField("Chance", filter.value.Chance);

                    filtersJO.SetField("Filter" + filter.i, filterJO);
                }
                settingsJO.SetField("Filters", filtersJO);
                settingsJO.SetField("Attempts", m_Attempts);
                settingsJO.SetField("CollectForWins", m_CollectForWins);
                settingsJO.SetField("CollectForLoses", m_CollectForLoses);
                // The level name is read from the bridge at export time, so export must happen
                // before another level is loaded.
                settingsJO.SetField("LevelName", m_Bridge.GetLevelName());

                mainObj.SetField("Settings", settingsJO);

                // Write to the file
                StreamWriter writer = File.CreateText(FileName);
                if (writer != null)
                {
                    string jsonFile = json.print(true);
                    writer.Write(jsonFile);

                    writer.Close();

                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Collect the statistic of what happened on this frame and add it
        /// into the FramesStatisticCollection field.
        /// </summary>
        protected void UpdateStatistics(GameStats EndGameStats)
        {
            List<CollectedStat> frameStatistic = new List<CollectedStat>();
            
            // The win rate is only refreshed when stats are collected, so with m_CollectForWins
            // off it falls behind after wins. The win and attempt counters are incremented by the
            // callers before this call, so m_UsedAttempts is at least 1 here.
            m_WinRate = (float)m_WinCount/(float)m_UsedAttempts;
            m_Bridge.FillGatheredStatistics(frameStatistic);
            
            m_FramesStatisticCollection.Add(frameStatistic);
        }

        private void OnLevelCleared(GameStats EndGameStats)
        {
            // End-level events that arrive while stopped are ignored, so restarts done by the game
            // after Stop are not counted.
            if (IsPlaying())
            {
                m_UsedAttempts += 1;
                m_WinCount += 1;

                if (m_CollectForWins)
                {
                    UpdateStatistics(EndGameStats);
                }

                // Reaching the attempt limit stops the player. Until then the game is expected to
                // restart the level itself, because this class calls Restart only in Play.
                if (m_UsedAttempts >= m_Attempts)
                {
                    Stop();
                }
            }
        }

        private void OnNoMoreMoves(GameStats EndGameStats)
        {
            if (IsPlaying())
            {
                m_UsedAttempts += 1;

                if (m_CollectForLoses)
                {
                    UpdateStatistics(EndGameStats);
                }
                
                if (m_UsedAttempts >= m_Attempts)
                {
                    Stop();
                }
            }
        }

        private void OnNewMoveFound(IGameBoard.Move Move)
        {
            CubesMove TempMove = new CubesMove();
            TempMove.Move = Move;

            // add the move into the collection
            this.m_CurrentMoves.Add(TempMove);
        }

        /// <summary>
        /// Begin the playing on the specific loaded level
        /// </summary>
        public void Play()
        {
            // ResetStatistics also zeroes this counter.
            m_UsedAttempts = 0;
            ResetStatistics();
            // Statistics are reset before the restart so that an end-level event raised during the
            // restart is not counted.
            m_Bridge.Restart();
            m_bPlaying = true;
        }

        /// <summary>
        /// Load the specific level and start the playing
        /// </summary>
        public void Play(string levelName)
        {
            m_Bridge.LoadLevel(levelName);
            Play();
        }

        /// <summary>
        /// Stop the player playing
        /// </summary>
        public void Stop()
        {
            m_bPlaying = false;
        }

        /// <summary>
        /// Is playing?
        /// </summary>
        /// <returns>yes or no</returns>
        public bool IsPlaying()
        {
            return m_bPlaying;
        }
        
        /// <summary>
        /// Does the player complete the playing routine including all attempts
        /// and has the statistic collected?
        /// </summary>
        /// <returns>Are stats ready?</returns>
        public bool StatisticsReady()
        {
            return IsPlaying() == false && m_FramesStatisticCollection.Count > 0;
        }

        void Update() {
            // CanMakeMove gates the player so that it makes at most one move per frame, and only
            // when the board accepts input.
            if (m_bPlaying && m_Bridge.CanMakeMove())
            {
                MakeMove();
            }
        }

        /// <summary>
        /// Do the move 
        /// </summary>
        protected void MakeMove() {

            // find all possible moves and store them into collection
            FindAllMoves();
            
            // With no moves found, the frame is skipped and only a warning is logged. The attempt
            // ends only through the bridge's no-more-moves callback.
            if (m_CurrentMoves.Count > 0)
            {
                // make decision. The best move based on some criterea
                PossibleMove BestMove = MakeDecision();

                // emulating the best move (i.e make the move)
                if (BestMove != null)
                {
                    BestMove.MakeMove(m_Bridge);
                }

                // clear move data
                ClearMoveData();
            }
            else
            {
                Debug.LogWarning("Warning: Virtual player can not detect any possible move!");
            }
        }

        /// <summary>
        /// Reduce the number of moves basing upon some criterion defined into the move filter objects
        /// </summary>
        /// <returns>Success</returns>
        protected bool FilterMoveList() 
        {
            bool Success = true;

            if (m_Filters != null)
            {
                foreach (MoveFilter Filter in m_Filters)
                {
                    // Each filter runs with probability Chance percent. A Chance of 100 always
                    // runs and a Chance of 0 runs only when Random.Range returns exactly 0.
                    float chance = UnityEngine.Random.Range(0.0f, 100.0f);

                    if (chance <= Filter.Chance)
                        Filter.Exec(m_CurrentMoves, m_Bridge);
                }
            }

            return Success;
        }

        /// <summary>
        /// Make a dicision about the move pattern basing upon the proposed moves.
        /// </summary>
        protected PossibleMove MakeDecision()
        {
            // filter move list in accordance with defined filters 
            FilterMoveList();

            // find the move with the maximum importance level
            int iMaxImportanceLevel = m_CurrentMoves.Max(x => x.iImportanceLevel);

            // select objects with this level. There could be several.
            List<PossibleMove> BestSelection = m_CurrentMoves.FindAll(
                delegate(PossibleMove x)
                {
                    return x.iImportanceLevel >= iMaxImportanceLevel;
                }
            );

            // select randomly just one
            return BestSelection[ UnityEngine.Random.Range(0, BestSelection.Count) ];
        }

        /// <summary>
        /// Find all possible moves on the board. Using move filters to get the most effective move.
        /// </summary>
        /// <returns>Number of moves found</returns>
        protected int FindAllMoves()
        {
            // go to the bridge and find all possible moves
            m_Bridge.FindAllPossibleMoves(OnNewMoveFound);

            // The count is not tracked and -1 is always returned. Callers read
            // m_CurrentMoves.Count instead.
            return -1;
        }

        /// <summary>
        /// Clear the move data
        /// </summary>
        protected void ClearMoveData()
        {
            m_CurrentMoves.Clear();
        }
    }
}

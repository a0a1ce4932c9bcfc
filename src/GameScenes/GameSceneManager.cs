/*
 * Runs one match-3 level scene. Awake reads the selected level and finds the GUI and board
 * components, Start loads the background, and Init loads the board, sets the move or time budget
 * and starts the intro. Each frame, Update ticks the board, routes input, drains queued scene
 * messages and applies tutorial messages. While running after the intro, it checks the objective,
 * remaining budget and score, runs any end bonus and, after a delay, queues a win or lose message.
 * MessageReciever handles that by pausing, saving progress, reporting analytics and spawning
 * popups.
 */
using static Analytics;
using GameScenes.Utils.Board;
using JsonFx.Json;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameScenes
{
    public partial class GameSceneManager : BaseScene
    {
        //Prefab
        public Transform BackgroundPrefab;
        public Transform WeeklyBackgroundPrefab;
        /// <summary>
        /// Parent for an instantiated background prefab; Init also reads its ExpandBG component, so
        /// the container must carry one.
        /// </summary>
        public Transform BackgroundContainer;
        public HeartMainPanel HeartPanel;
        /// <summary>
        /// ButtonPlus and ButtonPlusEx are null-checked in ProcessInput, so either may be left
        /// unassigned.
        /// </summary>
        public HeartBar ButtonPlus;
        public HeartBar ButtonPlusEx;
        /// <summary>
        /// Set in Awake from the child named "GUIManager"; the class also calls GUIManager.inst,
        /// which is a separate static reference.
        /// </summary>
        public static GUIManager mGUIManager;

        //Managers
        public static BoardManager boardManager;
        /// <summary>
        /// Assigned in the constructor, so it points at the most recently constructed scene
        /// manager.
        /// </summary>
        public static GameSceneManager inst;

        //Data
        public static int Score { get { return boardManager.Score;} }
        public static float PercentComplete { get { return boardManager.GetPercentageOfCompletion(); } }
        /// <summary>
        /// Loaded in Awake and loaded again in Init after the level is rebuilt.
        /// </summary>
        public static int CurrentHiScore { get; private set; }
        public static List<int> GameTarget { get { return boardManager.GameTarget; } }
        public static int JellyCount { get { return boardManager.JellyCount; } }
        public static int JellyMaxCount { get { return boardManager.JellyMaxCount; } }
        public static float GameConstraint { get { return boardManager.GameConstraint; } }
        /// <summary>
        /// Gates both updateBoardManager and board input; StartGame and Resume set it, Awake and
        /// Pause clear it.
        /// </summary>
        public static bool IsRunning { get; private set; }
        public static BoardManager CurrentBoardManager { get { return boardManager; } }
        /// <summary>
        /// Set once in Awake from the selected level; Start, Init and every objective check read
        /// it.
        /// </summary>
        public TALRORALevelData CurrentLevelData { get; private set; }
        public GameSceneState GameSceneCurrentState { get; set;}
        /// <summary>
        /// Set by StartGame when a level tutorial is due and cleared by Resume.
        /// </summary>
        public bool OnTutorial = false;
        public bool IsTriggerBonusTime = false; //use in seasonal awareness

        private UserProgressController userDataController;
        private BasePopup flyingPopup;

        /// <summary>
        /// Seconds processEndGameBonus waits after spawning the bonus popup before running the
        /// bonus sequence.
        /// </summary>
        private float BonusDelay = 2.0f;
        private Transform bg;

        /// <summary>
        /// Tracks whether a show request has been accepted, so only a show issued while hidden
        /// takes the delayed show path.
        /// </summary>
        bool GUIShowing;

        /// <summary>
        /// Accumulates the bonus wait. It is zero only before the bonus popup spawns, and
        /// AddMoreConstrain resets it so a new bonus can run.
        /// </summary>
        private float FinalDelay;
        /// <summary>
        /// Accumulates seconds in tryEndGame until GameConfig's end-game delay is reached; Init and
        /// AddMoreConstrain reset it.
        /// </summary>
        private float EndGameDelay;
        private bool isStartGameBooster;
        /// <summary>
        /// Stays false until the bar-in animation finishes in SetShowGUI; updateBoardManager does
        /// nothing until then.
        /// </summary>
        private bool isFinishBrief;
        /// <summary>
        /// Set by StartGame and consumed once when the GUI is next shown, so the level tutorial
        /// starts a single time.
        /// </summary>
        private bool isShowTutorial;
        /// <summary>
        /// Filled in Init and turned into board bombs when the tutorial sends
        /// StartSpawnBriefBooster, then cleared.
        /// </summary>
        private List<BoosterTypeDef> startGameBoosterList;
        private bool isTutorialDone;

        public GameSceneManager()
        {
            // Publishes this instance through inst as soon as it is constructed, before Awake or
            // Start run.
            inst = this;
        }

        public override void Start()
        {
            base.Start();

            // Relies on Awake having already assigned CurrentLevelData; Unity runs Awake before
            // Start.
            LoadBackground(CurrentLevelData.backgroundName);
            
            HeartPanel.HidePanel(true);

            SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.GamePlayScene);
            // Resetting the input axes zeroes all axes and buttons for a frame, so a touch held
            // over from the previous scene is not read as a board press.
            Input.ResetInputAxes();
            Debug.LogWarning("GameSceneManager.Start() : ResetInput");
            Input.multiTouchEnabled = false;

            Input.ResetInputAxes();

            // Keeps board updates off until the GUI slide-in finishes.
            isFinishBrief = false;
            GameSceneCurrentState = GameSceneState.Start;
            IsTriggerBonusTime = false;

            StandardEventWrapper.GetInstance().SceneID = ScreenType.GameScreen.ToString();
        }

        /// <summary>
        /// Two names map to prefabs in this scene; any other name is loaded through the
        /// SceneBundleLoader on this object, so that component must exist. For example,
        /// "WeeklyBackground" instantiates WeeklyBackgroundPrefab under BackgroundContainer.
        /// </summary>
        void LoadBackground(string name)
        {
            if (name == "Background1")
            {
                bg = Instantiate(BackgroundPrefab) as Transform;
                // Passing false keeps the prefab's local position, rotation and scale relative to
                // the container rather than its world pose.
                bg.SetParent(BackgroundContainer, false);
            }

            else if (name == "WeeklyBackground")
            {
                bg = Instantiate(WeeklyBackgroundPrefab) as Transform;
                bg.SetParent(BackgroundContainer, false);
            }

            else
            {
                // In this branch bg is not assigned here; the bundle loader handles the asset.
                GetComponent<SceneBundleLoader>().LoadAsset(name);
            }
        }
        /// <summary>
        /// Order matters here: LoadLevel must fill the board and targets before the layouts, the
        /// target panel and the booster icons read them.
        /// </summary>
        public override void Init()
        {
            //reset input
            Input.ResetInputAxes();
            Debug.LogWarning("GameSceneManager.Init() : ResetInput");

            //load level
            LoadLevel();

            GUIManager.inst.UpdateLayout();
            BackgroundContainer.GetComponent<ExpandBG>().UpdateLayout();

            // Starts the intro fly-in coroutine. The next line clears isFinishBrief, so the board
            // only begins updating once SetShowGUI(true) finishes its animation.
            FinishBriefTutorial();
            isFinishBrief = false;
            CurrentHiScore = userDataController.GetLevelHighScore(CurrentLevelData.id);
            // The score is zeroed after the board has been loaded, so any scoring during loading
            // does not carry into play.
            GameSceneManager.boardManager.Score = 0;

            EndGameDelay = 0.0f;
            // Read here and consumed later when the tutorial system asks for the start boosters.
            startGameBoosterList = BoosterManager.inst.GetStartGameBooster();
            GUIManager.inst.ShowBoosterIcon();
            GUIManager.inst.SetupDisplayTargetPanelNumber();
        }

        public void FinishBriefTutorial()
        {
            // Only starts FlyBoard; isFinishBrief is set elsewhere, at the end of the GUI
            // slide-in.
            StartCoroutine(FlyBoard());
        }

        /// <summary>
        /// Only a show request while hidden takes the show path, after a 0.5 s delay. Every other
        /// call, including a repeated show, runs the hide path with no delay and clears GUIShowing.
        /// </summary>
        public void SetShowGUI(bool show)
        {
            if (show && !GUIShowing)
            {
                GUIShowing = true;
                StartCoroutine(SetShowGUI(true, 0.5f));
            }
            else
            {
                GUIShowing = false;
                StartCoroutine(SetShowGUI(false, 0.0f));
            }
        }

        public IEnumerator SetShowGUI(bool show, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (show)
            {
                mGUIManager.SetShowGUI(show);
                transform.Find("GameScreenElements").GetComponent<Animation>().Play("BARRight-In");
                // Polls once per frame until the slide-in clip stops; only then may the board
                // start updating.
                while (transform.Find("GameScreenElements").GetComponent<Animation>().IsPlaying("BARRight-In"))
                {
                    yield return null;
                }
                isFinishBrief = true;

                if (isShowTutorial)
                {
                    // Pushes board positions into the board data before the tutorial reads that
                    // data.
                    boardManager.SetparentGlobalPositionToBoardData();

                    // The tutorial key is built from the level id, e.g. "Level12GamePlay", and
                    // Resume is passed as its finish callback. If StartTutorial returns false, the
                    // game resumes here instead, but only while the gameplay scene is current.
                    if (!TutorialManager.inst.StartTutorial("Level" + CurrentLevelData.id + "GamePlay", boardManager.GetCurrentBoardData(), Resume))
                    {
                        if (SceneStateManager.CurrentScene == SceneStateManager.SceneStateType.GamePlayScene)
                            Resume();
                    }
                    isShowTutorial = false;
                }
                GUIManager.inst.SetupDisplayTargetPanelNumber();
                // Shown after the GUI is on screen so the reminder uses the freshly set target
                // panel.
                SetShowGoalReminder();
            }
            else
            {
                mGUIManager.SetShowGUI(show);
                // The hide path starts the slide-out clip and does not wait for it to finish.
                transform.Find("GameScreenElements").GetComponent<Animation>().Play("BARRight-Out");
            }
            if (!isStartGameBooster)
            {
                isStartGameBooster = true;
            }
        }

        /// <summary>
        /// Waits 0.5 s, spawns the intro popup, holds the reference for 2.5 s, clears it and plays
        /// a sound, about 3 s after Init in total.
        /// </summary>
        private IEnumerator FlyBoard()
        {
            yield return new WaitForSeconds(0.5f);
            flyingPopup = PopupInSceneManager.inst.SpawnPopup(PopupType.IntroFlyerPopup, string.Empty, null);
            yield return new WaitForSeconds(2.5f);    
            flyingPopup = null;
            AudioManager.inst.PlaySound(3032);
        }

        public bool LoadLevel()
        {
            // Enum.Parse throws if the level's bgm string is not a BGM member name.
            BGM bgmType = (BGM)Enum.Parse( typeof( BGM ), CurrentLevelData.bgm );
            AudioManager.inst.PlayBGM(bgmType, true);

            // Clears the old targets and board before loading, so a reload does not stack counters
            // from a previous attempt.
            boardManager.GameTarget.Clear();
            boardManager.ClearAllBoardData();
            GameSceneCurrentState = GameSceneState.LoadLevel;
            IsTriggerBonusTime = false;
            if (CurrentLevelData == null) return false;
            boardManager.LoadBoardData(CurrentLevelData.boardName);

            //board set
            boardManager.GameConstraint = CurrentLevelData.objConfig;
            // A logged-in player who successfully uses the "five_more_move" gift for this level
            // gets 5 extra, e.g. an objConfig of 20 becomes 25.
            if (PPLSDK.IsLoggedIn)
            {
                bool flag = PPLSDK.GiftManager.UseGift("five_more_move", CurrentLevelData.id ,1);
                if (flag == true)
                {
                    boardManager.GameConstraint = boardManager.GameConstraint + 5;
                }
            }

            mGUIManager.DisplayMoveCountInGuage1();

            // For these three objectives, one zero counter is added per target number, so
            // GameTarget[i] pairs with targetNumber[i] in WinConditionChecker and
            // SetShowGoalReminder. For other objectives GameTarget stays empty.
            if (CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DropToBottom || CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyCube || CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
            {
                for (int i = 0; i < CurrentLevelData.targetNumber.Count; i++)
                {
                    boardManager.GameTarget.Add(0);
                }
            }

            return true;
        }

        /// <summary>
        /// Releases the board's pooled objects when the scene is torn down.
        /// </summary>
        public override void Destroy()
        {
            //pool
            boardManager.DestroyPool();
        }

        void Awake()
        {
            // The selected level is cast to TALRORALevelData, so a different level data type would
            // make this cast throw.
            CurrentLevelData = (TALRORALevelData)LevelDataManager.GetSelectedLevelData();
            userDataController = UserProgressHandler.GetInstance().Controller;
            Input.multiTouchEnabled = false;
            
            // Both lookups use child names, so renaming "GUIManager" or "GameScreenElements" makes
            // Find return null and GetComponent throw.
            mGUIManager = transform.Find("GUIManager").GetComponent<GUIManager>();
            boardManager = transform.Find("GameScreenElements").GetComponent<BoardManager>();

            IsRunning = false;

            // Symbol data is initialised here, before Init loads any board.
            BoardSymbolUtil.InitialBoardSymbolData();

            CurrentHiScore = userDataController.GetLevelHighScore(CurrentLevelData.id);
        }

        public void StartGame()
        {
            SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.GamePlayScene);
            // The tutorial path is taken when tutorials are forced on or the level has no stars
            // yet, but never during a weekend event. That path leaves IsRunning false until the
            // tutorial's Resume callback or the fallback in SetShowGUI runs.
            if ((TutorialManager.IsAlwaysShow || userDataController.GetLevelStar(CurrentLevelData.id, -1) == 0)
                && !WeekendEventManager.GetInstance().IsUserInEvent)
            {
                OnTutorial = true;
                isShowTutorial = true;
            }
            else
            {
                if (SceneStateManager.CurrentScene == SceneStateManager.SceneStateType.GamePlayScene)
                {
                    Resume();
                }
                else
                {
                    IsRunning = true;
                    GameSceneCurrentState = GameSceneState.Play;
                }
            }
            // Clearing FinalDelay lets the bonus popup spawn again in this play.
            FinalDelay = 0.0f;
        }

        /// <summary>
        /// Stops board updates and board input. The Pause state also makes the next Resume reset
        /// and reshow the goal reminder.
        /// </summary>
        public void Pause()
        {
            IsRunning = false;
            GameSceneCurrentState = GameSceneState.Pause;
        }

        /// <summary>
        /// Waits frame by frame until the popup manager reports that the named popup allows the
        /// game to pause, then releases forced input and resumes.
        /// </summary>
        public IEnumerator WaitForResumeBoardGame(string popupType)
        {
            while (!PopupInSceneManager.inst.CheckIsGameCanPause(popupType))
            {
                yield return 0;
            }
            boardManager.EnableForceReleaseInput = false;
            Resume();
        }

        /// <summary>
        /// The reminder is refreshed only when resuming from Pause. Resuming from any other state
        /// just switches to Play.
        /// </summary>
        public void Resume()
        {
            OnTutorial = false;
            IsRunning = true;
            AudioManager.inst.StartFadeInBGM();
            Debug.LogWarning("GameSceneManager:Resume ");
            Debug.LogWarning("Current GameSceneState : " + GameSceneCurrentState);
            if ( GameSceneCurrentState == GameSceneState.Pause )
            {
                Debug.LogWarning("GameSceneManager:Resume : SetShowGoalReminder ");
                GoalRemindingUtil.ResetShowGoalRemindingTypeCount();
                SetShowGoalReminder();
            }
            GameSceneCurrentState = GameSceneState.Play;
        }

        /// <summary>
        /// True for every objective except ReachScore. For ReachScore it needs the score to reach
        /// scoreTarget[0], e.g. 4200 against 5000 gives false.
        /// </summary>
        private bool isPassScoreRequirement()
        {
            return !(CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.ReachScore && boardManager.Score < CurrentLevelData.scoreTarget[0]);
        }

        public override void Update()
        {
            base.Update();

            updateBoardManager();

            ProcessInput();

            CheckSceneStateMessage(); // step 1
            
            checkTutorialMessage(); //step 2
        }
        #region update board manager
        /// <summary>
        /// Runs the end-of-game logic once per frame, only while running after the intro, and only
        /// on frames where the board's UpdateData returns true.
        /// </summary>
        private void updateBoardManager()
        {
            if (!IsRunning || !isFinishBrief) return;

            if (!boardManager.UpdateData()) return;

            var passScoreRequirement = isPassScoreRequirement();
            // The cast truncates, so a time budget of 0.7 already counts as out.
            var isOutOfMove = (int)boardManager.GameConstraint <= 0;
            var bombCounting = boardManager.IsTimeBombExploding(); // ถ้าระเบิดกำลังนับอยู่ ต้องตีต่อให้จบก่อน

            // While a bomb is counting, tryEndGame receives false, so any end reached in that
            // frame is reported as a loss.
            if(bombCounting)
                passScoreRequirement = false;

            // A ReachScore level that is out of moves takes its own path, which decides the result
            // by score alone.
            var isReachScore = isOutOfMove && CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.ReachScore;

            if(isReachScore)
            {
                updateReachScoreGameOver(passScoreRequirement); // เป็นด่านแบบต้องได้คะแนน
            }
            else
            {
                if (isOutOfMove || bombCounting )
                {
                    // Out of budget, or a bomb is counting, and the objective is unmet: head for
                    // the end, which becomes a loss after the delay, and skip checkEndGame.
                    if (!WinConditionChecker(true))
                    {
                        tryEndGame(passScoreRequirement);
                        return;
                    }
                }

                // Also runs while budget remains, so an objective met early ends the game without
                // using up every move.
                checkEndGame(passScoreRequirement);
            }
        }

        /// <summary>
        /// Proceeds only once the objective is met, ignoring score, and no cubes are waiting to
        /// fall. If bonus time is flagged and tile bombs or budget remain, the bonus must finish
        /// over later frames before the end delay starts.
        /// </summary>
        private void checkEndGame(bool passedScoreRequirement)
        {
            if (!WinConditionChecker(true))
            {
                return;
            }

            if (boardManager.IsWaitingForCubeFall())
            {
                return;
            }

            if (IsTriggerBonusTime)
            {
                if (boardManager.HasUnprocessedTileBombs() || boardManager.GameConstraint > 0)
                {
                    if (!processEndGameBonus())
                        return;
                }
            }

            tryEndGame(passedScoreRequirement);
        }

        /// <summary>
        /// A multi-frame step that returns true only when finished. The first call spawns the bonus
        /// popup; later calls accumulate deltaTime until BonusDelay, then run the bonus sequence,
        /// then convert leftover budget. At 60 fps the 2 s wait takes about 120 frames.
        /// </summary>
        bool processEndGameBonus()
        {
            if (FinalDelay == 0.0f) //prevent spawn twice..
            {
                LevelStatUtil.StopCount();
                PopupInSceneManager.inst.SpawnPopup(PopupType.BonusPopup, string.Empty, null);
                GameSceneCurrentState = GameSceneState.BonusTime;
            }

            // The first call has already added deltaTime, so FinalDelay is above zero from the
            // second call on and the popup is not respawned.
            if (FinalDelay < BonusDelay)
            {
                FinalDelay += Time.deltaTime;
                return false;
            }

            if (!boardManager.ProcessBonusSequence())
            { 
                return false;
            }

            //set move to 0
            if (boardManager.GameConstraint > 0 && boardManager.ProcessMoveCompensation())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For score levels the bonus only clears remaining tile bombs; leftover moves are not
        /// converted, and the result then depends on the score check.
        /// </summary>
        private void updateReachScoreGameOver(bool passedScoreRequirement)
        {
            if (IsTriggerBonusTime)
            {
                //เคลียร์ mega means remaining bomb ก่อน
                bool hasBomb = boardManager.HasUnprocessedTileBombs();

                if (hasBomb && !processEndGameBonus())
                {
                    return;
                }
            }
            
            tryEndGame(passedScoreRequirement);
        }
        #endregion
        /// <summary>
        /// Accumulates frame time until GameConfig's end-game delay, e.g. 1.5 s, then ends the game
        /// unless a booster is still active, except a no-time-limit booster. The win needs both the
        /// full objective check and the score flag.
        /// </summary>
        private void tryEndGame(bool passedScoreRequirement)
        {
            if (EndGameDelay < GameConfig.inst.EndGameDelay)
            {
                EndGameDelay += Time.deltaTime;
                return;
            }

            bool isBoostHandling = boardManager.IsBoosterTriggered();
            bool isNoLimitationBooster = boardManager.CheckNoTimeLimitationBooster();

            if (!isBoostHandling || isNoLimitationBooster)
                EndGame(WinConditionChecker(false) && passedScoreRequirement);
        }
        /// <summary>
        /// True while a drag that began on a tile is in progress; cleared on release.
        /// </summary>
        bool pressedTile = false;

        #region process input
        /// <summary>
        /// Input is offered in priority order: heart buttons, tutorial, popups, then, only while
        /// running with the board idle or taking input, the GUI and finally the tiles. A true
        /// return means the input was consumed. A heart button does not consume the input while the
        /// heart refill popup is the latest popup, so the popup layers still receive it.
        /// </summary>
        public override bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition, int fingerId)
        {
            Ray ray = GetRay(inputPosition);

            //Heart bar
            if (ButtonPlus != null && ButtonPlus.ProcessInput(pressed, hold, released, ray))
            {
                if (PopupInSceneManager.inst.GetLatestPopupName() != PopupType.HeartRefillPopup)
                    return true;
            }

            if (ButtonPlusEx != null && ButtonPlusEx.ProcessInput(pressed, hold, released, ray))
            {
                if (PopupInSceneManager.inst.GetLatestPopupName() != PopupType.HeartRefillPopup)
                    return true;
            }


            if (TutorialManager.inst.ProcessInput(pressed, hold, released, ray))
                return true;

            if (PopupInSceneManager.inst.ProcessInput(pressed, hold, released, ray))
                return true;

            if (!IsRunning)
                return false;

            var gameState = boardManager.GetCurrentGameState();
            var isReadyState = gameState == Match3Flow.GameState.WaitForUserInput || gameState == Match3Flow.GameState.ProcessInput;

            // Board input is accepted only when the board is ready and its flow is waiting for or
            // processing user input.
            if (!(boardManager.IsBoardReady() && isReadyState))
                return false;

            if (mGUIManager.ProcessInput(pressed, hold, released, ray))
                return true;

            // Once the objective is met, ignoring score, no new tile press starts and an ongoing
            // hold stops hit-testing.
            var isWin = WinConditionChecker(true);

            if (hold && boardManager != null && isWin == false && pressedTile)
            {
                boardManager.HitTest(inputPosition, ray);
            }
            else if (pressed && !pressedTile)
            {
                if (!isWin)
                    pressedTile = boardManager.HitTest(inputPosition, ray);
            }

            if (released )
            {
                if (pressedTile)
                {
                    boardManager.ReleaseDragMouse(false);
                    boardManager.RenderMovementRange(null);
                    boardManager.EnableForceReleaseInput = false;
                    pressedTile = false;
                }
                else
                {
                    // A release that did not start on a tile deselects all boosters, unless a
                    // no-time-limit booster would be in effect.
                    bool isWillBeNoTimeLimitBooster = boardManager.CheckNoTimeLimitationBooster();
                    if (isWillBeNoTimeLimitBooster == false)
                    { 
                        GUIManager.inst.UnSelectAllBooster();
                    }
                }
            }

            if (pressed)
            {
                TutorialManager.inst.HideGuide();
            }
            if (released)
            {
                TutorialManager.inst.ShowGuide();
            }
            // On a frame with no press, hold or release, any drag and its movement range are
            // cleared, so the board never keeps a stale drag.
            if(!pressed && !released && !hold)
            {
                boardManager.ReleaseDragMouse(false);
                boardManager.EnableForceReleaseInput = false;
                boardManager.RenderMovementRange(null);
            }

            // Tile handling never reports the input as consumed.
            return false;
        }
        #endregion

        #region He rec msg

        /// <summary>
        /// Acts only on messages addressed to the game manager and returns true for any such
        /// message, including event types with no case.
        /// </summary>
        public override bool MessageReciever(MessageData data)
        {
            if (data.To != (int)SceneStateManager.SceneStateType.GameManager)
                return false;

            int type = data.EventType;

            switch (type)
            {
                // Pauses and opens the options popup through the special spawn path.
                case 2:
                    Pause();
                    PopupInSceneManager.inst.SpawnSpecialPopup(PopupType.OptionPopup, string.Empty, null);
                    break;
                case 3:
                    mGUIManager.PlayNoMove();
                    Pause();
                    break;
                case 6:
                    StartGame();
                    break;
                // Resumes only after the options popup reports that the game can pause.
                case 1:
                    StartCoroutine(WaitForResumeBoardGame(PopupType.OptionPopup));
                    break;
                // Marks the win and saves the high score. First clears of the latest unlocked
                // level also unlock the next level, post feed updates and report progress, but
                // weekend event levels skip all of that.
                case 4:
                    Pause();
                    GameSceneCurrentState = GameSceneState.Win;
                    userDataController.SetLevelHighScore(CurrentLevelData.id, boardManager.Score, false);
                    if (WeekendEventManager.GetInstance().IsUserInEvent)
                    {
                        WeekendEventManager.GetInstance().LevelSuccess();
                    }
                    else
                    {
                        if (CurrentLevelData.id == userDataController.GetLastUnlockedNodeId(false))
                        {
                            UserItemHandler.GetInstance().Controller.IsJustPassLevel = true;
                            userDataController.UnlockNextLevel(CurrentLevelData.id);
                            LevelSelect.levelResultSwrveMessage = "unlockLevel";
                            StandardEventWrapper.GetInstance().SetFurthestLevel();
                            if (CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
                            {
                                FacebookFeedHelper.PostCompleteBossLevel(CurrentLevelData.id);        
                            }
                            else
                            {
                                FacebookFeedHelper.PostCompleteLevel(CurrentLevelData.id, userDataController.GetLevelStar(CurrentLevelData.id, -1));        
                            }

                            var setBooster = BoosterManager.inst.GetBoosterAvailableAfterLevel(CurrentLevelData.id);
                            if (setBooster != null)
                            {
                                FacebookFeedHelper.PostUnlockBooster(setBooster.BoosterType);
                            }

                            if (PPLSDK.IsLoggedIn)
                            {
                                // The friend progress is queried for a range of this level to this
                                // level, and only the first entry's social ids are posted.
                                var friendProgresses = FriendProgressHandler.GetInstance().Controller.GetFriendProgress(CurrentLevelData.id, CurrentLevelData.id);
                                if (friendProgresses != null && friendProgresses.Count > 0)
                                {
                                    foreach (var facebookFriend in friendProgresses[0].FriendSocialIds)
                                    {
                                        var friendData = PPLSDK.FriendStore.GetFriendDataBySocialId(facebookFriend);
                                        FacebookFeedHelper.PostPassPlayer(friendData.Name, facebookFriend, CurrentLevelData.id);
                                    }
                                }
                            }
                            AdsEventCenter.GetInstance().AchievedLevel(CurrentLevelData.id.ToString());
                        }

                        // This is false only for level 1 on its first play, so that single case
                        // does not set ReturnHeart.
                        if (CurrentLevelData.id != 1 || userDataController.GetLevelPlayCount(1) != 1)
                        {
                            GameSetting.inst.ReturnHeart = true;
                            GameSetting.Save();
                        }
                    }
                    PopupInSceneManager.inst.SpawnPopup(PopupType.DebriefPopup, "Win", null);
                    AnalyticsHelper.getInstance().LevelCompleted(true, boardManager.Score, CurrentLevelData.scoreTarget);
                    AnalyticsHelper.getInstance().LevelSuccess(boardManager.Score, boardManager.MoveUsed, CurrentLevelData.objConfig.ToString(),
                        userDataController.GetLevelPlayCount(CurrentLevelData.id),
                        CurrentLevelData.scoreTarget[2],
                        LevelStatUtil.GetCountValue(16), LevelStatUtil.GetCountValue(15), LevelStatUtil.GetCountValue(14),
                        LevelStatUtil.GetCountValue(17), LevelStatUtil.GetCountValue(18), LevelStatUtil.GetMoveMediantValue());
                    AnalyticsHelper.getInstance().WeeklyLevelSuccess(CurrentLevelData.name, boardManager.Score, boardManager.MoveUsed);
                    LevelStatUtil.GetMoveMediantValue();
                    break;
                case 5:
                    {
                        Pause();
                        GameSceneCurrentState = GameSceneState.Lose;

                        // "Move" for move-count levels and "Time" for any other constraint; this
                        // string is passed to the fail popup.
                        var gameType = CurrentLevelData.constraint != TALRORALevelData.CONSTRAINT.MoveCount ? "Time" : "Move";

                        AnalyticsHelper.getInstance().LevelCompleted(false, boardManager.Score, CurrentLevelData.scoreTarget);
                        AnalyticsHelper.getInstance().LevelFailed(boardManager.Score, boardManager.GetPercentageOfCompletion(),
                            LevelStatUtil.GetCountValue(16), LevelStatUtil.GetCountValue(15), LevelStatUtil.GetCountValue(14),
                            LevelStatUtil.GetCountValue(17), LevelStatUtil.GetCountValue(18), LevelStatUtil.GetMoveMediantValue());
                        // Also reports running out of hearts when the player has none left at the
                        // time of the loss.
                        if (UserItemHandler.GetInstance().Controller.Hearts <= 0)
                        {
                            AnalyticsHelper.getInstance().HeartOut();
                        }
                        AnalyticsHelper.getInstance().WeeklyLevelFailed(CurrentLevelData.name, boardManager.Score, boardManager.GetPercentageOfCompletion());
                        StartCoroutine(spawnFailConfirmPopup(gameType));
                        break;
                    }
                case 7:
                    Pause();
                    PopupInSceneManager.inst.SpawnPopup(PopupType.DebriefPopup, "Shuffle", null);
                    break;
                // Adds budget, pauses, then resumes once the fail confirm popup allows it, and
                // plays the plus-five animation.
                case 9:
                    AddMoreConstrain();
                    Pause();
                    StartCoroutine(WaitForResumeBoardGame(PopupType.FailConfirmPopup));
                    
                    GUIManager.inst.ShowPlusFiveMoveAnimation();
                    break;
                case 11:
                    SetShowGUI(false);
                    break;
            }
            return true;
        }

        /// <summary>
        /// On time-attack levels, forces any drag to release and waits 0.5 s before the fail popup
        /// appears; other constraints spawn it at once.
        /// </summary>
        IEnumerator spawnFailConfirmPopup(string gameType)
        {
            if (CurrentLevelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack)
            {
                boardManager.ReleaseDragMouse(true);
                boardManager.EnableForceReleaseInput = true;
                yield return new WaitForSeconds(0.5f);
            }
            FailConfirmPopup failConfirmPopup = (FailConfirmPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.FailConfirmPopup, gameType, null);
        }

        /// <summary>
        /// Move levels get 5 moves, plus 5 on time bombs while a countdown is running, and the boss
        /// constraint is reset; other levels get 15. The hourglass then shows the new budget
        /// against objConfig, e.g. 5 of 20 gives 25. Resetting both delays lets the bonus and the
        /// end delay run again.
        /// </summary>
        private void AddMoreConstrain()
        {
            if (CurrentLevelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount)
            {
                if(CubeManager.inst.TimeBombCountDown > 0)
                {
                    boardManager.AddTimeBombValues(5);
                }
                boardManager.GameConstraint += 5; 
                boardManager.SetupNewConstraintForBoss((int)boardManager.GameConstraint);
            }
            else
            {
                boardManager.GameConstraint += 15;
            }

            var constraintPercentage = 100.0f * GameConstraint / CurrentLevelData.objConfig;
            GUIManager.inst.ForceHourGlassToIdle(constraintPercentage);
            FinalDelay = 0.0f;
            EndGameDelay = 0.0f;
        }

        /// <summary>
        /// The result does not call MessageReciever directly; it is queued on SceneManager as a
        /// message from and to the game manager, then idle animations on the board stop.
        /// </summary>
        private void EndGame(bool win)
        {
            MessageData mes = new MessageData();
            mes.To = (int)SceneStateManager.SceneStateType.GameManager;
            mes.From = (int)SceneStateManager.SceneStateType.GameManager;
            mes.EventType = win ? (int)GameSceneCommandEvent.Win : (int)GameSceneCommandEvent.Lose;
            SceneManager.inst.PushMessageData(mes);

            if (boardManager != null)
                boardManager.StopRandomActiveIdleSubState();
        }

        /// <summary>
        /// With ignoreScoreRequirement false, a ReachScore level is judged on score alone. With it
        /// true, ReachScore falls through and returns false. For counter objectives every counter
        /// must reach its target, e.g. targets [10,5] with counters [10,3] gives false, and an
        /// empty counter list gives true.
        /// </summary>
        private bool WinConditionChecker(bool ignoreScoreRequirement)
        {
            if(!ignoreScoreRequirement && CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.ReachScore)
            {
                return boardManager.Score >= CurrentLevelData.scoreTarget[0];
            }

            if (CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
            {
                return boardManager.JellyCount <= 0;
            }
            else if (CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DropToBottom || CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyCube)
            {
                bool result = true;
                for (int i = 0; i < GameTarget.Count; i++)
                {
                    if (GameTarget[i] < CurrentLevelData.targetNumber[i])
                    {
                        result = false;
                    }
                }
                return result;
            }
            else if (CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
            {
                return boardManager.ObjectiveCleared();
            }
            return false;
        }

        /// <summary>
        /// Collects one reminder entry for each unmet target, plus a jelly entry on DestroyGel
        /// levels. The GUI reminder is shown only when the remaining mud and tar count is below 10;
        /// idle animations start either way.
        /// </summary>
        private void SetShowGoalReminder()
        {
            if(boardManager == null)
            {
                return;
            }

            List<GoalObjectiveData> listGoalObjectiveData = new List<GoalObjectiveData>();

            bool isMainObjectivesFullfil = true;

            for (int i=0 ; i< CurrentLevelData.targetType.Count ; i++)
            {
                if(CurrentLevelData.targetNumber[i] <= GameTarget[i])
                {
                    continue;
                }

                Type cubeEnumType = typeof(CubeType);
                TALRORALevelData.TARGET_TYPE remindCubeType = CurrentLevelData.targetType[i];
                // Requires each target type name to also be a CubeType member name, otherwise
                // Enum.Parse throws.
                CubeType cubeType = (CubeType)Enum.Parse(cubeEnumType, remindCubeType.ToString());

                GoalObjectiveData goalObjData = new GoalObjectiveData();
                goalObjData.ObjectiveType = GoalRemindingUtil.GetRelateCubeTypeForGoalReminding(cubeType);
                goalObjData.CurrentNumber = GameTarget[i];
                goalObjData.TargetNumber = CurrentLevelData.targetNumber[i];
                // For example, a target of 10 with 4 done gives a remaining count of 6.
                goalObjData.RemainTarget = CurrentLevelData.targetNumber[i] - GameTarget[i];

                listGoalObjectiveData.Add(goalObjData);
            }

            TALRORALevelData.OBJECTIVE objType = CurrentLevelData.objective;
            if(objType == TALRORALevelData.OBJECTIVE.DestroyGel)
            {
                GoalObjectiveData goalObjData = new GoalObjectiveData();
                goalObjData.ObjectiveType = new List<CubeType>();
                goalObjData.ObjectiveType.Add (CubeType.TargetTile1);
                goalObjData.ObjectiveType.Add (CubeType.TargetTile2);
                goalObjData.CurrentNumber = JellyMaxCount - JellyCount;
                goalObjData.TargetNumber = JellyMaxCount;
                goalObjData.RemainTarget = boardManager.GetCurrentBoardData().GetTotalMudAndTarInBoard();

                listGoalObjectiveData.Add(goalObjData);

                // Ten or more remaining mud and tar suppresses the reminder, while 9 still shows
                // it.
                if(goalObjData.RemainTarget >= 10)
                {
                    isMainObjectivesFullfil = false;
                }
            }


            if(isMainObjectivesFullfil == true)
            {
                GoalObjectiveData goalObjData = GoalRemindingUtil.ShowGoalObjectiveForPauseMenu(listGoalObjectiveData, boardManager.GetCurrentBoardData());
                
                GUIManager.inst.ShowGoalReminder(goalObjData);
            }

            boardManager.StartPlayRandomActiveIdleSubState();
            boardManager.SetparentGlobalPositionToBoardData();
        }

        #endregion
        #region Check message

        /// <summary>
        /// The give-up popup is spawned only while no tutorial is on, the game is running and the
        /// state is Play. The queue is cleared in every case, so messages arriving at other times
        /// are dropped.
        /// </summary>
        void CheckSceneStateMessage()
        {
            var listmessage = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.GameManager);
            if (listmessage != null && listmessage.Count > 0)
            {
                if(!TutorialManager.inst.IsOn() && IsRunning == true && GameSceneCurrentState == GameSceneState.Play)
                {
                    foreach (var message in listmessage)
                    {
                        if (message.EventType == (int)GameSceneCommandEvent.SpawnPopup)
                        {
                            var dateList = message.Data;
                            var type = (SceneStateManager.SceneStateType)dateList[0];
                            if (type == SceneStateManager.SceneStateType.GiveupComfirmPopup)
                            {
                                PopupInSceneManager.inst.SpawnSpecialPopup(PopupType.GiveupConfirmPopup, string.Empty, null);
                            }
                        }
                    }
                }
                
                SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.GameManager);
            }
        }

        void checkTutorialMessage()
        {
            if (TutorialManager.inst == null) { return; }
            List<MessageData> tutorialMessages = TutorialManager.inst.OutputMessageList;
            if (tutorialMessages != null && tutorialMessages.Count > 0)
            {
                // Iterates over a copy, so the handlers can safely change the tutorial's output
                // list; the list is cleared after all messages are handled and unknown types are
                // ignored.
                foreach (MessageData message in tutorialMessages.ToArray())
                {
                    //Send message to other manager
                    switch ((GameSceneCommandEvent)message.EventType)
                    {
                        case GameSceneCommandEvent.DisableCubeCombine:
                            if (boardManager != null)
                            {
                                boardManager.EnableCubeCombine = false;
                            }
                            break;
                        case GameSceneCommandEvent.EnableCubeCombine:
                            if (boardManager != null)
                            {
                                boardManager.EnableCubeCombine = true;
                            }
                            break;
                        case GameSceneCommandEvent.StartSpawnBriefBooster:
                            if (boardManager != null)
                            {
                                spawnStartGameBoosterIntoBoard();
                            }
                            // Runs even when boardManager is null, unlike the bomb spawn above it.
                            startUnlockBoosterTutorial();
                            break;
                    }
                }
                TutorialManager.inst.ClearTutorialMessage();
            }
        }

        /// <summary>
        /// Maps start boosters to bombs: a colour booster adds 1 bomb, a line booster adds one
        /// horizontal and one vertical, and a surround booster adds 2 surround bombs. For example,
        /// [Line, Surround] yields 4 bombs. Clearing the list means a repeated message spawns
        /// nothing.
        /// </summary>
        private void spawnStartGameBoosterIntoBoard()
        {
            if(CurrentLevelData.id == 1)
            {
                AdsEventCenter.GetInstance().CompletedTutorial();
            }
            List <CubeType> boosterTilebombs = new List<CubeType>();
            foreach (BoosterTypeDef startGameBoosterType in startGameBoosterList)
            {
                switch(startGameBoosterType)
                {
                    case BoosterTypeDef.Random_Color_Tilebombs:
                        boosterTilebombs.Add(CubeType.SuperTileBomb);
                        break;
                    case BoosterTypeDef.Random_Line_Tilebombs:
                        boosterTilebombs.Add(CubeType.HorizontalTilebomb);
                        boosterTilebombs.Add(CubeType.VerticalTilebomb);
                        break;
                    case BoosterTypeDef.Random_Surround_Tilebombs:
                        boosterTilebombs.Add(CubeType.SurroundTileBomb);
                        boosterTilebombs.Add(CubeType.SurroundTileBomb);
                        break;
                }
            }
            StartCoroutine(boardManager.CreateBombForStartBooster(boosterTilebombs));
            startGameBoosterList.Clear();
        }

        /// <summary>
        /// Consumes the latest unlocked booster once, resetting it to NoBooster before starting a
        /// tutorial keyed by the booster's name, with no finish callback.
        /// </summary>
        private void startUnlockBoosterTutorial()
        {
            BoosterTypeDef tutorialBooster = BoosterManager.inst.LatestInGameBoosterUnlock;
            if(tutorialBooster != BoosterTypeDef.NoBooster)
            {
                BoosterManager.inst.LatestInGameBoosterUnlock = BoosterTypeDef.NoBooster;
                TutorialManager.inst.StartTutorial(tutorialBooster.ToString(), boardManager.GetCurrentBoardData(), null);
            }
        }

        #endregion
    }
}

/// <summary>
/// A concrete UnityEvent carrying two Transforms; the non-generic subclass lets Unity serialize it
/// and show it in the Inspector.
/// </summary>
public class OnGhostReachedTargetEvent : UnityEngine.Events.UnityEvent<Transform, Transform> { }

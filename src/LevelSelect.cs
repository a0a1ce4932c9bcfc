/*
 * Runs a world map scene in which the player scrolls vertically through chapters of level nodes,
 * taps a node to open its brief or gate popup, and flies between numbered worlds. Start gathers
 * references and scales the map, and initial(), run from Init, after login and on a DoReInit
 * message, reads saved progress to lock or unlock each node and picks a mode: an unlock animation
 * after a just-passed level, a fly-in after a world change, or plain browsing. The stageScene
 * field gates Update, which handles touch, inertia scrolling and timed popups only in
 * STAGE_NORMAL. Coroutines switch stages during animated sequences, and the static approachMapType
 * tells the next map how the last one was left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;
using Prime31;

/// <summary>
/// The scene where you can choose your level
/// </summary>
public partial class LevelSelect : BaseScene
{
    /// <summary>
    /// Values of stageScene. Update does nothing while STAGE_NOT_READY, handles input, inertia and
    /// timed checks only in STAGE_NORMAL, and in the three animated stages just keeps the bundle
    /// icon hidden each frame.
    /// </summary>
    private const uint STAGE_NOT_READY = 0;
    private const uint STAGE_NORMAL = 1;
    private const uint STAGE_UNLOCKING_LEVEL = 2;
    private const uint STAGE_UNLOCKING_CHAPTER = 3;
    private const uint STAGE_WORLD_TRANSITION = 4;
    /// <summary>
    /// Reward key checked when gate node 10001 is tapped; while this reward is still available the
    /// free gold popup opens instead of the gate popup.
    /// </summary>
    private const string GATENOTE_REWARD_ID = "firstGate";
    private const int TUTORIAL_END_LEVEL = 5;
    /// <summary>
    /// Level id whose unlock calls initGooglePlayService at the end of MoveAvatarToNextLevel.
    /// </summary>
    private const int FIRST_LOGIN_GOOGLE_SERVICE = 6;

    public Transform UserIndPrefab;
    public Transform FriendIndPrefab;
    public Transform Sunray;
    /// <summary>
    /// Seconds the user indicator takes to walk to a newly unlocked node or to the forward portal;
    /// the camera pan uses the same time so both arrive together.
    /// </summary>
    public float IndicatorMovingTime;
    /// <summary>
    /// Scales how much of each frame's scroll step is taken off the inertia velocity in Update;
    /// larger values stop a flick sooner.
    /// </summary>
    public float MoveFriction;
    public MapFrame MapFrame;
    /// <summary>
    /// MapGUI and the portals are checked for null in some places but not all, so a map scene is
    /// expected to provide MapGUI.
    /// </summary>
    public LevelSelectGUI MapGUI;
    public ButtonMapPortal ButtonGoForth;
    public ButtonMapPortal ButtonGoBack;
    public Transform ButtonRevealParticle;
    public Transform BoosterChestPrefab;
    public BGM BGMMusic;
    public Transform FingerPrefab;

    /// <summary>
    /// Static so it survives scene loads; Start requests the level result campaign when it is
    /// non-empty and then clears it, so each message leads to one request.
    /// </summary>
    public static string levelResultSwrveMessage = null;

    private BasePopup popup;
    /// <summary>
    /// Every ButtonWithStar under the map, across all chapters; findNodeButton searches it by
    /// NodeId and ProcessInput offers each touch to every entry.
    /// </summary>
    private ButtonWithStar[] levelButtons;
    /// <summary>
    /// currentLevel is the button of the last unlocked node and prevLevel the one unlocked before
    /// it; the unlock sequences move the indicator and camera from prevLevel to currentLevel.
    /// </summary>
    private ButtonWithStar currentLevel;
    private ButtonWithStar prevLevel;
    private Transform userIndicator;
    private Transform sunray;
    /// <summary>
    /// World number parsed from the scene name in Start; it picks this world's chapters, the friend
    /// progress range and the argument of the portal popup.
    /// </summary>
    private int currentMapNo = 1;
    private Transform map;

    private Transform focusTarget;
    /// <summary>
    /// Current scene mode, one of the STAGE_ constants; coroutines set it at the start and end of
    /// each animated sequence.
    /// </summary>
    private uint stageScene = STAGE_NOT_READY;
    /// <summary>
    /// Last unlocked node id found by the previous run of initial(); it starts at 0 so the first
    /// call does the full setup, and later calls return early while the saved value is unchanged.
    /// </summary>
    private int lastUnlockedLevel = 0;

    private ChapterData currentChapter;
    private ChapterData lastLevelChapter;
    private Transform unlockingChapter;
    /// <summary>
    /// Half the screen size divided by Main.APP_SCALE; positions passed to SetCameraPosition sit
    /// half a screen below and to the left of the point being centred, so focusing subtracts this
    /// value scaled back up.
    /// </summary>
    private Vector3 halfScreen;
    /// <summary>
    /// pressed is true between a touch down and its release and holds off inertia scrolling;
    /// validClick turns false once a drag gets fast, so the following release no longer taps a
    /// button.
    /// </summary>
    private bool pressed = false;
    private bool validClick = false;
    /// <summary>
    /// Counts consecutive near-still drag frames that kept the previous velocity; reset on release
    /// and limited to five in ProcessInput.
    /// </summary>
    private int dragStopCount = 0;
    private UserProgressController userDataController;
    private List<Transform> BoosterChests;

    private BriefPopup brieftPopupRef;
    /// <summary>
    /// Each of the bundle popup and the promotion popup is shown by
    /// checkBundlePromotionAndShowPopup at most once per scene instance.
    /// </summary>
    private bool isAlreadyShowBundlePopup;
    private bool isAlreadyShowPromoPopup;
    private Vector2 oldInputPosition;
    /// <summary>
    /// startMoveVelocity is the velocity a fling began with and moveVelocity the decaying current
    /// one; Update combines both to compute each frame's scroll step.
    /// </summary>
    private Vector2 startMoveVelocity = Vector2.zero;
    private Vector2 moveVelocity = Vector2.zero;
    /// <summary>
    /// Groups of friend avatars stacked on map nodes, rebuilt by renderFriendsProgress;
    /// ProcessInput lets a tap on a group toggle it.
    /// </summary>
    private List<FriendIndGroup> friendIndGroupList = new List<FriendIndGroup>();
    private SceneBundleLoader bundleLoader;

    /// <summary>
    /// Static so it crosses scene loads: the leaving LevelSelect sets it before loading another
    /// world, and initial() in the new one reads it to choose a fly-in, which resets it to None
    /// when done.
    /// </summary>
    public static ApproachMapType approachMapType = ApproachMapType.None;
    public enum ApproachMapType
    {
        None,
        FirstForth,
        Forth,
        Back,
        TENTSELECT
    }
    
    /// <summary>
    /// Earliest time Update may check the lotto result again; moved 30 seconds ahead after each
    /// check made while no popup is open.
    /// </summary>
    private System.DateTime lottoCheckerTime = System.DateTime.Now;
    /// <summary>
    /// Digits typed on the keyboard in debug builds, parsed as a level id when Enter is pressed.
    /// </summary>
    private string debugLevelJump = string.Empty;
    #region behavior method
    public override void Start()
    {
        // Unsubscribed in OnDestroy, so a destroyed map does not handle a later login.
        LoginHelper.OnLoginSucessEvent += onLoginSuccess;

        BoosterChests = new List<Transform>();
        instance = this;
        // The world number is the scene name minus "LevelSelect", e.g. "LevelSelect3" gives
        // currentMapNo 3.
        string worldName = SceneManager.inst.currentSceneName.Replace("LevelSelect", string.Empty);
        currentMapNo = int.Parse(worldName);
        userDataController = UserProgressHandler.GetInstance().Controller;
        levelButtons = new ButtonWithStar[] { };

        Input.ResetInputAxes();
        Input.multiTouchEnabled = true;
        Input.ResetInputAxes();

        // The map must be found first, since the indicator, friend avatars and chests are parented
        // to it and chapters are looked up under it.
        map = GameObject.Find("Map").transform;
        focusTarget = new GameObject().transform;
        focusTarget.name = "MapFocusTarget";
        focusTarget.parent = map;
        MapFrame = map.Find("MapFrame").GetComponent<MapFrame>();
        levelButtons = map.GetComponentsInChildren<ButtonWithStar>();
        // userIndicator must exist before updateUserAvatar, which loads the profile picture into
        // its holder child.
        userIndicator = (Transform)Transform.Instantiate(UserIndPrefab, Vector3.zero, Quaternion.identity);
        userIndicator.parent = map;

        bundleLoader = gameObject.GetComponent<SceneBundleLoader>();

        updateUserAvatar();
        renderFriendsProgress();

        // With the stage not ready, UpdateLayout only scales the map and leaves the camera where
        // it is.
        stageScene = STAGE_NOT_READY;
        UpdateLayout();

        base.Start();
        SceneStateManager.IsLoading = false;
        SceneStateManager.ResetSceneState();
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.AdventureScene);
        Input.ResetInputAxes();
        Input.multiTouchEnabled = true;

        CheckAndSetupPermanantBooster();

        // A flag saved by an earlier scene grants one heart; it is cleared and saved before the
        // heart is added, so the grant is not repeated on the next map load.
        if (GameSetting.inst.ReturnHeart)
        {
            GameSetting.inst.ReturnHeart = false;
            GameSetting.Save();
            UserItemHandler.GetInstance().Controller.AddHeart(1);
        }

        initHolidayEventSystem();

        StandardEventWrapper.GetInstance().SceneID = Analytics.ScreenType.MapScreen.ToString();
        ShowWelcomeMessageEvent();
        
        if (!string.IsNullOrEmpty(LevelSelect.levelResultSwrveMessage))
        {
            CampaignController.RequestCampaign(DecisionPoint.levelResultMessage);
            LevelSelect.levelResultSwrveMessage = null;
        }
    }

    public void OnDestroy()
    {
        // Bundle assets are unloaded only when the scene name actually changes; reloading the same
        // LevelSelect scene keeps them loaded.
        if (bundleLoader != null && SceneManager.inst.currentSceneName != SceneManager.inst.previousSceneName)
        {
            bundleLoader.UnloadAllAssets();
        }
        LoginHelper.OnLoginSucessEvent -= onLoginSuccess;
    }

    private static LevelSelect instance;
    public static LevelSelect GetInstance()
    {
        return instance;
    }
    #endregion behavior method

    /// <summary>
    /// Scales the map so the frame's width matches the screen width, using MaxWidth on tablets and
    /// Width otherwise; e.g. a 720-pixel screen and a Width of 640 give a scale of 1.125. Once the
    /// scene is ready it also recentres the camera horizontally on the frame, keeping its height.
    /// </summary>
    private void UpdateLayout()
    {
        if (map == null) return;

        float x = 0;
        if (Main.IS_TABLET)
        {
            x = (float)Screen.width / MapFrame.MaxWidth;
        }
        else
        { 
            x = (float)Screen.width / MapFrame.Width;
        }
        
        map.localScale = new Vector3(x, x, 1.0f);
        // Recomputed on each layout and focus call because the screen size can change between
        // them.
        halfScreen = new Vector3(Screen.width / 2 / Main.APP_SCALE, Screen.height / 2 / Main.APP_SCALE, 0);
        if (stageScene == STAGE_NOT_READY) return;

        float screenCenterX = MapFrame.transform.position.x - halfScreen.x * Main.APP_SCALE;
        Vector3 newCameraPos = new Vector3(screenCenterX, transform.position.y, transform.position.z);
        SceneManager.inst.SetCameraPosition(newCameraPos);
    }

    public override void Update()
    {
        // Main.doUpdateLayout is read every frame, so a screen change rescales the map even before
        // the scene is ready.
        if (Main.doUpdateLayout) UpdateLayout();
        if (stageScene == STAGE_NOT_READY) return;
        if (stageScene == STAGE_NORMAL && SceneManager.inst.state == SceneManager.ScenceState.Normal)
        {
            // Inertia after the finger lifts. The step blends current and starting velocity: with
            // both at (0,100), a 0.02 s frame gives a step of (0,2), and with MoveFriction 0.5 the
            // velocity drops to (0,99). The camera moves opposite to the step.
            if (!pressed && !moveVelocity.Equals(Vector2.zero))
            {
                Vector2 displacement = (2 * moveVelocity - startMoveVelocity) * Time.deltaTime;
                moveVelocity -= displacement * MoveFriction;
                // If the step would carry the camera past the top or bottom of the frame, the
                // motion bounces: the velocity reverses at a tenth of its size, e.g. (0,-200)
                // becomes (0,20), and the camera does not move this frame.
                if (moveVelocity.y < 0)
                {
                    if (transform.position.y - displacement.y > MapFrame.Top - Screen.height)
                    {
                        startMoveVelocity
                            = moveVelocity
                            = -moveVelocity * 0.1f;
                        displacement = Vector2.zero;
                    }
                }
                else if (moveVelocity.y > 0)
                {
                    if (transform.position.y - displacement.y < MapFrame.Bottom)
                    {
                        startMoveVelocity
                            = moveVelocity
                            = -moveVelocity * 0.1f;
                        displacement = Vector2.zero;
                    }
                }
                SceneManager.inst.TranslateCamera(-displacement);
                // Velocities under about 15.8 units per second (squared magnitude 250) count as
                // stopped.
                if (moveVelocity.sqrMagnitude < 250) moveVelocity = Vector2.zero;
            }
            bool touched = ProcessInput();
            // isActivedSinceGameStated is static, so the first-action analytics event fires once
            // per app run, on the first touch any map handles.
            if (touched && !LevelSelect.isActivedSinceGameStated)
            {
                AnalyticsHelper.getInstance().FirstAction();
                LevelSelect.isActivedSinceGameStated = true;
            }

            // While a popup is open the timer is not moved ahead, so the check is retried on every
            // frame until the screen is clear.
            if (lottoCheckerTime < System.DateTime.Now)
            {
                if (PopupInSceneManager.inst.IsClean())
                {
                    var lottoResult = userDataController.GetLottoResult();
                    // A finished lotto on a gate node reopens that gate as if the player had
                    // tapped it; on any other node the lotto is cleared.
                    if (lottoResult.Status == LottoResult.LottoStatus.Finished)
                    {
                        int levelId = userDataController.GetLastUnlockedNodeId(false);
                        if (UserProgress.IsGateLevel(levelId))
                        {
                            ButtonWithStar gate = this.findNodeButton(levelId);
                            if (gate != null)
                            {
                                this.OnClickLevelNode(gate);
                            }
                        }
                        else
                        {
                            userDataController.ClearLotto();
                        }
                    }
                    lottoCheckerTime = System.DateTime.Now.AddSeconds(30);
                }
            }

            openBriefPopupFromComeback();
            checkBundlePromotionAndShowPopup();

            CheckSceneStateMessage();

            // Main.ShouldShowAds is cleared on every normal frame, so each request fires the
            // out-of-hearts trigger at most once and only when hearts are zero.
            if (Main.ShouldShowAds)
            {
                if (UserItemHandler.GetInstance().Controller.Hearts == 0)
                {
                    AdsPromoManager.GetInstance().TriggerOutofHeart();
                }
            }
            Main.ShouldShowAds = false;
            if (MapGUI != null) MapGUI.UpdateTimeForIcon();
        }
        else if (stageScene == STAGE_WORLD_TRANSITION)
        {
            if (MapGUI != null) MapGUI.HideBundleIconDuringAdventureSceneSequence();
        }
        else if (stageScene == STAGE_UNLOCKING_LEVEL)
        {
            if (MapGUI != null) MapGUI.HideBundleIconDuringAdventureSceneSequence();
        }
        else if (stageScene == STAGE_UNLOCKING_CHAPTER)
        {
            if (MapGUI != null) MapGUI.HideBundleIconDuringAdventureSceneSequence();
        }


        // Debug-only level jump: digits from the keypad ("[0]" to "[9]") or the number row are
        // appended, Enter selects that level id and loads the game scene, and keypad minus clears
        // the buffer.
        if (UnityEngine.Debug.isDebugBuild)
        {
            for (int i = 0; i < 10; i ++)
            {
                if (Input.GetKeyDown("[" + i + "]") || Input.GetKeyDown(i.ToString()))
                {
                    debugLevelJump += i.ToString();
                }
            }

            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                UnityEngine.Debug.Log("Current debugLevelJump :: " + debugLevelJump);
                int gotoLevelId = int.Parse(debugLevelJump);
                debugLevelJump = string.Empty;

                LevelDataManager.SelectLevelById(gotoLevelId);
                SceneManager.inst.LoadScene(0, "GameScreen", false, true);
            }

            if (Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                debugLevelJump = string.Empty;
            }
        }
    }

    /// <summary>
    /// Entry point from the base scene; initial() does the work and returns early when progress has
    /// not changed since its previous run.
    /// </summary>
    public override void Init()
    {
        initial();
        Input.ResetInputAxes();
        Input.multiTouchEnabled = true;
    }

    /// <summary>
    /// Rebuilds node states from saved progress and chooses how the scene starts. isToMoveCamera
    /// only matters in plain browsing, where it decides whether the camera jumps to the selected
    /// level, or to currentLevel when none is selected.
    /// </summary>
    private void initial(bool isToMoveCamera = true)
    {
        // Initialize. -------------------------------------------
        int prevLastUnlockedNodeId = 0;
        bool isDone;

        int newLastUnlockedNodeId = userDataController.GetLastUnlockedNodeId(false);

        Debug.Log("LevelSelect: last " + lastUnlockedLevel + " : new last " + newLastUnlockedNodeId);

        if (lastUnlockedLevel == newLastUnlockedNodeId) return;

        Debug.Log("LevelSelect Really init");
        // Chapter Initialize -------------------------------------
        for (int chapterNo = 1; chapterNo <= LevelDataManager.ChapterCount; chapterNo++)
        {
            string chapterName = "Chapter" + chapterNo;
            Debug.Log("Chapter Name " + chapterName);
            Transform chapterTranform = map.Find(chapterName);

            // Chapter objects missing from this world's map are skipped, so only this map's
            // buttons are updated.
            if( chapterTranform != null )
            {
                ButtonWithStar[] btns = map.Find("Chapter" + chapterNo).GetComponentsInChildren<ButtonWithStar>();
                // Hack - Normally, Unity returns the objects in order, But just in case.
                Array.Sort(btns, (ButtonWithStar b1, ButtonWithStar b2) =>
                    {
                        return b1.NodeId - b2.NodeId;
                    });

                foreach (ButtonWithStar btn in btns)
                {
                    isDone = userDataController.IsNodeUnlocked(btn.NodeId);
                    btn.Initialize();
                    btn.SetStar(true);

                    // Locked nodes are disabled and unlocked ones enabled; only unlocked ones
                    // advance the two trackers.
                    if (!isDone)
                    {
                        btn.disabled = true;
                    }
                    else
                    {
                        btn.disabled = false;
                        prevLastUnlockedNodeId = lastUnlockedLevel;
                        lastUnlockedLevel = btn.NodeId;
                    }
                }
            }
            
        }

        setupGiftChests();
        SyncDataWithAchievementManager();
        drawMoreMoveIndicator();

        currentChapter = LevelDataManager.GetChapterData(lastUnlockedLevel);
        // Right after passing a level the chapter of the previous node is used, so a chapter
        // reached by that pass keeps its cloud until ShowingChapter removes it.
        lastLevelChapter = (UserItemHandler.GetInstance().Controller.IsJustPassLevel) ? LevelDataManager.GetChapterData(prevLastUnlockedNodeId) : currentChapter; 

        // Every chapter of this world numbered above lastLevelChapter keeps its cloud; the clouds
        // of the rest are removed without animation.
        foreach (int chapterId in LevelDataManager.GetChapterIdsByWorldId(currentMapNo))
        {
            this.SetChapterForbidden(chapterId, (chapterId > lastLevelChapter.ChapterId), false);
        }

        // Show Finish Level ----------------------------------------
        currentLevel = findNodeButton(lastUnlockedLevel);
        prevLevel = findNodeButton(prevLastUnlockedNodeId);

        // Just passed a level: camera and indicator start at prevLevel, and currentLevel stays
        // disabled until MoveAvatarToNextLevel reveals it.
        if (UserItemHandler.GetInstance().Controller.IsJustPassLevel)
        {
            MapGUI.SetShowGUI(true);
            FocusToObject(prevLevel.transform, false, 2);

            currentLevel.disabled = true;
            
            userIndicator.localPosition = new Vector3(prevLevel.transform.localPosition.x, prevLevel.transform.localPosition.y, 350);            
            bool lastLevelInMap = lastLevelChapter.HasBoss && prevLastUnlockedNodeId == lastLevelChapter.LastLevelId;
            // movingChapter is true when the new node lies in another chapter than the passed one,
            // which plays the cloud sequence before the avatar walks.
            bool movingChapter = (lastLevelChapter != currentChapter);

            if (ButtonGoForth != null) ButtonGoForth._disabled = true;
            if (lastLevelInMap)
            {
            }
            else if (movingChapter)
            {
                // Cloud animator path "Map Obj/ChapterN Cloud/Anim", the same one
                // SetChapterForbidden and UnlockNewChapterByPassport use.
                Transform chapterAnim = map.Find("Map Obj/" + "Chapter" + currentChapter.ChapterId + " Cloud/Anim");
                if (chapterAnim != null)
                {
                    unlockingChapter = chapterAnim;
                    stageScene = STAGE_UNLOCKING_CHAPTER;
                    StartCoroutine(ShowingChapter(unlockingChapter));
                }
                else
                {
                    UnityEngine.Debug.LogError("No Chapter Object");
                }
            }
            else
            {

                AudioManager.inst.PlaySound(2006, 0);
                StartCoroutine(MoveAvatarToNextLevel());
                if (MapGUI!=null)MapGUI.UpdateTimeForIcon();
            }
        }
        else
        {//Not Finishs Level

            // Not just passed: approachMapType picks the mode. None focuses the camera and makes
            // the map playable at once; Forth and FirstForth fly in at the back portal and Back at
            // the forward one. Any other value leaves stageScene unchanged.
            if (approachMapType == ApproachMapType.None)
            {
                MapGUI.SetShowGUI(true);
                Button2D doCameraMovingToThisBtn = (LevelDataManager.GetSelectedLevelData() == null) ? (Button2D)currentLevel : findNodeButton(LevelDataManager.GetSelectedLevelData().id);
                if (isToMoveCamera && doCameraMovingToThisBtn != null)
                {
                    FocusToObject(doCameraMovingToThisBtn.transform, false, 2);
                }

                checkAndSpawnSocialReengagementPopup();

                stageScene = STAGE_NORMAL;
            }
            else if (approachMapType == ApproachMapType.Forth || approachMapType == ApproachMapType.FirstForth)
            {
                stageScene = STAGE_WORLD_TRANSITION;
                if (approachMapType == ApproachMapType.Forth)
                    StartCoroutine(FlyInFromPreviousMap());
                else
                    StartCoroutine(FirstFlyInFromPreviousMap());
            }
            else if (approachMapType == ApproachMapType.Back)
            {
                stageScene = STAGE_WORLD_TRANSITION;
                StartCoroutine(FlyInFromNextMap());
            }

            // When the last unlocked node lies in this world, and this is not the first arrival
            // from the previous world where the indicator walks in later, the indicator sits on
            // currentLevel and the forward portal stays disabled; otherwise the portal is enabled
            // and the indicator sprite is hidden.
            bool lastUnLockLevelIsInThisWorld = LevelDataManager.GetWorldIdByLevelId(userDataController.GetLastUnlockedNodeId(false)) == currentMapNo;
            if (lastUnLockLevelIsInThisWorld
            && approachMapType != ApproachMapType.FirstForth)
            {
                userIndicator.localPosition = new Vector3(currentLevel.transform.localPosition.x, currentLevel.transform.localPosition.y, 350);
                string nodeName = currentLevel.name.Replace("Level", "");
                // A sunray goes only on nodes whose id has under five characters, e.g. "Level42"
                // gets one and "Level10001" does not; an existing sunray is moved rather than
                // created again.
                if (nodeName.Length < 5)
                {
                    if (sunray == null)
                    {
                        sunray = (Transform)Transform.Instantiate(Sunray, Vector3.zero, Quaternion.identity);
                    }
                    sunray.parent = currentLevel.transform;
                    sunray.localPosition = Vector3.zero;
                    sunray.localScale = Vector3.one;
                }
                else if (sunray != null)
                {
                    Transform.DestroyObject(sunray.gameObject);
                }
                if (ButtonGoForth != null)
                {
                    ButtonGoForth._disabled = true;
                }
            }
            else
            {
                if (ButtonGoForth != null)
                {
                    ButtonGoForth._disabled = false;
                }
                userIndicator.transform.Find("Anim").Find("Sprite").gameObject.SetActive(false);
                if (sunray != null)
                {
                    Transform.DestroyObject(sunray.gameObject);
                }
            }
        }

        SceneManager.inst.OnChangeCameraPosition();
    } 

    /// <summary>
    /// Handles one input event for finger 0 in priority order: the heart bar when the brief popup
    /// is on top, popups, map GUI, then map dragging, portals, level nodes and friend groups. It
    /// returns true as soon as one consumer takes the event. The pressed parameter hides the field
    /// of the same name, which is written as this.pressed.
    /// </summary>
    public override bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition, int fingerId)
    {
        if (disableAllInput) return false;
        if (fingerId != 0)
            return false;

        if (!pressed && !hold && !released) return false;

        // is logging in status
        if (LoginHelper.GetInstance().IsLoggingIn()) return false;

        if (MapGUI.IsOnTutorial) return false;

        Vector2 realInputPosition = inputPosition;
        Ray ray = GetRay(realInputPosition);

        if (MapGUI != null && PopupInSceneManager.inst.GetLatestPopupName() == PopupType.BriefPopup)
        {
            if (MapGUI.ProcessInputForHeartBar(pressed, hold, released, ray))
            {
                return true;
            }
        }

        if (PopupInSceneManager.inst.ProcessInput(pressed, hold, released, ray)) return true;
        if (MapGUI != null && MapGUI.ProcessInput(pressed, hold, released, ray)) return true;

        // A new press stops any inertia and starts a possible click; a release ends the drag and
        // clears the drag-stop counter.
        if (pressed)
        {
            validClick = true;
            oldInputPosition = inputPosition;
            this.pressed = true;
            startMoveVelocity =
                    moveVelocity = Vector2.zero;
        }
        else if (released && fingerId == 0)
        {
            this.pressed = false;
            oldInputPosition = Vector2.zero;
            dragStopCount = 0;
        }
            

        // An oldInputPosition of zero marks no drag in progress, so hold events before a press
        // reached the map are ignored.
        if (hold && !Vector2.zero.Equals(oldInputPosition))
        {
            Vector2 displacement = inputPosition - oldInputPosition;

            // Dragging is clamped: a move past the top or bottom of the frame pins the camera to
            // that edge instead.
            if (transform.position.y - displacement.y > MapFrame.Top - Screen.height)
            {
                SceneManager.inst.SetCameraPosition(new Vector3(transform.position.x, MapFrame.Top - Screen.height, transform.position.z));
            }
            else if (transform.position.y - displacement.y < MapFrame.Bottom)
            {
                SceneManager.inst.SetCameraPosition(new Vector3(transform.position.x, MapFrame.Bottom, transform.position.z));
            }
            else
            {
                Vector2 velocity = displacement / Time.deltaTime;
                velocity.x = 0.0f;
                // Horizontal speed is dropped because the map scrolls only vertically. A
                // near-still frame (squared speed under 10) keeps the previous velocity for up to
                // five frames, so a short pause before lifting does not cancel the fling.
                if (velocity.sqrMagnitude < 10 && dragStopCount < 5)
                {
                    velocity = moveVelocity;
                    dragStopCount++;
                }
                startMoveVelocity =
                    moveVelocity = velocity;
                float sqrSpeed = moveVelocity.SqrMagnitude();
                // A drag faster than about 224 units per second (squared 50000) cancels the click,
                // so lifting after a fast swipe does not tap a node.
                if (sqrSpeed > 50000)
                    validClick = false;
                SceneManager.inst.TranslateCamera(new Vector3(0, -displacement.y, 0));
            }
            oldInputPosition = inputPosition;
        }

        // Once the click is invalid, press and release reach the buttons below as false, while
        // hold still passes through.
        if (!validClick)
        {
            pressed = false;
            released = false;
        }



        if (ButtonGoForth != null && ButtonGoForth.ProcessInput(pressed, hold, released, ray))       
        {
            // fly to next map
            if (currentMapNo == 1 && SceneBundleManager.inst.CheckAssetsBundleLoaded() == false)
            {
                PopupInSceneManager.inst.SpawnPopup(PopupType.AssetBundleWarningPopup, string.Empty,
                    (result) => SceneManager.inst.LoadScene("AssetBundleLoaderScene", false, true));
                return true;
            }
            else
            {
                // The popup argument is the map number plus "|f" for forward or "|b" for back; its
                // callback returns the chosen target map number as text, which starts the fly-out.
                PopupInSceneManager.inst.SpawnPopup(PopupType.WorldTransitionPopup, (currentMapNo).ToString() + "|f",
                (targetMap) =>
                {
                    int nextMapNo = int.Parse(targetMap);
                    StartCoroutine(FlyToNextMap(nextMapNo));
                    AudioManager.inst.PlaySound(2004, 0);
                });
            }
        }
        if (ButtonGoBack != null && ButtonGoBack.ProcessInput(pressed, hold, released, ray))
        {
            // fly to previous map
            
            PopupInSceneManager.inst.SpawnPopup(PopupType.WorldTransitionPopup, (currentMapNo).ToString() + "|b",
                (targetMap) =>
            {
                int prevMapNo = int.Parse(targetMap);
                StartCoroutine(FlyBackToPreviuosMap(prevMapNo));
                AudioManager.inst.PlaySound(2004, 0);
            });
        }

        // for without gate.
        foreach (ButtonWithStar level in levelButtons)
        {
            if (level.ProcessInput(pressed, hold, released, ray))
            {
                if (level.name.Contains("Level"))
                {
                    OnClickLevelNode(level);
                }

                return true;
            }
        }

        foreach (FriendIndGroup group in friendIndGroupList)
        {
            if (group.ProcessInput(pressed, hold, released, ray))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Plays the indicator's jump-in animation; ShowUserIndicator re-activates the sprite that
    /// initial() hides and plays the jump-out.
    /// </summary>
    public void HideUserIndicator()
    {
        userIndicator.transform.Find("Anim").GetComponent<Animator>().SetTrigger("jumpin");
    }

    public void ShowUserIndicator()
    {
        userIndicator.transform.Find("Anim").Find("Sprite").gameObject.SetActive(true);
        userIndicator.transform.Find("Anim").GetComponent<Animator>().SetTrigger("jumpout");
    }

    /// <summary>
    /// Sets the heart refill interval in seconds: 900 (15 minutes) when the fast-cooldown permanent
    /// booster is owned, 1800 otherwise.
    /// </summary>
    public void CheckAndSetupPermanantBooster()
    {
        var purchases = UserProgressHandler.GetInstance().Controller.GetPermanentBoosters().ToList();
        string boosterName = BoosterData.PermanentBoosterDict[BoosterTypeDef.FastHeartCooldown];


        if (purchases.Exists(p => p == boosterName))
            PPLSDKConfig.inst.HeartCooldown = 15 * 60; //fast and good
        else
            PPLSDKConfig.inst.HeartCooldown = 30 * 60; //slow and bad
    }

    #region brief popup
    /// <summary>
    /// Called every normal frame, but acts once per request since it clears
    /// Main.IsGoToBriefPopupExist after spawning the brief popup.
    /// </summary>
    private void openBriefPopupFromComeback()
    {//Only comback from GameScene will have this state.
        if (Main.IsGoToBriefPopupExist)
        {
            brieftPopupRef = (BriefPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.BriefPopup, "LevelSelect");
            Main.IsGoToBriefPopupExist = false;
            
            // The play button appears after 2 s when the heart bar is shown with a delay,
            // otherwise after 0.1 s.
            if (MapGUI.ShowHeartBarWithDelay())
            {
                brieftPopupRef.ShowPlayButtonWithDelay(2);
            }
            else
            {
                brieftPopupRef.ShowPlayButtonWithDelay(0.1f);
            }
        }
    }
    #endregion

    #region bundle promotion and show popup
    /// <summary>
    /// Runs every normal frame, only while no popup is open. A pending bundle comes first; a
    /// promotion is considered only when the bundle branch is not taken. When the looked-up data is
    /// null the flag stays false, so the lookup is retried next frame.
    /// </summary>
    private void checkBundlePromotionAndShowPopup()
    {
        if (!PopupInSceneManager.inst.IsNoPopupOpen()) return;
        if (isAlreadyShowBundlePopup == false && 0 != BundlePackagemanager.GetAllFinishEvenBundleWithoutLastVisit().Count)
        {
            BundleEventData data = BundlePackagemanager.GetExistBundleFromType(BundlePackagemanager.GetAllFinishEvenBundleWithoutLastVisit()[0]);
            if (data == null) return;
                
            PopupInSceneManager.inst.SpawnPopup(data.PopupName, data.BundlePackageType.ToString());
            isAlreadyShowBundlePopup = true;
        }
        else if (isAlreadyShowPromoPopup == false && 0 != AdsPromoManager.GetInstance().GetAllFinishPromotionWithoutLastVisit().Count)
        {
            PromopackageData data = AdsPromoManager.GetInstance().GetExistPromotionDataFromType(AdsPromoManager.GetInstance().GetAllFinishPromotionWithoutLastVisit()[0]);
            if (data == null) return;
            AdsPromotionPopup popupScript = PopupInSceneManager.inst.SpawnPopup(data.PopupType, string.Empty).transform.GetComponent<AdsPromotionPopup>();
            popupScript.SetupPromoData(data);

            isAlreadyShowPromoPopup = true;
        }
    }
    #endregion

    /// <summary>
    /// Opens the popup for a node: the id is the button name without "Level", e.g. "Level12" gives
    /// 12. The level is selected before any popup opens so the popup can read it. The coming-soon
    /// node gets a coming-soon or last-level popup, gate nodes a gate popup and normal nodes the
    /// brief popup; the map GUI is hidden for the last two.
    /// </summary>
    private void OnClickLevelNode(Button2D level)
    {
        int levelID = System.Convert.ToInt32(level.name.Replace("Level", ""));
        LevelDataManager.SelectLevelById(levelID);

        Input.ResetInputAxes();
        Input.multiTouchEnabled = true;
        Input.ResetInputAxes();

        if (levelID == LevelDataManager.ComingSoonNodeId)
        {
            if (levelID != 206)
            {
                ComingSoonPopup popup = (ComingSoonPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.ComingSoonPopup, "completed");
            }
            else
            {
                CrossPromotePopup endGPopup = (CrossPromotePopup)PopupInSceneManager.inst.SpawnPopup(PopupType.LastLevelPopUp, string.Empty);
            }

            MapGUI.SetShowGUI(true);
        }
        else
        {
            // Gate 10001 shows the free gold popup first while its reward is available; gate 10006
            // needs loaded asset bundles, like the forward portal of world 1.
            if (UserProgress.IsGateLevel(levelID))
            {
                if (levelID == 10001) //for show FreeGold when open.
                {
                    bool isRewardAvailable = PPLSDK.GoldStore.RewardManager.IsRewardAvailable(GATENOTE_REWARD_ID);
                    if (isRewardAvailable)
                    {
                        Debug.LogWarning("LevelSelect:OnClickLevelNode:10001 isRewardAvaliable");
                        PopupInSceneManager.inst.SpawnPopup(PopupType.FreeGoldPrizePopup, string.Empty);
                    }
                    else
                    {
                        PopupInSceneManager.inst.SpawnPopup(PopupType.ChapterGatePopup, levelID.ToString());
                    }
                }
                else if (levelID == 10006)
                {
                    if (SceneBundleManager.inst.CheckAssetsBundleLoaded() == false)
                    {
                        PopupInSceneManager.inst.SpawnPopup(PopupType.AssetBundleWarningPopup, string.Empty,
                            (result) => SceneManager.inst.LoadScene("AssetBundleLoaderScene", false, true));
                    }
                    else
                    {
                        PopupInSceneManager.inst.SpawnPopup(PopupType.ChapterGatePopup, levelID.ToString());
                    }
                }
                else
                {
                    PopupInSceneManager.inst.SpawnPopup(PopupType.ChapterGatePopup, levelID.ToString());
                }
                MapGUI.SetShowGUI(false);
            }
            else
            {
                // A finger placed by setupFingerAndPlayAnimation is removed before the brief popup
                // opens.
                hideFinger();
                brieftPopupRef = (BriefPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.BriefPopup, "LevelSelect");
                //With MapGUI too.
                MapGUI.SetShowGUI(false);
                if (MapGUI.ShowHeartBarWithDelay())
                {
                    brieftPopupRef.ShowPlayButtonWithDelay(2);
                }
                else
                {
                    brieftPopupRef.ShowPlayButtonWithDelay(0.1f);
                }
            }
        }
        
    }

    /// <summary>
    /// Looks up a camera pan for the last unlocked node; when one exists and its "ChapterX/LevelY"
    /// object is found, MoveCamera pans there and back. Returns the sequence's wait time even when
    /// the object is missing, and 0 without a sequence, so the caller can always wait on the
    /// result.
    /// </summary>
    private float playPanCameraSequence()
    {
        PanCameraSequenceData data = SequenceManager.GetCameraSequence(UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
        if (data != null)
        {
            string chapterObjModName = "Chapter" + data.TargetChapterNode + "/" + "Level" + data.TargetLevelNode;
            Transform chapterObj = map.Find(chapterObjModName);
            if (chapterObj != null)
            {
                unlockingChapter = chapterObj;
                stageScene = STAGE_UNLOCKING_CHAPTER;
                StartCoroutine(MoveCamera(unlockingChapter));
            }

            return data.WaitTime;
        }

        return 0.0f;
    }
    /// <summary>
    /// Plays the unlock of currentLevel after a pass: stars on prevLevel (skipped for gates), an
    /// optional pan, the indicator walking to the new node, the reveal, an optional booster chest
    /// popup, then a level-dependent popup. stageScene stays STAGE_UNLOCKING_LEVEL except while the
    /// chest popup is open, and ends at STAGE_NORMAL.
    /// </summary>
    private IEnumerator MoveAvatarToNextLevel()
    {
        if (prevLevel != null && !UserProgress.IsGateLevel(prevLevel.NodeId))
        {
            prevLevel.ShowingStar();
            yield return new WaitForSeconds(1.5f);
        }

        yield return new WaitForSeconds(playPanCameraSequence());

        stageScene = STAGE_UNLOCKING_LEVEL;
        // The camera first jumps to the indicator, then pans to the new node over the walk time,
        // so it follows the indicator.
        FocusToObject(userIndicator.transform, false, 2);     //Center nextlevel
        FocusToObject(currentLevel.transform, true, IndicatorMovingTime);
        Vector3 levelPos = currentLevel.transform.localPosition;
        Vector3 pos = new Vector3(levelPos.x, currentLevel.transform.localPosition.y, 350);
        AnimationDriver.SetupMovingSprite(userIndicator.GetComponent<Transition>(), pos, IndicatorMovingTime);
        AudioManager.inst.PlaySound(2002,0);

        yield return new WaitForSeconds(IndicatorMovingTime);
        string nodeName = currentLevel.name.Replace("Level", "");
        if (nodeName.Length < 5)
        {
            if (sunray == null)
            {
                sunray = (Transform)Transform.Instantiate(Sunray, Vector3.zero, Quaternion.identity);
            }
            sunray.parent = currentLevel.transform;
            sunray.localPosition = Vector3.zero;
            sunray.localScale = Vector3.one;
        }

        currentLevel.disabled = false;

        if (ButtonRevealParticle != null)
        {
            currentLevel.PlayNodeRevealAnimation(ButtonRevealParticle);
        }

        Transform num = currentLevel.transform.Find("Anim/Sprite/Text");
        if (num != null)
        {
            num.GetComponent<Renderer>().enabled = true;
        }

        AudioManager.inst.PlaySound(2003,0);
        // Cleared only after the reveal, so a later initial() no longer treats the map as just
        // passed.
        UserItemHandler.GetInstance().Controller.IsJustPassLevel = false;

        BoosterTypeDef giftType = BoosterChestUtil.GetGiftFromLevelID(userDataController.GetLastUnlockedNodeId(false));
        yield return new WaitForSeconds(1.0f);
        // Popups wait while more than one finger touches the screen, checked once a second.
        while (Input.touches.Length > 1)
        {
            yield return new WaitForSeconds(1.0f);
        }
        if (currentLevel.IsBossLevelNode()) yield return new WaitForSeconds(1.5f);

        if (giftType != BoosterTypeDef.NoBooster)
        {
            // While the chest popup is open the stage is set to normal so Update passes touches to
            // the popup; it returns to the unlocking stage once the popup starts closing.
            BoosterChestPopup popup = (BoosterChestPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.BoosterChestPopup, string.Empty);
            popup.SetupSprite(giftType);
            stageScene = STAGE_NORMAL;
            

            while (!popup.ClosingPopup)
            {
                yield return null;
            }
            stageScene = STAGE_UNLOCKING_LEVEL;

            currentLevel.BoosterChestAnim.SetTrigger("ToFinish");

            popup.Despawn();

            // Waits until the popup reference compares equal to null, which for a Unity object
            // happens once it has been destroyed.
            while (popup != null)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.25f);

        }

        // Follow-ups use the id parsed from the node name: 5 calls CompletedTutorial on the ads
        // tracker, 6 initialises Google Play services, 7 shows the login prompt when not logged
        // in, and 21 or 96 show the rating alert unless "RatingShown" is stored.
        int levelId = System.Convert.ToInt32(currentLevel.name.Replace("Level", ""));
        BoosterManager.inst.GetInGameBoosterUnlockAtCurrentLevelId(levelId);
        if (levelId == 5)
        {//for ads , load new ads.
            var appsFlyer = AdsEventCenter.GetInstance().GetTracker<AppsFlyerAdsEventTracker>();
            if (appsFlyer != null)
            {
                appsFlyer.CompletedTutorial();
            }
            else
            {
                UnityEngine.Debug.LogError("AppsFlyerAdsEventTracker is null!!! It must be something wrong with it");
            }
        }

        AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.UnlockLevel, levelId.ToString());
        AchievementManager.SaveAchievementStatus();

        if (levelId == LevelSelect.FIRST_LOGIN_GOOGLE_SERVICE)
        {
            initGooglePlayService();
        }


        if (!PPLSDK.IsLoggedIn && levelId == 7)
        {
            BasePopup popupBase = PopupInSceneManager.inst.SpawnPopup(PopupType.FirstFacebookPromptPopup, string.Empty);
            if (popupBase is FirstFacebookPromptPopup)
            {
                FirstFacebookPromptPopup popupWithId = (FirstFacebookPromptPopup)popupBase;
                popupWithId.LevelId = levelId;
                popupWithId.LevelGuiRegerence = MapGUI;
            }
        }
        else
        {
            if (PersistentStorage.Exists("RatingShown") == false
            && (levelId == 21 || levelId == 96)
            && !Application.isWebPlayer)
            {
                openRateusPopup(levelId);
            }
            else
            {
                // Otherwise a bundle tied to the last unlocked node is shown and started, with a
                // finger for the starter pack. Without a bundle, the "Holloween" intro shows when
                // the campaign is active, unvisited and the level is past Main.START_CAMPAIGN_LV;
                // failing that, the brief popup for the new level opens directly.
                BundleEventData bundleData = BundlePackagemanager.GetExistBundleFromCurrentLevel(UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
                int lastLevelId = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false);

                if (bundleData == null)
                {
                    if (lastLevelId >= Main.START_CAMPAIGN_LV
                          && HolidayVisitRecordManager.IsEventAlreadyVisit("Holloween") == false
                          && Main.inst.HolidayEventtRewardManager.IsCampaignActive("Holloween") == true)
                    {
                        PopupInSceneManager.inst.SpawnPopup(PopupType.AdventIntroInAdventurePopup, string.Empty);
                        spawnFingerToAdventIcon();
                    }
                    else
                    {
                        OnClickLevelNode(this.currentLevel);
                    }
                }
                else
                {
                    PopupInSceneManager.inst.SpawnPopup(bundleData.PopupName, bundleData.BundlePackageType.ToString());
                    BundlePackagemanager.StartBundle(bundleData.BundlePackageType);
                    if (bundleData.BundlePackageType == BundleEventData.BundleType.StarterPack)
                    {// finger appears
                        setupFingerAndPlayAnimation(bundleData.Chapter, bundleData.StartLevel);
                    }
                    MapGUI.ShowBundleIcon(bundleData.BundlePackageType, true);
                    MapGUI.ActivateNewBundleIcon(bundleData.BundlePackageType);
                    
                }
            }
        }


        stageScene = STAGE_NORMAL;
    }

    private void spawnFingerToAdventIcon()
    {
    }

    /// <summary>
    /// A finger is instantiated on every call; it is parented to the map at the "ChapterX/LevelY"
    /// node only when that node is found. hideFinger destroys it.
    /// </summary>
    private void setupFingerAndPlayAnimation(int chapterId, int levelId)
    {
        fingerPrefabtransform = (Transform)Transform.Instantiate(FingerPrefab, Vector3.zero, Quaternion.identity);

        string chapterObjModName = "Chapter" + chapterId + "/" + "Level" + levelId;

        Transform chapterObj = map.Find(chapterObjModName);
        if (chapterObj != null)
        {
            fingerPrefabtransform.position = chapterObj.position;

            fingerPrefabtransform.parent = map.transform;
            fingerPrefabtransform.localScale = Vector3.one;
        }
        
    }

    private Transform fingerPrefabtransform;
    private Transform fingerPrefabForIcontransform;
    private void hideFinger()
    {
        if (fingerPrefabtransform != null)
        {
            Transform.DestroyObject(fingerPrefabtransform.gameObject);
            fingerPrefabtransform = null;
        }


        if (fingerPrefabForIcontransform != null)
        {
            Transform.DestroyObject(fingerPrefabForIcontransform.gameObject);
            fingerPrefabForIcontransform = null;
        }
    }

    /// <summary>
    /// Shows a native alert and subscribes a handler that removes itself on the first button press.
    /// </summary>
    private void openRateusPopup(int levelId)
    {
        EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraReviewPressed;

        EtceteraAndroid.showAlert(
          Localization.T("RateusTitle"),
          Localization.T("RateusBody"),
          Localization.T("RateusOk"),
          Localization.T("RateusCancel"));

        StandardEventWrapper.GetInstance().RateAppPresent(levelId.ToString());
    }

    /// <summary>
    /// Sets the cloud animator's DestroyedNoTransition to the opposite of forbid, so a forbidden
    /// chapter keeps its cloud and an allowed one loses it without animating. Chapters without a
    /// cloud object are ignored.
    /// </summary>
    private void SetChapterForbidden(int chapterId, bool forbid, bool disableAllNode = false)
    {
        Transform chapter = map.Find("Map Obj/Chapter" + chapterId + " Cloud/Anim");
        if (chapter == null) return;

        chapter.GetComponent<Animator>().SetBool("DestroyedNoTransition", !forbid);
    }

    /// <summary>
    /// Show the chapter unlocked sequence
    /// </summary>
    private IEnumerator ShowingChapter(Transform chapter)
    {
        Animator animator = chapter.GetComponent<Animator>();
        animator.SetBool("Destroyed", true);

        Transform attraction = chapter.Find("Focus");
        
        FocusToObject(attraction, true, 2);
        yield return new WaitForSeconds(2);
        yield return new WaitForSeconds(1);
        FocusToObject(prevLevel.transform, true, 2);
        yield return new WaitForSeconds(2);
        StartCoroutine(MoveAvatarToNextLevel());
    }

    /// <summary>
    /// Same pan, rest and return timing as ShowingChapter, without the cloud animation and without
    /// starting the avatar walk.
    /// </summary>
    private IEnumerator MoveCamera(Transform chapter)
    {
        Transform attraction = chapter;

        FocusToObject(attraction, true, 2);
        yield return new WaitForSeconds(2);
        yield return new WaitForSeconds(1);
        FocusToObject(prevLevel.transform, true, 2);
        yield return new WaitForSeconds(2);
    }

    /// <summary>
    /// Walk-out after passing the last gate of a world: the indicator walks to the forward portal
    /// while the camera follows, hides, and FlyToNextMap loads the next world with approachMapType
    /// FirstForth.
    /// </summary>
    private IEnumerator FirstFlyToNextMap()
    {
        int nextMapNo = currentMapNo + 1;
        FacebookFeedHelper.PostUnlockWorld(nextMapNo);
        stageScene = STAGE_WORLD_TRANSITION;
        FocusToPosition(ButtonGoForth.transform.position, true, IndicatorMovingTime);
        AnimationDriver.SetupMovingSprite(userIndicator.GetComponent<Transition>(),
            new Vector3(ButtonGoForth.transform.localPosition.x, ButtonGoForth.transform.localPosition.y, 350), IndicatorMovingTime);
        yield return new WaitForSeconds(IndicatorMovingTime);
        HideUserIndicator();

        approachMapType = ApproachMapType.FirstForth;
        StartCoroutine(FlyToNextMap(nextMapNo));

    }

    /// <summary>
    /// Waits for the portal fly-out animation before loading; a FirstForth set by FirstFlyToNextMap
    /// is kept so the next map walks the indicator in.
    /// </summary>
    private IEnumerator FlyToNextMap(int targetMapNo)
    {
        stageScene = STAGE_WORLD_TRANSITION;
        MapGUI.SetShowGUI(false);

        yield return StartCoroutine(ButtonGoForth.PlayFlyOutAnimation());

        if (approachMapType != ApproachMapType.FirstForth)
        {
            approachMapType = ApproachMapType.Forth;
        }
        SceneManager.inst.LoadScene("LevelSelect" + targetMapNo, false, false);
    }

    /// <summary>
    /// Mirror of FlyToNextMap for the back portal; Back makes the previous world fly in at its
    /// forward portal.
    /// </summary>
    private IEnumerator FlyBackToPreviuosMap(int targetMapNo)
    {
        stageScene = STAGE_WORLD_TRANSITION;
        MapGUI.SetShowGUI(false);

        yield return StartCoroutine(ButtonGoBack.PlayFlyOutAnimation());
        
        approachMapType = ApproachMapType.Back;
        SceneManager.inst.LoadScene("LevelSelect" + targetMapNo, false, false);
    }

    /// <summary>
    /// Arrival in a newly reached world: fly in without making the map playable, place and show the
    /// indicator at the back portal, then walk it to currentLevel.
    /// </summary>
    private IEnumerator FirstFlyInFromPreviousMap()
    {
        yield return StartCoroutine(FlyInFromPreviousMap(false));
        userIndicator.position = ButtonGoBack.transform.position;
        ShowUserIndicator();
        yield return new WaitForSeconds(1);
        stageScene = STAGE_UNLOCKING_CHAPTER;
        StartCoroutine(MoveAvatarToNextLevel());
    }

    /// <summary>
    /// Both fly-ins reset approachMapType to None, so a later reload of this scene browses
    /// normally.
    /// </summary>
    private IEnumerator FlyInFromPreviousMap(bool isPlayableAfterFinish = true)
    {
        FocusToObject(ButtonGoBack.transform, false, 2);
        yield return StartCoroutine(ButtonGoBack.PlayFlyInAnimation());
        MapGUI.SetShowGUI(true);
        approachMapType = ApproachMapType.None;
        if (isPlayableAfterFinish)
        {
            stageScene = STAGE_NORMAL;
        }
    }

    /// <summary>
    /// Prefers the forward portal, where a return from the next world lands; a map without one
    /// falls back to the back portal.
    /// </summary>
    private IEnumerator FlyInFromNextMap()
    {
        if (ButtonGoForth != null)
        {
            FocusToObject(ButtonGoForth.transform, false, 2);
            yield return StartCoroutine(ButtonGoForth.PlayFlyInAnimation());
        }
        else
        {
            FocusToObject(ButtonGoBack.transform, false, 2);
            yield return StartCoroutine(ButtonGoBack.PlayFlyInAnimation());
        }
        MapGUI.SetShowGUI(true);
        approachMapType = ApproachMapType.None;
        stageScene = STAGE_NORMAL;
    }

    /// <summary>
    /// Moves camera focus to the object
    /// </summary>
    /// <param name="target">The target object</param>
    /// <param name="doAnimation">to do animated move</param>
    /// <param name="movingTime">duration of the animated move</param>
    private void FocusToObject(Transform target, bool doAnimation = false, float movingTime = 2.0f)
    {
        FocusToPosition(target.position, doAnimation, movingTime);
    }

    /// <summary>
    /// Moves camera focus to the position
    /// </summary>
    /// <param name="position">Position to focus</param>
    /// <param name="doAnimation">to do animated move</param>
    /// <param name="movingTime">duration of the animated move</param>
    private void FocusToPosition(Vector3 position, bool doAnimation = false, float movingTime = 2.0f)
    {
        halfScreen = new Vector3(Screen.width / 2 / Main.APP_SCALE, Screen.height / 2 / Main.APP_SCALE, 0);

        float screenCenterX = MapFrame.transform.position.x - halfScreen.x * Main.APP_SCALE;

        // The camera y is the target y minus half a screen, clamped between Bottom and Top minus
        // the screen height; e.g. with a 1280-pixel screen, APP_SCALE 1 and Bottom 0, a target at
        // y 1000 gives 360 and one at y 300 gives 0. x always centres on the frame.
        float targetPositionY = position.y - halfScreen.y * Main.APP_SCALE;
        if (targetPositionY < MapFrame.Bottom)
        {
            targetPositionY = MapFrame.Bottom;
        }
        else if (targetPositionY > MapFrame.Top - Screen.height)
        {
            targetPositionY = MapFrame.Top - Screen.height;
        }

        Vector3 newCameraPos = new Vector3(screenCenterX, targetPositionY, transform.position.z);

        if (doAnimation)
        {
            StartCoroutine(AnimateFocus(newCameraPos, movingTime));
        }
        else
        {
            SceneManager.inst.SetCameraPosition(newCameraPos);
        }
    }

    /// <summary>
    /// Eases the camera from its current position to target over duration seconds, one step per
    /// frame; a duration of zero or less jumps in a single step. With duration 2, t is 0.5 after 1
    /// s. The loop ends on the first frame where t reaches 1.
    /// </summary>
    private IEnumerator AnimateFocus(Vector3 target, float duration)
    {
        float timer = 0;
        Vector3 _start = transform.position;
        float t = 0;
        while (t < 1)
        {
            t = duration > 0 ? timer / duration : 1;
            SceneManager.inst.SetCameraPosition(
                new Vector3(MathUtils.EaseInOutQuad(_start.x, target.x, t),
                MathUtils.EaseInOutQuad(_start.y, target.y, t),
                target.z
            ));

            timer += Time.deltaTime;

            yield return null;
        }
    }

    /// <summary>
    /// Passes a gate node: returns false with no change when CanPassGate refuses. Otherwise it
    /// clears the lotto, unlocks the next level and plays either the chapter reveal in this world
    /// or the walk-out to another world. prevLevel and currentLevel are set here because
    /// ShowingChapter and MoveAvatarToNextLevel read them.
    /// </summary>
    private bool UnlockNewChapterByPassport(int levelId)
    {
        ChapterData currentChapter = LevelDataManager.GetChapterData(levelId);

        if (!userDataController.CanPassGate(levelId))
        {
            return false;
        }
        userDataController.ClearLotto();
        int nextLevelId = userDataController.UnlockNextLevel(levelId);
        StandardEventWrapper.GetInstance().SetFurthestLevel();
        AudioManager.inst.PlaySound(2007,0);

        if (LevelDataManager.GetWorldIdByLevelId(nextLevelId) == currentMapNo)
        {
            int nextChapterNo = LevelDataManager.GetChapterNo(nextLevelId);
            Transform chapterAnim = map.transform.Find("Map Obj/" + "Chapter" + nextChapterNo + " Cloud/Anim");
                   
            prevLevel = findNodeButton(levelId);
            currentLevel = findNodeButton(nextLevelId);
            unlockingChapter = chapterAnim;
                    
            stageScene = STAGE_UNLOCKING_CHAPTER;
            StartCoroutine(ShowingChapter(unlockingChapter));
            AchievementManager.SaveAchievementStatus();
        }
        else                
        {
            StartCoroutine(FirstFlyToNextMap());
        }
        return true;
    }

    #region Social Avatar
    /// <summary>
    /// Loads the logged-in user's picture into the indicator's holder; when not logged in the
    /// indicator keeps its default look.
    /// </summary>
    private void updateUserAvatar()
    {
        if (PPLSDK.IsLoggedIn)
        {
            PPLSDK.SocialHelper.LoadProfilePicture(PPLSDK.SocialUserId, userIndicator.Find("Anim").Find("Sprite").Find("holder"));
        }
    }
    #endregion

    #region find nodebutton reference.
    /// <summary>
    /// Returns the first button with that NodeId, or null when no button on this map has it.
    /// </summary>
    private ButtonWithStar findNodeButton(int levelId)
    {
        return Array.Find<ButtonWithStar>(levelButtons,
            delegate(ButtonWithStar element)
            {
                return element.NodeId == levelId;
            }
        );
    }
    #endregion

    #region Friends progress
    /// <summary>
    /// Destroys existing friend indicators, then for each friend progress record in this world puts
    /// up to three indicators on its node. When the node is the user's own last unlocked one, an
    /// invisible placeholder with a 50 by 50 collider takes the first slot; e.g. the user plus four
    /// friends gives the placeholder and two avatars.
    /// </summary>
    private void renderFriendsProgress(string message = "")
    {
        if (friendIndGroupList != null && friendIndGroupList.Count > 0)
        {
            foreach (var friendIndGroup in friendIndGroupList)
            {
                if (friendIndGroup.FriendIndList != null && friendIndGroup.FriendIndList.Count > 0)
                {
                    foreach (var friend in friendIndGroup.FriendIndList)
                    {
                        Destroy(friend.gameObject);
                    }
                    friendIndGroup.FriendIndList.Clear();
                }
            }
            friendIndGroupList.Clear();
        }

        if (PPLSDK.IsLoggedIn)
        {
            int levelIdfrom = LevelDataManager.GetMinLevelIdByWorldId(currentMapNo);
            int levelIdTo = LevelDataManager.GetMaxLevelIdByWorldId(currentMapNo);
            int[] gateIds = LevelDataManager.GetGateIdsByWorldId(currentMapNo);

            List<FriendProgress> friendList = FriendProgressHandler.GetInstance().Controller.GetFriendProgress(levelIdfrom, levelIdTo, gateIds);
                
            if (friendList == null) return;
            foreach (var p in friendList)
            {
                if (p.FriendSocialIds.Length > 0)
                {
                    int chapterId = LevelDataManager.GetChapterNo(p.LevelId);
                    string chapterObjModName = "Chapter" + chapterId;
                    Transform chapterObj = map.Find(chapterObjModName);


                    if (chapterObj != null)
                    {
                        string nodeName = "Level" + p.LevelId;
                        Transform nodeObj = chapterObj.Find(nodeName);

                        FriendIndGroup altarToPushIn = new FriendIndGroup();
                        int totalCountOnOneAlter = 0;

                        //put fake one first.
                        if (p.LevelId == userDataController.GetLastUnlockedNodeId(false))
                        {
                            GameObject go = new GameObject("FakeInd");
                            go.transform.parent = nodeObj;
                            go.transform.localPosition = Vector3.zero;
                            go.transform.localScale = Vector3.one;

                            BoxCollider2D collider = go.AddComponent<BoxCollider2D>();
                            collider.size = new Vector2(50, 50);
                            Transition FriendInd = go.AddComponent<Transition>();
                            altarToPushIn.FriendIndList.Add(FriendInd);
                            totalCountOnOneAlter++;
                        }

                        foreach (var socialId in p.FriendSocialIds)
                        {
                            // The cap of three counts the placeholder too; extra friends are
                            // skipped.
                            if (totalCountOnOneAlter >= 3)
                            {
                                continue;
                            }
                            Transform FriendInd = (Transform)Transform.Instantiate(FriendIndPrefab, Vector3.zero, Quaternion.identity);
                            FriendInd.parent = nodeObj;
                            FriendInd.localPosition = Vector3.zero;
                            FriendInd.localScale = FriendIndPrefab.localScale;

                            PPLSDK.SocialHelper.LoadProfilePicture(socialId, FriendInd.Find("holder"));
                            altarToPushIn.FriendIndList.Add(FriendInd.GetComponent<Transition>());

                            totalCountOnOneAlter++;
                        }

                        // Groups start expanded, so this first Switch leaves them collapsed.
                        altarToPushIn.Switch();
                        friendIndGroupList.Add(altarToPushIn);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Friend indicators stacked on one node; a release over any of them toggles the stack between
    /// spread and collapsed.
    /// </summary>
    internal class FriendIndGroup
    {
        public List<Transition> FriendIndList = new List<Transition>();
        private bool isExpanded = true;
        private float gap = 50;

        public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
        {
            foreach (Transition FriendInd in FriendIndList)
            {
                if (released)
                {
                    // The hit test uses the ray origin's x and y against each indicator's 2D
                    // collider, so every indicator in the list needs a Collider2D.
                    if (FriendInd.transform.GetComponent<Collider2D>().OverlapPoint(new Vector2(ray.origin.x, ray.origin.y)))
                    {
                        Switch(); 
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Expanded puts indicator i at y 90 + 50i, collapsed at y 90 + 5i, each with z i, moving
        /// over 0.3 s; three indicators sit at 90, 140, 190 or at 90, 95, 100.
        /// </summary>
        public void Switch()
        {
            isExpanded = !isExpanded;
            if (isExpanded)
            {
                int xOffset = 0;
                int baseY = 90;
                Vector3 pos = Vector3.zero;
                foreach (Transition FriendInd in FriendIndList)
                {
                    pos = new Vector3(0, baseY + gap * xOffset, xOffset);
                    AnimationDriver.SetupMovingSprite(FriendInd, pos, 0.3f);
                    xOffset++;
                }
            }
            else
            {
                Vector3 origin = new Vector3(0, 0, 0);
                int xOffset = 0;
                foreach (Transition FriendInd in FriendIndList)
                {
                    origin.y = 90 + xOffset * 5;
                    origin.z = xOffset;
                    AnimationDriver.SetupMovingSprite(FriendInd, origin, 0.3f);
                    xOffset++;
                }
            }
        }
    }

    /// <summary>
    /// Shows the re-engagement popup at most once a day in release builds, with a zero threshold in
    /// debug builds. An unparsable stored time counts as long ago. The time is saved when the popup
    /// is scheduled, 3 s before it appears, and it needs a non-null idle list plus idle or
    /// invitable friends.
    /// </summary>
    private void checkAndSpawnSocialReengagementPopup()
    {
        if (PPLSDK.IsLoggedIn)
        {
            string lastReengagementTimeStr = PersistentStorage.GetString("LastReengagementTime");
            if (!string.IsNullOrEmpty(lastReengagementTimeStr))
            {
                System.DateTime lastReengagementTime;
                if (!System.DateTime.TryParse(lastReengagementTimeStr, out lastReengagementTime))
                {
                    lastReengagementTime = System.DateTime.MinValue;
                }
                //check date difference from Now.
                double thresHoldDiffDayCount = UnityEngine.Debug.isDebugBuild ? (double)TimeSpan.FromMinutes(0).TotalDays : (double)TimeSpan.FromDays(1).TotalDays;
                if ((System.DateTime.Now - lastReengagementTime).TotalDays < thresHoldDiffDayCount)
                {
                    return;
                }
            }

            //checkidle list > 0
            var idleFriendList = FriendProgressHandler.GetInstance().Controller.GetIdleFriendList();
            var friendCanInvite = PPLSDK.FriendStore.GetInvitableFriendList().Count;

            if (idleFriendList != null && (idleFriendList.Count != 0 || friendCanInvite > 0))
            {
                PersistentStorage.SetString("LastReengagementTime", System.DateTime.Now.ToString());
                StartCoroutine(delaySpawnSocialReengagementPopup());
            }
        }
    }

    private IEnumerator delaySpawnSocialReengagementPopup()
    {
        yield return new WaitForSeconds(3.0f);
        PopupInSceneManager.inst.SpawnPopup(PopupType.SocialReengagementPopup, string.Empty);
    }
    #endregion
    #region send gift
    /// <summary>
    /// Shows a ribbon on each node with a pending "five_more_move" gift; when logged out the
    /// ribbons are left as they are.
    /// </summary>
    private void drawMoreMoveIndicator()
    {
        if (!PPLSDK.IsLoggedIn)
        {
            return;
        }
        foreach (ButtonWithStar level in levelButtons)
        {
            int count = PPLSDK.GiftManager.GetGiftCount("five_more_move", level.NodeId);
            level.SetRibbonShown(count > 0);
        }
    }
    #endregion

    #region initialize
    /// <summary>
    /// Handles messages from popups and other scenes. Returns false only for UnlockNewChapter when
    /// the last unlocked node is not a gate; every other case, unknown types included, returns
    /// true.
    /// </summary>
    public override bool MessageReciever(MessageData data)
    {
        switch (data.EventType)
        {
            case (int)EventType.SetGUIEnable:
                MapGUI.SetShowGUI(true);
                break;
            case (int)EventType.SetGUIDisable:
                MapGUI.SetShowGUI(false);
                break;
            case (int)EventType.DoReInit:
                initial();
                break;
            case (int)EventType.UnlockNewChapter:
                int lastUnlockedLevelId = userDataController.GetLastUnlockedNodeId(false);
                if (UserProgress.IsGateLevel(lastUnlockedLevelId) == false)
                {
                    return false;
                }

                prevLevel = findNodeButton(lastUnlockedLevelId);
                if( prevLevel != null )
                {
                    prevLevel.SetStar(false);
                }
                
                if (userDataController.CanPassGate(lastUnlockedLevelId))//true show the next map .....
                {
                    UnlockNewChapterByPassport(lastUnlockedLevelId);
                }
                break;
            case (int)EventType.InvitationSendSuccess:
                break;
            case (int)EventType.SocialStateChangedInPopup:
                renderFriendsProgress();
                checkAndSpawnSocialReengagementPopup();
                break;
            case (int)EventType.SocialStateChangedNotInPopup:
                drawMoreMoveIndicator();
                break;
        }
        return true;
    }

    /// <summary>
    /// After login with no popup open, a different furthest world reloads the map scene, while the
    /// same world re-runs initial(), the GUI, the avatar and friend setup in place. With a popup
    /// open nothing happens.
    /// </summary>
    private void onLoginSuccess()
    {
        int _worldId = UserProgressHandler.GetInstance().Controller.GetLastUnlocedkWorldId();
        bool isClean = PopupInSceneManager.inst.IsClean();
        UnityEngine.Debug.LogWarning("LevelSelect: onLoginSuccess");

        if (isClean && _worldId != currentMapNo)
        {
            LevelDataManager.ClearSelectedLevleData();
            SceneManager.inst.LoadScene("LevelSelect", false, true);
        }
        else if (isClean)
        {
            LevelDataManager.ClearSelectedLevleData();
            userDataController = UserProgressHandler.GetInstance().Controller;
            initial(isClean);
            MapGUI.Initialize();
            updateUserAvatar();
            renderFriendsProgress();
        }
    }

    #endregion

    #region Chest 
    /// <summary>
    /// Rebuilds booster chests: old ones are destroyed, then one chest goes at each chest level
    /// that has a button on this map. It shows finished when the level is below
    /// GetLastUnlockedNodeId(true), or equal to it unless the level was just passed and also equals
    /// GetLastUnlockedNodeId(false); then MoveAvatarToNextLevel triggers ToFinish after the chest
    /// popup.
    /// </summary>
    private void setupGiftChests()
    {

        if (BoosterChests.Count > 0)
        {
            foreach (Transform chest in BoosterChests)
            {
                Destroy(chest.gameObject);
            }
            BoosterChests.Clear();
        }

        List<BoosterChestUtil.BoosterChestData> dataList = BoosterChestUtil.GetDataList();
        foreach (BoosterChestUtil.BoosterChestData data in dataList)
        {
            ButtonWithStar btn = Array.Find<ButtonWithStar>(levelButtons,
            delegate(ButtonWithStar btns)
            {
                return btns.NodeId == data.LevelID;
            }
        );
        if (btn != null)
        {
            Transform go = Transform.Instantiate(BoosterChestPrefab) as Transform;
            BoosterChests.Add(go);
            go.parent = btn.transform;
            go.localPosition = new Vector3(data.Offset.x, data.Offset.y, 490);
            go.localScale = Vector3.one;
            go.localRotation = Quaternion.identity;
            Transform chest = go.Find("Anim/Chest");

            // Left keeps the chest's x scale; any other direction mirrors it.
            int directionFlip = (data.ChestDirection == BoosterChestUtil.BoosterChestDirection.Left) ? 1 : -1;
            chest.localScale = new Vector3(chest.localScale.x * directionFlip, chest.localScale.y, 1);

            btn.BoosterChestAnim = go.Find("Anim").GetComponent<Animator>();

            if (userDataController.GetLastUnlockedNodeId(true) > data.LevelID)
            {
                go.Find("Anim").GetComponent<Animator>().SetTrigger("ToFinish");
            }
            else if ((userDataController.GetLastUnlockedNodeId(true) == data.LevelID && !UserItemHandler.GetInstance().Controller.IsJustPassLevel)
                || (userDataController.GetLastUnlockedNodeId(true) == data.LevelID && userDataController.GetLastUnlockedNodeId(false) != data.LevelID))
            {
                go.Find("Anim").GetComponent<Animator>().SetTrigger("ToFinish");
            }
        }
        }
    }
    #endregion

    #region hollo
    private static bool isActivedSinceGameStated = false;
    private void initHolidayEventSystem()
    {
        if (MapGUI == null) return;

        int lastUnlockedLevelId = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false);
    }
    #endregion

    #region SCENE_MESSAGE
    /// <summary>
    /// Map messages are acted on only while the scene is normal and not transitioning, but the
    /// queue is cleared either way, so messages arriving during an animation are dropped.
    /// </summary>
    private void CheckSceneStateMessage()
    {
        List<MessageData> messageDataList = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.MessageDestination.UseInSceneMapChapter);
        if (messageDataList != null && messageDataList.Count > 0)
        {
            if (stageScene == STAGE_NORMAL
                && SceneManager.inst.state == SceneManager.ScenceState.Normal)
            {
                foreach (MessageData msg in messageDataList)
                {
                    if (msg.EventType == (int)MapSceneMessage.OpenWelcomeScreen)
                    {
                        if (SceneManager.inst != null && SceneManager.inst.IsFading() == false)
                        {
                            SceneManager.inst.LoadScene("WelcomeScreen", false, true);
                            SceneStateManager.ResetSceneState();
                        }
                    }
                    else if (msg.EventType == (int)MapSceneMessage.Option)
                    {
                        MapGUI.SetShowGUI(false);
                        PopupInSceneManager.inst.SpawnSpecialPopup("OptionPopup", string.Empty, null);
                    }
                    else if (msg.EventType == (int)NormalSceneMessage.CloseApp)
                    {
                        Utils.LogWarning("LevelSelect.CheckSceneStateMessage() msg.EventType: SceneEvent.CloseApp");
                        EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraExitOkCancelPressed;

                        EtceteraAndroid.showAlert(
                          "Warning",
                          "Do you want to exit the game?",
                          "OK",
                          "Cancel");

                    }                    
                }
            }
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.MessageDestination.UseInSceneMapChapter);
        }
    }

    /// <summary>
    /// The label comparison ignores case; any other button just removes this handler.
    /// </summary>
    private void onEtceteraExitOkCancelPressed(string msg)
    {
        if (msg.ToLowerInvariant() == "ok")
        {
            StopAllCoroutines();
            TALRORALocalNotificationManager.GetInstance().StartNotification();
            Application.Quit();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
            EtceteraAndroidManager.alertButtonClickedEvent -= onEtceteraExitOkCancelPressed;
        }
        else
        {
            EtceteraAndroidManager.alertButtonClickedEvent -= onEtceteraExitOkCancelPressed;
        }
    }

    /// <summary>
    /// Unsubscribes first so the handler runs once per alert, then opens the store page only when
    /// the pressed button's text equals the localized OK label.
    /// </summary>
    private void onEtceteraReviewPressed(string msg)
    {
        EtceteraAndroidManager.alertButtonClickedEvent -= onEtceteraReviewPressed;

        if (msg == Localization.T("RateusOk"))
        {
            ApplicationHelper.OpenURL("market://details?id=com.example.junglecubes", true);
        }
    }
    #endregion

    #region Achievement
    /// <summary>
    /// Reports every three-star node and every unlocked node on this map to the achievement manager
    /// with a count of 1 each, then saves once; nothing happens while Main.inst is null.
    /// </summary>
    private void SyncDataWithAchievementManager()
    {
        Utils.LogWarning("LevelSelect.SyncDataWithAchievementManager()");
        if (Main.inst != null)
        {
            Debug.Log("LevelSelect Really init");

            List<ButtonWithStar> listMax3StarBtn = new List<ButtonWithStar>();
            List<ButtonWithStar> listUnlockedBtn = new List<ButtonWithStar>();
            for (int chapterNo = 1; chapterNo <= LevelDataManager.ChapterCount; chapterNo++)
            {
                string chapterName = "Chapter" + chapterNo;
                Debug.Log("Chapter Name " + chapterName);
                Transform chapterTranform = map.Find(chapterName);

                if (chapterTranform != null)
                {
                    ButtonWithStar[] btns = map.Find("Chapter" + chapterNo).GetComponentsInChildren<ButtonWithStar>();
                    // Hack - Normally, Unity returns the objects in order, But just in case.
                    Array.Sort(btns, (ButtonWithStar b1, ButtonWithStar b2) =>
                    {
                        return b1.NodeId - b2.NodeId;
                    });

                    foreach (ButtonWithStar btn in btns)
                    {
                        int starCount = UserProgressHandler.GetInstance().Controller.GetLevelStar(btn.NodeId);
                        if (starCount == 3)
                            listMax3StarBtn.Add(btn);

                        if (UserProgressHandler.GetInstance().Controller.IsNodeUnlocked(btn.NodeId))
                            listUnlockedBtn.Add(btn);
                    }
                }

            }

            foreach (ButtonWithStar btn in listMax3StarBtn)
            {
                AchievementManager.SyncAchievementStatusWithCurrentSaveData(AchievementEventDefinition.EventDataType.Attain3Stars, 1, btn.NodeId.ToString());
            }

            foreach (ButtonWithStar btn in listUnlockedBtn)
            {
                AchievementManager.SyncAchievementStatusWithCurrentSaveData(AchievementEventDefinition.EventDataType.UnlockLevel, 1, btn.NodeId.ToString());
            }

            AchievementManager.SaveAchievementStatus();
        }
    }
    #endregion

    #region GooglePlayServices
    private void initGooglePlayService()
    {
        GooglePlayServiceManager.Init();
    }
    #endregion

    #region Swrve event history
    /// <summary>
    /// Static, so the welcome and shop-offer campaigns are requested once per app run, on the first
    /// map visited.
    /// </summary>
    static bool hasShownWelcomeMessage = false;

    public void ShowWelcomeMessageEvent()
    {
        if (hasShownWelcomeMessage == false)
        {
            CampaignController.RequestCampaign(DecisionPoint.showWelcomeMessage);
            CampaignController.RequestCampaign(DecisionPoint.checkShopOffer);
            hasShownWelcomeMessage = true;
        }
    }
    #endregion
}

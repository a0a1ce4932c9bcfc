/*
 * Runs the in-game heads-up display. Each frame it copies the score, the remaining time or moves,
 * and the objective counters from GameSceneManager into text, gauges and animators found under
 * mainGUI, boosterGUI and TimeCountGauge. Start has to run first: it sets the static inst, reads
 * the selected level data, finds child objects by path and builds the booster button list that
 * ProcessInput and the show/hide methods later walk. UpdateLayout places elements against screen
 * anchors for landscape or portrait. Panel state changes run through coroutines that set an
 * animator integer, wait one frame and record the new state only if a transition began.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameScenes;
using UnityEngine;

public class GUIManager : MonoBehaviour
{
	[SerializeField]
	private Transform mainGUI;
	[SerializeField]
	private Transform boosterGUI;
    [SerializeField]
    private Transform HourGlassObj;
    [SerializeField]
    private Transform TimeCountGauge;
    [SerializeField]
    private Transform GoldIdolIcon;
    [SerializeField]
    private Transform DiamondIdolIcon;
	[SerializeField]
	private Button2D ButtonPause;
    [SerializeField]
    private ObjectiveDisplay objDisplayGrp;
	[SerializeField]
	private Transform BoosterLandscapeBg;
	/// <summary>
	/// UpdateLayout swaps these controllers. In landscape the main panel uses BarLeft and the
	/// booster panel uses BarTop. In portrait the main panel uses BarTop and the booster panel uses
	/// BarBottom.
	/// </summary>
	[SerializeField]
	private RuntimeAnimatorController BarLeftAnimCtrl;
	[SerializeField]
	private RuntimeAnimatorController BarTopAnimCtrl;
	[SerializeField]
	private RuntimeAnimatorController BarBottomAnimCtrl;
    private Animator hourglassAnim;
    private Animator timebarAnim;
	private TextCtrl scoreText;
	private TextCtrl timerText;
	private Transition noMoveTrans;
	/// <summary>
	/// PlayNoMove sets this flag. Update consumes it and pushes one GameReset message while
	/// noMoveTrans is null, then clears it.
	/// </summary>
	private bool isPlayingReset;
	private SpriteRenderer timeBar;
	private SpriteRenderer scoreBar;
	private bool timeTick;
    /// <summary>
    /// Holds the last move count seen by CheckBlinkingBarByMove. On move-count levels it starts at
    /// the level's move limit, so the first drop below that limit starts the bar transition.
    /// </summary>
    private int currentMove;
	private Transition bar;
    private List<TextCtrl> TextCounterList;
    private List<Animator> ObjAnimatorList;
    /// <summary>
    /// Start assigns this static, so it points at the most recently started GUIManager.
    /// </summary>
    public static GUIManager inst;
    /// <summary>
    /// While this is true, Update stops writing timerText, so the count-up in
    /// PlayBonusGameConstraint is not overwritten each frame.
    /// </summary>
    private bool isPlayingBonus;
	private StarGauge starGauge;
    private List<SwitchSprite> ObjSpriteList;
    private Animator boosterGUIAnim;
	private Animator _topGuiGuage1;
    private List<BoosterTypeDef> gameplayBoosterList;
    private List<ButtonBooster> gameBoosterButtonList;
    private TALRORALevelData selectedLevelData;
    /// <summary>
    /// Per target index, this list holds the number now shown. The next list holds the number it
    /// should animate toward. UpdateTargetPanelNumber starts a running-text animation whenever the
    /// two differ, then makes them equal.
    /// </summary>
    private List<int> showTargetCubeCountList;
    private List<int> showTargetCubeDecuctList;
    private bool isDisableBoosterButton = false;
    private bool isIdolBoosterActive = false;
	/// <summary>
	/// Smoothed fill fraction of the time bar, in the range 0 to 1. It starts at 1 so the bar is
	/// full on the first frame. Update lets it rise by at most 1 per second but drops it at once.
	/// </summary>
	private float lastBarpercent = 1f;
	/// <summary>
	/// Captured in setupBar before any bonus animation, so PlayBonusGameConstraint can restore the
	/// bar's original scale.
	/// </summary>
	private Vector3 timeBarBaseScale;
    private int collectStateHash;
    private bool isAdShow;
    /// <summary>
    /// Caches the last IdleState band written by PlayHourGlassBehaviorWithRemainTime, so the
    /// animator parameter is set only when the band changes.
    /// </summary>
    private int currentHourGlassIdleState;
    private bool isTimeLevel;
	[HideInInspector]
	public bool IsBoosterAimReady = true;
    private Animator mainGUIAnim;

    #region Layout Customize

    /// <summary>
    /// Nine screen reference points. SetLocalPosition turns each one into an origin in the parent's
    /// local units.
    /// </summary>
    private enum AnchorPoint
    {
        TOPLEFT, TOP, TOPRIGHT,
        MIDLEFT, MID, MIDRIGHT,
        BOTLEFT, BOT, BOTRIGHT
    }

    /// <summary>
    /// These are resolved at the end of Start. UpdateLayout dereferences them, so it relies on
    /// Start having run.
    /// </summary>
    private Transform Layout_Bar;
    private Transform Layout_StarGauge;
    private Transform Layout_ObjectiveDisplay;
    private Transform Layout_ButtonPause;
    #endregion

    /// <summary>
    /// The coroutines write these only after the animator has actually entered a transition, one
    /// frame after the state was requested.
    /// </summary>
    public GUIMainState MainGUIMainState { get; private set; }
	public GUIMainState BoosterGUIMainState { get; private set; }
	public GUISubState MainGUISubState { get; private set; }
	public GUISubState BoosterGUISubState { get; private set; }
    public bool SwitchIceBlender { get; set;}

    void Start()
    {
        inst = this;
        this.MainGUIMainState = GUIMainState.FlyOut;
        this.BoosterGUIMainState = GUIMainState.FlyOut;

        // The cast throws InvalidCastException unless the selected level data is a
        // TALRORALevelData.
        selectedLevelData = (TALRORALevelData)LevelDataManager.GetSelectedLevelData();

        this.mainGUIAnim = this.mainGUI.Find("Anim").GetComponent<Animator>();
        this.boosterGUIAnim = this.boosterGUI.Find("Anim").GetComponent<Animator>();
        this.hourglassAnim = this.HourGlassObj.Find("Anim").GetComponent<Animator>();
        this.timebarAnim = this.TimeCountGauge.Find("Anim").GetComponent<Animator>();
        // Find returns null when a path such as "Anim/StarGauge/Text" is missing, and the chained
        // GetComponent would then throw NullReferenceException.
        this.scoreText = this.mainGUI.Find("Anim/StarGauge/Text").GetComponent<TextCtrl>();
        // setupBar reads timebarAnim and selectedLevelData, so both must be assigned above this
        // call.
        this.setupBar();
        this.starGauge = this.mainGUI.Find("Anim/StarGauge/StarGrp").GetComponent<StarGauge>();
        // The star gauge gets the score thresholds. Update later reads scoreTarget[2], so each
        // level needs at least three entries.
        this.starGauge.Init(selectedLevelData.scoreTarget.ToArray());

        objDisplayGrp.Init();
        // These lists are shared with objDisplayGrp and indexed by objective position. Update
        // writes into them by that index.
        this.TextCounterList = this.objDisplayGrp.TextCounterList;
        this.ObjAnimatorList = this.objDisplayGrp.ObjAnimatorList;
        this.ObjSpriteList = this.objDisplayGrp.ObjSpriteList;

        if (this.selectedLevelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount)
        {
            // objConfig holds the level's limit: the move count on move-count levels and the
            // seconds on time-attack levels.
            this.currentMove = (int)this.selectedLevelData.objConfig;
        }
        collectStateHash = Animator.StringToHash("Collected");
        // This call also replaces the target display lists with empty ones.
        // SetupDisplayTargetPanelNumber must fill them before Update calls UpdateTargetPanelNumber
        // on DestroyCube or DefeatBoss levels.
        this.UpdateBoosterDataAndGui();

        isTimeLevel = selectedLevelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack ? true : false;
        // After this call, _topGuiGuage1 is the same animator as timebarAnim. The gauge methods
        // such as PlayGuageTimeout act through it.
        setupAnimatorForBar();

        Layout_Bar = mainGUI.Find("Anim/Bar");
        Layout_StarGauge = mainGUI.Find("Anim/StarGauge");
        Layout_ObjectiveDisplay = this.objDisplayGrp.transform;
        Layout_ButtonPause = this.ButtonPause.transform;
    }

    public void UpdateLayout()
    {
        // Position of MainGUI and BoosterGUI
        mainGUI.position = new Vector3(0, 0, mainGUI.position.z);
        boosterGUI.position = new Vector3(0, 0, boosterGUI.position.z);

        mainGUI.localScale = Vector3.one;

        // Assigning a runtimeAnimatorController resets the animator's parameters. So the booster
        // panel's MainState is saved first, then written back to both animators after the swap.
        int currentState = boosterGUIAnim.GetInteger("MainState");
        boosterGUIAnim.runtimeAnimatorController = Main.IsLandscape() ? BarTopAnimCtrl : BarBottomAnimCtrl;
        mainGUIAnim.runtimeAnimatorController = Main.IsLandscape() ? BarLeftAnimCtrl : BarTopAnimCtrl;
        boosterGUIAnim.SetInteger("MainState", currentState);
        mainGUIAnim.SetInteger("MainState", currentState);

        // Offsets are in design pixels from each anchor. SetLocalPosition and SetLocalScale divide
        // them by Main.UI_COMPENSATE_RATIO, except where ignoreCompensate is passed.
        if (Main.IsLandscape())
        {
            SetLocalScale(Layout_Bar, 1);
            SetLocalPosition(Layout_Bar, AnchorPoint.TOPLEFT, -7, -132);

            SetLocalScale(Layout_StarGauge, 1);
            SetLocalPosition(Layout_StarGauge, AnchorPoint.TOPLEFT, 137, -15);

            SetLocalScale(Layout_ObjectiveDisplay, 0.8f);
            SetLocalPosition(Layout_ObjectiveDisplay, AnchorPoint.TOPLEFT, 270, -295);

            SetLocalScale(boosterGUI, 0.47f);
            SetLocalPosition(boosterGUI, AnchorPoint.TOPRIGHT, -452.6f, -63.95f);
            // In landscape the four booster slots span local x 108 to 695, so they sit about
            // 195.67 units apart.
            SetupBoosterLayout(108, 695, true);

            // In landscape the pause button skips compensation, so 1.2 is its absolute scale. In
            // portrait it is divided by the ratio like the other elements.
            SetLocalScale(Layout_ButtonPause, 1.2f, true);
            SetLocalPosition(Layout_ButtonPause, AnchorPoint.BOTLEFT, 50, 50);
        }
        else
        {
            SetLocalScale(Layout_Bar, 1);
            SetLocalPosition(Layout_Bar, AnchorPoint.TOPLEFT, 0, 0);

            SetLocalScale(Layout_StarGauge, 1);
            SetLocalPosition(Layout_StarGauge, AnchorPoint.TOP, -40, 0);

            SetLocalScale(Layout_ObjectiveDisplay, 1);
            SetLocalPosition(Layout_ObjectiveDisplay, AnchorPoint.TOPRIGHT, 0, 0);

            SetLocalScale(boosterGUI, 1);
            SetLocalPosition(boosterGUI, AnchorPoint.BOTLEFT, 0, 0);
            // In portrait the slots span 108 to 528 with a step of 140, so they land at 108, 248,
            // 388 and 528.
            SetupBoosterLayout(108, 528, false);

            SetLocalScale(Layout_ButtonPause, 1.2f);
            SetLocalPosition(Layout_ButtonPause, AnchorPoint.BOTRIGHT, -60, 60);
        }
    }

    /// <summary>
    /// Spreads exactly four children of boosterGUI/Anim evenly from start to end along local x,
    /// whatever the number of gameplay boosters. Each of those children needs an Anim/ButtonInfo
    /// child, or the position write throws.
    /// </summary>
    private void SetupBoosterLayout(float start, float end, bool isLandScape)
    {
        BoosterLandscapeBg.gameObject.SetActive(isLandScape);

        float dividedWidth = (end - start) / (4 - 1);

        for (int index = 0; index < 4; index++)
        {
            Transform gobj = boosterGUI.Find("Anim").GetChild(index);
            gobj.localPosition = new Vector3(start + (dividedWidth * index), gobj.localPosition.y, gobj.localPosition.z);

            Transform Anim_ButtonInfo = gobj.Find("Anim/ButtonInfo");
            // The info badge sits 20 units lower in landscape than in portrait.
            Anim_ButtonInfo.localPosition = isLandScape ? new Vector3(-25, -60, Anim_ButtonInfo.localPosition.z) : 
                new Vector3(-25, -40, Anim_ButtonInfo.localPosition.z);
        }
    }

    /// <summary>
    /// Converts an anchor plus a pixel offset into a local position. Screen pixels are divided by
    /// the parent's lossyScale, so the origin is in the parent's local units. The parent's local
    /// origin is treated as the bottom-left corner of the screen. For example, on a 1080x1920
    /// screen with parent lossyScale 1, TOPRIGHT gives the origin (1080, 1920). If the ratio were
    /// 2, an offset of (-60, 60) would add (-30, 30).
    /// </summary>
    private void SetLocalPosition(Transform t, AnchorPoint anchor, float offsetX, float offsetY)
    {
        Vector2 origin = Vector2.zero;
        if (anchor == AnchorPoint.TOPLEFT)
        {
            origin.x = 0;
            // Screen.height is an int, but dividing by the float lossyScale makes this a float
            // division.
            origin.y = Screen.height / t.parent.lossyScale.y;
        }
        else if (anchor == AnchorPoint.TOP)
        {
            origin.x = Screen.width / t.parent.lossyScale.x / 2f;
            origin.y = Screen.height / t.parent.lossyScale.y;
        }
        else if (anchor == AnchorPoint.TOPRIGHT)
        {
            origin.x = Screen.width / t.parent.lossyScale.x;
            origin.y = Screen.height / t.parent.lossyScale.y;
        }
        else if (anchor == AnchorPoint.MIDLEFT)
        {
            origin.x = 0;
            origin.y = Screen.height / t.parent.lossyScale.y / 2f;
        }
        else if (anchor == AnchorPoint.MID)
        {
            origin.x = Screen.width / t.parent.lossyScale.x / 2f;
            origin.y = Screen.height / t.parent.lossyScale.y / 2f;
        }
        else if (anchor == AnchorPoint.MIDRIGHT)
        {
            origin.x = Screen.width / t.parent.lossyScale.x;
            origin.y = Screen.height / t.parent.lossyScale.y / 2f;
        }
        else if (anchor == AnchorPoint.BOTLEFT)
        {
            origin.x = 0;
            origin.y = 0;
        }
        else if (anchor == AnchorPoint.BOT)
        {
            origin.x = Screen.width / t.parent.lossyScale.x / 2f;
            origin.y = 0;
        }
        else if (anchor == AnchorPoint.BOTRIGHT)
        {
            origin.x = Screen.width / t.parent.lossyScale.x;
            origin.y = 0;
        }

        // The z value is kept, so the element's depth ordering does not change.
        t.localPosition = new Vector3(
            origin.x + offsetX / Main.UI_COMPENSATE_RATIO,
            origin.y + offsetY / Main.UI_COMPENSATE_RATIO, 
            t.localPosition.z
        );
    }

    /// <summary>
    /// If the ratio were 2, a scale of 1.2 would become 0.6 on x and y. The z scale is always set
    /// to 1.
    /// </summary>
    private void SetLocalScale(Transform t, float scale, bool ignoreCompensate = false)
    {
        if (ignoreCompensate)
        {
            t.localScale = new Vector3(scale, scale, 1);
        }
        else
        {
            t.localScale = new Vector3(scale / Main.UI_COMPENSATE_RATIO, scale / Main.UI_COMPENSATE_RATIO, 1);
        }
    }

	private void Update() {

        // The layout is rebuilt on every frame while Main.doUpdateLayout is true. This method
        // never clears that flag.
        if (Main.doUpdateLayout)
        {
            UpdateLayout();
        }
		if (GameSceneManager.IsRunning){		
			if(this.scoreText != null){
				// The "N0" format adds group separators and no decimals; for example, 12345
				// becomes "12,345" under an en-US culture.
				this.scoreText.Text = GameSceneManager.Score.ToString("N0");
				var scorePercent = (float)GameSceneManager.Score / (float)this.selectedLevelData.scoreTarget[2];
				if (scorePercent > 1) scorePercent = 1;
				this.starGauge.SetPercent(GameSceneManager.Score);
			}
			
			if(this.timerText != null){
				var timerBarPercent = 0f;
				// This is the fraction of the limit that remains. With objConfig 60 and 15 seconds
				// left, it is 0.25.
				timerBarPercent = GameSceneManager.GameConstraint / this.selectedLevelData.objConfig;

				if(this.selectedLevelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack && GameSceneManager.GameConstraint>=0){
					// The seconds shown are derived from the smoothed bar, rounded up. With
					// objConfig 60 and lastBarpercent 0.49, ceil(29.4) shows 30.
					var remainSecond = Mathf.Ceil(this.lastBarpercent * this.selectedLevelData.objConfig);
					// At 0.2 seconds or less the display reads 0, so it reaches 00:00 before the
					// constraint ends.
					if(GameSceneManager.GameConstraint <= .2f) remainSecond = 0;
					// Once bonus time pushes the constraint above objConfig, the bar fraction is
					// clamped to 1. The actual remaining seconds are shown instead.
					if(GameSceneManager.GameConstraint > this.selectedLevelData.objConfig) remainSecond = Mathf.Ceil(GameSceneManager.GameConstraint);
					if(remainSecond <= 0) remainSecond = 0;

					// The minutes value stays a float and is truncated when formatted. With 125
					// seconds the text reads "02:05".
					var min = remainSecond/60;
					if(!isPlayingBonus){
						this.timerText.Text = string.Format("{0:00}:{1:00}", (int)min, (int)remainSecond % 60);
					}
					
					// This latches once, the first time 5 seconds or fewer remain.
					if(remainSecond <= 5 && !timeTick){
						this.timeTick = true;
					}
                } else if (this.selectedLevelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount) {
					// The cast truncates, but the text rounds up. With 4.5 moves left the text
					// shows 5, and the blink check receives 4.
					var current = (int) GameSceneManager.GameConstraint;
                    if (!isPlayingBonus)
                    {
	                    this.timerText.Text =
		                    Mathf.Ceil(GameSceneManager.GameConstraint).
			                    ToString();
                    }
                    CheckBlinkingBarByMove(current);
				}

				if(GameSceneManager.inst!=null && this.selectedLevelData.moveLimitation==TALRORALevelData.LIMITATION_CONSTRAINT.TimeLimitation){
					timerBarPercent = GameSceneManager.GameConstraint / this.selectedLevelData.objConfig;
				}
				// The clamp stops the bar overshooting its full width after bonus time or moves
				// exceed the configured limit.
				if(timerBarPercent > 1) timerBarPercent = 1;
				
				// Rising at 1 per second means a refill from 0.5 to 1 takes about half a second. A
				// drop snaps to the new value.
				if(this.lastBarpercent < timerBarPercent){
					this.lastBarpercent += 1 * Time.deltaTime;
				}else{
					this.lastBarpercent = timerBarPercent;
				}
				// The bar is moved rather than scaled: x is 235 at full and 0 when empty.
				var x = 235f * this.lastBarpercent;
				this.timeBar.transform.localPosition = new Vector3(x, this.timeBar.transform.localPosition.y, this.timeBar.transform.localPosition.z);
			}			
			// Gel levels show the jelly count in the first counter, and the check mark only
			// while it is 0.
			if(this.selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
			{
				int jellyLeft = GameSceneManager.JellyCount;
				// Concatenating with string.Empty only converts the integer to its text form.
				this.TextCounterList[0].Text = string.Empty + jellyLeft;

				if (jellyLeft == 0)
				{
					// Play Check anim
					this.ObjAnimatorList[0].SetBool("AnimateCheckMark",true);
				}
				else
				{
					// Reading the bool first skips writing false when it is already false.
					if(this.ObjAnimatorList[0].GetBool("AnimateCheckMark"))
					{
						this.ObjAnimatorList[0].SetBool("AnimateCheckMark",false);
					}
				}
			}
            else if (this.selectedLevelData.objective == TALRORALevelData.OBJECTIVE.ReachScore)
            {
                // Shows "collected/target" for each entry in GameTarget. TextCounterList and
                // targetNumber must have at least GameTarget.Count entries.
                for (int index = 0; index < GameSceneManager.GameTarget.Count; index++)
                {
                    this.TextCounterList[index].Text = string.Empty + GameSceneManager.GameTarget[index] + "/" + selectedLevelData.targetNumber[index];
                }
            }
			else if(this.selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DropToBottom)
			{
				for(int index=0; index<GameSceneManager.GameTarget.Count; index++)
				{
				 	// The count is clamped at 0. With a target of 10 and 12 collected, the counter
				 	// shows 0, not -2.
				 	int remainCount = (this.selectedLevelData.targetNumber[index] - GameSceneManager.GameTarget[index]);
					if(remainCount < 0)
					{
						remainCount = 0;
					}

					this.TextCounterList[index].Text = remainCount.ToString();
				}
			}

            // DestroyCube and DefeatBoss counters are not written directly above. They are updated
            // through the animated path in UpdateTargetPanelNumber.
            UpdateTargetPanelNumber();

            // The reset is pushed from Update rather than from PlayNoMove, so it happens only
            // while the game is running. Clearing the flag sends it once.
            if (this.isPlayingReset && this.noMoveTrans == null)
            {
                var msgNoMove = new MessageData();
                msgNoMove.To = (int)SceneManager.SceneIndex.GameScene;
                msgNoMove.From = (int)SceneManager.SceneIndex.GameScene;
                msgNoMove.EventType = (int)GameSceneManager.MessageType.GameReset;
                SceneManager.inst.PushMessageData(msgNoMove);
                this.isPlayingReset = false;
            }

		}
	}

    /// <summary>
    /// Reloads booster status, picks the booster types allowed for the level objective, and creates
    /// their status list. It then registers updateBoosterButtonGUI as BoosterManager's callback and
    /// binds the buttons to those types. Finally it replaces the target display lists with empty
    /// ones.
    /// </summary>
    public void UpdateBoosterDataAndGui()
    {
        gameBoosterButtonList = new List<ButtonBooster>();
        gameplayBoosterList = new List<BoosterTypeDef>();

        BoosterManager.inst.ReloadAllBoosterStatus();
        this.gameplayBoosterList = BoosterManager.inst.GetAvaliableBoosterTypeFromLevelType(selectedLevelData.objective);
        BoosterManager.inst.CreateBoosterStatusList(this.gameplayBoosterList);
        BoosterManager.inst.SetupBoosterGuiUpdater(new BoosterManager.UpdateBoosterGUI(updateBoosterButtonGUI));
        this.setupBoosterIcon();
        this.showTargetCubeCountList = new List<int>();
        this.showTargetCubeDecuctList = new List<int>();
    }
    public void PlayNoMove()
    {
        // Only a flag is set here. The GameReset message goes out from the next Update while
        // GameSceneManager.IsRunning is true.
        this.isPlayingReset = true;
        
    }

    /// <summary>
    /// Refreshes the move text immediately, without waiting for the next Update. It has no effect
    /// on time-attack levels.
    /// </summary>
    public void DisplayMoveCountInGuage1()
	{
		if (this.timerText != null && selectedLevelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount)
		{
			this.timerText.Text = Mathf.Ceil(GameSceneManager.GameConstraint).ToString();
		}
	}

	public void UnSelectAllBooster()
	{	
		BoosterManager.inst.EnableAllBooster();
	}

    // Init All Booster Button Default Value
    public void ResetDefaultValue()
    {
        // With this cleared, a pause press unselects boosters again.
        isDisableBoosterButton = false;

        foreach (var button in gameBoosterButtonList)
            button.ResetBoosterButtonDefaultValue();
    }

    public void ResetStarGaugeVariables()
    {
        this.starGauge.ResetVariables();
    }

    /// <summary>
    /// Returns true only when a booster button, either a tutorial button or a normal one, consumes
    /// the input. Everything is ignored while a tutorial is on or isAdShow is set. A pause press
    /// does not return here, so the same input still reaches the booster checks below.
    /// </summary>
    public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
        if (TutorialManager.inst.IsOn() || this.isAdShow)
        {
            return false;
        }

        if ((ButtonPause != null) && ButtonPause.ProcessInput(pressed, hold, released, ray))
        {
            if (!isDisableBoosterButton)
            {
                this.UnSelectAllBooster();
            }
            // This analytics call runs on every pause press, even when the popup check below
            // refuses to pause.
            AnalyticsHelper.getInstance().VisitPauseScreenAds();
            
            if (PopupInSceneManager.inst.CheckIsGameCanPause("OptionPopup")) {
                GameSceneManager.inst.Pause();
                Debug.LogWarning("GUIMANAGER:PAUSE");
                // The parameter is "x|y|adFlag", using the pause button's world position. isAdShow
                // is false at this point because of the early return above, so the flag reads
                // "False".
                string param = ButtonPause.transform.position.x.ToString() + "|" + ButtonPause.transform.position.y.ToString() +
                               "|" + isAdShow;
                PopupInSceneManager.inst.SpawnSpecialPopup("OptionPopup", param,null);
                BasePopup popupOption = PopupInSceneManager.inst.GetPopupByType(PopupType.OptionPopup);
            }

            
        }
        bool btnBoosterTutorialPreesed = false;

        foreach (var button in this.gameBoosterButtonList)
        {
            // A booster that BoosterManager does not know counts as locked.
            bool boosterIsUnlock = BoosterManager.inst.GetBooster(button.BoosterType) != null
                                   && BoosterManager.inst.GetBooster(button.BoosterType).UnlockBooster;
            if (button.ButtonTutorial != null)
            {
                if (boosterIsUnlock && button.ProcessInputTutorialButton(pressed, hold, released, ray))
                {
                    btnBoosterTutorialPreesed = true;
                    // The first unlocked tutorial button that consumes the input wins, and the
                    // normal booster buttons are skipped.
                    return true;
                }
            }
        }

        // Normal booster buttons are ignored while a cube is being held on the board.
        if (!btnBoosterTutorialPreesed && !GameSceneManager.boardManager.IsHoldingCubeExist()) {

            foreach (var button in this.gameBoosterButtonList)
            {
                bool boosterIsUnlock = BoosterManager.inst.GetBooster(button.BoosterType) != null
                                       && BoosterManager.inst.GetBooster(button.BoosterType).UnlockBooster;
                if (button != null)
                {
                    if (boosterIsUnlock && button.ProcessInput(pressed, hold, released, ray))
                    {
                        return true;
                    }
                }
            }
        }
		
		return false;
	}		

	/// <summary>
	/// Follows the same pause path as the pause button, but it unselects boosters unconditionally
	/// and passes only the x|y position.
	/// </summary>
	public void ShowPausePopup()
	{
        this.UnSelectAllBooster();
        if (PopupInSceneManager.inst.CheckIsGameCanPause("OptionPopup"))
		{
			GameSceneManager.inst.Pause();
            string param = ButtonPause.transform.position.x.ToString() + "|" + ButtonPause.transform.position.y.ToString();
            if (PopupInSceneManager.inst.CheckIsGameCanPause("OptionPopup")) {
                PopupInSceneManager.inst.SpawnSpecialPopup("OptionPopup", param,null);
            }


		}
	}

	/// <summary>
	/// Starts the bar's "start" transition only when the move count falls below the stored value.
	/// For example, with currentMove 20, move 19 blinks and stores 19. Bonus moves to 24 change
	/// nothing. Move 23 also does nothing, because only values below 19 trigger again.
	/// </summary>
	public void CheckBlinkingBarByMove(int move)
	{
		if(this.currentMove > move)
		{
			this.currentMove = move;
			this.bar.ActivateNode("start");
		}		
	}

    /// <summary>
    /// Coroutine that counts the displayed value up from (constraint - bonus) to the constraint,
    /// which already includes the bonus. It steps 0.03 per frame, so it takes 34 frames no matter
    /// the frame rate. For example, with constraint 25 and bonus 5 the base is 20: the first frame
    /// shows floor(20.15) = 20, and the last shows floor(25.1) = 25.
    /// </summary>
    public IEnumerator PlayBonusGameConstraint(int bonus)
    {
        this.isPlayingBonus = true;
        var whiteBarpercent = 0f;
        var percent = 1f;
        // The cast truncates before the bonus is subtracted. A constraint of 25.7 with a bonus of
        // 5 gives a base of 20.
        int baseConstraint =  (int) GameSceneManager.GameConstraint - bonus;
        while (whiteBarpercent < percent)
        {
            whiteBarpercent += 0.03f;
            // Each frame the bar's x scale is set to 0.9 of the smoothed fraction. The base scale
            // is restored after the loop.
            this.timeBar.transform.localScale = new Vector3( 0.9f * this.lastBarpercent, this.timeBar.transform.localScale.y, this.timeBar.transform.localScale.z);
            if (this.selectedLevelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount)
            {
                this.timerText.Text = Mathf.Floor(baseConstraint + whiteBarpercent * (GameSceneManager.GameConstraint - baseConstraint)).
                    ToString();
            } else if (this.selectedLevelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack)
            {
                var remainSecond =
                    (int) Mathf.Ceil(baseConstraint + whiteBarpercent * (GameSceneManager.GameConstraint - baseConstraint));
                if (remainSecond <= 0) remainSecond = 0;

                var min = remainSecond/60;
                this.timerText.Text = string.Format("{0:00}:{1:00}", (int) min, (int) remainSecond%60);
            }
                        
            // Yielding 0 resumes the coroutine on the next frame.
            yield return 0;
        }
        this.timeBar.transform.localScale = this.timeBarBaseScale;
        // From here on, Update writes the timer text again.
        this.isPlayingBonus = false;
    }

    /// <summary>
    /// Records the live remaining count as the value to animate toward. UpdateTargetPanelNumber
    /// starts the running text on the next Update. The index must already exist, because
    /// SetupDisplayTargetPanelNumber fills the list.
    /// </summary>
    public void PlayTargetCubeRunnintText(int indexInTargetList)
    {
        int cubesDecrement = (selectedLevelData.targetNumber[indexInTargetList] - GameSceneManager.GameTarget[indexInTargetList]);
        showTargetCubeDecuctList[indexInTargetList] = cubesDecrement;
    }

    public void PlayTargetCubeCollectAnim(int index)
    {
        // Plays the "Collected" state on animator layer 2, so each objective animator needs a
        // third layer holding that state.
        this.ObjAnimatorList[index].Play(collectStateHash,2);
    }

    /// <summary>
    /// For DestroyCube and DefeatBoss levels, any counter whose shown value differs from its
    /// pending value runs a text animation from the old to the new number, with duration 0.1 and
    /// format "0". The check mark follows the live remaining count, and DefeatBoss never shows it.
    /// For example, shown 5 and pending 3 animate 5 to 3. The two values are then made equal, so
    /// the animation is not restarted on the next frame.
    /// </summary>
    public void UpdateTargetPanelNumber()
    {
        if(this.selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyCube|| this.selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss){
			if(GameSceneManager.GameTarget.Count>0){
				for(int i=0;i<GameSceneManager.GameTarget.Count;i++){
					// This is the live remaining count, which can differ from the pending value
					// set by PlayTargetCubeRunnintText.
					int showAnimation = (this.selectedLevelData.targetNumber[i] - GameSceneManager.GameTarget[i]);
					     
	                if(this.showTargetCubeCountList[i] != this.showTargetCubeDecuctList[i])
	                {
	                    AnimationDriver.SetupRunningTextForTextCtrl(this.TextCounterList[i].gameObject,this.showTargetCubeCountList[i], this.showTargetCubeDecuctList[i], 0.1f, "0");
	
	                    if(showAnimation == 0 && this.selectedLevelData.objective != TALRORALevelData.OBJECTIVE.DefeatBoss)
	                    {
	                        this.ObjAnimatorList[i].SetBool("AnimateCheckMark",true);
	                    }
	                    else
	                    {
	                        if(this.ObjAnimatorList[i].GetBool("AnimateCheckMark"))
	                        {
	                            this.ObjAnimatorList[i].SetBool("AnimateCheckMark",false);
	                        }
	                    }
						this.showTargetCubeCountList[i] = this.showTargetCubeDecuctList[i];
	                }
				}
			}			
        }
    }

	/// <summary>
	/// Seeds the shown and pending values with the current remaining counts, so no running text
	/// plays at the start. The text and check marks are written directly. The shown list is
	/// recreated here, while the pending list is only appended to.
	/// </summary>
	public void SetupDisplayTargetPanelNumber()
    {
		this.showTargetCubeCountList = new List<int>();
		if (this.selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyCube || this.selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss) {
			if (GameSceneManager.GameTarget.Count > 0) {
				for (int i = 0; i < GameSceneManager.GameTarget.Count; i++) {
					int cubesDecrement = this.selectedLevelData.targetNumber [i] - GameSceneManager.GameTarget [i];
					this.TextCounterList [i].Text = string.Empty + cubesDecrement;
					this.showTargetCubeCountList.Add (cubesDecrement);
					this.showTargetCubeDecuctList.Add (cubesDecrement);

					if (cubesDecrement == 0 && this.selectedLevelData.objective != TALRORALevelData.OBJECTIVE.DefeatBoss) {
						this.ObjAnimatorList [i].SetBool ("AnimateCheckMark", true);
					} else {
						if (this.ObjAnimatorList [i].GetBool ("AnimateCheckMark")) {
							this.ObjAnimatorList [i].SetBool ("AnimateCheckMark", false);
						}
					}

				}
			}
		}
		
    }

    /// <summary>
    /// With goal data, only sprites whose cube type is listed in ObjectiveType enter the reminder
    /// state. With null, every objective sprite does.
    /// </summary>
    public void ShowGoalReminder(GoalObjectiveData goalObjectiveData = null)
    {
        if (goalObjectiveData != null)
        {
            foreach (var switchSprite in this.ObjSpriteList)
            {
                // getCubeTypeFromSprite throws for a sprite name that does not map to a CubeType,
                // which stops the loop.
                CubeType cubeTypeName = getCubeTypeFromSprite(switchSprite);
                if (!goalObjectiveData.ObjectiveType.Contains(cubeTypeName))
                    continue;
                switchSprite.SetGuiMainState(GUIMainState.ActiveIdle);
                switchSprite.SetGuiSubState(GUISubState.GoalReminder);
            }
        }
        else
        {
            foreach (var switchSprite in this.ObjSpriteList)
            {
                switchSprite.SetGuiMainState(GUIMainState.ActiveIdle);
                switchSprite.SetGuiSubState(GUISubState.GoalReminder);
            }
        }
    }

    /// <summary>
    /// Triggers a spin only from one of the three idle states, so a request made while the
    /// hourglass is already spinning is dropped. A totalSeconds value other than 1, 2 or 3 does
    /// nothing.
    /// </summary>
    public void PlaySpingingHourGlass(int totalSeconds)
    {
       if(this.hourglassAnim != null)
        {
            if(this.hourglassAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle")
                || this.hourglassAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle Angry")
                    || this.hourglassAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle Most Angry")){
                switch(totalSeconds)
                {
                    case 1:
				this.hourglassAnim.SetTrigger("StartDragging");// Play 1 second spining	
                        break;
                    case 2:
				this.hourglassAnim.SetTrigger("StartDragging2Sec");// Play 2 second spining
                        break;
                    case 3:
				this.hourglassAnim.SetTrigger("StartDragging3Sec");// Play 3 second spining
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The percent is on a 0 to 100 scale. From 25 up to but not including 50 it selects band 1,
    /// and from 0 up to but not including 25 it selects band 2. Values of 50 or more, or below 0,
    /// select band 0. For example, 30 selects band 1 before the Drop trigger fires.
    /// </summary>
    public void StopHourGlass(float currentGameConstrainPercent)
    {
        if (this.hourglassAnim != null)
        {
            if(currentGameConstrainPercent < 50f && currentGameConstrainPercent >= 25f)
            {
                this.hourglassAnim.SetInteger("IdleState", 1);
            }
            else if (currentGameConstrainPercent < 25f && currentGameConstrainPercent >= 0f)
            {
                this.hourglassAnim.SetInteger("IdleState", 2);
            }
            else
            {
                this.hourglassAnim.SetInteger("IdleState", 0);
            }
            this.hourglassAnim.SetTrigger("Drop");
        }
    }

    public void ForceHourGlassToIdle(float currentGameConstrainPercent)
    {
        if (this.hourglassAnim != null)
        {
            if (currentGameConstrainPercent < 50f && currentGameConstrainPercent >= 25f)
            {
                this.hourglassAnim.SetInteger("IdleState", 1);
            }
            else if (currentGameConstrainPercent < 25f && currentGameConstrainPercent >= 0f)
            {
                this.hourglassAnim.SetInteger("IdleState", 2);
            }
            else
            {
                this.hourglassAnim.SetInteger("IdleState", 0);
            }
            // A CrossFade with zero duration switches to Idle at once instead of waiting for the
            // drop animation.
            this.hourglassAnim.CrossFade("Idle", 0f);
        }
    }

    /// <summary>
    /// Uses the same bands as StopHourGlass but writes IdleState only when the band changes,
    /// tracked through currentHourGlassIdleState.
    /// </summary>
    public void PlayHourGlassBehaviorWithRemainTime(float currentGameConstrainPercent)
    {
        if (this.hourglassAnim != null)
        {
            if (currentGameConstrainPercent < 50f && currentGameConstrainPercent >= 25f)
            {
                if (this.currentHourGlassIdleState != 1)
                {
                    this.hourglassAnim.SetInteger("IdleState", 1);
                    this.currentHourGlassIdleState = 1;
                }
            }
            else if (currentGameConstrainPercent < 25f && currentGameConstrainPercent >= 0f)
            {
                if (this.currentHourGlassIdleState != 2)
                {
                    this.hourglassAnim.SetInteger("IdleState", 2);
                    this.currentHourGlassIdleState = 2;
                }
            }
            else
            {
                if (this.currentHourGlassIdleState != 0)
                {
                    this.hourglassAnim.SetInteger("IdleState", 0);
                    this.currentHourGlassIdleState = 0;
                }
            }
        }
    }

    /// <summary>
    /// Resets to the calm band (0) whatever time remains, then drops.
    /// </summary>
    public void ForceStopHourGlass()
    {
        if (this.hourglassAnim != null)
        {            
            this.hourglassAnim.SetInteger("IdleState", 0);
            this.hourglassAnim.SetTrigger("Drop");
        }
    }

    /// <summary>
    /// Removes every "Obj_" from the sprite name and parses the rest as a CubeType name, which is
    /// case-sensitive. "Obj_mud" maps to TargetTile1. A name with no matching member makes
    /// Enum.Parse throw ArgumentException.
    /// </summary>
    private CubeType getCubeTypeFromSprite(SwitchSprite switchSprite)
    {
        if (switchSprite.SpriteName.Replace("Obj_", string.Empty) == "mud")
            return CubeType.TargetTile1;

        return (CubeType)Enum.Parse(typeof(CubeType), switchSprite.SpriteName.Replace("Obj_", string.Empty));
    }

    /// <summary>
    /// objNumber is 1-based. 0, negative values, or numbers past the sprite count return
    /// ActiveIdle. For example, 3 with two sprites returns the default.
    /// </summary>
    public GUIMainState GetObjectivePanelMainState(int objNumber)
    {
        if(this.ObjSpriteList.Count > (objNumber - 1) && objNumber > 0)
        {
            return this.ObjSpriteList[(objNumber - 1)].MainState;
        }

        return GUIMainState.ActiveIdle;
    }

    /// <summary>
    /// Uses the same 1-based range check as GetObjectivePanelMainState, but falls back to None.
    /// </summary>
    public GUISubState GetObjectivePanelSubState(int objNumber)
    {
        if(this.ObjSpriteList.Count > (objNumber - 1) && objNumber > 0)
        {
            return this.ObjSpriteList[(objNumber - 1)].SubState;
        }

        return GUISubState.None;
    }
		
    #region GUIMANAGER External Method

    /// <summary>
    /// Flies both panels in or out. The recorded MainGUIMainState and BoosterGUIMainState change a
    /// frame later, and only if a transition starts.
    /// </summary>
    public void SetShowGUI(bool show)
    {
        if (show == true)
        {
            if (this.mainGUIAnim != null)
			{
                this.SetGuiMainState(GUIMainState.FlyIn, this.mainGUIAnim);
			}
			if (this.boosterGUIAnim != null)
			{
				this.SetGuiMainState(GUIMainState.FlyIn, this.boosterGUIAnim);
			}			
        }

        else
        {
			if (this.mainGUIAnim != null)
			{
				this.SetGuiMainState(GUIMainState.FlyOut, this.mainGUIAnim);	
			}
			if (this.boosterGUIAnim != null)
			{
				this.SetGuiMainState(GUIMainState.FlyOut, this.boosterGUIAnim);	
			}
        }
    }

    public void DisplayHourGlass(bool isShow)
    {
        if(this.HourGlassObj != null)
            this.HourGlassObj.gameObject.SetActive(isShow);
    }

    /// <summary>
    /// Checks only layer 0 of the main panel's animator.
    /// </summary>
    public bool IsTopGuiPlayAnimation()
    {
        return (mainGUIAnim != null) && mainGUIAnim.IsInTransition(0);
    }

	public bool IsButtomGuiPlayAnimation()
	{
		return (this.boosterGUIAnim != null) && this.boosterGUIAnim.IsInTransition(0);
	}

    /// <summary>
    /// Returns true once the coroutine is started, not once the transition has happened.
    /// </summary>
    public bool SetGuiMainState(GUIMainState mainState, Animator anim)
    {
        if (anim != null)
        {
            StartCoroutine(CheckTransitionIsAvaliableForMainState(mainState, anim));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike SetGuiMainState, this returns true even when anim is null.
    /// </summary>
    public bool SetGuiSubState(GUISubState subState, Animator anim)
    {
        if (anim != null)
        {
            StartCoroutine(CheckTransitionIsAvaliableForSubState(subState, anim));
            
        }

        return true;
    }
	#region GameGUI
    public void PlayGuageTimeout()
    {
        if (this._topGuiGuage1 != null)
        {
            this._topGuiGuage1.SetTrigger("TimeOut");
        }
    }

	/// <summary>
	/// The idol variant of the freeze bar is used only on levels that are not time-attack while an
	/// idol booster is active.
	/// </summary>
	public void ShowFreezeTimeBar(bool isShow)
	{
		if (this._topGuiGuage1 != null)
		{
            if (!isIdolBoosterActive || isTimeLevel)
            {
                this._topGuiGuage1.SetBool("FreezeBar", isShow);
            }
            else {
                this._topGuiGuage1.SetBool("FreezeBar_Idol", isShow);
            }
		}
	}

	public void ShowPlusFiveMoveAnimation()
	{
		if(this._topGuiGuage1 != null)
		{
			this._topGuiGuage1.SetTrigger("PlusMove");	
		}		
	}

    /// <summary>
    /// objectiveNumber is 0-based and maps to the child "Objective" + (n + 1); for example, 0 looks
    /// up Objective1. If GenericObjective is missing, the result is a zero vector. It is null if
    /// the sprite has no SwitchSprite. A missing ObjectiveN child makes the chained Find throw.
    /// </summary>
    public Vector3? GetObjectCubePositionInPanel(int objectiveNumber)
    {
        Vector3 returnPos;
        returnPos = new Vector3();

        var genericObjPanel = objDisplayGrp.transform.Find("GenericObjective");
        if (genericObjPanel != null)
        {
            int objecetiveNum = objectiveNumber + 1;

            if (genericObjPanel.Find("Objective" + objecetiveNum).Find("Anim").Find("Sprite").GetComponent<SwitchSprite>() == null)
                return null;

            SwitchSprite obSwitchSprite = genericObjPanel.Find("Objective" + objecetiveNum).Find("Anim").Find("Sprite").GetComponent<SwitchSprite>();
            
            returnPos = obSwitchSprite.gameObject.transform.position; 
        }

        return returnPos;
    }

    public Vector3 GetGaugePosition()
    {
        return this.timebarAnim.transform.position;
    }

    /// <summary>
    /// Returns a fixed 0.3, whatever the current orientation or layout.
    /// </summary>
    public float GetScaleForCurrentTranstform()
    {
        return 0.3f;
    }
    #endregion
    /// <summary>
    /// Sets MainState, then waits one frame so the animator can evaluate the parameter. The state
    /// is recorded only if layer 0 is then in a transition; otherwise the stored state stays as it
    /// was. Any animator other than mainGUIAnim is recorded as the booster panel.
    /// </summary>
    private IEnumerator CheckTransitionIsAvaliableForMainState(GUIMainState newState, Animator anim)
    {
        if (anim != null)
        {
            anim.SetInteger("MainState", (int)newState);
            yield return 0;
            if (anim.IsInTransition(0))
            {
                if (anim == this.mainGUIAnim)
                {
                    this.MainGUIMainState = newState;
                    this.MainGUISubState = GUISubState.None; // clear previous sub state
                }
                else
                {
                    this.BoosterGUIMainState = newState;
                    this.BoosterGUISubState = GUISubState.None; // clear previous sub state
                }
            }
        }
    }

    /// <summary>
    /// Works like the main-state check, except that when no transition starts, the stored sub-state
    /// is reset to None instead of being left unchanged.
    /// </summary>
    private IEnumerator CheckTransitionIsAvaliableForSubState(GUISubState newSubState, Animator anim)
    {
        if (anim != null)
        {
            anim.SetInteger("SubState", (int)newSubState);
            yield return 0;
            if (anim.IsInTransition(0))
            {
                if (anim == this.mainGUIAnim)
                {
                    this.MainGUISubState = newSubState;
                }
                else
                {
                    this.BoosterGUISubState = newSubState;
                }
            }
            else
            {
                if (anim == this.mainGUIAnim)
                {
                    this.MainGUISubState = GUISubState.None;
                }
                else
                {
                    this.BoosterGUISubState = GUISubState.None;
                }
            }
        }
    }

    /// <summary>
    /// Pulls the objective panel forward to z -55 and moves it, with all its descendants, onto the
    /// "4th_pass" layer. Passing false restores z 0 and the "Default" layer.
    /// GetComponentsInChildren includes the root transform itself.
    /// </summary>
    public void ShowObjectiveDisplayOnBlackOverlay(bool isShow)
    {
        Transform objTransform = mainGUI.Find("Anim/ObjectiveDisplay/GenericObjective");
        if (objTransform == null)
        {
            return;
        }
		
        objTransform.localPosition = new Vector3(objTransform.localPosition.x,
                                                            objTransform.localPosition.y,
                                                            (isShow == true ? -55 : 0));

        Transform[] childrens = objTransform.GetComponentsInChildren<Transform>();
        foreach (Transform child in childrens)
        {
            child.gameObject.layer = LayerMask.NameToLayer(isShow == true ? "4th_pass" : "Default");
        }
    }

    /// <summary>
    /// The flag is cleared inside the loop, so with no booster buttons it keeps its previous value.
    /// </summary>
    public void ShowBoosterIcon()
    {
        foreach (var button in this.gameBoosterButtonList) {
            button.PlayInitialAnimation(true);
			isDisableBoosterButton = false;
		}
    }

    public void UpdateBoosterAmount() {
        foreach (var button in this.gameBoosterButtonList) {
            // Refreshes each button's sprite from its booster type, for use after amounts change.
            button.SetupSprite();
        }
        
    }

	/// <summary>
	/// As in ShowBoosterIcon, the flag is set only when at least one button exists. That flag stops
	/// a pause press from unselecting boosters.
	/// </summary>
	public void ForceHideBoosterIcon()
    {
		foreach (var button in this.gameBoosterButtonList) {
            button.HideBoosterIcon();
			isDisableBoosterButton = true;
		}
    }

    public void ForceShowBoosterIcon()
    {
        foreach (var button in this.gameBoosterButtonList) {
            button.DisplayBoosterIcon();
        }
    }

    public void HideAllIdolBoosterIcon()
    {
        // The flag and the icons change only when both icon references are assigned.
        if (this.GoldIdolIcon != null && this.DiamondIdolIcon != null) {
			isIdolBoosterActive = false;
            this.GoldIdolIcon.gameObject.SetActive(false);
            this.DiamondIdolIcon.gameObject.SetActive(false);
        }
        
    }

    public void ShowGoldIdolBoosterIcon()
    {
		// ShowFreezeTimeBar reads this flag to choose the idol freeze animation.
		isIdolBoosterActive = true;
        this.GoldIdolIcon.gameObject.SetActive(true);
    }

    public void ShowDiamondIdolBoosterIcon()
    {
		isIdolBoosterActive = true;
        this.DiamondIdolIcon.gameObject.SetActive(true);
    }

    #endregion

    /// <summary>
    /// Binds the i-th available booster type to the i-th ButtonBooster found in hierarchy order.
    /// Buttons beyond the type count keep their previous BoosterType. More types than buttons would
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    private void setupBoosterIcon()
    {
        gameBoosterButtonList = boosterGUI.GetComponentsInChildren<ButtonBooster>().ToList();
        for (int i = 0; i < gameplayBoosterList.Count; i++)
        {
            var boosterType = gameplayBoosterList[i];
            gameBoosterButtonList[i].BoosterType = boosterType;
            gameBoosterButtonList[i].SetupSprite();
        }
		
    }

    /// <summary>
    /// BoosterManager calls this through the callback registered in UpdateBoosterDataAndGui. Each
    /// status goes to the first button with the same type, and statuses with no matching button are
    /// ignored.
    /// </summary>
    private void updateBoosterButtonGUI(List<BoosterStatus> boosterStatusList)
    {
        foreach (var boosterStatus in boosterStatusList)
        {
            ButtonBooster button = null;
            button = gameBoosterButtonList.FirstOrDefault(b => b.BoosterType == boosterStatus.BoosterType);
            if (button != null)
            {
                button.CurrentState = boosterStatus.CurrentState;
                button.DisplayAnimationfromBoosterState();
            }
        }
    }

	private void setupBar()
    {
        this.timerText = this.TimeCountGauge.Find("Anim").Find("Text").GetComponent<TextCtrl>();
        // The sprite and the Transition both come from the same "Anim/Container/Bar" object.
        // Update moves that object's position, while the bonus animation scales it.
        this.timeBar = this.TimeCountGauge.Find("Anim/Container/Bar").GetComponent<SpriteRenderer>();
        this.timeBarBaseScale = this.timeBar.transform.localScale;
        this.bar = this.TimeCountGauge.Find("Anim/Container/Bar").GetComponent<Transition>();
		// This gives the gauge animator's "IsTimeLevel" parameter the same value as the
		// isTimeLevel field set later in Start.
		if(this.selectedLevelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack){
			this.timebarAnim.SetBool ("IsTimeLevel", true);
		}else{
			this.timebarAnim.SetBool ("IsTimeLevel", false);
		}
    }

	private void setupAnimatorForBar()
    {
		_topGuiGuage1 = this.timebarAnim;
    }

}

/*
 * Shows the level-won popup. Start sets the title, counts the score up, fills the star gauge,
 * schedules the high-score badge and decides whether a three-star gold reward is available; both
 * buttons start disabled. Update runs the gold reward steps each frame: wait for the reward
 * animation, fly the gold icon to the panel, then redeem. It also calls showButton, which acts
 * once each time isReadyToShowButton is raised. That flag is raised for zero stars, by giveReward
 * through CheckCanGetGoldReward, or by checkReadyToShowButtonOnFirstAndSecondStar.
 */
using System;
using System.Collections;
using UnityEngine;

public class SummaryWinPopup : SnapCenterPopup
{
	//Popup
	public Button2D buttonRetry;
	public Button2D buttonNext;

	public Element HightScoreBadge;
	public TextMesh titleText;
	public tk2dTextMesh scoreText;
	public StarGauge starGauge;

	//reward
	public Animator GoldRewardSequenceAnimator;
    public Animator GoldPanelAnimator;
    public Transform GoldIcon;
    public Transform GoldIndicator;
    public Transform GoldPanel;

	public TextCtrl GoldPanelText;

	private int currentScore;
	private int getStar;

	/// <summary>
	/// Key used both to check and to redeem the reward for this level.
	/// </summary>
	private const string REWARD_EVENT_NAME = "threeStars";
    private const string GOLDREWARD_FINISH_STATE = "Finish";
    private const float GOLDICON_MOVETIME = 0.7f;
	private const float GOLDICON_SCALE = 0.7f;
    /// <summary>
    /// True from the Show trigger until the Finish state is seen, so the sequence is triggered only
    /// once.
    /// </summary>
    private bool isGoldSequenceIsAlreadyTrigger = false;
	private bool isGoldPanelTrigger = false;
	private const float NEXTBUTTON_DELAY = 2.0f;

	[HideInInspector]
	public bool isReadyToShowButton = false;
	
	private bool isRewardAvaliable = false;
	private int levelId;
	private int currentGold;

	public float HighScoreDelay = 1.0f;

    public Transform[] DisplayAssetForEvent;

    private Transition goldBarTransition;
	private bool isDelayToShowNextButton = false;

    public override void Start() 
    {
		base.Start();

		if(!WeekendEventManager.GetInstance().IsUserInEvent)
		{
			GameScenes.GameSceneManager.inst.HeartPanel.ShowPanel(false); // hide heart panel and booster panel
		}

		friendPanel.ParentPopup = "SummaryWinPopup";

		// Places the gold panel 50 and 75 scaled pixels in from the top-right corner: (980,1770)
		// on a 1080x1920 screen with APP_SCALE 2.
		GoldPanelAnimator.transform.position = new Vector3(Screen.width - 50 * Main.APP_SCALE, Screen.height - 75 * Main.APP_SCALE, 0f);

		LevelData ldData = null;

		ldData = LevelDataManager.GetSelectedLevelData();

		// Setup errors are logged rather than thrown, so the rest of Start still runs.
		try 
		{
			if(WeekendEventManager.GetInstance().IsUserInEvent)
			{
				titleText.text = Localization.T("Level").ToUpper() + " " + WeekendEventManager.GetInstance().CurrentLevelIndex;
			}
			else
			{
				titleText.text = Localization.T("Level").ToUpper() + " " + ldData.id;
			}

			// Counts from 0 to the score over one second with thousands separators; Update parses
			// this text back.
			AnimationDriver.SetupRunningText(scoreText.gameObject, 0, GameScenes.GameSceneManager.Score, 1f, "#,0");
			starGauge.Init(ldData.scoreTarget.ToArray());

			getStar = starGauge.WinPopupSetStar(GameScenes.GameSceneManager.Score);
			
			setupGoldRewardInterface(ldData.id);
            // The badge needs a score strictly above the previous high score.
            if (GameScenes.GameSceneManager.Score > GameScenes.GameSceneManager.CurrentHiScore)
            {
                StartCoroutine(WaitToShowHighScoreBadge(HighScoreDelay));
            }
		} 
		catch (Exception e) 
		{
			Debug.LogError(e);
		}

		if (friendPanel != null)
		{
			friendPanel.SetLevelId(ldData.id);
		}

		toShow = true;

		buttonNext.EnableButton(false);
        buttonRetry.EnableButton(false);

		AchievementManager.SaveAchievementStatus();
	}

	public void CheckAndReturnHeart()
	{
		if(GameSetting.inst.ReturnHeart)
		{
			// The flag is cleared before the heart is added, so each flag returns one heart.
			GameSetting.inst.ReturnHeart = false;
			UserItemHandler.GetInstance().Controller.AddHeart(1);
		}
	}

	public bool CheckCanGetGoldReward()
	{
		// Checks three stars and starts the reward in one call.
		bool canGet3Star = starGauge.IsGet3Star(GameScenes.GameSceneManager.Score);
		
		giveReward(canGet3Star);
					
		return canGet3Star;
	}
	
	public override void Update()
	{
		base.Update();
		
		//check score to ensure animation done, for achivement -> popup-NodeAchieved
		int updatedScore = int.Parse(scoreText.text.Replace(",", "").Replace(".", "").Replace(" ",""));
		if (updatedScore != currentScore)
		{
			currentScore = updatedScore;
		}
		
		checkGoldRewardSequenceState();
		checkGoldFlyingEventDone();
        showButton();
	}

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (toDestroy) return false;
		if(LoginHelper.GetInstance().IsLoggingIn()) return false;

        if (buttonNext != null && buttonNext.ProcessInput(pressed, hold, released, ray))
        {
			if(WeekendEventManager.GetInstance().IsUserInEvent)
			{
				PopupInSceneManager.inst.DespawnPopup(this);
				PopupInSceneManager.inst.SpawnPopup(PopupType.ProgressBarPopup,"win");
			}
			else
			{
				SceneManager.inst.LoadScene("LevelSelect");
			}
            return true;
        }
        else if (buttonRetry != null && buttonRetry.ProcessInput(pressed, hold, released, ray))
        {
			AudioManager.inst.FadeOutBGM();
			PopupInSceneManager.inst.DespawnPopup(this);
            PopupInSceneManager.inst.SpawnPopup(PopupType.BriefPopup, "RetryInstant");
			
			GUIManager.inst.ForceHourGlassToIdle(100);
            return true;
        }
        else if (friendPanel != null && friendPanel.ProcessInput(pressed, hold, released, ray))
        {
            return true;
        }
        return false;
    }
	
	public void LoginSucccess(string param)
	{
		Start();
	}
	
	#region Gold Reward
    IEnumerator WaitToShowHighScoreBadge(float delay)
    {
        yield return new WaitForSeconds(delay);
        HightScoreBadge.Initialize();
    }
	
	private void setupGoldRewardInterface(int currentLevelId)
	{
		levelId = currentLevelId;
		currentGold = PPLSDK.GoldStore.GetGoldLeft();
		// With no stars there is no star animation to wait for, so buttons are ready at once.
		if(getStar == 0)
		{
			isReadyToShowButton = true;
		}

		if(!WeekendEventManager.GetInstance().IsUserInEvent)
		{
			// In events this check is skipped, so no reward is offered there and the indicator is
			// hidden.
			isRewardAvaliable = PPLSDK.GoldStore.RewardManager.IsRewardAvailable(REWARD_EVENT_NAME, levelId);
		}

		if(!isRewardAvaliable)
		{
			GoldIndicator.gameObject.SetActive(false);
		}
	}
	
	private void giveReward(bool isGet3Star)
	{
		if(!isGet3Star)
		{
            return;
		}

		// When gold will be paid, buttons are held back; otherwise they show now.
		if(isRewardAvaliable)
        {
            playRewardSequence();
            GoldIndicator.gameObject.SetActive(false);
            isReadyToShowButton = false;
        }
        else
        {
            isReadyToShowButton = true;
        }
	}
	
	private void playRewardSequence()
	{
		if(!isGoldSequenceIsAlreadyTrigger)
		{
			isGoldSequenceIsAlreadyTrigger = true;
			GoldRewardSequenceAnimator.SetTrigger("Show");
		}
	}
	
	private void checkGoldRewardSequenceState()
    {
		if(!isGoldSequenceIsAlreadyTrigger)
		{
			return;
		}

        if (GoldRewardSequenceAnimator != null)
        {
            // At Finish, the panel shows the old gold total and the icon flies to the panel over
            // 0.7 seconds, scaling to 0.7.
            if (GoldRewardSequenceAnimator.GetCurrentAnimatorStateInfo(0).IsName(GOLDREWARD_FINISH_STATE))
            {
				GoldPanelText.Text = currentGold.ToString();
				isGoldPanelTrigger = true;

				GoldPanelAnimator.SetTrigger("Show");
                isGoldSequenceIsAlreadyTrigger = false;

                // the gold icon move to the GoldPanel
                goldBarTransition = GoldIcon.gameObject.GetComponent<Transition>();
				AnimationDriver.SetupMovingAndScalingSpriteEaseXYZ(goldBarTransition, new Vector3(GoldPanel.position.x, GoldPanel.position.y, -0.1f), new Vector3(0.7f,0.7f, 1), 0.7f, MathUtils.EaseOutSine, MathUtils.EaseInSine, MathUtils.Linear);
            }
        }
    }
	
	private void checkGoldFlyingEventDone()
    {
        if (!isGoldPanelTrigger)
        {
            return;
        }

        if (goldBarTransition == null)
        {
            return;
        }

        // When the flight ends, the reward is redeemed, its gain is added to the shown total, and
        // both flags are cleared so this runs once.
        if (!AnimationDriver.IsMoving(goldBarTransition))
        {
            GoldIcon.gameObject.SetActive(false);
            int gain = PPLSDK.GoldStore.RewardManager.RedeemReward(REWARD_EVENT_NAME, levelId);
            currentGold += gain;
            GoldPanelText.Text = currentGold.ToString();	
            GoldPanelAnimator.SetTrigger("Plus");
            isGoldPanelTrigger = false;
            isGoldSequenceIsAlreadyTrigger = false;
			
        }
    }


	public void checkReadyToShowButtonOnFirstAndSecondStar(int number)
	{
		// Buttons become ready when the star being animated matches the stars earned; with two
		// stars, this happens on the call with 2.
		if(number == getStar)
		{
			isReadyToShowButton = true;
		}
	}

	public void showButton()
	{
		if(!isReadyToShowButton)
		{
			return;
		}

		if(!WeekendEventManager.GetInstance().IsUserInEvent)
		{
			// The sequence manager may take over Retry; otherwise it is enabled here. In events,
			// Retry stays disabled.
			if(SequenceManager.IsAssetShouldPlayFromSequenceEvent(buttonRetry.transform,"SummaryWinPopup",UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId()))
			{
				SequenceManager.SetDisplayForAsset(buttonRetry.transform,"SummaryWinPopup",UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId());
			}
			else
			{
				buttonRetry.EnableButton(true);
				buttonRetry.Initialize();
			}
		}
		//start to show facebook button
		if(!friendPanel.StartShowFacebookForSequence())
		{
			isReadyToShowButton = false;
			buttonNext.EnableButton(true);
			buttonNext.Initialize();
		}
		else
		{
			isReadyToShowButton = false;
			isDelayToShowNextButton = true;
			StartCoroutine(startShowNextButton());
		}	

		CheckAndReturnHeart();
	}

	private IEnumerator startShowNextButton()
	{
		// Runs after the flag has already been cleared in showButton; it only enables Next.
		yield return new WaitForSeconds(NEXTBUTTON_DELAY);
		isReadyToShowButton = false;
		buttonNext.EnableButton(true);
		buttonNext.Initialize();
	}
	#endregion
}

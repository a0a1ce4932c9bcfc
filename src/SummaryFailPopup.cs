/*
 * Shows the level-failed popup. Start fills the title, the failure reason and the objective icons
 * from the selected level data and the board, then picks buttons depending on whether the user is
 * in a weekend event. Init's param sets isQuit or isBoom, which Start reads when choosing text, so
 * those flags only matter if Init runs before Start. The first time the popup appears for a level
 * outside an event, a tutorial overlay is spawned, and Update polls it; until it finishes, Retry
 * and Quit ignore input. Video-ad handlers subscribed in Start grant a heart or a booster gift and
 * are removed in DespawnPopup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SummaryFailPopup : SnapCenterPopup
{
	//PopUp
	public Button2D buttonRetry;
	public Button2D buttonQuit;
	public Button2D PermanantBoosterShop;
	public Button2D buttonShowVideo;
    public Button2D buttonNext;
    [SerializeField]
    private SpriteRenderer rewardSprite;
    public Transform FailTutorial;

	//Text
	public TextCtrl titleText;
	public TextCtrl objectiveText;
	public TextCtrl failText;
	public Transform objectiveSprite;
	
	/// <summary>
	/// Set only by Init("Quit"); it gives the quit text priority over every other failure reason.
	/// </summary>
	private bool isQuit = false;
	private bool isBoom = false;
	private Transform tutorial;
	private bool isShowTutorial = false;
	/// <summary>
	/// Starts true so Retry and Quit work when no tutorial is shown; it is set false only when a
	/// tutorial is spawned.
	/// </summary>
	private bool isTutorialFinish = true;
	/// <summary>
	/// Icons made by CloneObjectiveSprite, kept so that a repeated Start can destroy them before
	/// building new ones.
	/// </summary>
	private List<Transform> objectiveClones = new List<Transform>();

    public override void Start()
    {
		base.Start();
		friendPanel.ParentPopup = "SummaryFailPopup";

		MessageData message = new MessageData();
		message.To = 4;
		message.From = 6;
		message.EventType = 11;
		SceneManager.inst.PushMessageData(message);

		if(!WeekendEventManager.GetInstance().IsUserInEvent)
		{
			GameScenes.GameSceneManager.inst.HeartPanel.ShowPanel(false); // hide heart panel and booster panel
		}

		// The cast assumes the selected level data is a TALRORALevelData; any other type throws
		// InvalidCastException.
		TALRORALevelData levelData = (TALRORALevelData)LevelDataManager.GetSelectedLevelData();
		
		if(WeekendEventManager.GetInstance().IsUserInEvent)
		{
			// Event levels show the zero-based index plus one, so index 0 reads "LEVEL 1".
			titleText.Text = Localization.T("Level").ToUpper() + " " + (WeekendEventManager.GetInstance().CurrentLevelIndex+1);
		}
		else
		{
			titleText.Text = Localization.T("Level").ToUpper() + " " + levelData.id;
		}

		failText.Text = Localization.T("YouFailed").ToUpper();

        //determine centerText
        string ObjText = string.Empty;
        // The board is looked up by object name; only its resetBoardCount is used, to pick the
        // shuffle text.
        GameScenes.Utils.Board.BoardManager board = GameObject.Find("GameScreenElements").GetComponent<GameScenes.Utils.Board.BoardManager>();
		foreach (Transform clone in objectiveClones)
		{
			if (clone != null) UnityEngine.Object.Destroy(clone.gameObject);
		}
		objectiveClones.Clear();
		// The reason is chosen in priority order: quit, then more than two board resets (three or
		// more), then the level objective.
		if (isQuit) 
		{
			ObjText = Localization.T("FailQuit");
		}
		else if (board.resetBoardCount > 2) 
		{
			ObjText = Localization.T("FailShuffle");
		} 
		else 
		{
			switch(levelData.objective) 
			{
				case TALRORALevelData.OBJECTIVE.DestroyGel:
					objectiveSprite.GetComponent<SwitchSprite>().ChangeSprite("ObjSmall_mud");
					ObjText = Localization.T("FailSand");
				break;
				// Only one or two drop targets get icons; any other count hides the template and
				// shows nothing.
				case TALRORALevelData.OBJECTIVE.DropToBottom:
						objectiveSprite.gameObject.SetActive(false);
						int dropLength = levelData.targetNumber.Count;
						if(dropLength == 1)
						{
							CloneObjectiveSprite(0,0,1.1f,"ObjSmall_" + levelData.targetType[0]);
						}
						else if(dropLength == 2)
						{
							CloneObjectiveSprite(-23,0,0.8f,"ObjSmall_" + levelData.targetType[0]);
							CloneObjectiveSprite(23,0,0.8f,"ObjSmall_" + levelData.targetType[1]);
						}

					ObjText = Localization.T("FailBringDown");
				break;

				case TALRORALevelData.OBJECTIVE.DestroyCube:
				case TALRORALevelData.OBJECTIVE.DefeatBoss: 
					objectiveSprite.gameObject.SetActive(false);
					int length = levelData.targetNumber.Count;
					// Layouts: one icon centred at scale 1.1; two at x -23 and 23; three as a
					// triangle with one at (0,23) and two at y -16; four as a 2x2 grid; more than
					// four shows none.
					if(length == 1)
					{
						CloneObjectiveSprite(0,0,1.1f,"ObjSmall_" + levelData.targetType[0]);
					}
					else if(length == 2)
					{
						CloneObjectiveSprite(-23,0,0.8f,"ObjSmall_" + levelData.targetType[0]);
						CloneObjectiveSprite(23,0,0.8f,"ObjSmall_" + levelData.targetType[1]);
					}
					else if(length == 3)
					{
						CloneObjectiveSprite(0,23,0.8f,"ObjSmall_" + levelData.targetType[0]);
						CloneObjectiveSprite(-23,-16,0.8f,"ObjSmall_" + levelData.targetType[1]);
						CloneObjectiveSprite(23,-16,0.8f,"ObjSmall_" + levelData.targetType[2]);
					}
					else if(length == 4)
					{
						CloneObjectiveSprite(-23,23,0.8f,"ObjSmall_" + levelData.targetType[0]);
						CloneObjectiveSprite(23,23,0.8f,"ObjSmall_" + levelData.targetType[1]);
						CloneObjectiveSprite(-23,-16,0.8f,"ObjSmall_" + levelData.targetType[2]);
						CloneObjectiveSprite(23,-16,0.8f,"ObjSmall_" + levelData.targetType[3]);
					}
					// Reaching the first score target means the objective itself was missed;
					// otherwise the text blames the score, worded for a move limit or a time
					// limit.
					if(GameScenes.GameSceneManager.Score >= levelData.scoreTarget[0]) 
					{						
						ObjText = Localization.T(levelData.objective == TALRORALevelData.OBJECTIVE.DestroyCube ? "FailOrder" : "FailBoss");
					} 
					else if (levelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount) 
					{
						ObjText = Localization.T("FailMoveScore");
					} 
					else 
					{
						ObjText = Localization.T("FailTimeScore");
					}
				break;

				case TALRORALevelData.OBJECTIVE.ReachScore:
					objectiveSprite.GetComponent<SwitchSprite>().ChangeSprite("ObjSmall_score");
					if (levelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount) 
					{
						// With isBoom set, the bomb text wins under either constraint.
						if(isBoom)
						{
							ObjText = Localization.T("FailBombDetail");
						}
						else
						{
							ObjText = Localization.T("FailMoveScore");
						}						
					} 
					else 
					{
						if(isBoom)
						{
							ObjText = Localization.T("FailBombDetail");
						}
						else
						{
							ObjText = Localization.T("FailTimeScore");
						}
					}
				break;				
			}
		}

		objectiveText.Text = ObjText;

		if(WeekendEventManager.GetInstance().IsUserInEvent)
		{
			buttonQuit.EnableButton(false);
			ToShowList.Add(buttonNext);
			// The Next icon is mirrored horizontally.
			FlipNextSymbol();
		}
		else
		{
			buttonNext.EnableButton(false);	
			ToShowList.Add(buttonRetry);
		}
		
		if (friendPanel != null)
		{
			friendPanel.SetLevelId(levelData.id);
		}

		// Cleared again when Retry or the non-event Quit path leaves the popup.
		SceneStateManager.IsLoading = true;
		AudioManager.inst.PlaySound((int)SoundSfx.PopupOpen);

		showCloseButton();

		if(!WeekendEventManager.GetInstance().IsUserInEvent)
		{
			// The record is saved right after it is updated, so the tutorial appears once per
			// level id.
			if (!PopupDisplayRecordManager.IsPopupIsAlreadyShow("SummaryFailPopup", levelData.id))
			{
				//Tutorial not showed
				isShowTutorial = true;
				isTutorialFinish = false;
				PopupDisplayRecordManager.UpdateShowStatus("SummaryFailPopup", levelData.id);
				showTutorial();
				PopupDisplayRecordManager.SaveData();
			}

			// The shop button's Start runs before its idle animation is set; the animation stops
			// when every permanent booster is already owned.
			PermanantBoosterShop.Start();

			StopShopButtonAnimation(isAllBoosterPurchase());
		}
		else
		{
			PermanantBoosterShop.enabled = false;
			PermanantBoosterShop.EnableButton(false);
		}

		VideoAdsController.GetInstance().OnRecieveReward -= OnVideoComplete;
		VideoAdsController.GetInstance().OnHasVideoAdsEvent -= SetVideoButtons;
		// These subscriptions are removed again in DespawnPopup.
		VideoAdsController.GetInstance().OnRecieveReward += OnVideoComplete;
		VideoAdsController.GetInstance().OnHasVideoAdsEvent += SetVideoButtons;

		if(!WeekendEventManager.GetInstance().IsUserInEvent)
		{
			// The video button appears only from SetVideoButtons, the OnHasVideoAdsEvent handler,
			// not from here.
			setupShowVideoButton();
		}

		toShow = true;
    }

	private void FlipNextSymbol()
	{
		buttonNext.transform.Find("Anim/Sprite/icon").GetComponent<SpriteRenderer>().flipX = true;
	}

	private void SetVideoButtons(bool hasVideoButtons)
	{
		// It checks readiness of the "FailPopup" placement itself, and also needs a compensation
		// reward that would apply now.
		if(buttonShowVideo != null && VideoAdsController.GetInstance().IsVideoAdReady("FailPopup", "0") && IsCompensationPackRewardable())
		{
			buttonShowVideo.gameObject.SetActive(true);
			SetupRewardSprite();
			buttonShowVideo.Start();
			buttonShowVideo.anim.SetBool("Initialized",true);
			buttonShowVideo.SetShow(true,0);
		}
	}

	private void setupShowVideoButton()
	{
		VideoAdsController.GetInstance().CheckVideoReward();
	}

	/// <summary>
	/// Returns true only when each available permanent booster is in the purchased list; an empty
	/// available list also gives true.
	/// </summary>
	private bool isAllBoosterPurchase()
	{
		bool isAllBoosterPurchase = true;
		var purchasedBooster = UserProgressHandler.GetInstance().Controller.GetPermanentBoosters().ToList();

	    List<BoosterTypeDef> allBooster = BoosterManager.inst.GetAvaliableBoosterByType (BoosterUsageTypeDef.PermanantBooster);

		foreach(BoosterTypeDef booster in allBooster)
		{
			bool isPurchased = purchasedBooster.Contains (BoosterData.PermanentBoosterDict[booster]);
			if(isPurchased == false)
			{
				isAllBoosterPurchase = false;
			}
		}
		
		return isAllBoosterPurchase;
	}

	public void StopShopButtonAnimation(bool shouldStop)
	{
		((Button2DMultiIdle)PermanantBoosterShop).SetPlayStopIdle(shouldStop);		
	}

    public override void Init(string param)
    {
        base.Init(param);

		// The match is exact; any other param leaves both flags false.
		if(param.Equals("Quit"))
		{
			isQuit = true;
		}
		else if(param.Equals("Boom"))
		{
			isBoom = true;
		}		
    }

	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        // Buttons are tried in order and the first one that consumes the input ends the check.
        // Only Retry and Quit wait for the tutorial.
        if (toDestroy) return false;
		if(LoginHelper.GetInstance().IsLoggingIn()) return false;

        if (buttonNext != null && buttonNext.ProcessInput(pressed, hold, released, ray))
        {
            // Next is enabled only in events; the popup is replaced by the progress bar popup.
            PopupInSceneManager.inst.DespawnPopup(this);
			PopupInSceneManager.inst.SpawnPopup(PopupType.ProgressBarPopup);
            return true;
        }
		else if (buttonRetry != null && isTutorialFinish && buttonRetry.ProcessInput(pressed, hold, released, ray))
        {
            SceneStateManager.IsLoading = false;
            PopupInSceneManager.inst.DespawnPopup(this);
            PopupInSceneManager.inst.SpawnPopup(PopupType.BriefPopup, "RetryInstant");
            AudioManager.inst.FadeOutBGM();
            return true;
        }
		else if(buttonQuit != null && isTutorialFinish && buttonQuit.ProcessInput(pressed, hold, released, ray))
		{
			// In an event, Quit acts like Next.
			if(WeekendEventManager.GetInstance().IsUserInEvent)
			{
				PopupInSceneManager.inst.DespawnPopup(this);
				PopupInSceneManager.inst.SpawnPopup(PopupType.ProgressBarPopup);
			}
			else
			{
				// Outside events, Quit clears loading, pushes the same message with EventType 0,
				// and returns to level select with ads allowed.
				SceneStateManager.IsLoading = false;
				MessageData message = new MessageData();
				message.To = 4;
				message.From = 6;
				message.EventType = 0;
				SceneManager.inst.PushMessageData(message);
				SceneManager.inst.LoadScene(SceneEnum.LevelSelect.ToString());
				Main.ShouldShowAds = true;
				AudioManager.inst.PlaySound((int)SoundSfx.PopupClose);
			}
			return true;
		}
		else if(buttonShowVideo != null && buttonShowVideo.ProcessInput(pressed,hold,released,ray))
		{
			// The reward arrives later through OnVideoComplete.
			VideoAdsController.GetInstance().TriggerVideoAds("FailPopup", string.Empty);
			return true;
		}
        else if (friendPanel != null && friendPanel.ProcessInput(pressed, hold, released, ray))
        {
            return true;
        }
        else if (PermanantBoosterShop != null && PermanantBoosterShop.ProcessInput(pressed, hold, released, ray))
        {
			AnalyticsHelper.getInstance().ViewScreen(Analytics.ScreenType.PermaShopScreen, Analytics.ScreenType.GameScreen);

            // The shop opens over this popup without despawning it.
            PopupInSceneManager.inst.SpawnPopup(PopupType.ShopPopup, PopupType.FailPopup);
            return true;
        }
        return false;
    }	

	public void LoginSuccess(string param)
	{
		// Runs the whole setup again after login. Event handlers are removed before being added,
		// so repeated logins subscribe only once.
		Start();
	}

	public void LoginFail(string message)
    {
		PopupInSceneManager.inst.SpawnPopup("ErrorPopup", message);
    }

	/// <summary>
	/// Sets the named layer on the transform and then, depth first, on every descendant.
	/// </summary>
	public void ChangeLayersRecursively(Transform trans, string name) 
	{
		trans.gameObject.layer = LayerMask.NameToLayer(name);
		
		foreach (Transform child in trans) 
		{
			ChangeLayersRecursively (child, name);
		}
	}

	#region MonoBehaviour
	public void Update()
	{
		base.Update();
		// Polls the tutorial each frame so that Retry and Quit unlock once it ends.
		checkIfTutorialIsDone();
	}
	#endregion

	#region CloneObjectiveSprite
	private void CloneObjectiveSprite(float posX,float posY,float scale,string spriteName)
	{
		// The clone shares the template's parent and z. Its scale is relative to the template's,
		// so a template scale of 1 with factor 0.8 gives 0.8. It is activated because the template
		// may have been hidden.
		Transform cloneSprite = (Transform)Instantiate(objectiveSprite);
		cloneSprite.parent = objectiveSprite.parent;
		cloneSprite.localScale = objectiveSprite.localScale*scale;
		cloneSprite.localPosition = new Vector3(posX, posY, objectiveSprite.localPosition.z);
		cloneSprite.gameObject.SetActive(true);
		cloneSprite.GetComponentInChildren<SwitchSprite>().ChangeSprite(spriteName);
		objectiveClones.Add(cloneSprite);
	}
	#endregion

	private void showCloseButton()
	{
		// Quit starts disabled. If the sequence manager claims it for this popup at the last
		// unlocked node, display is left to that manager; otherwise Quit is enabled here.
		buttonQuit.EnableButton(false);
		
		if(SequenceManager.IsAssetShouldPlayFromSequenceEvent(buttonQuit.transform,"SummaryFailPopup",UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId()))
		{
			SequenceManager.SetDisplayForAsset(buttonQuit.transform,"SummaryFailPopup",UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId());
		}
        else
        {
            buttonQuit.EnableButton(true);
            buttonQuit.Initialize();
        }
	}

	private void showTutorial()
	{
		// The screen centre in app units: on a 1080x1920 screen with APP_SCALE 2 this is
		// (270,480).
		Vector3 generatePoint = new Vector3((Screen.width / (2 * Main.APP_SCALE)), (Screen.height / (2 * Main.APP_SCALE)), 0);
		
		tutorial = Instantiate(FailTutorial,generatePoint,Quaternion.identity) as Transform;
		
		tutorial.parent = this.transform.parent;
		
		tutorial.transform.localScale = Vector3.one;
		
		// The local position is set again with the popup's z, after parenting.
		tutorial.transform.localPosition = new Vector3((Screen.width / (2 * Main.APP_SCALE)), (Screen.height / (2 * Main.APP_SCALE)),this.transform.localPosition.z);
		
		Transform mask = tutorial.Find("Mask");
		
		Vector3 pos;
		if(mask != null)
		{
			// Moves the tutorial mask over the shop button so the overlay highlights it.
			pos = new Vector3(PermanantBoosterShop.transform.position.x,PermanantBoosterShop.transform.position.y,mask.position.z);
			mask.position = pos;
		}
	}
	
	private void checkIfTutorialIsDone()
	{
		if(isShowTutorial)
		{
			if(tutorial != null)
			{
				Animator anim = tutorial.GetComponent<Animator>();
				if(anim != null)
				{
					// Only the base layer's "FinishState" ends the tutorial. If the tutorial or
					// its Animator is missing, isTutorialFinish stays false.
					if(anim.GetCurrentAnimatorStateInfo(0).IsName("FinishState"))
					{
						isTutorialFinish = true;
						isShowTutorial = false;
					}
				}
			}
		}
	}

	private void SetupRewardSprite()
	{
		// Uses the same order as OnVideoComplete, so the icon matches the gift; if neither case
		// applies, the sprite is left unchanged.
		if(UserItemHandler.GetInstance().Controller.Hearts == 0)
		{
			rewardSprite.sprite = SpriteManager.GetSpriteByKey("VideoAdsHeart", SpriteManager.Category.Generic);
		}
		else if(IsBoosterRewardable())
		{
            rewardSprite.sprite = SpriteManager.GetSpriteByKey("VideoAdsPickAxe", SpriteManager.Category.Generic);
		}
	}

	private void OnVideoComplete(string rewardType)
	{
		// The button is removed for any reward type, but only "CompensationPack" grants anything.
		// Hearts are rechecked at reward time.
		buttonShowVideo.Destroy();

		if(rewardType.Equals("CompensationPack"))
		{
			if(UserItemHandler.GetInstance().Controller.Hearts == 0)
			{
				UserItemHandler.GetInstance().Controller.AddHeart(1);
			}
            else if (IsBoosterRewardable())
            {
                PPLSDK.GiftManager.AddGift(BoosterData.BoosterDict[BoosterTypeDef.DestroyObject], quantity: 1);
            }
		}
	}

	private bool IsCompensationPackRewardable()
	{
		return UserItemHandler.GetInstance().Controller.Hearts == 0 || IsBoosterRewardable();
	}

	private bool IsBoosterRewardable()
	{
        Booster booster = BoosterManager.inst.GetBooster(BoosterTypeDef.DestroyObject);

		// Strict comparison: AvailableAfterLevel 5 unlocks at node 6, not at node 5.
		bool isUnlocked = booster.AvailableAfterLevel < UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId();

		UnityEngine.Debug.Log(booster.AvailableAfterLevel + " < " + UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId());

		return isUnlocked;
	}

	public override void DespawnPopup()
	{
        // Unsubscribing first keeps the controller from calling handlers on a despawned popup.
        VideoAdsController.GetInstance().OnRecieveReward -= OnVideoComplete;
		VideoAdsController.GetInstance().OnHasVideoAdsEvent -= SetVideoButtons;
		base.DespawnPopup();
	}	
}

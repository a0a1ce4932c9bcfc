using UnityEngine;
using GameScenes;
using GameScenes.Utils.Board;

public class FailConfirmPopup : FoldingPopup {
	public Button2D ButtonAddMore;
	public Button2D ButtonClose;
	public Button2D ButtonWatchVideo;

	public Transform SandGlass;
	public TextCtrl TextDescription; 
	public TextCtrl TextDescriptionAd; 
	public TextCtrl TextTitle;
	public tk2dTextMesh TextCountDown; 

	private bool isActive;
	[SerializeField]
	private SwitchSprite switchSpriteIcon;
	private float countDownTime = 10.0f;
	string gameType = string.Empty;

	public override void Init(string param) {
		base.Init(param);
		gameType = param;
	}
	
	public override void Start() {
		base.Start();
		TextCountDown.text = string.Empty + (int)countDownTime;
		TextCountDown.Commit();

		TextCtrl TextPrice = ButtonAddMore.transform.Find("Anim/Sprite/Price").GetComponent<TextCtrl>();
		toShow = true;

		if(gameType == "Move") {
			BoardManager bm = GameSceneManager.CurrentBoardManager;
			bool isTimeBombExploding = (bm.GameConstraint > 0) && bm.IsTimeBombExploding();

			Transform BoosterMode = transform.Find("Anim/ContentGrp/Booster");
			Transform MineBosterMode = transform.Find("Anim/ContentGrp/MineBoosterIcon");

			BoosterMode.gameObject.SetActive(!isTimeBombExploding);
			MineBosterMode.gameObject.SetActive(isTimeBombExploding);

			TextPrice.Text = BoosterManager.inst.GetCostFromBoosterType(BoosterTypeDef.FiveMoreMove).ToString();
			TextDescription.Text = !isTimeBombExploding ? Localization.T("FailConfirmationMoveType"): Localization.T("FailConfirmationBombType");
			TextTitle.Text = !isTimeBombExploding ? Localization.T("FailConfirmationTitleMoveType"): Localization.T("FailConfirmationTitleBombType");
			switchSpriteIcon.ChangeSprite(0);
		} else {
			TextPrice.Text = BoosterManager.inst.GetCostFromBoosterType(BoosterTypeDef.AddMoreTime).ToString();
			TextDescription.Text = Localization.T("FailConfirmationTimeType");
			TextTitle.Text = Localization.T("FailConfirmationTitleTimeType");
			switchSpriteIcon.ChangeSprite(1);
		}
		VideoAdsController.GetInstance().OnRecieveReward += recieveRewardFromVideoAdCenter;
		VideoAdsController.GetInstance().OnHasVideoAdsEvent += SetVideoButtons;

		if(!WeekendEventManager.GetInstance().IsUserInEvent) {
			setupShowVideoButton();
		}

		AchievementManager.SaveAchievementStatus();
	}

	private void setupShowVideoButton() {
		#if UNITY_EDITOR
		#elif UNITY_IPHONE || UNITY_ANDROID
		VideoAdsController.GetInstance().CheckVideoReward(null);
		#endif
	}

	private void SetVideoButtons(bool hasVideoAds) {
		LevelData data = LevelDataManager.GetSelectedLevelData();
		bool isVideoAdReady = VideoAdsController.GetInstance().IsVideoAdReady("FailConfirmPopup", data.id.ToString());
		Debug.Log("video ads available: " + isVideoAdReady);
		ButtonWatchVideo.gameObject.SetActive(isVideoAdReady);

		if(isVideoAdReady) {
			TextDescriptionAd.Text = gameType == "Move" ? Localization.T("AdsButtonFailConfirmMove"): Localization.T("AdsButtonFailConfirmTime");

			Transform bg_grp = transform.Find("Anim/BgGrp").transform;
			bg_grp.localScale = new Vector3(bg_grp.localScale.x, 2.7f, 1f);

			Transform content_grp = transform.Find("Anim/ContentGrp").transform;
			content_grp.localPosition = new Vector3(content_grp.localPosition.x, 83f, content_grp.localPosition.z);
		}
	}

	public override void Update() {
		base.Update();
		
		if(isActive) {
			TextCountDown.text = Mathf.CeilToInt(countDownTime).ToString();
			TextCountDown.Commit();
			
			if(countDownTime > 0) {
				countDownTime -= Time.deltaTime / 2.0f;
			}
			
			if(countDownTime <= 0) {
				SandGlass.GetComponent<Animator>().SetBool("Stop", true);
			}
		}
	}

	public override bool ProcessInput(bool pressed, bool hold, bool released,Ray ray) {
		if(toDestroy) 
			return false;

		if(ButtonAddMore != null && ButtonAddMore.ProcessInput(pressed,hold, released,ray)) {
			BoosterTypeDef boosterType = BoosterTypeDef.FiveMoreMove;
			if(gameType == "Move") {
				AnalyticsHelper.getInstance().SelectItem(AnalyticsHelper.ItemType.AddMoves);
			} else {
				AnalyticsHelper.getInstance().SelectItem(AnalyticsHelper.ItemType.AddTime);
				boosterType = BoosterTypeDef.AddMoreTime;
			}
			Debug.LogWarning("Add more : " + boosterType);

			GoldBuyHelper.BuyInGameBooster(boosterType, purchaseSuccessful => {
				if(purchaseSuccessful) {
					if(gameType == "Move") {	
						AnalyticsHelper.getInstance().GetItem(AnalyticsHelper.ItemType.AddMoves);
						AnalyticsHelper.getInstance().AddExtraMovesBought();
					} else {
						AnalyticsHelper.getInstance().GetItem(AnalyticsHelper.ItemType.AddTime);
					}

					PopupInSceneManager.inst.DespawnPopup(this, false, false);
					var messageData = new MessageData { To = (int)SceneStateManager.SceneStateDestination.BoardSystem, From=(int)SceneStateManager.SceneStateDestination.PopupMessage, EventType = (int)BasicMessageEvent.CONFIRM_POPUP_VIDEO };
				    SceneManager.inst.PushMessageData(messageData);
					AudioManager.inst.PlaySound(AudioEnum.FX.FAILCONFIRM_ADWARDS);
				}
			}, Analytics.ScreenType.LevelEndScreen);
		}

		if(ButtonWatchVideo.gameObject.activeInHierarchy && ButtonWatchVideo.ProcessInput(pressed, hold, released,ray)) {
			LevelData data = LevelDataManager.GetSelectedLevelData();
			VideoAdsController.GetInstance().TriggerVideoAds("FailConfirmPopup", data.id.ToString());
		}

		if(ButtonClose != null && ButtonClose.ProcessInput(pressed,hold, released,ray)) {	
			AudioManager.inst.PlayBGM(BGM.LOSE, true);
			PopupInSceneManager.inst.DespawnPopup(this, false, false);
			if(WeekendEventManager.GetInstance().IsUserInEvent) {
				WeekendEventManager.GetInstance().LevelFailure();
			}
			SummaryFailPopup Fp = (SummaryFailPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.FailPopup, param, null);
			LevelSelect.levelResultSwrveMessage = "levelFail";
		}
		return false;
	}
	
	public override void AfterFinishEvent() {
		var messageData = new MessageData { To = (int)SceneStateManager.SceneStateDestination.BoardSystem, From=(int)SceneStateManager.SceneStateDestination.PopupMessage, EventType = (int)BasicMessageEvent.CONFIRM_POPUP };
	    SceneManager.inst.PushMessageData(messageData);
	}
	
	public override void DidBecomeActive() {    
		base.DidBecomeActive();
		isActive = true;
	}

	public override void DidBecomeDeactive() {
		base.DidBecomeDeactive();     
		isActive = false;
	}
	
	private void recieveRewardFromVideoAdCenter(string reward) {
		Debug.LogWarning("HeartRefillPopup: recieveRewardFromVideoAdCenter Reward: " + reward);
		if(reward == "FiveMoreMove") {
			PopupInSceneManager.inst.DespawnPopup(this, false, false);
			var messageData = new MessageData { To = (int)SceneStateManager.SceneStateDestination.BoardSystem, From=(int)SceneStateManager.SceneStateDestination.PopupMessage, EventType = (int)BasicMessageEvent.CONFIRM_POPUP_VIDEO };
		    SceneManager.inst.PushMessageData(messageData);
			AudioManager.inst.PlaySound(AudioEnum.FX.FAILCONFIRM_ADWARDS);
			#if UNITY_EDITOR
			#elif UNITY_ANDROID || UNITY_IPHONE
			StandardEventWrapper.GetInstance().MarketingAdsPresentComplete("supersonic");
			#endif
		}

		if(ButtonWatchVideo != null && ButtonWatchVideo.gameObject.activeInHierarchy) {
			ButtonWatchVideo.Destroy();
		}

		AnalyticsHelper.getInstance().ViewAdvertisement("FailConfirmPopup");

	}

	public override void DespawnPopup() {
		VideoAdsController.GetInstance().OnRecieveReward -= recieveRewardFromVideoAdCenter;
		VideoAdsController.GetInstance().OnHasVideoAdsEvent -= SetVideoButtons;
		base.DespawnPopup();
	}

}

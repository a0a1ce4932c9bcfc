/*
 * Shows the heart refill popup in one of two modes and offers three ways to get hearts: ask
 * friends, buy the empty slots with gold, or watch a rewarded video. Start applies the mode stored
 * by setMode, subscribes to gold, video-availability and video-reward events, and hides the video
 * button until the ad controller reports whether a video is ready. Each frame, Update recomputes
 * the refill price from the empty slot count, redraws the countdown to the next heart, and drains
 * scene-state messages so that an outside Close message can dismiss the popup. ProcessInput checks
 * the close, ask, refill and video buttons in that order and stops at the first one that consumes
 * the input.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameScenes;
using NorneRel.Request;

public class HeartRefillPopup : SnapCenterPopup
{
	/// <summary>
	/// Picks the title text, the face sprite and which analytics family fires (OutOfHearts* or
	/// FillUpHearts*); it is set through setMode.
	/// </summary>
	public enum HeartRefillPopupMode
	{
		OutOfHeartsMode,
		FillUpHeartsMode
	}

	#region Sprites
	public Sprite SadFace; // Out of Hearts
	public Sprite HappyFace; // Fill up heart
	#endregion
	
	#region Other Object Reference
	[Header("Other Objects")]
	public Transform Cube;
	public TextCtrl Title;
	public TextCtrl RefillCost, TimerText, RefillHeartText;
	public Transform MaskObj;
	public TextCtrl plusOne;
	#endregion
	
	#region Buttons
	[Header("Buttons")]
	public Button2D ButtonAskFriends;
	public Button2D ButtonRefill;
	public Button2D buttonClose;
	public Button2D ButtonGetVideoReward;
	#endregion
	
	/// <summary>
	/// Gold price for filling every empty heart slot; updateRefillCost recomputes it each frame and
	/// clamps it to zero or more.
	/// </summary>
	private int costForRefill;
	/// <summary>
	/// Holds OutOfHeartsMode, the first enum member, unless setMode runs before Start; Start
	/// re-applies whatever is stored here.
	/// </summary>
	private HeartRefillPopupMode popupMode;
	private UserItemController userItemController;
	
	public delegate void UpdateBriefPopupCallBack();
	
	/// <summary>
	/// Optional; it is invoked only after a successful gold refill, once this popup has been
	/// despawned.
	/// </summary>
	private UpdateBriefPopupCallBack briefPopupCallBack;
	
	private bool isActive;
	/// <summary>
	/// The Init parameter, passed to the advertisement analytics event when a video reward arrives.
	/// </summary>
	private string openFrom;

	/// <summary>
	/// True only when a video ad is ready and the player has zero hearts; once hearts are full,
	/// Update uses it to decide whether to disable the video button.
	/// </summary>
	private bool showWatchVideoButton;
	
	public const int REWARD_HEART_VIDEO_ANDROID = 1;
	public const int REWARD_HEART_VIDEO_IOS = 1;
	
	public override void Start ()
	{
		base.Start ();
		this.toShow = true;
		
		// Re-applies the stored mode before the first frame so that the title and face match
		// whatever setMode set before Start ran.
		this.setMode(this.popupMode);
		
		this.userItemController = UserItemHandler.GetInstance().Controller;
		// OnDestroy removes this subscription; the call with a null item below runs the same
		// handler once by hand.
		PPLSDK.GoldStore.OnGoldChanged += this.updateGold;
		// Asking friends needs a logged-in session, so the button is disabled when there is none.
		this.ButtonAskFriends.EnableButton(PPLSDK.IsLoggedIn);
		this.updateGold((Soomla.Store.PurchasableVirtualItem)null, null);
		
		LevelData levelData = LevelDataManager.GetSelectedLevelData();
		
		// DespawnPopup removes this reward subscription, not OnDestroy.
		VideoAdsController.GetInstance().OnRecieveReward += recieveRewardFromVideoAdCenter;
		
		// SetVideoButtons unsubscribes itself on its first call, so only the first availability
		// report is acted on.
		VideoAdsController.GetInstance ().OnHasVideoAdsEvent += this.SetVideoButtons;
		
		// During the weekend event the video button keeps the state it has in the scene; otherwise
		// it is hidden and an availability check starts.
		if (!WeekendEventManager.GetInstance().IsUserInEvent)
		{
			this.setVisibleOfVideoButton();
		}

		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.HeartRefillPopup);
	}

	override public void Init (string param)
	{
		base.Init (param);
		this.openFrom = param;
	}

	private void setVisibleOfVideoButton()
	{
		// Avoid to show the video button when VideoAdsController can't load any available videos
		this.setShowRewardButton (false);

		// The answer comes back later through OnHasVideoAdsEvent into SetVideoButtons.
		VideoAdsController.GetInstance ().CheckVideoReward (null);
	}

	private void SetVideoButtons(bool hasVideoAds)
	{
		VideoAdsController.GetInstance ().OnHasVideoAdsEvent -= this.SetVideoButtons;

		// Readiness is queried directly for this placement instead of being taken from the event
		// argument, and it also requires zero hearts: a ready ad with 2 hearts left still gives
		// false.
		this.showWatchVideoButton = VideoAdsController.GetInstance ().IsVideoAdReady ("HeartRefillPopup", "0") && this.userItemController.Hearts == 0;
		
		Debug.LogWarning("HeartRefillPopup:setVisibleOfVideoButton showWatchVideoButton: " + this.showWatchVideoButton);

		this.setShowRewardButton (this.showWatchVideoButton);
	}

	void OnDestroy()
	{
		PPLSDK.GoldStore.OnGoldChanged -= updateGold;
		
		VideoAdsController.GetInstance().OnHasVideoAdsEvent -= this.SetVideoButtons;
	}
	
	/// <summary>
	/// These overloads adapt the gold-changed event signature and an int signature to the
	/// parameterless updateGold.
	/// </summary>
	private void updateGold(Soomla.Store.PurchasableVirtualItem item, string message)
	{
		this.updateGold();
	}
	
	private void updateGold(int gold)
	{
		this.updateGold();
	}
	
	private void updateGold()
	{
	}
	
	/// <summary>
	/// Returns true when a button consumed the input; each button is checked only if it is
	/// assigned, and the first match wins.
	/// </summary>
	public override bool ProcessInput (bool pressed, bool hold, bool released, Ray ray)
	{
		if (this.buttonClose != null && this.buttonClose.ProcessInput(pressed, hold, released, ray))
		{
			closePopup();
			return true;
		}
		if (this.ButtonAskFriends != null && this.ButtonAskFriends.ProcessInput(pressed, hold, released, ray))
		{
			// The analytics family follows the mode; the same split recurs for every option and
			// completion.
			if (this.popupMode == HeartRefillPopupMode.FillUpHeartsMode)
			{
				AnalyticsHelper.getInstance().FillUpHeartsSelected(AnalyticsHelper.HeartMenuOption.AskFriends);
			}
			else
			{
				AnalyticsHelper.getInstance().OutOfHeartsSelected(AnalyticsHelper.HeartMenuOption.AskFriends);
			}
				
			// The first callback argument reports whether the request went out; a non-null message
			// id list is forwarded whatever that flag is.
			PPLSDK.RequestCenter.AskFromFriend(NorneRel.Request.RequestData.ItemType.Heart,
				(x, messageidList) =>
			{
				if(x)
				{
					AnalyticsHelper.getInstance().ViralAction(Analytics.ViralActionType.Action_304_RequestHeart);
					
					AppsFlyerAdsEventTracker appsFlyerAdsEventTracker = AdsEventCenter.GetInstance().GetTracker<AppsFlyerAdsEventTracker>();
					if(appsFlyerAdsEventTracker != null)
					{
						appsFlyerAdsEventTracker.TrackRequestGate();
					}
					else
					{
						Debug.LogError("AppsFlyerAdsEventTracker is null!!! It must be something wrong with it");
					}
				}
				
				if(messageidList !=null)
				{
					StandardEventWrapper.GetInstance().SendMessage(messageidList, NorneRel.Request.RequestData.ItemType.Heart.ToString());
				}
			});
			return true;
		}
		if (this.ButtonRefill != null && this.ButtonRefill.ProcessInput(pressed, hold, released, ray))
		{
			if (this.popupMode == HeartRefillPopupMode.FillUpHeartsMode)
			{
				AnalyticsHelper.getInstance().FillUpHeartsSelected(AnalyticsHelper.HeartMenuOption.RefillGold);
			}
			else
			{
				AnalyticsHelper.getInstance().OutOfHeartsSelected(AnalyticsHelper.HeartMenuOption.RefillGold);
			}
			
			AnalyticsHelper.getInstance().SelectItem(AnalyticsHelper.ItemType.RefillHeart);

			// Empty slots are the slot count minus current hearts, e.g. 5 slots with 2 hearts
			// gives 3, and on success exactly that many hearts are added.
			int heartsEmpty = UserItemHandler.GetInstance().Controller.GetHeartSlotCount() - this.userItemController.Hearts;
			GoldBuyHelper.BuyHeart(heartsEmpty, (purchaseSuccessful) => {
				if(purchaseSuccessful)
				{
					AnalyticsHelper.getInstance().GetItem(AnalyticsHelper.ItemType.RefillHeart);

					Debug.LogWarning("HeartRefillPopup AddHeart");

					this.userItemController.AddHeart((uint)heartsEmpty);

					if (this.popupMode == HeartRefillPopupMode.FillUpHeartsMode)
					{
						AnalyticsHelper.getInstance().FillUpHeartsCompleted(AnalyticsHelper.HeartMenuOption.RefillGold);
					}
					else
					{
						AnalyticsHelper.getInstance().OutOfHeartsCompleted(AnalyticsHelper.HeartMenuOption.RefillGold);
					}
					
					// The popup is despawned first; then the callback runs, and in OutOfHeartsMode
					// a brief popup is spawned in its place.
					PopupInSceneManager.inst.DespawnPopup(this);

					if (this.briefPopupCallBack != null)
					{
						this.briefPopupCallBack();
					}
					
					if (this.popupMode == HeartRefillPopupMode.OutOfHeartsMode)
					{
						PopupInSceneManager.inst.SpawnPopup(PopupType.BriefPopup, string.Empty);
					}
				}
			}, Analytics.ScreenType.HeartRefillScreen);
			return true;
		}

		// The activeInHierarchy check ignores taps on the hidden video button, because
		// setShowRewardButton hides it by deactivating its GameObject.
		if (this.ButtonGetVideoReward != null && this.ButtonGetVideoReward.gameObject.activeInHierarchy && 
		    this.ButtonGetVideoReward.ProcessInput(pressed, hold, released, ray))
		{
			if (this.popupMode == HeartRefillPopupMode.FillUpHeartsMode)
			{
				AnalyticsHelper.getInstance().FillUpHeartsSelected(AnalyticsHelper.HeartMenuOption.WatchAd);
			}
			else
			{
				AnalyticsHelper.getInstance().OutOfHeartsSelected(AnalyticsHelper.HeartMenuOption.WatchAd);
			}

			LevelData data = LevelDataManager.GetSelectedLevelData ();

			// The reward arrives asynchronously through OnRecieveReward into
			// recieveRewardFromVideoAdCenter.
			VideoAdsController.GetInstance().TriggerVideoAds(
				"HeartRefillPopup",
				string.Empty);
			return true;
		}
		
		return false;
	}
	
	public void SetupBriefPopupCallBack(UpdateBriefPopupCallBack callBack)
	{
		this.briefPopupCallBack = callBack;
	}
	
	public override void Update()
	{
		base.Update();

		this.updateRefillCost();
		TimeSpan span = this.userItemController.GetTimeToNextHeartFulfilment();
		// The countdown shows only while a positive wait remains and hearts are not full;
		// otherwise the text reads FULL and the refill and video buttons are disabled.
		if((span != TimeSpan.Zero) && (!this.userItemController.IsHeartFull()) && span.TotalSeconds >= 0)
		{
			// Adding one to Seconds rounds the display up: 2 min 14.6 s left shows "in 02:15".
			this.TimerText.Text = "in " + span.Minutes.ToString("00") + ":" + (span.Seconds+1).ToString("00");
			// Maps the remaining fraction of the cooldown onto 0..32: with an 1800 s cooldown and
			// 900 s left, 32 - 32 * 0.5 = 16.
			float MaskPosition = (float)(32 - 32 * (span.TotalSeconds / PPLSDKConfig.inst.HeartCooldown));
		}
		else
		{
			this.TimerText.Text = "FULL";
			float MaskPosition = (float)(32);
			
			this.plusOne.gameObject.SetActive(false);
			
			// Nothing can be added to full hearts, so refill is disabled and its leading animation
			// is stopped.
			this.ButtonRefill.EnableButton(false);
			if (this.ButtonRefill.DoLeadingAnimation)
			{
				this.ButtonRefill.DoLeadingAnimation = false;
			}

			if (this.showWatchVideoButton)
			{
				this.ButtonGetVideoReward.EnableButton(false);
				if (this.ButtonGetVideoReward.DoLeadingAnimation)
				{
					this.ButtonGetVideoReward.DoLeadingAnimation = false;
				}
			}
		}

		this.CheckSceneStateMessage();
	}

	public override void DidBecomeActive()
	{
		base.DidBecomeActive();

		this.isActive = true;
	}

	public override void DidBecomeDeactive()
	{
		base.DidBecomeDeactive();

		this.isActive = false;
	}

	/// <summary>
	/// Stores the mode and swaps the title and the Cube's face sprite; Cube must carry a
	/// SpriteRenderer.
	/// </summary>
	public void setMode(HeartRefillPopupMode mode)
	{
		this.popupMode = mode;
		switch (mode)
		{
		case HeartRefillPopupMode.OutOfHeartsMode:
			this.Title.Text = Localization.T("OutOfHearts");
			this.Cube.GetComponent<SpriteRenderer>().sprite = this.SadFace;
			break;
		case HeartRefillPopupMode.FillUpHeartsMode:
			this.Title.Text = Localization.T("FillUpHearts");
			this.Cube.GetComponent<SpriteRenderer>().sprite = this.HappyFace;
			break;
		}
	}
	
	void closePopup()
	{
		Utils.LogWarning ("HeartRefillPopup.closePopup() ");

		// Restores the previous scene state before despawning.
		SceneStateManager.SwitchToPreviousScene();

		PopupInSceneManager.inst.DespawnPopup(this);
		// In OutOfHeartsMode, closing from any scene other than LevelSelect loads LevelSelect.
		if (this.popupMode == HeartRefillPopupMode.OutOfHeartsMode)
		{			
			if (!SceneManager.inst.currentSceneName.Contains("LevelSelect"))
				SceneManager.inst.LoadScene("LevelSelect");
		}

		if (SceneManager.inst.currentSceneName.Contains("LevelSelect"))
		{
			CampaignController.RequestCampaign(DecisionPoint.heartPopupExit);
		}
	}
	
	/// <summary>
	/// A negative price from GoldBuyHelper is clamped to zero, and at zero cost the refill label is
	/// hidden. The cost text is reassigned only when the string differs.
	/// </summary>
	private void updateRefillCost()
	{
		int heartsEmpty = UserItemHandler.GetInstance().Controller.GetHeartSlotCount() - this.userItemController.Hearts;

		this.costForRefill = GoldBuyHelper.GetRefillHeartPrice(heartsEmpty);

		if(this.costForRefill < 0)
		{
			this.costForRefill = 0;
		}

		if (this.costForRefill.ToString() != this.RefillCost.Text)
		{
			this.RefillCost.Text = this.costForRefill.ToString();
		}

		if(this.costForRefill == 0)
		{
			this.RefillHeartText.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Full hearts override the request and hide the button; showing it also calls Initialize and
	/// Start on the button after activating it.
	/// </summary>
	private void setShowRewardButton(bool show)
	{
		if (UserItemHandler.GetInstance().Controller.Hearts == UserItemHandler.GetInstance().Controller.GetHeartSlotCount())
		{
			Debug.LogWarning("HeartRefillPopup:setShowRewardButton : HEART FULL");
			show = false;
		}

		if(show)
		{
			Debug.LogWarning("HeartRefillPopup:setShowRewardButton : SHOW");
			this.ButtonGetVideoReward.gameObject.SetActive(true);
			this.ButtonGetVideoReward.Initialize();
			this.ButtonGetVideoReward.Start();
		}
		else
		{
			Debug.LogWarning("HeartRefillPopup:setShowRewardButton : HIDE");
			this.ButtonGetVideoReward.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Only the "1Heart" reward adds a heart; any other reward string still hides the button and
	/// logs the completion analytics.
	/// </summary>
	private void recieveRewardFromVideoAdCenter(string reward)
	{
		Debug.LogWarning("HeartRefillPopup: recieveRewardFromVideoAdCenter Reward: " + reward);

		if(reward == "1Heart")
		{
			UserItemHandler.GetInstance().Controller.AddHeart(1);
			
			StandardEventWrapper.GetInstance ().MarketingAdsPresentComplete("supersonic");
		}
		
		this.setShowRewardButton (false);
		
		if (this.popupMode == HeartRefillPopupMode.FillUpHeartsMode)
		{
			AnalyticsHelper.getInstance().FillUpHeartsCompleted(AnalyticsHelper.HeartMenuOption.WatchAd);
		}
		else
		{
			AnalyticsHelper.getInstance().OutOfHeartsCompleted(AnalyticsHelper.HeartMenuOption.WatchAd);
		}
		
		AnalyticsHelper.getInstance().ViewAdvertisement(this.openFrom);
	}
	
	public override void DespawnPopup ()
	{
		// Removes the reward subscription added in Start before the base despawn.
		VideoAdsController.GetInstance().OnRecieveReward -= this.recieveRewardFromVideoAdCenter;
		
		base.DespawnPopup ();
	}
	
	/// <summary>
	/// Drains the messages addressed to this popup's scene state; each Close message calls
	/// closePopup, and the list is then cleared so each message is handled once.
	/// </summary>
	private void CheckSceneStateMessage ()
	{
		List<MessageData> messageList = SceneStateManager.GetMessageDataListFromDestination ((int)SceneStateManager.SceneStateType.HeartRefillPopup);
		
		if (messageList != null && messageList.Count > 0)
		{
			Utils.LogWarning("HeartRefillPopup.CheckSceneStateMessage() MSG.Count: " + messageList.Count);
			
			foreach (MessageData msg in messageList)
			{
				if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
				{
					Utils.LogWarning("HeartRefillPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");

					closePopup();
				}
			}
			
			SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.HeartRefillPopup);
		}
	}
}

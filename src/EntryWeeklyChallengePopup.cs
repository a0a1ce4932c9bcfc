/*
 * Runs the entry popup for the weekend event. Start reads WeekendEventManager once to pick one of
 * four modes (locked, finished, ready, cooling down), then sets the text and sprite and enables OK
 * or Buy to match. While the cooldown label is visible, Update refreshes it each frame. When the
 * cooldown ends, Update closes the popup and spawns a new one, whose Start picks the mode again.
 * ProcessInput handles the buttons, and Start pushes a scene state that each close path pops
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EntryWeeklyChallengePopup : SnapCenterPopup {
	public enum PopupMode {
		ENTER = 0,
		FINISH = 1,
		COOLDOWN = 2,
		LOCKED = 3
	}

	public SpriteRenderer displaySprite;
	public Button2D BtnOK;
	public Button2D BtnClose;
	public Button2D BtnBuy;
	public TextCtrl DescriptionText;
	public TextCtrl cooldownText;

	private System.Action closeButtonCallback;
	private System.Action unlockButtonCallback;

	/// <summary>
	/// Price passed to GoldBuyHelper.BuyUnlockWeekendCooldown when the player buys an end to the
	/// cooldown.
	/// </summary>
	private const int COOLDOWN_PRIZE = 10;

	/// <summary>
	/// A value outside the four modes leaves the current sprite unchanged.
	/// </summary>
	public void SetPopupSprite(PopupMode inputMode) {
		if(inputMode == PopupMode.ENTER) {
			displaySprite.sprite = SpriteManager.GetSpriteByKey("WeeklyReady", SpriteManager.Category.Generic);
		} else if (inputMode == PopupMode.FINISH) {
			displaySprite.sprite = SpriteManager.GetSpriteByKey("WeeklyFinish", SpriteManager.Category.Generic);
		} else if (inputMode == PopupMode.COOLDOWN) {
			displaySprite.sprite = SpriteManager.GetSpriteByKey("WeeklyCooldown", SpriteManager.Category.Generic);
		} else if(inputMode == PopupMode.LOCKED) {
			displaySprite.sprite = SpriteManager.GetSpriteByKey("WeeklyLocked", SpriteManager.Category.Generic);
		}
	}

	/// <summary>
	/// When set, this callback runs after a successful cooldown purchase in place of the default
	/// close-and-respawn.
	/// </summary>
	public void SetUpUnlockButtonCallback(System.Action callback) {
		unlockButtonCallback = callback;
	}

	public override void Start() {
		base.Start();
		toShow = true;
		// Both action buttons start disabled, and at most one is enabled below. Close is always
		// added to ToShowList.
		BtnOK.EnableButton(false);
		BtnBuy.EnableButton(false);

		ToShowList.Add(BtnClose);
		SetupCooldownTime();
		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.EntryWeeklyChallengePopup);

		// The order of checks decides the mode. For example, a completed event whose cooldown is
		// still running shows FINISH, not COOLDOWN.
		if(!WeekendEventManager.GetInstance().IsAvailable()) {
			// Passing true puts the event's StartEventAfterLevelID in place of {0} in the
			// localized text.
			SetDescriptionText("WeekendLevelRequire", true);
			SetPopupSprite(PopupMode.LOCKED);
		}	else if(WeekendEventManager.GetInstance().IsEventComplete) {
			SetDescriptionText("WeekendFinish");
			SetPopupSprite(PopupMode.FINISH);
		} else if(WeekendEventManager.GetInstance().IsCooldownTimeFinish()) {
			SetDescriptionText("WeekendEntry");
			SetPopupSprite(PopupMode.ENTER);
		} else {
			SetDescriptionText("WeekendCooldown");
			SetPopupSprite(PopupMode.COOLDOWN);
			ToShowList.Add(BtnBuy);
			BtnBuy.EnableButton(true);
			// The early return keeps OK disabled and out of ToShowList while the cooldown runs.
			return;
		}


		ToShowList.Add(BtnOK);
		BtnOK.EnableButton(true);
	}

	public override void Update() {
		base.Update();
		CheckSceneStateMessage();

		// SetupCooldownTime activates the label only during cooldown. Hiding it before starting
		// the coroutine stops the coroutine from being started again on later frames.
		if(cooldownText.gameObject.activeInHierarchy) {
			if(WeekendEventManager.GetInstance().IsCooldownTimeFinish()) {
				cooldownText.gameObject.SetActive(false);
				Main.inst.StartCoroutine(PlayReinitialzePopup());
			} else {
				cooldownText.Text = WeekendEventManager.GetInstance().GetCooldownTimeCountText();
			}
		}
	}

	public void SetDescriptionText(string descriptionText, bool isReplaceLevel = false) {
		string text = Localization.T(descriptionText);
		if(isReplaceLevel) {
			// Only the literal token "{0}" is replaced.
			text = text.Replace("{0}", WeekendEventManager.GetInstance().CurrentWeekendEvent.StartEventAfterLevelID.ToString());
		}
		DescriptionText.Text = text;
	}

	public void SetupCooldownTime() {
		// Visible only while the cooldown is still running and the event is not complete.
		cooldownText.gameObject.SetActive(!WeekendEventManager.GetInstance().IsCooldownTimeFinish() && !WeekendEventManager.GetInstance().IsEventComplete);
	}

	private IEnumerator PlayReinitialzePopup() {
		ClosePopup();
		// The coroutine runs on Main.inst, so it keeps going after this popup is despawned. It
		// waits one frame at a time until no popup is open, then spawns a new copy whose Start
		// picks the mode again.
		while(!PopupInSceneManager.inst.IsNoPopupOpen()) {
			yield return 0;
		}
		PopupInSceneManager.inst.SpawnPopup(PopupType.EntryWeeklyChallengePopup, string.Empty, null);
	}

	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray) {
		if(BtnOK != null && BtnOK.ProcessInput(pressed, hold, released,ray)) {
			// The event starts only if it is available, not complete and past its cooldown. In
			// every case the press still closes the popup.
			if(WeekendEventManager.GetInstance().IsAvailable() && !WeekendEventManager.GetInstance().IsEventComplete && WeekendEventManager.GetInstance().IsCooldownTimeFinish()) {
				WeekendEventManager.GetInstance().StartEvent();
			}
			ClosePopup();

			return true;
		}

		if(BtnBuy != null && BtnBuy.ProcessInput(pressed, hold, released, ray)) {
			// The analytics label is MapScreen, or GameScreen plus the selected level name when
			// pressed during a game.
			string playScreenName = Analytics.ScreenType.MapScreen.ToString();
			if(SceneManager.inst.currentSceneName == "GameScreen") {
				playScreenName = Analytics.ScreenType.GameScreen + LevelDataManager.GetSelectedLevelData().name;
			}
			AnalyticsHelper.getInstance().WeeklyUnlockCDSelect(playScreenName);
			unlockCooldownWeekendPopup();
			return true;
		}

		if(BtnClose != null && BtnClose.ProcessInput(pressed, hold, released,ray)) {
			if(SceneManager.inst.currentSceneName == "GameScreen") {
				// Leaving from GameScreen also loads LevelSelect before the popup closes.
				SceneManager.inst.LoadScene("LevelSelect", true, true);
			}
			ClosePopup();
			return true;
		}

		return false;
	}

	public void ClosePopup() {
		// Pops the scene state that Start set before despawning the popup.
		SceneStateManager.SwitchToPreviousScene();
		PopupInSceneManager.inst.DespawnPopup(this, false, false);
	}

	private bool unlockCooldownWeekendPopup() {
		// The purchase reports its result through this delegate, and the method returns true
		// whatever the outcome. On success it hides the label, resets the cooldown, then runs
		// unlockButtonCallback or respawns the popup. On failure it does nothing.
		GoldBuyHelper.BuyUnlockWeekendCooldown(COOLDOWN_PRIZE, delegate(bool purchaseSuccessful) {
			if(purchaseSuccessful) {
				Debug.LogWarning("EntryWeeklyChallengePopup:unlockCooldownWeekendPopup : purchaseSuccessful");
				string playScreenName = Analytics.ScreenType.MapScreen.ToString();
				if(SceneManager.inst.currentSceneName == "GameScreen") {
					playScreenName = Analytics.ScreenType.GameScreen + LevelDataManager.GetSelectedLevelData().name;
				}
				AnalyticsHelper.getInstance().WeeklyUnlockCDGet(playScreenName);
				cooldownText.gameObject.SetActive(false);
				WeekendEventManager.GetInstance().ResetCooldownTime();
				if(unlockButtonCallback != null) {
					unlockButtonCallback();
				} else {
					Main.inst.StartCoroutine(PlayReinitialzePopup());
				}
			}
		}, Analytics.ScreenType.MapScreen);
		return true;
	}

	private void CheckSceneStateMessage() {
		List<MessageData> specificMessage = SceneStateManager.GetMessageDataListFromDestination(SceneStateManager.SceneStateDestination.EntryWeeklyChallengePopup);
		if(specificMessage != null && specificMessage.Count > 0) {
			foreach(MessageData data in specificMessage) {
				if(data.EventType == (int)BasicMessageEvent.CLOSE_POPUP) {
					PopupInSceneManager.inst.DespawnPopup(this, false, true);
					SceneStateManager.SwitchToPreviousScene();
				}
			}
			// Messages for this destination are cleared after being read, so each CLOSE_POPUP is
			// acted on only once.
			SceneStateManager.ClearMessageDataFromDestination(SceneStateManager.SceneStateDestination.EntryWeeklyChallengePopup);
		}
	}
}

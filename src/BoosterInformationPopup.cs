/*
 * Shows an information popup for one booster and lets the player close it or choose to buy it.
 * Init turns its string parameter into a booster type and turns on that booster's icon. It also
 * hides the buy button for permanent boosters and notes whether the booster is already selected.
 * Start then fills the title, body and price texts from that type, so Init has to set BoosterType
 * before Start runs. Pressing close or buy, or receiving a Close scene message polled in Update,
 * closes the popup. A buy press then selects the booster in DespawnPopup, unless it was already
 * selected.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoosterInformationPopup : SnapCenterPopup {
	public Button2D buttonClose;
	public Button2D buttonBuy;

	public TextCtrl titleText;
	public TextCtrl bodyText;
	public TextCtrl priceText;

	public Transform Icon_PlusMaxHeart;
	public Transform Icon_GoldIdol;
	public Transform Icon_DiamondIdol;
	public Transform Icon_FastHeartCoolDown;
	public Transform Icon_Rnd_Line;
	public Transform Icon_Rnd_Surround;
	public Transform Icon_Rnd_Color;

	public SwitchSprite BoosterSprite;

	public BoosterTypeDef BoosterType { get; set; }

	/// <summary>
	/// Set by closePopup just before the despawn request and read in DespawnPopup to decide whether
	/// to select the booster.
	/// </summary>
	private bool isPressBuy = false;
	/// <summary>
	/// True when the booster was already in the Selected state at Init, so a buy press then only
	/// closes the popup and selects nothing again.
	/// </summary>
	private bool isPressActivateToClosePopup = false;

	/// <summary>
	/// Static and built lazily, so every instance shares one map from Init parameter strings to the
	/// case numbers of the switch below.
	/// </summary>
	private static Dictionary<string, int> boosterTypeIndexMap;

	#region Override Function
	public override void Start() {
		base.Start();
		toShow = true;

		setupTextToPopup();

		// Entering this scene state is what lets CheckSceneStateMessage read messages addressed to
		// BoosterExplanationScene.
		SceneStateManager.SetCurrentSceneState (SceneStateManager.SceneStateType.BoosterExplanationScene);
	}

	public override void Init(string param) {
		base.Init(param);
		

		if (param != null) {
			// The map is built on the first Init that has a parameter, and later popups reuse it.
			if (boosterTypeIndexMap == null) {
				var d = new Dictionary<string, int>(7);
				d.Add("Random_Color_Tilebombs", 0);
				d.Add("Random_Surround_Tilebombs", 1);
				d.Add("Random_Line_Tilebombs", 2);
				d.Add("PlusMaxHeart", 3);
				d.Add("GoldIdol", 4);
				d.Add("DiamondIdol", 5);
				d.Add("FastHeartCooldown", 6);
				boosterTypeIndexMap = d;
			}
			int num;
			// An unknown string leaves BoosterType and every icon as they were; for example
			// "GoldIdol" maps to 4, which sets GoldIdol and shows its icon.
			if (boosterTypeIndexMap.TryGetValue(param, out num)) {
				switch (num) {
				case 0:
					BoosterType = BoosterTypeDef.Random_Color_Tilebombs;
					Icon_Rnd_Color.gameObject.SetActive(true);
					break;
				case 1:
					BoosterType = BoosterTypeDef.Random_Surround_Tilebombs;
					Icon_Rnd_Surround.gameObject.SetActive(true);
					break;
				case 2:
					BoosterType = BoosterTypeDef.Random_Line_Tilebombs;
					Icon_Rnd_Line.gameObject.SetActive(true);
					break;
				case 3:
					BoosterType = BoosterTypeDef.PlusMaxHeart;
					Icon_PlusMaxHeart.gameObject.SetActive(true);
					break;
				case 4:
					BoosterType = BoosterTypeDef.GoldIdol;
					Icon_GoldIdol.gameObject.SetActive(true);
					break;
				case 5:
					BoosterType = BoosterTypeDef.DiamondIdol;
					Icon_DiamondIdol.gameObject.SetActive(true);
					break;
				case 6:
					BoosterType = BoosterTypeDef.FastHeartCooldown;
					Icon_FastHeartCoolDown.gameObject.SetActive(true);
					break;
				}
			}
		}
		
		// This runs even when param is null or unknown, using whatever BoosterType already holds.
		BoosterStatus boosterStatus = BoosterManager.inst.GetBoosterStatus(BoosterType);
		Booster booster = BoosterManager.inst.GetBooster(BoosterType);

		if(booster != null)
		{
			// Hiding the buy button for permanent boosters leaves close as the only button that
			// can react.
			if(booster.UsageType == BoosterUsageTypeDef.PermanantBooster)
			{
				buttonBuy.gameObject.SetActive(false);
			}
		}
		
		if(boosterStatus != null)
		{
			if(boosterStatus.CurrentState == BoosterState.Selected)
			{
				isPressActivateToClosePopup = true;
			}
		}
	}
	
	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray) {
		// Close is tested first, so it wins if both buttons report a press in the same call; true
		// marks the input as consumed.
		if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray)) {
			closePopup(false);
			return true;
		}
		
		if (buttonBuy != null && buttonBuy.ProcessInput(pressed, hold, released, ray)) {
			closePopup(true);
			return true;
		}
		
		return false;
	}

	#endregion
	
	

	private void closePopup(bool isBuy) {
		// isPressBuy is stored before the manager is asked to despawn, so the flag is in place if
		// DespawnPopup runs during that call.
		SceneStateManager.SwitchToPreviousScene();
		
		isPressBuy = isBuy;

		PopupInSceneManager.inst.DespawnPopup(this, false, false);
	}

	private void setupTextToPopup()
	{
		// If any of the three texts is missing, nothing is filled in, and the sprite is not set
		// either.
		if(titleText != null && bodyText != null && priceText != null)
		{
			int boosterPrice = BoosterManager.inst.GetCostFromBoosterType(BoosterType);
			
			setupSpriteIcon();
			
			// A type not listed here, such as None, leaves all three texts unchanged.
			switch(BoosterType)
			{
			case BoosterTypeDef.Random_Color_Tilebombs:
				titleText.Text = Localization.T("StartBoosterColorTitle");
				bodyText.Text = Localization.T("StartBoosterColorDesc");
				priceText.Text = boosterPrice.ToString();
				break;
			case BoosterTypeDef.Random_Line_Tilebombs:
				titleText.Text = Localization.T("StartBoosterLineTitle");
				bodyText.Text = Localization.T("StartBoosterLineDesc");
				priceText.Text = boosterPrice.ToString();
				break;
			case BoosterTypeDef.Random_Surround_Tilebombs:
				titleText.Text = Localization.T("StartBoosterSurroundTitle");
				bodyText.Text = Localization.T("StartBoosterSurroundDesc");
				priceText.Text = boosterPrice.ToString();
				break;
			case BoosterTypeDef.PlusMaxHeart:
				titleText.Text = Localization.T("PermanantBoosterPlusMaxHeartTitle");
				bodyText.Text = Localization.T("PermanantBoosterPlusMaxHeartDesc");
				priceText.Text = boosterPrice.ToString();
				break;
			case BoosterTypeDef.GoldIdol:
				titleText.Text = Localization.T("PermanantBoosterGoldIdolTitle");
				bodyText.Text = Localization.T("PermanantBoosterGoldIdolDesc");
				priceText.Text = boosterPrice.ToString();
				break;
			case BoosterTypeDef.DiamondIdol:
				titleText.Text = Localization.T("PermanantBoosterDiamondIdolTitle");
				bodyText.Text = Localization.T("PermanantBoosterDiamondIdolDesc");
				priceText.Text = boosterPrice.ToString();
				break;
			case BoosterTypeDef.FastHeartCooldown:
				titleText.Text = Localization.T("PermanantBoosterFastHeartCooldownTitle");
				bodyText.Text = Localization.T("PermanantBoosterFastHeartCooldownDesc");
				priceText.Text = boosterPrice.ToString();
				break;
			}
		}
	}
	
	private void setupSpriteIcon()
	{
		// The sprite name comes from the enum name; for example GoldIdol gives "Booster_GoldIdol".
		string sprName = "Booster_" + BoosterType.ToString();
		
		if(BoosterType != BoosterTypeDef.None && BoosterSprite != null)
		{
			BoosterSprite.ChangeSprite(sprName);
		}
	}
	
	#region Override Function
	
	public override void DespawnPopup()
	{
		base.DespawnPopup();
		// The booster becomes the start-game booster only when buy closed the popup and it was not
		// already selected.
		if (isPressBuy && isPressActivateToClosePopup == false) {
			BoosterManager.inst.SetSelectedStartGameBooster(BoosterType);
		}
	}
	
	#endregion
	
	#region Update

	public override void Update() {
		base.Update ();
		CheckSceneStateMessage ();
	}

	private void CheckSceneStateMessage() {
		// This is polled every frame from Update.
		List<MessageData> ms = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.BoosterExplanationScene);
		
		if (ms != null && ms.Count > 0) {
			Utils.LogWarning("BoosterInformationPopup.CheckSceneStateMessage() MSG.Count: " + ms.Count);
			foreach (MessageData msg in ms) {
				
				if(msg.EventType == (int)SceneStateManager.SceneEvent.Close)
				{
					Utils.LogWarning("BoosterInformationPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
					
					closePopup(false);
				}
				
			}
			// Clearing the messages after handling them stops the same Close from being processed
			// again on the next frame.
			SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.BoosterExplanationScene);
		}
	}

	#endregion
	
}

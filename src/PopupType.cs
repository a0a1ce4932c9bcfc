using UnityEngine;

/// <summary>
/// Popup names used to open popups. Several fields share one value, so two names can open the same
/// popup.
/// </summary>
public struct PopupType {
	/// <summary>
	/// Popup for display what player has to do.
	/// Auto close after few seconds, or player click screen twice to close
	/// </summary>
	public static string BriefPopup = "BriefPopup";

	/// <summary>
	/// Reward popup, object is reward information (BoosterType - buble key)
	/// </summary>
	public static string WinPopup = "WinPopup";

	/// <summary>
	/// Game Over panel
	/// </summary>
	public static string FailPopup = "FailPopup";

	/// <summary>
	/// Pop up display in Block play
	/// </summary>
	public static string DebugPopup = "DebugPopup";

	/// <summary>
	/// Setting popup
	/// </summary>
	public static string OptionPopup = "OptionPopup";

	/// <summary>
	/// Popup that appear before enter game. (Board Name and input board description)
	/// </summary>
	public static string IntroFlyerPopup = "IntroFlyerPopup";

	/// <summary>
	/// Popup ask confirmation to restart game
	/// </summary>
	public static string FailConfirmPopup = "FailConfirmPopup";

	/// <summary>
	/// Error popup.
	/// Close this popup will back to previous scene.
	/// </summary>
	public static string ErrorPopup = "ErrorPopup";

	/// <summary>
	/// ComingSoonPopup popup. Object is PopupTitleData
	/// </summary>
	public static string ComingSoonPopup = "ComingSoonPopup";

	/// <summary>
	/// DebriefPopup popup
	/// </summary>
	public static string DebriefPopup = "LevelCompletePopup";

	/// <summary>
	/// NoTicketPopup popup
	/// </summary>
	public static string NoTicketPopup = "NoTicketPopup";

	/// <summary>
	/// How to play popup
	/// </summary>
	public static string HowToPlayPopup = "How2PlayPopup";

	/// <summary>
	/// BonusPopup popup. Object is PopupBonusTimeData
	/// </summary>
	public static string BonusPopup = "BonusTimeAnimation";

	/// <summary>
	/// GoldShopPopup popup
	/// </summary>
	public static string GoldShopPopup = "GoldStorePopup";

	/// <summary>
	/// FakeShopPopup popup
	/// </summary>
	public static string FakeShopPopup = "BuyFreeGoldPopup";

	/// <summary>
	/// Popup to log out. Object is PopupConfirmData
	/// </summary>
	public static string LogoutPopup = "FacebookLogOutPopup";

	/// <summary>
	/// Giveup Confirm Popup
	/// </summary>
	public static string GiveupConfirmPopup = "GiveupConfirmPopup";

	#region commmon Popup
	/// <summary>
	/// HeartRefillPopup popup
	/// </summary>
	public static string HeartRefillPopup = "HeartRefillPopup";

	/// <summary>
	/// BuyGoldReward popup
	/// </summary>
	public static string BuyGoldRewardPopup = "BuyGoldRewardPopup";

	/// <summary>
	/// NewChapterGatePopup popup
	/// </summary>
	public static string ChapterGatePopup = "NewChapterGatePopup";

	/// <summary>
	/// BuyGoldReconnectPopup popup
	/// </summary>
	public static string BuyGoldReconnectPopup = "BuyGoldReconnectPopup";

	/// <summary>
	/// FirstFacebookPromptPopup popup
	/// </summary>
	public static string FirstFacebookPromptPopup = "FirstFacebookPromptPopup";

	/// <summary>
	/// MessageCenter Popup Name
	/// </summary>
	public static string MessageCenterPopup = "MessageCenterPopup";

	/// <summary>
	/// WorldTransitionPopup
	/// </summary>
	public static string WorldTransitionPopup = "WorldTransitionPopup";

	/// <summary>
	/// Booster Information PopUp
	/// </summary>
	public static string BoosterInformationPopUp = "BoosterInformationPopUp";

	/// <summary>
	/// RateUs Popup
	/// </summary>
	public static string RateUsPopup = "RateUsPopup";

	/// <summary>
	/// Shop Popup
	/// </summary>
	public static string ShopPopup = "ShopPopup";

	/// <summary>
	/// Beta Welcome Popup
	/// </summary>
	public static string BetaWelcomePopup = "ComingSoonPopup";

	/// <summary>
	/// Shop Confirm Popup.
	/// One parameter object of TALRORAPopupShopConfirmData
	/// </summary>
	public static string ShopConfirmPopup = "ShopSuccessPopup";

	/// <summary>
	/// SocialReengagementPopup
	/// </summary>
	public static string SocialReengagementPopup = "SocialInterationPopup";

    /// <summary>
    /// unite for test purpose
    /// </summary>
    public static string FreeGoldPrizePopup = "FreeGoldPrizePopup";

	/// <summary>
	/// Booster Chest Popup
	/// </summary>
	public static string BoosterChestPopup = "BoosterChestPopup";

    /// <summary>
    /// Starter Bundle
    /// </summary>
    public static string StarterBundlePopup = "GoldPackage";

    /// <summary>
    /// Event moe lol popup (featureIntro Popup)
    /// </summary>
    public static string AdventHaloweenRewardPopup = "AdventPopup";

	/// <summary>
	/// Advent Intro Popup
	/// </summary>
	public static string AdventIntroPopup = "AdventIntroTextPopup";
  
    /// <summary>
    /// Advet Intro in AdventureMap popup
    /// </summary>
    public static string AdventIntroInAdventurePopup = "AdventIntroduction";

    /// <summary>
    /// Popup to remind player go to Shop
    /// </summary>
    public static string ShopIntroFailTutorial = "NewbieShopIntro_Fail";
    /// <summary>
    /// Starter pack popup for heart offer
    /// </summary>
    public static string HeartBundlePopup = "HeartOfferPackage";

	/// <summary>
	/// Last Level Pop up for Chapter 3
	/// </summary>
	public static string LastLevelPopUp = "LastLevelPopUp";

	/// <summary>
	/// Gold store pop up
	/// </summary>
	public static string GoldStorePopup = "GoldStorePopup";

    /// <summary>
    /// Popup Promo
    /// </summary>
    public static string PromoPopupWithButton = "PromoPopupWithButton";
    /// <summary>
    /// The variant of PromoPopupWithButton that has no button.
    /// </summary>
    public static string PromoPopupWithoutButton = "PromoPopupWithoutButton";

    /// <summary>
    /// Asset Bundle Warning Popup
    /// </summary>
    public static string AssetBundleWarningPopup = "AssetBundleWarningPopup";

    /// <summary>
    /// Asset Bundle Error Popup
    /// </summary>
    public static string AssetBundleErrorPopup = "AssetBundleErrorPopup";

    /// <summary>
    /// Generic Message Popup
    /// </summary>
    public static string GenericMessagePopup = "GenericMessagePopup";

    /// <summary>
    /// Popup with progress bar
    /// </summary>
    public static string ProgressBarPopup = "ProgressBarPopup";

    /// <summary>
    /// Weekend Reward
    /// </summary>
    public static string WeekendRewardPopup = "WeekendRewardPopup";
    /// <summary>
    /// Weekly challenge entry popup; like the others, its value must match the name of the popup it
    /// opens.
    /// </summary>
    public static string EntryWeeklyChallengePopup = "EntryWeeklyChallengePopup";
	#endregion
}

// Sound ids for AudioManager.PlaySound. AudioManager keys every clip by (int) of its SFX enum, so
// the enums take disjoint ranges: common UI sounds 1001+, map sounds 2001+. The other names below
// are aliases the popups use for the same clips.

/// <summary>
/// Members follow CommonSoundList's clips.
/// </summary>
public enum COMMON_SOUNDS
{
	LoaderIn = 1001,
	LoaderOut,
	SidePanelIn,
	SidePanelOut,
	MainPopUpIn,
	MainPopUpOut,
	FriendSliderIn,
	FriendSliderOut,
	PageFlip,
	GoldGot,
	BriefBoosterSelectXX,
	BriefBoosterDeselectXX
}

/// <summary>
/// Map sounds, 2001 and up; the code plays them by number and the inspector assigns the clips.
/// </summary>
public enum ADVENTURE_SOUNDS
{
}

public static class AudioTypeDef
{
	public const int popup_open = (int)COMMON_SOUNDS.MainPopUpIn;
	public const int popup_close = (int)COMMON_SOUNDS.MainPopUpOut;
	public const int PopupBonusOpen = (int)COMMON_SOUNDS.MainPopUpIn;
	public const int PopupBonusClose = (int)COMMON_SOUNDS.MainPopUpOut;
	public const int GoldStorePurchase = (int)COMMON_SOUNDS.GoldGot;
	/// <summary>The starter-pack popup's open and close sounds (2008, 2009).</summary>
	public const int StarterPackPopup = 2008;
	public const int StarterPackCancel = 2009;
}

public static class AudioEnum
{
	public static class FX
	{
		public const int FAILCONFIRM_ADWARDS = (int)COMMON_SOUNDS.GoldGot;
	}
}

public enum SoundSfx
{
	PopupOpen = (int)COMMON_SOUNDS.MainPopUpIn,
	PopupClose = (int)COMMON_SOUNDS.MainPopUpOut
}

public static class SfxSoundEvents
{
	public enum SND
	{
		POPUP_TROPHY = (int)COMMON_SOUNDS.MainPopUpIn,
		POPUP_OFF = (int)COMMON_SOUNDS.MainPopUpOut,
		POPUP_SHOP = (int)COMMON_SOUNDS.MainPopUpIn,
		POPUP_SHOP_OFF = (int)COMMON_SOUNDS.MainPopUpOut
	}
}

/// <summary>
/// Sound ids for reward-popup buttons. The clip set has no separate click sound, so a button that
/// closes the popup plays the popup-close clip.
/// </summary>
public static class SupportItemUtil
{
	public const int btnClick = (int)COMMON_SOUNDS.MainPopUpOut;
}

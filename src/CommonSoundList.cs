/*
 * Holds a fixed set of shared AudioClip references, set in the Inspector, as public fields that
 * other code can read; the component itself plays nothing, and its Start and Update are empty.
 */
using UnityEngine;

public class CommonSoundList : MonoBehaviour
{
	public AudioClip COMMON_SOUNDS_LoaderIn;

	public AudioClip COMMON_SOUNDS_LoaderOut;

	public AudioClip COMMON_SOUNDS_SidePanelIn;

	public AudioClip COMMON_SOUNDS_SidePanelOut;

	public AudioClip COMMON_SOUNDS_MainPopUpIn;

	public AudioClip COMMON_SOUNDS_MainPopUpOut;

	public AudioClip COMMON_SOUNDS_FriendSliderIn;

	public AudioClip COMMON_SOUNDS_FriendSliderOut;

	public AudioClip COMMON_SOUNDS_PageFlip;

	public AudioClip COMMON_SOUNDS_GoldGot;

	public AudioClip COMMON_SOUNDS_BriefBoosterSelectXX;

	public AudioClip COMMON_SOUNDS_BriefBoosterDeselectXX;

	private void Start()
	{
	}

	private void Update()
	{
	}
}

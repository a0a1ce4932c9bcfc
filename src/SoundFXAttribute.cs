/*
 * Unity PropertyAttribute carrying a single read-only ShouldShowEnums flag, set in its
 * constructor.
 */
using UnityEngine;

public class SoundFXAttribute : PropertyAttribute
{
	public readonly bool ShouldShowEnums;

	public SoundFXAttribute(bool ShouldShowEnums)
	{
		this.ShouldShowEnums = ShouldShowEnums;
	}
}

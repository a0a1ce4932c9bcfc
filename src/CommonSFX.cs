/*
 * Serializable BaseSFX subclass that adds a COMMON_SOUNDS enum field to identify the entry.
 */
using UnityEngine;

[System.Serializable]
public class CommonSFX : BaseSFX
{
	public COMMON_SOUNDS SFXEnum;
}

/*
 * Serializable BaseSFX subclass that adds a BOOSTER_SOUNDS enum field to identify the entry.
 */
using UnityEngine;

[System.Serializable]
public class BoosterSFX : BaseSFX
{
	public BOOSTER_SOUNDS SFXEnum;
}

/*
 * Serializable BaseSFX subclass that adds a COMBO_STREAK enum field to identify the entry.
 */
using UnityEngine;

[System.Serializable]
public class ComboSFX : BaseSFX
{
	public COMBO_STREAK SFXEnum;
}

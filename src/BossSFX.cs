/*
 * Serializable BaseSFX subclass that adds a BOSS_SOUNDS enum field to identify the entry.
 */
using UnityEngine;

[System.Serializable]
public class BossSFX : BaseSFX
{
	public BOSS_SOUNDS SFXEnum;
}

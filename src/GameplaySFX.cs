/*
 * Serializable BaseSFX subclass that adds a GAMEPLAY_SOUNDS enum field to identify the entry.
 */
using UnityEngine;

[System.Serializable]
public class GameplaySFX : BaseSFX
{
	public GAMEPLAY_SOUNDS SFXEnum;
}

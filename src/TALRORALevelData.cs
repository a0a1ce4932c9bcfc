/*
 * Extends the base level data with this game's objective, constraint, target list, allowed
 * boosters and move-limitation settings; each enum option has a fixed integer value.
 */
using System.Collections.Generic;

public class TALRORALevelData : LevelData
{
	public enum OBJECTIVE
	{
		DestroyGel = 0,
		DropToBottom = 1,
		ReachScore = 2,
		DestroyCube = 3,
		DefeatBoss = 4
	}

	public enum CONSTRAINT
	{
		MoveCount = 0,
		TimeAttack = 1
	}

	public enum TARGET_TYPE
	{
		ObjectiveGem1 = 0,
		ObjectiveGem2 = 1,
		Amethyst = 2,
		Sapphire = 3,
		Heart = 4,
		Ruby = 5,
		Star = 6,
		Emerald = 7,
		Topaz = 8,
		VHBomb = 9,
		SurroundBomb = 10,
		ColorBomb = 11,
		CrossBomb = 12,
		GrandCross = 13,
		LargeSurroundBomb = 14,
		ScreenBomb = 15,
		CrossColor = 16,
		DoubleColor = 17,
		StandardBlocker1 = 18,
		StandardCage = 19
	}

	public enum LIMITATION_CONSTRAINT
	{
		TileLimitation = 0,
		TimeLimitation = 1,
		AreaLimitation = 2
	}

	public const int DEFAULT_TILE_LIMITATION = 2;

	public const int DEFAULT_TIME_LIMITATION = 1;

	public const int DEFAULT_AREA_LIMITATION = 2;

	public OBJECTIVE objective;

	public CONSTRAINT constraint;

	public List<TARGET_TYPE> targetType;

	public bool DisableBombCreation;

	public List<BoosterTypeDef> AvailableBoosters;

	public LIMITATION_CONSTRAINT moveLimitation = LIMITATION_CONSTRAINT.TimeLimitation;

	/// <summary>
	/// -1 marks the value as unset; the weekend loader replaces it with 2 for tile and area limits.
	/// </summary>
	public int moveLimitationConfig = -1;

	public int ControlCubeDroprate = 25;

	public const int DEFAULT_CONTROLCUBE_DROPRATE = 25;

	/// <summary>
	/// Because moveLimitation starts as TimeLimitation, the check below always passes here and
	/// moveLimitationConfig becomes 1, equal to DEFAULT_TIME_LIMITATION.
	/// </summary>
	public TALRORALevelData()
	{
		AvailableBoosters = new List<BoosterTypeDef>();
		objConfig = 99;
		if (moveLimitation == LIMITATION_CONSTRAINT.TimeLimitation)
		{
			moveLimitationConfig = 1;
		}
	}
}

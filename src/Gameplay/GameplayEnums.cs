using System;

/// <summary>
/// Every cube, bomb, blocker and wall kind. Values index CubeManager.CubePrefabs: colours 0-6, their time
/// bombs 7-13, the four line/area bombs 14-17 (move compensation), walls 40-48 (BoardTileFactory). The
/// names are the level data's symbol and config names and include every TALRORALevelData.TARGET_TYPE name.
/// </summary>
public enum CubeType
{
	None = -1,
	Amethyst, Sapphire, Heart, Ruby, Star, Emerald, Topaz,
	AmethystTimeBomb, SapphireTimeBomb, HeartTimeBomb, RubyTimeBomb, StarTimeBomb, EmeraldTimeBomb, TopazTimeBomb,
	HorizontalTilebomb, VerticalTilebomb, SurroundTileBomb, CrossTilebomb,
	YellowCube,
	SuperTileBomb, SurroundTileBombChild, GrandCross, CrossColor,
	VHBomb, SurroundBomb, ColorBomb, CrossBomb, LargeSurroundBomb, ScreenBomb, DoubleColor,
	Glass, StandardBlocker0, StandardBlocker1, StandardBlocker2, StandardBlocker3, StandardBlocker4, StandardBlocker5,
	BlastBlocker, RiceCake,
	StandardCage,
	WallHorizontal1 = 40, WallVertical1, WallHorizontal2, WallVertical2,
	IndestructWallHorizontal = 45, IndestructWallVertical, TrapWalllHorizontal, TrapWallVertical,
	RegrowthCage, CreepingBlocker, CreepingBlockerSpawn, GhostBlocker,
	ObjectiveGem1, ObjectiveGem2, TargetTile1, TargetTile2, Boss
}

/// <summary>Cube slots of a board tile, in draw order front to back (value * 50 is the z offset).</summary>
public enum TileLayer { TileBomb, Top, Mid, Bottom }

/// <summary>What stands on or around an old-engine tile; bits combine.</summary>
[Flags]
public enum TileFeature
{
	None = 0, WallLeft = 1, WallRight = 2, WallTop = 4, WallBottom = 8, Cage = 16, PortalIn = 32, PortalOut = 64
}

public enum BoosterTypeDef
{
	None, NoBooster, ShuffleBoard, DestroyObject, RemoveColorCube, NoTimeLimitation,
	Random_Color_Tilebombs, Random_Line_Tilebombs, Random_Surround_Tilebombs, FiveMoreMove, AddMoreTime, StunBoss,
	PlusMaxHeart, FastHeartCooldown, GoldIdol, DiamondIdol
}

public enum BoosterState { None, Enable, Disable, Selected, Execute }

/// <summary>Main states of a board object; CubeConfig.MainStateList names the ones each cube supports.</summary>
public enum ObjectState
{
	ActiveIdle, Selection, Pick, Move, Hold, Drop, Switch, ReadyToCombine, MoveLeft, MoveRight, MoveUp, MoveDown
}

public enum MoveDirection { Left, Right, Up, Down }

// Effect kinds; each value is the slot of its prefab in SFXManager's inspector arrays.
public enum BOOSTER_FX_TYPE { DestroyObject, RemoveColorCube, ShuffleBoardOut, ShuffleBoardIn }
public enum STREAK_FX_TYPE { VERTICAL, HORISONTAL, SURROUND, GRANDCROSS, COLOR, MULTICOLORCHILD, THUNDER }
public enum BOSS_FX_TYPE { DROP, REPLACETILE_WITH_OBSTACLE }
public enum TEXT_FX_TYPE { WHAT }
public enum PARTICLE_FX_TYPE { MUD_PARTICLE, TAR_PARTICLE, SHATTERED_GEM, COLLECTED_GEM }

// Sound ids, keys of AudioManager's sound table (gameplay 3000s, boosters 4000s, boss 5000s, combo 6000s).
public enum GAMEPLAY_SOUNDS
{
	CubeCombineVar01 = 3041, CubeCombineVar02, CubeCombineVar03, CubeCombineVar04,
	EscalationStep01, EscalationStep02, EscalationStep03, EscalationStep04, EscalationStep05, Skill_Count
}
public enum BOOSTER_SOUNDS { Board_BoosterRemoveObject = 4011, Board_BoosterShuffle, Board_BoosterNoTimeLimit, Board_BoosterRemoveColor }
public enum BOSS_SOUNDS { }
public enum COMBO_STREAK { }

/// <summary>Senders and receivers of board messages (MessageData.From/To).</summary>
public enum Module { Board, PortalManager, Cube }

/// <summary>Board message event ids.</summary>
public enum BoardEvents { SpawnCubeToPosition, SpawnCubeFromView }

public partial class AudioManager
{
	/// <summary>Sound ids the board plays when an in-game booster is used.</summary>
	public static class Sfx
	{
		public const int Board_BoosterRemoveObject = (int)BOOSTER_SOUNDS.Board_BoosterRemoveObject;
		public const int Board_BoosterShuffle = (int)BOOSTER_SOUNDS.Board_BoosterShuffle;
		public const int Board_BoosterNoTimeLimit = (int)BOOSTER_SOUNDS.Board_BoosterNoTimeLimit;
		public const int Board_BoosterRemoveColor = (int)BOOSTER_SOUNDS.Board_BoosterRemoveColor;
	}
}

/// <summary>Sound ids of the goal reminder.</summary>
public static class AudioIndexs
{
	public const int Skill_Count = (int)GAMEPLAY_SOUNDS.Skill_Count;
}

/*
 * Declares booster data and configuration types: the list of boosters, static maps from booster
 * types to their string keys, usage categories, per-booster defaults, and the boosters allowed for
 * a level objective and constraint.
 */
using System.Collections.Generic;

public class BoosterData {
	public List<Booster> Boosters;
	
	/// <summary>
	/// Maps permanent booster types to their string keys; BoosterDict below covers the other
	/// booster types.
	/// </summary>
	public static readonly Dictionary<BoosterTypeDef, string> PermanentBoosterDict = new Dictionary<BoosterTypeDef, string>() {
		{BoosterTypeDef.PlusMaxHeart, "plusMaxHeart"},
		{BoosterTypeDef.DiamondIdol, "diamondTouch"},
		{BoosterTypeDef.FastHeartCooldown, "fastHeartCooldown"},
		{BoosterTypeDef.GoldIdol, "goldTouch"},
	};
	
	public static readonly Dictionary<BoosterTypeDef, string> BoosterDict = new Dictionary<BoosterTypeDef, string>() {
		{BoosterTypeDef.DestroyObject, "destroy_object"},
		{BoosterTypeDef.FiveMoreMove, "five_more_move"},
		{BoosterTypeDef.NoTimeLimitation, "no_time_limitation"},
		{BoosterTypeDef.Random_Color_Tilebombs, "random_color_tilebombs"},
		{BoosterTypeDef.Random_Line_Tilebombs, "random_line_tilebombs"},
		{BoosterTypeDef.Random_Surround_Tilebombs, "random_surround_tilebombs"},
		{BoosterTypeDef.RemoveColorCube, "remove_color_cube"},
		{BoosterTypeDef.ShuffleBoard, "shuffle_board"},
		{BoosterTypeDef.StunBoss, "stun_boss"},
		{BoosterTypeDef.AddMoreTime, "add_more_time"},
	};
}

public class BoosterStatus
{
	public BoosterStatus() 
	{ 
	}
	
	public BoosterTypeDef BoosterType { get; set; }
	public BoosterState CurrentState { get; set; }
}

public class Booster {
	public BoosterTypeDef BoosterType;
    public bool UnlockBooster;
    /// <summary>
    /// Defaults to a start-of-game booster costing 9, available after level 10.
    /// </summary>
    public int UsageType = BoosterUsageTypeDef.StartGame;
    public int Cost = 9;
    public int AvailableAfterLevel = 10;
}

/// <summary>
/// Usage categories are plain static ints from 1 to 4, and Booster.UsageType stores one of them.
/// </summary>
public struct BoosterUsageTypeDef {
	public static int StartGame = 1;
    public static int InGame = 2;
    public static int EndGame = 3;
	
	public static int PermanantBooster = 4;
}

/// <summary>
/// Pairs a level objective and constraint with the boosters offered before and during a game.
/// </summary>
public class BoosterConfig {
    public TALRORALevelData.OBJECTIVE Objective; 
    public TALRORALevelData.CONSTRAINT Constraint;
    public BoosterTypeDef[] StartGameBooster;
    public BoosterTypeDef[] InGameBooster;
}

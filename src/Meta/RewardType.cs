/// <summary>
/// What a reward pays. Booster names equal their BoosterData.BoosterDict gift keys, since
/// ToString() is the gift type; NULL pays nothing.
/// </summary>
public enum RewardType
{
	NULL,
	GOLD,
	destroy_object,
	no_time_limitation,
	remove_color_cube,
	shuffle_board
}

/// <summary>What earned a reward.</summary>
public enum ActionType
{
	FIRST_FINISH_LEVEL,
	WEEKEND_CHALLENGE
}

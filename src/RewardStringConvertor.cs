/*
 * Maps a reward type to the sprite key of its icon. Any type not listed in the switch leaves the
 * result as an empty string.
 */
using UnityEngine;

internal static class RewardStringConvertor
{
    public static string GetClipString(RewardType type)
    {
        string str = string.Empty;
        switch (type)
        {
            case RewardType.GOLD: str = "GoldT1"; break;
            case RewardType.destroy_object: str = "BoosterDestroyObject"; break;
            case RewardType.no_time_limitation: str = "BoosterNoTimeLimit"; break;
            case RewardType.remove_color_cube: str = "BoosterRemoveColorCube"; break;
            case RewardType.shuffle_board: str = "BoosterShuffleBoard"; break;

        }

        return str;
    }
}

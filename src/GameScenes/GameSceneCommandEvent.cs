using UnityEngine;

namespace GameScenes
{
    /// <summary>
    /// Member order sets each value, so add new commands at the end rather than reordering.
    /// </summary>
    public enum GameSceneCommandEvent
    {
        EnableCubeCombine,
        DisableCubeCombine,
        StartSpawnBriefBooster

    }

}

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
        StartSpawnBriefBooster,
        // Game manager events: Win and Lose are its codes 4 and 5; SpawnPopup is the back key's
        // SceneEvent.Open.
        Win = 4,
        Lose = 5,
        SpawnPopup = 0

    }

}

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
        // The game manager's win and lose events (MessageReciever cases 4 and 5).
        Win = (int)GAMESCENEMANAGER_EVENT_TYPE.WIN,
        Lose = (int)GAMESCENEMANAGER_EVENT_TYPE.LOSE,
        // The back key's SceneEvent.Open, which asks the game manager for the give-up popup.
        SpawnPopup = (int)SceneStateManager.SceneEvent.Open

    }

}

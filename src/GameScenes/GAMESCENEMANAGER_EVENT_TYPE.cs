/*
 * Game scene manager event codes. GameSceneCommandEvent casts WIN (4) and LOSE (5) to int, so
 * inserting members before them changes its values.
 */
using UnityEngine;

namespace GameScenes
{
    public enum GAMESCENEMANAGER_EVENT_TYPE
    {
        QUIT,
        RESUME,
        PAUSE,
        RESET,
        WIN,
        LOSE,
        START,
        NOMOREMOVE,
        PLAYTIMEBOMBSEQUENCE,
        ADDGAMECONSTRAINT,
        SHOW_GUI,
        HIDE_GUI,

    }
}

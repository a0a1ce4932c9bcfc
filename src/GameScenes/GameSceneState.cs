/*
 * Possible states of a game scene, including pause, bonus time and the win and lose outcomes.
 */
namespace GameScenes
{
    public enum GameSceneState
    {
        Play,
        Pause,
        Win,
        Lose,
        Start,
        LoadLevel,
        BonusTime

    }

}

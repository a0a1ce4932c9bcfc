/*
 * Holds a private Idle/Jump/Happy enumeration and an empty constructor.
 */
namespace GameScenes.Data.GameObject.State
{
    public class CubeState
    {
        public CubeState()
        {
        }

        private enum CubeStatus
        {
            Idle = 0,
            Jump,
            Happy
        };
    }
}

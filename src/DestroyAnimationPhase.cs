/// <summary>
/// Base tutorial phase plus the name of a prefab to destroy.
/// </summary>
public class DestroyAnimationPhase : TutorialPhase
{
    public string PrefabToDestroy = string.Empty;

    public DestroyAnimationPhase() { }
}

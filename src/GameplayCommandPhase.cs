/*
 * Tutorial phase that rejects every input and never reports its target condition met; it only adds
 * the DisableCombineCube flag.
 */
using System.Xml.Serialization;

public class GameplayCommandPhase : TutorialPhase
{
    public bool DisableCombineCube;

    public GameplayCommandPhase() { }

    public override bool IsInputValid(string stageName, string inputName)
    {
        return false;
    }

    public override bool CheckTargetCondition(string stageName, string eventName)
    {
        return false;
    }
}

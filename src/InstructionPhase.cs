/*
 * Tutorial phase that rejects every input and never reports its target condition met.
 */
using UnityEngine;
using System.Xml.Serialization;

public class InstructionPhase : TutorialPhase
{
    public InstructionPhase() {}

    public Transform GetTargetTransformObjectFromPrefab()
    {
        // Nothing assigns this, so callers always get null.
        Transform result = null;

        return result;
    }


    public override bool IsInputValid(string stageName, string inputName)
    {
        return false;
    }

    public override bool CheckTargetCondition(string stageName, string eventName)
    {
        return false;
    }
}

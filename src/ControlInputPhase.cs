/*
 * Makes the player enter ValidInputList in order. ResetPhase seeds the accepted set with the first
 * entry, and each accepted input adds the next one. Earlier entries stay accepted. ResetPhase must
 * run before the other methods.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System;

public class ControlInputPhase : TutorialPhase
{
    private List<string> currentValidInput;
    private List<string> currentValidInputList;

    public ControlInputPhase() { }

    public override bool IsInputValid(string stageName, string inputName)
    {
        bool isValid = currentValidInput.Exists( v => v == inputName);
        if (isValid)
        {
            moveToNextValidMove();
        }

        return isValid;
    }

    public override void ResetPhase()
    {
        currentValidInput = new List<string>();
        currentValidInputList = new List<string>();
        currentValidInputList.AddRange (ValidInputList);
        if ( currentValidInputList.Count > 0) {
            currentValidInput.Add (currentValidInputList [0]);
        }
    }

    public override bool CheckTargetCondition(string stageName, string eventName)
    {
        // With [A,B,C], this is true only after two accepted inputs leave [C]. An empty list never
        // satisfies it.
        if (TargetCondition.Equals(eventName) && currentValidInputList.Count == 1)
        {
            return true;
        }

        return false;
    }

    private void moveToNextValidMove()
    {
        // The last entry is never removed, so the queue stops advancing there.
        if ( currentValidInputList.Count > 1) {
            currentValidInputList.RemoveAt (0);
            currentValidInput.Add (currentValidInputList [0]);
        }
    }
}

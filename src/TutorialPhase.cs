/*
 * Base tutorial phase, loadable from XML, that filters input and detects completion by matching
 * event names against TargetCondition. Subclasses override these checks; ResetPhase, Update and
 * CheckIsAnimationPlay do nothing here.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml.Serialization;

public class TutorialPhase
{
    public string Name;

    [XmlIgnore]
    public bool IsReady = false;

    public List<string> ValidInputList = new List<string >();
    public string TargetCondition = string.Empty;
    public List<TutorialAnimation> ShowingObjectList = new List<TutorialAnimation>();

    public TutorialPhase() { }

    public virtual bool IsInputValid(string stageName, string inputName)
    {
        // Passes if listed, if equal to TargetCondition, or if the list holds Any; list [Jump]
        // with target Done accepts Jump and Done.
        bool isValid = ValidInputList.Contains(inputName) 
            || TargetCondition.Equals(inputName) 
            || ValidInputList.Contains("Any");
        return isValid;
    }

    public virtual bool CheckTargetCondition(string stageName, string eventName)
    {
        if (TargetCondition.Equals(eventName) )
        {
            return true;
        }

        return false;
    }

    public virtual void ResetPhase()
    {
    }

    public virtual void Update(Transform prefabTransform)
    {
    }

    public virtual bool CheckIsAnimationPlay(Transform prefabTransform)
    {
        return false;
    }
}

/*
 * Holds a tutorial's phases and the cursor that steps through them, and builds the typed phase
 * list from the tutorial XML. TutorialPhaseTypeFactory reads each child element of phraseList,
 * picks the phase class from the lower-cased tag name, deserializes that element alone and resets
 * the new phase. TutorialAnimation describes one object a phase shows: its type, sprite, delay,
 * position and animator names.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using GameScenes;

using class_id = System.Int32;

#region TUTORIAL_POJO

//this class is a container of Tutorial Phase and Destroy Phase.
//here just a test how to use xml serialization.
public class Tutorial
{
    public string Name;
    public List<TutorialPhase> phraseList;            
    
    [XmlIgnore]
    private int currentPhase = 0;    

    /// <summary>
    /// Past the end this returns null instead of throwing, which callers take to mean the tutorial
    /// is over.
    /// </summary>
    public TutorialPhase GetCurrentPhase()
    {
        if (currentPhase >= phraseList.Count)
        {
            return null;
        }
        return phraseList[currentPhase];
    }

    public TutorialPhase NextPhase()
    {        
        // Moves the cursor before reading, so a one-phase list returns null on the first call.
        currentPhase++;
        return GetCurrentPhase();
    }

    /// <summary>
    /// Builds a one-phase tutorial in code, with no XML.
    /// </summary>
    public static Tutorial GetSampleTutorial()
    {
        Tutorial tut = new Tutorial()
        {
            Name = "Test",
            phraseList = new List<TutorialPhase>()
            {
                new TutorialPhase()
                {
                    Name="Info",
                    TargetCondition="Next",
                    ShowingObjectList=new List<TutorialAnimation>()
                                      {
                                          new TutorialAnimation(){
                                              TaType=TutorialAnimType.Popup,SpriteName=TutorialAnimSpriteType.NewBie1,Attr="InfoSandDetail",AnimIn="BARtop-In",AnimOut="BARtop-Out",PositionType=TutorialAnimPositionType.BottomLeft,Position=new Vector3(0f,0f,0f),Delay=1.1f
                                          }
                                      },
                    ValidInputList=new List<string>(){"Tile32","Tile33","Tile34"}
                }
            }//end of list
        };        

        return tut;
    }    
}

public class TutorialAnimation
{
    public TutorialAnimType TaType;
    /// <summary>
    /// Used both as an index into the manager's prefab array and, as a string, as the tutorialAsset
    /// key.
    /// </summary>
    public TutorialAnimSpriteType SpriteName;
    public string Attr;
    /// <summary>
    /// Seconds waited before this object appears; the waits of a phase's objects add up.
    /// </summary>
    public float Delay;    
    public string AnimIn;
    public string AnimOut;
    public TutorialAnimPositionType PositionType;
    public Vector3 Position;
    public List<TutorialPrefabData> PrefabDataList;

    //For play anim that is state animator.
    //ex : super kraken curse, fever match, fever booster click
    public string StateName;

    public TutorialAnimation()
    {
        // Empty by default, so an XML entry without StateName leaves it empty.
        StateName = string.Empty;
    }
}

// This is a Factory class(static)
// it will be crush your Tutorial object if you're not follow the rule.
// see example in Tutorial.txt                
public class TutorialPhaseTypeFactory
{
  public static List<TutorialPhase> GetTutorialPhaseObjectList(string xmlString)
  {
    List<TutorialPhase> tutorialPhaseList = new List<TutorialPhase>();

    XmlDocument xmlDoc = new XmlDocument();
    // With no resolver, external DTDs and entities in the string are not loaded.
    xmlDoc.XmlResolver = null;

    xmlDoc.LoadXml(xmlString);

    // Takes the document's second child as the root, which assumes an XML declaration comes first,
    // then its phraseList element.
    XmlElement phraselist = xmlDoc.ChildNodes[1]["phraseList"];

    foreach(XmlNode node in phraselist)
    {
      // Element names are matched case-insensitively; unknown elements are skipped and add no
      // phase.
      switch(node.Name.ToLowerInvariant())
      {
        case "controlinputphase":
          ControlInputPhase cip = GenerateControlInputPhaseFromXml(node);

          tutorialPhaseList.Add(cip);
          break;

        case "tutorialphase":
          TutorialPhase tp = GenerateTutorialFromXml(node);

          tutorialPhaseList.Add(tp);
          break;
        case "animationcontrolphase":
		  AnimationControlPhase acp = GenerateAnimationControlPhaseFromXml(node);

          tutorialPhaseList.Add(acp);
          break;
        case "destroyanimationphase":
		  DestroyAnimationPhase dap = GenerateDestroyAnimationPhaseFromXml(node);

          tutorialPhaseList.Add(dap);
          break;
        case "instructionphase":
          InstructionPhase ip = GenerateInstructionPhaseFromXml(node);

          tutorialPhaseList.Add(ip);
          break;
        case "gameplaycommandphase":
          GameplayCommandPhase gcp = GenerateGameplayCommandPhaseFromXml(node);

          tutorialPhaseList.Add(gcp);
          break;
      }
    }

    return tutorialPhaseList;    
  }
  
  private static ControlInputPhase GenerateControlInputPhaseFromXml(XmlNode node)
  {
    // Each element is deserialized on its own from its outer XML, and a non-null result is reset
    // before use; the other builders follow the same pattern.
    ControlInputPhase cip = XML.DeserializeObject<ControlInputPhase>(node.OuterXml);

    if (cip != null)
    {
      cip.ResetPhase();
    }

    return cip;
  }

  private static TutorialPhase GenerateTutorialFromXml(XmlNode node)
  {
    TutorialPhase tp = XML.DeserializeObject<TutorialPhase>(node.OuterXml);

    if (tp != null)
    {
      tp.ResetPhase();
    }

    return tp;
  }

       
  private static AnimationControlPhase GenerateAnimationControlPhaseFromXml(XmlNode node)
  {
    AnimationControlPhase acp = XML.DeserializeObject<AnimationControlPhase>(node.OuterXml);
	if (acp != null)
	{
        acp.ResetPhase();
    }

    return acp;
  }
    
  private static DestroyAnimationPhase GenerateDestroyAnimationPhaseFromXml(XmlNode node)
  {
    DestroyAnimationPhase dap = XML.DeserializeObject<DestroyAnimationPhase>(node.OuterXml);

	if (dap != null)
	{
        dap.ResetPhase();
	}

    return dap;
  }

  private static InstructionPhase GenerateInstructionPhaseFromXml(XmlNode node)
  {
      InstructionPhase ip = XML.DeserializeObject<InstructionPhase>(node.OuterXml);

      if (ip != null)
      {
          ip.ResetPhase();
      }

      return ip;
  }
   
  private static GameplayCommandPhase GenerateGameplayCommandPhaseFromXml(XmlNode node)
  {
      GameplayCommandPhase gcp = XML.DeserializeObject<GameplayCommandPhase>(node.OuterXml);                

      if (gcp != null)
      {
          gcp.ResetPhase();
      }

      return gcp;
  }
}
#endregion

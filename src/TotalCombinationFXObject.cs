/*
 * Shows a combo word chosen from the total combo count. The constructor builds four count ranges,
 * picks the one containing totalCombo, and moves the effect so that word's collider is centred on
 * the screen. PlaySFX later fires the trigger named after the word and plays its sound. A count
 * matching no range leaves a default range with zero bounds, which turns off both the move and the
 * trigger.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TotalCombinationFXObject : AbstractGameSFXObject
{
    public enum WordType
    {
        Shiny,
        Radiant,
        Dazzling,
        Brilliant,
    }

    public struct ComboRange
    {
        public int Min;
        public int Max;
        public WordType ComboType;
        public string PrefabName;
    }

    /// <summary>
    /// Ranges in ascending order: 4–5, 6–9, 10–11 and 12–1000, inclusive and non-overlapping.
    /// </summary>
    List<ComboRange> combeRange;
    ComboRange currentComboRange;

    public TotalCombinationFXObject(Transform sfxTransformObject ,int totalCombo)
    {
        createComboData();

        Transform animTransform = sfxTransformObject.Find("Anim");

        AnimatorTransformObj = animTransform.GetComponent<Animator>();
        SFXObject = sfxTransformObject;

        IsPlayEffectTrigger = false;

        // Runs after createComboData and after SFXObject is set, since it searches the ranges and
        // then moves SFXObject.
        currentComboRange = getComboRangeData(totalCombo);
        setupPosition(currentComboRange);
    }

    public override void PlaySFX()
    {
        if (AnimatorTransformObj == null)
        {
            return;
        }

        IsPlayEffectTrigger = true;

        // Zero bounds mark the default range from a count outside 4–1000, for example 3;
        // IsPlayEffectTrigger is still set, but no trigger fires.
        if (currentComboRange.Max != 0 && currentComboRange.Min != 0)
        {
            // The trigger name is the enum name, for example Radiant for a combo of 7.
            AnimatorTransformObj.SetTrigger(currentComboRange.ComboType.ToString());
			switch(currentComboRange.ComboType)
			{
			   case WordType.Shiny:
			   PlaySoundEffect(0);
			   break;
			   
			   case WordType.Radiant:
			   PlaySoundEffect(1);
			   break;
			   
			   case WordType.Dazzling:
			   PlaySoundEffect(2);
			   break;
			   
			   case WordType.Brilliant:
			   PlaySoundEffect(3);
			   break;
			}
        }
    }


	public override bool IsSFXPlaying()
	{
        if (AnimatorTransformObj == null)
        {
            return false;
        }

        AnimatorStateInfo stateInfo = AnimatorTransformObj.GetCurrentAnimatorStateInfo(0);
        var animationIsFinished = stateInfo.IsName("Finish");        
        var transitionToIdle = AnimatorTransformObj.IsInTransition(0);
       
		return !animationIsFinished || transitionToIdle;
	}
    #region Private Method

    void createComboData()
    {
        combeRange = new List<ComboRange>();
        ComboRange shiny = new ComboRange();
        shiny.Max = 5;
        shiny.Min = 4;
        shiny.ComboType = WordType.Shiny;
        // The child's name is the word plus an exclamation mark, for example Shiny!, and
        // setupPosition looks it up under Anim.
        shiny.PrefabName = shiny.ComboType + "!";

        ComboRange radiant = new ComboRange();
        radiant.Max = 9;
        radiant.Min = 6;
        radiant.ComboType = WordType.Radiant;
        radiant.PrefabName = radiant.ComboType + "!";


        ComboRange dazzling = new ComboRange();
        dazzling.Max = 11;
        dazzling.Min = 10;
        dazzling.ComboType = WordType.Dazzling;
        dazzling.PrefabName = dazzling.ComboType + "!";

        ComboRange brilliant = new ComboRange();
        brilliant.Max = 1000;
        brilliant.Min = 12;
        brilliant.ComboType = WordType.Brilliant;
        brilliant.PrefabName = brilliant.ComboType + "!";

        combeRange.Add(shiny);
        combeRange.Add(radiant);
        combeRange.Add(dazzling);
        combeRange.Add(brilliant);

    }

    ComboRange getComboRangeData(int totalCombo)
    {
        // On a struct list, FirstOrDefault returns a ComboRange with Min and Max of 0 when nothing
        // matches.
        return combeRange.FirstOrDefault(c => c.Max >= totalCombo && c.Min <= totalCombo);
    }

    void setupPosition(ComboRange combo)
    {
        if (SFXObject != null)
        {
            if (combo.Max != 0 && combo.Min != 0)
            {
                BoxCollider2D coll2D = SFXObject.Find("Anim").Find(combo.PrefabName).GetComponent<BoxCollider2D>();

                var boundCenter = coll2D.bounds.center;

                // Shifts by the gap between half the screen size and the collider's centre, so
                // that centre lands there; Screen.width / 2 is integer division. Example: x 100,
                // centre 300 and width 1080 give 100 + (540 - 300) = 340.
                var xValue = SFXObject.position.x + (Screen.width / 2 - boundCenter.x);
                var yValue =  SFXObject.position.y + (Screen.height / 2 - boundCenter.y);
                
                SFXObject.position = new Vector3(xValue, yValue, SFXObject.position.z); 
            }
        }
    }
    #endregion
}

/*
 * Builds the in-level objective panel from the selected level's data and lays it out for landscape
 * or portrait. Init caches the two background children and writes the level title, with "Board"
 * replaced by "Level ". It then collects the four objective slots and, for each target, the
 * counter text, animator and sprite under that slot, and finally calls UpdateLayout. UpdateLayout
 * picks one of three layouts by objective: a target-score panel, a single mud slot, or one slot
 * per target with sprites named after target types. Update reruns that layout whenever
 * Main.doUpdateLayout is set, which relies on Init having filled the cached fields first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveDisplay : MonoBehaviour
{
    [SerializeField]
    Transform GenericObjective;

    [SerializeField]
    Transform TargetScore;

    [SerializeField]
    Transform WebSpecificComponent;

    TALRORALevelData selectedLevelData;
    Transform genericObjectiveBg;
    Transform targetScoreBg;

    [HideInInspector]
    public List<Transform> ObjList;
    [HideInInspector]
    public List<SwitchSprite> ObjSpriteList;
    [HideInInspector]
    public List<TextCtrl> TextCounterList;
    [HideInInspector]
    public List<Animator> ObjAnimatorList;
    /// <summary>
    /// Local z given to every slot that SetGenericLayout positions; only x and y change with
    /// orientation and slot count.
    /// </summary>
    float z = 22.0f;

    public void Init()
    {
        genericObjectiveBg = GenericObjective.Find("bg");
        targetScoreBg = TargetScore.Find("bg");
        selectedLevelData = (TALRORALevelData)LevelDataManager.GetSelectedLevelData();

        WebSpecificComponent.Find("Text").GetComponent<TextCtrl>().Text = selectedLevelData.boardName.Replace("Board", "Level ");

        ObjList = new List<Transform>();
        TextCounterList = new List<TextCtrl>();
        ObjAnimatorList = new List<Animator>();
        ObjSpriteList = new List<SwitchSprite>();

        // All four slots are gathered whatever the target count, so SetGenericLayout can hide the
        // unused ones by index 0 to 3.
        for (int i = 1; i <= 4; i++)
        {
            Transform objTransform = GenericObjective.Find("Objective" + i);
            ObjList.Add(objTransform);
        }

        // Target i (1-based) fills index i - 1 of the counter, animator and sprite lists, so those
        // lists follow the order of targetNumber.
        for (int i = 1; i <= selectedLevelData.targetNumber.Count; i++)
        {
            TextCtrl counter = GenericObjective.Find("Objective" + i + "/Anim/Text").GetComponent<TextCtrl>();
            TextCounterList.Add(counter);

            Animator animator = GenericObjective.Find("Objective" + i + "/Anim").GetComponent<Animator>();
            ObjAnimatorList.Add(animator);

            SwitchSprite sprite = GenericObjective.Find("Objective" + i + "/Anim/Sprite").GetComponent<SwitchSprite>();
            ObjSpriteList.Add(sprite);
        }

        // Appends Objective1's parts once more. With no targets listed these become the only
        // entries; otherwise index 0 already refers to the same Objective1 parts.
        if (selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
        {
            // Auto generate mud objective
            TextCtrl counter = GenericObjective.Find("Objective1/Anim/Text").GetComponent<TextCtrl>();
            TextCounterList.Add(counter);

            Animator animator = GenericObjective.Find("Objective1/Anim").GetComponent<Animator>();
            ObjAnimatorList.Add(animator);

            SwitchSprite sprite = GenericObjective.Find("Objective1/Anim/Sprite").GetComponent<SwitchSprite>();
            ObjSpriteList.Add(sprite);
        }

        UpdateLayout();
    }

    /// <summary>
    /// Backgrounds are set first, then the objective decides the layout. ReachScore hides the
    /// generic slots, DestroyGel shows one mud slot, and any other objective shows one slot per
    /// target.
    /// </summary>
    void UpdateLayout()
    {
        SetBackground();

        if (selectedLevelData.objective == TALRORALevelData.OBJECTIVE.ReachScore)
        {
            SetTargetScoreLayout();
            SetTargetScorePosition();
        }
        else if (selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
        {
            SetGenericLayout(1);
            SetSprite(1, "Obj_mud");
            SetObjectiveCounterPosition();
        }
        else
        {
            SetGenericLayout(selectedLevelData.targetNumber.Count);
            AutoSetSprite();
            SetObjectiveCounterPosition();
        }
    }

    /// <summary>
    /// While Main.doUpdateLayout stays true the whole layout is reapplied every frame, so
    /// orientation changes take effect without calling Init again.
    /// </summary>
    void Update()
    {
        if(Main.doUpdateLayout)
        {
            UpdateLayout();
        }
    }

    #region sprite
    /// <summary>
    /// Sprite names are "Obj_" plus the target type's ToString(), so a type printing as "Stone"
    /// selects "Obj_Stone". targetType needs at least as many entries as targetNumber.
    /// </summary>
    void AutoSetSprite()
    {
        for (int i = 1; i <= selectedLevelData.targetNumber.Count; i++)
        {
            SetSprite(i, "Obj_" + selectedLevelData.targetType[i - 1].ToString());
        }
    }

    /// <summary>
    /// slot is 1-based: slot 1 changes ObjSpriteList[0].
    /// </summary>
    void SetSprite(int slot, string str)
    {
        ObjSpriteList[slot - 1].ChangeSprite(str);
    }
    #endregion

    /// <summary>
    /// Only the generic panel is hidden; the TargetScore panel keeps whatever active state it has.
    /// </summary>
    public void SetTargetScoreLayout()
    {
        GenericObjective.gameObject.SetActive(false);
    }

    /// <summary>
    /// Example: with num = 3 in landscape, two slots sit at x = -40 and 40 on y = 0 and the third
    /// is centred at y = -90. In portrait the same three form one row at x = -60, 0 and 60. Any num
    /// outside 1 to 4 matches no case and leaves slots as they were. Slots hidden here are not
    /// reactivated by any case.
    /// </summary>
    void SetGenericLayout(int num)
    {
        TargetScore.gameObject.SetActive(false);

        if (Main.IsLandscape())
        {
            switch (num)
            {
                case 1:
                    ObjList[0].localPosition = new Vector3(0, -60, z);
                    ObjList[1].gameObject.SetActive(false);
                    ObjList[2].gameObject.SetActive(false);
                    ObjList[3].gameObject.SetActive(false);
                    break;
                case 2:
                    ObjList[0].localPosition = new Vector3(-40, -60, z);
                    ObjList[1].localPosition = new Vector3(40, -60, z);
                    ObjList[2].gameObject.SetActive(false);
                    ObjList[3].gameObject.SetActive(false);
                    break;
                case 3:
                    ObjList[0].localPosition = new Vector3(-40, 0, z);
                    ObjList[1].localPosition = new Vector3(40, 0, z);
                    ObjList[2].localPosition = new Vector3(0, -90, z);
                    ObjList[3].gameObject.SetActive(false);
                    break;
                case 4:
                    ObjList[0].localPosition = new Vector3(-40, 0, z);
                    ObjList[1].localPosition = new Vector3(40, 0, z);
                    ObjList[2].localPosition = new Vector3(-40, -90, z);
                    ObjList[3].localPosition = new Vector3(40, -90, z);
                    break;
            }
        } else {
            switch (num)
            {
                case 1:
                    ObjList[0].localPosition = new Vector3(0, 0, z);
                    ObjList[1].gameObject.SetActive(false);
                    ObjList[2].gameObject.SetActive(false);
                    ObjList[3].gameObject.SetActive(false);
                    break;
                case 2:
                    ObjList[0].localPosition = new Vector3(-35, 0, z);
                    ObjList[1].localPosition = new Vector3(35, 0, z);
                    ObjList[2].gameObject.SetActive(false);
                    ObjList[3].gameObject.SetActive(false);
                    break;
                case 3:
                    ObjList[0].localPosition = new Vector3(-60, 0, z);
                    ObjList[1].localPosition = new Vector3(0, 0, z);
                    ObjList[2].localPosition = new Vector3(60, 0, z);
                    ObjList[3].gameObject.SetActive(false);
                    break;
                case 4:
                    ObjList[0].localPosition = new Vector3(-90, 0, z);
                    ObjList[1].localPosition = new Vector3(-30, 0, z);
                    ObjList[2].localPosition = new Vector3(30, 0, z);
                    ObjList[3].localPosition = new Vector3(90, 0, z);
                    break;
            }
        }
    }

    /// <summary>
    /// Landscape shows the level-title component and hides both backgrounds; portrait does the
    /// reverse.
    /// </summary>
    void SetBackground()
    {
        if (Main.IsLandscape())
        {
            WebSpecificComponent.gameObject.SetActive(true);
            genericObjectiveBg.gameObject.SetActive(false);
            targetScoreBg.gameObject.SetActive(false);
        }
        else
        {
            WebSpecificComponent.gameObject.SetActive(false);
            genericObjectiveBg.gameObject.SetActive(true);
            targetScoreBg.gameObject.SetActive(true);
        }
    }

    #region target score
    /// <summary>
    /// Only the first scoreTarget entry is displayed, so an empty list throws here.
    /// </summary>
    void SetTargetScorePosition()
    {
        Transform targetScoreObj = TargetScore.Find("Score");
        TextCtrl score = targetScoreObj.GetComponent<TextCtrl>();
        int targetScore = selectedLevelData.scoreTarget[0];
        score.Text = targetScore.ToString();

        Transform targetScoreLabelObj = TargetScore.Find("Label");
        // Landscape moves label and score lower and enlarges them to 1.16 and 1.26; portrait
        // restores unit scale. The existing z is kept in both cases.
        if (Main.IsLandscape())
        {
            targetScoreLabelObj.localPosition = new Vector3(0.0f, -12.0f, targetScoreLabelObj.localPosition.z);
            targetScoreLabelObj.localScale = new Vector3(1.16f, 1.16f,1.0f);
            targetScoreObj.localPosition = new Vector3(0.0f, -64.0f, targetScoreObj.localPosition.z);
            targetScoreObj.localScale = new Vector3(1.26f, 1.26f, 1.0f);
        }
        else
        {
            targetScoreLabelObj.localPosition = new Vector3(0.0f, 29.0f, targetScoreLabelObj.localPosition.z);
            targetScoreLabelObj.localScale = Vector3.one;
            targetScoreObj.localPosition = new Vector3(0.0f, -12.0f, targetScoreObj.localPosition.z);
            targetScoreObj.localScale = Vector3.one;
        }
    }
    #endregion target score

    /// <summary>
    /// DefeatBoss hides every counter instead of moving it; other objectives place counters by
    /// orientation and keep their z.
    /// </summary>
    void SetObjectiveCounterPosition()
    {
        foreach(var counter in TextCounterList)
        {
            if(selectedLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
            {
                counter.gameObject.SetActive(false);
            }else if(Main.IsLandscape())
            {
                counter.transform.localPosition = new Vector3(0.0f, -35.0f, counter.transform.localPosition.z);
            }
            else
            {
                counter.transform.localPosition = new Vector3(-11.6f, -13.6f, counter.transform.localPosition.z);
            }
        }
    }
}

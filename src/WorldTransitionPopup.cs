/*
 * Lets the player flip through world cards and pick one to travel to. Init parses the current map
 * and a direction from its parameter, then builds one card per world and stacks the cards under
 * Previous, Current and Next anchors. Left and Right call NextMap, which shifts the selection by
 * one and moves only the two affected cards through ProcessSelectionGrpDistribution and
 * MoveToNextPoint. Those moves are animated by three coroutines whose flags block further moves
 * until they finish. OK returns the selected map number through the callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class WorldTransitionPopup : SnapCenterPopup
{
    public Button2D ButtonOK;
    public Button2D ButtonClose;
    public Button2D ButtonLeft;
    public Button2D ButtonRight;
    public Transform ButtonSelectionGrp;
    public Transform WorldTransitionSlot;

    private List<Transform> MapSlotGrp;
    private Transform PreviousSlot;
    private Transform CurrentSlot;
    private Transform NextSlot;

    /// <summary>
    /// Sets how many cards are built. Init raises it by one when the last unlocked world equals it,
    /// e.g. 10 becomes 11.
    /// </summary>
    private int totalMap = 10;
    private int selectedMap = 1;
    private int currentMap = 1;
    /// <summary>
    /// Cards above this map number are disabled, and the Right button stops stepping once the
    /// selection passes it.
    /// </summary>
    private int lastUnlockMap = 8;
    
    /// <summary>
    /// Each flag is false while a coroutine of its kind runs, and NextMap refuses to move unless
    /// all three are true. Init sets them all to true.
    /// </summary>
    private bool checkPosCoroutine;
    private bool checkRotationCoroutine;
    private bool checkScaleCoroutine;


    public override void Start()
    {
        base.Start();
    }

    public override void Init(string param)
    {
        base.Init(param);
        // param is a map number, a bar, then f or anything else. For example, 3|f selects map 4
        // and 3|b selects map 2, while currentMap keeps 3.
        string[] data = param.Split('|');
        selectedMap = currentMap = int.Parse(data[0]);
        if(data[1] == "f")
            selectedMap++;
        else
            selectedMap--;

        lastUnlockMap = UserProgressHandler.GetInstance().Controller.GetLastUnlocedkWorldId();
        if(totalMap == lastUnlockMap)
            totalMap++;

        checkPosCoroutine = checkRotationCoroutine = checkScaleCoroutine = true;

        MapSlotGrp = new List<Transform>();

        PreviousSlot = ButtonSelectionGrp.Find("Previous");
        CurrentSlot = ButtonSelectionGrp.Find("Current");
        NextSlot = ButtonSelectionGrp.Find("Next");

        GenerateMapSlots();

        toShow = true;
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (ButtonClose != null && ButtonClose.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            return true;
        }

        if (ButtonOK != null && ButtonOK.ProcessInput(pressed, hold, released, ray))
        {
			Main.IsFromLoaderScene = false;
            // Hands the 1-based selected map number to the caller before despawning.
            callback(selectedMap.ToString());
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            return true;
        }

        // Left and Right are passed released as true whatever the real input, unlike Close and OK.
        if (ButtonLeft != null && ButtonLeft.ProcessInput(pressed, hold, true, ray))
        {
            NextMap(false);
            
            return true;
        }

        if (ButtonRight != null && ButtonRight.ProcessInput(pressed, hold, true, ray))
        {
            // Steps only while selectedMap is at most lastUnlockMap, so the selection can reach
            // one past the last unlocked world, where OK is disabled.
            if (selectedMap <= lastUnlockMap)
            {
                NextMap();
            }
            return true;
        }

        return false;
    }

    void GenerateMapSlots()
    {
        // Generate the Map

        for (int i = 0; i < totalMap; i++)
        {
            // The card at index i shows map i+1.
            Transform slot = Instantiate(WorldTransitionSlot, Vector3.zero, Quaternion.identity);
            slot.GetComponent<WorldTransitionSlot>().SetupPrefab(i);
            MapSlotGrp.Add(slot);
        }

        // The selected card is placed first. Previous is then filled from map 1 upward and Next
        // from the last map downward. This order sets the depths, because each card's z depends on
        // how many children its anchor has at that moment.
        ProcessSelectionGrpDistribution(selectedMap - 1, false);
        for (int i = 1; i != selectedMap; ++i)
        {
            ProcessSelectionGrpDistribution(i - 1, false);
        }

        for (int i = totalMap; i != selectedMap; --i)
        {
            ProcessSelectionGrpDistribution(i - 1, false);
        }
    }

    void ProcessSelectionGrpDistribution(int i, bool doTransition = false)
    {
        int mapNo = i + 1;

        // Rejects indices outside the cards, which lets NextMap pass a neighbour index without
        // checking it.
        if (mapNo < 1 || mapNo > totalMap)
        {
            return;
        }

        if (mapNo == selectedMap)
        {
            MapSlotGrp[i].parent = CurrentSlot;
            
            Vector3 dest = Vector3.zero;
            MoveToNextPoint(i, dest, Quaternion.identity, doTransition);
            
            MapSlotGrp[i].GetComponent<WorldTransitionSlot>().Selected();
        }
        else if (mapNo < selectedMap)
        {
            MapSlotGrp[i].parent = PreviousSlot;

            // childCount already includes this card. With totalMap 10 and an empty anchor, the
            // first card gets z 0.9, the next 0.8, and so on. Offsets are random integers from -20
            // to 19, and the tilt runs from -15 to 14 degrees.
            float depthFix = totalMap*0.1f + (PreviousSlot.childCount * -0.1f);
            Vector3 dest = new Vector3(Random.Range(-20, 20), Random.Range(-20, 20), depthFix);
            Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(-15, 15)));
            MoveToNextPoint(i, dest, rotation, doTransition);

            MapSlotGrp[i].GetComponent<WorldTransitionSlot>().Selected(false);
        }
        else if (mapNo > selectedMap)
        {
            MapSlotGrp[i].parent = NextSlot;
            
            float depthFix = totalMap*0.1f + (NextSlot.childCount * -0.1f);
            Vector3 dest = new Vector3(Random.Range(-20, 20), Random.Range(-20, 20), depthFix);
            Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(-15, 15)));
            MoveToNextPoint(i, dest, rotation, doTransition);

            MapSlotGrp[i].GetComponent<WorldTransitionSlot>().Selected(false);
        }

        // Locked cards get the Disabled trigger again each time they are placed.
        if (mapNo > lastUnlockMap)
        {
            MapSlotGrp[i].GetComponent<WorldTransitionSlot>().Disable();
        }
    }

    void MoveToNextPoint(int i, Vector3 destPos, Quaternion destRotation, bool doTransition)
    {
        // An animated move runs three separate coroutines, while otherwise the card snaps at once.
        // Scale always returns to one.
        if (doTransition)
        {
            StartCoroutine(SmoothPositionCoroutine(MapSlotGrp[i], destPos));
            StartCoroutine(SmoothRotationCoroutine(MapSlotGrp[i], destRotation));
            StartCoroutine(SmoothScaleCoroutine(MapSlotGrp[i], Vector3.one));
        }
        else
        {
            MapSlotGrp[i].localPosition = destPos;
            MapSlotGrp[i].localEulerAngles = destRotation.eulerAngles;
            MapSlotGrp[i].localScale = Vector3.one;
        }
    }

    void NextMap(bool next=true)
    {
        // Ignores the step while any card is still animating.
        if(checkPosCoroutine == false || checkRotationCoroutine == false || checkScaleCoroutine == false)
        {
            return;
        }

        if (selectedMap == 1 && next == false)
        {
            return;
        }
        if (selectedMap == totalMap && next == true)
        {
            return;
        }

        // Only two cards change group on a step. Moving forward from map 3, selectedMap becomes 4,
        // index 3 goes to Current and index 2 goes to Previous.
        if (next == true)
        {
            ++selectedMap;

            int curMap = selectedMap - 1;
            ProcessSelectionGrpDistribution(curMap, true);
            ProcessSelectionGrpDistribution(curMap - 1, true);
        }
        else
        {
            --selectedMap;

            int curMap = selectedMap - 1;
            ProcessSelectionGrpDistribution(curMap, true);
            ProcessSelectionGrpDistribution(curMap + 1, true);
        }
     
        // OK is enabled only when the selection differs from the current map and is unlocked.
        if (selectedMap == currentMap || selectedMap > lastUnlockMap)
            ButtonOK.EnableButton(false);
        else
            ButtonOK.EnableButton(true);
    }

    /// <summary>
    /// t is the elapsed time divided by 0.15 seconds, and SmoothStep clamps it, so an overshoot on
    /// the last frame does no harm. At 0.075 seconds each coordinate is halfway, and the final
    /// assignment lands exactly on the target.
    /// </summary>
    IEnumerator SmoothPositionCoroutine(Transform obj, Vector3 destPos)
    {
        checkPosCoroutine = false;

	    float startTime = Time.time;
	    float duration = 0.15f;
	    Vector3 source = obj.localPosition;

	    float t = 0.0f;
	    while (t < 1.0f){
		    t = (Time.time-startTime) / duration;

		    obj.localPosition = new Vector3(
			    Mathf.SmoothStep(source.x, destPos.x, t),
			    Mathf.SmoothStep(source.y, destPos.y, t),
				Mathf.SmoothStep(source.z, destPos.z, t)
		    );

		    yield return null;
	    }

	    obj.localPosition = destPos;

        checkPosCoroutine = true;
    }

    /// <summary>
    /// Uses the same timing as the position move, and Slerp also clamps t to the range 0 to 1.
    /// </summary>
    IEnumerator SmoothRotationCoroutine(Transform obj, Quaternion destRotation)
    {
        checkRotationCoroutine = false;

        float startTime = Time.time;
	    float duration = 0.15f;

	    float t = 0.0f;
        Quaternion source = obj.localRotation;

        while (t < 1.0f){
		    t = (Time.time-startTime) / duration;

            obj.localRotation = Quaternion.Slerp(source, destRotation, t);

		    yield return null;
	    }

        obj.localRotation = destRotation;

        checkRotationCoroutine = true;
    }

    /// <summary>
    /// Eases the scale toward destScale over 0.15 seconds, then sets it exactly.
    /// </summary>
    IEnumerator SmoothScaleCoroutine(Transform obj, Vector3 destScale)
    {
        checkScaleCoroutine = false;

        float startTime = Time.time;
	    float duration = 0.15f;
	    Vector3 source = obj.localScale;

	    float t = 0.0f;
	    while (t < 1.0f){
		    t = (Time.time-startTime) / duration;

		    obj.localScale = new Vector3(
			    Mathf.SmoothStep(source.x, destScale.x, t),
			    Mathf.SmoothStep(source.y, destScale.y, t),
				Mathf.SmoothStep(source.z, destScale.z, t)
		    );

		    yield return null;
	    }

	    obj.localScale = destScale;

        checkScaleCoroutine = true;
    }
}

/*
 * Shows a short win or lose banner after a level, then hands off to the win or fail popup. Init
 * stores the outcome string, and Start plays matching music, sets the localized banner text, hides
 * the game GUI and starts a timer. Either the timer expiring or a tap despawns this popup and
 * spawns the next one, with canSkip making sure only the first of them acts.
 */
using UnityEngine;
using System.Collections;
using GameScenes;

public class DebriefMessagePopup : BasePopup 
{
	TextMesh text1;
	public float ShowTime = 3.0f;
	/// <summary>
	/// Only the exact string "Win" selects the win path; every other value goes down the lose path
	/// and is forwarded to the fail popup as its parameter.
	/// </summary>
	private string endType = "";
	private bool canSkip = false;

	void Start()
	{		
		if (endType.Equals("Win"))
		{
			AudioManager.inst.PlayBGM(BGM.WIN, true);
		}
		else
		{
			AudioManager.inst.PlayBGM(BGM.LOSE, true);
		}
		destroyAnimName = "BARtop-Out";
		node = transform.Find("TransformNode");
		text1 = node.Find ("Text").GetComponent<TextMesh>();
		LevelData levelData = LevelDataManager.GetSelectedLevelData();
		text1.text = (endType.Equals("Win")) ? Localization.T("DebriefingWin").ToUpper() : Localization.T("DebriefingLose").ToUpper();

		GameSceneManager.inst.SetShowGUI(false);

		StartCoroutine(TerminateMeSelf());
        // Set only after the timer starts, so taps take effect from here on; whichever path runs
        // first clears it, and the other then does nothing.
        canSkip = true;
	}

	public override void Init(string param)
	{
		endType = param;
	}
	
	IEnumerator TerminateMeSelf()
	{
		yield return new WaitForSeconds(ShowTime);
        if (canSkip)
        {
            canSkip = false;
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            if (endType.Equals("Win"))
            {
                PopupInSceneManager.inst.SpawnPopup(PopupType.WinPopup, "", null);
            }
            else
            {
                if (WeekendEventManager.GetInstance().IsUserInEvent)
                {
                    WeekendEventManager.GetInstance().LevelFailure();
                }
                PopupInSceneManager.inst.SpawnPopup(PopupType.FailPopup, endType, null);
            }
        }
	}

	public override void DespawnPopup()
	{
		base.DespawnPopup();
		toDestroy = true;
	}

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (released && canSkip)
        {
            SkipAnimation();
        }
        return true;
    }

	public void SkipAnimation()
	{
		if (canSkip)
		{
			canSkip = false;
			StopCoroutine("TerminateMeSelf");
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
			if (endType.Equals("Win"))
			{
				PopupInSceneManager.inst.SpawnPopup("WinPopup", "", null);
			}
			else
			{
                if (WeekendEventManager.GetInstance().IsUserInEvent)
                {
                    WeekendEventManager.GetInstance().LevelFailure();
                }
                PopupInSceneManager.inst.SpawnPopup(PopupType.FailPopup, endType, null);
			}
		}
	}
}

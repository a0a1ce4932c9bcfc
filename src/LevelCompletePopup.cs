/*
 * Plays the level-complete animation. After ShowTime seconds, or an earlier SkipAnimation call, it
 * despawns itself. It then spawns the win popup when Init received "Win", or otherwise the fail
 * popup with that same parameter. The canSkip flag lets only one of the two paths spawn the
 * follow-up popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameScenes;

public class LevelCompletePopup : BasePopup
{
	private TextMesh text1;
	public float ShowTime;

	private string endType;
	
	private bool canSkip;

	// jumping bear's animator
	public Animator mainAnimator; 
	
	public bool SkipInit;
	public bool SkipDestroy;

	protected string param = null;

	public override void Init(string param)
	{
		base.Init (param);
		this.param = param;
		// Init must set endType before Start, because Start calls Equals on it.
		this.endType = param;
	}
		
	public virtual void Start()
	{
		// cache the animator component		
		this.mainAnimator = this.transform.Find("Anim").GetComponent<Animator>();

		if (this.endType.Equals("Win"))
		{
			AudioManager.inst.PlayBGM(BGM.WIN, true);
		}
		else
		{
			AudioManager.inst.PlayBGM(BGM.LOSE, true);
		}
		
		GameSceneManager.inst.SetShowGUI (false);
		StartCoroutine(TerminateMeSelf());
		
		canSkip = true;		
	}
	
	override public void DespawnPopup()
	{
		base.DespawnPopup();
		this.AfterFinishEvent();
		toDestroy = true;
	}

	/// <summary>
	/// Destruction counts as finished only when layer 0 of the animator is in the
	/// LevelComplete_Stage4 state.
	/// </summary>
	public override bool IsFinishedDestroy ()
	{
		if (toDestroy)
		{
			return this.mainAnimator.GetCurrentAnimatorStateInfo(0).IsName("LevelComplete_Stage4");
		}

		return false;
	}
	
	public virtual void AfterFinishEvent()
	{
	}
	
	
	IEnumerator TerminateMeSelf()
	{
		yield return new WaitForSeconds(this.ShowTime);
		if (canSkip == true)
		{
			toDestroy = true;
			canSkip = false;
			PopupInSceneManager.inst.DespawnPopup(this);

			if (endType.Equals("Win"))
				PopupInSceneManager.inst.SpawnPopup(PopupType.WinPopup, string.Empty);
			else
				PopupInSceneManager.inst.SpawnPopup(PopupType.FailPopup, this.endType);
		}
	}
	
	
	public override bool ProcessInput (bool pressed, bool hold, bool released, Ray ray)
	{
		// Consumes all input while the popup is shown.
		return true;
	}
	
	
	public void SkipAnimation()
	{
		if (canSkip == true)
		{
			canSkip = false;
			base.StopCoroutine ("TerminateMeSelf");
			toDestroy = true;
			PopupInSceneManager.inst.DespawnPopup(this);

			if (endType.Equals("Win"))
				PopupInSceneManager.inst.SpawnPopup("WinPopup", string.Empty);
			else
				PopupInSceneManager.inst.SpawnPopup(PopupType.FailPopup, this.endType);
		}
	}
	
}

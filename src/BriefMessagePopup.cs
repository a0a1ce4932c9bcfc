/*
 * Shows a short briefing banner at the start of a level, with text chosen by the selected level's
 * objective. For a score objective, it shows the higher of the first score target and the player's
 * high score for the level. A coroutine closes the banner after SHOWTIME seconds, shows the game
 * GUI again and sends a message that enables the first click. The banner consumes all input while
 * it is up, and it plays one sound on Init and another on despawn.
 */
using UnityEngine;
using System.Collections;
using GameScenes;

public class BriefMessagePopup : BasePopup
{
	private TextMesh text1;
	public float ShowTime;
	public const float SHOWTIME = 3.0f;
	/// <summary>
	/// Set to true just after the timer coroutine starts, and cleared before the close, so the
	/// timed close runs at most once.
	/// </summary>
	bool canSkip;
	/// <summary>
	/// This assumes the selected level is a TALRORALevelData with an "Anim/Text" child. An objective
	/// not in the switch leaves the text as it is.
	/// </summary>
	public void Start ()
	{
		destroyAnimName = "BARtop-Out";
		node = transform.Find("Anim");
		text1 = node.Find("Text").GetComponent<TextMesh>();
		
		TALRORALevelData currentLv = (TALRORALevelData)LevelDataManager.GetSelectedLevelData();
		TALRORALevelData.OBJECTIVE obj = currentLv.objective;
		switch(obj)
		{
			case TALRORALevelData.OBJECTIVE.DestroyGel:
			text1.text=Localization.T("InfoSandBriefing").ToUpper();
			break;

			case TALRORALevelData.OBJECTIVE.DropToBottom:
			text1.text=Localization.T("InfoBringDownBriefing").ToUpper();
			break;

			case TALRORALevelData.OBJECTIVE.DestroyCube:
			text1.text=Localization.T("InfoOrderBriefing").ToUpper();
			break;

			case TALRORALevelData.OBJECTIVE.DefeatBoss:
			text1.text=Localization.res.InfoBossBriefing.ToUpper();
			break;

			case TALRORALevelData.OBJECTIVE.ReachScore:
			int score = UserProgressHandler.GetInstance().Controller.GetLevelHighScore((int)currentLv.id);
			// With a first target of 5000, a high score of 3000 shows 5000 and a high score of
			// 7000 shows 7000, each formatted with group separators.
			string scoreText = (score <= currentLv.scoreTarget[0]) ? currentLv.scoreTarget[0].ToString("N0") : score.ToString("N0");
			// A Move constraint picks the move wording, and any other constraint picks the time
			// wording; {0} is replaced with the score text.
			text1.text= currentLv.constraint == LevelConstraintDef.Move ? Localization.T("InfoMoveScoreBriefing").Replace("{0}",scoreText).ToUpper() : Localization.T("InfoTimeScoreBriefing").Replace("{0}",scoreText).ToUpper() ;
			break;
		}
		
		StartCoroutine(TerminateMeSelf());
		canSkip=true;
	}

	IEnumerator TerminateMeSelf()
	{
		// WaitForSeconds uses scaled game time, so a changed Time.timeScale stretches or shortens
		// the display.
		yield return new WaitForSeconds(SHOWTIME);
		if(canSkip) {
			canSkip=false;
			PopupInSceneManager.inst.DespawnPopup(this, false, false);
			GameSceneManager.inst.SetShowGUI(true);
			
			DeactiveBriefMessagePopup ();
		}
	}

	public override void DespawnPopup()
	{
		base.DespawnPopup();
		AudioManager.inst.PlaySound(1006, 0f);
	}

	public override void Init(string param)
	{
		AudioManager.inst.PlaySound(1005, 0f);

	}

	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		// Returning true for all input consumes it while the banner is shown, so only the timer
		// closes it.
		return true;
	}

	private void DeactiveBriefMessagePopup() {
		MessageData mdata;
		mdata=new MessageData();
		mdata.To=4;
		mdata.From=6;
		// Asks the scene manager to turn the first click back on once the banner has gone.
		mdata.EventType=(int)SceneManager.GameEvent.EnableFirstClick;
		SceneManager.inst.PushMessageData(mdata);
	}
	
}

/*
 * Shows the level-intro flyer. On Start it reads the selected level's data, fills the title and
 * objective elements for its objective type, widens the paper for several targets and plays the
 * unfold sound. Any press despawns it. When the folding finishes, AfterFinishEvent plays the
 * second sound, shows the game GUI and sends GameStart to the game scene.
 */
using UnityEngine;
using System;
using GameScenes;

public class IntroFlyerPopup : FoldingPopup
{
  	public Transform titleText;
    public Transform objText;
  	public Transform objSpriteTemplate;
  	public Transform paperBG;

	private TALRORALevelData levelData;
	
	public override void Init (string param)
	{
		base.Init(param);
	}
	
	public override void Start()
	{
		base.Start();
					
		// The cast requires the selected level data to be a TALRORALevelData.
		levelData = (TALRORALevelData)LevelDataManager.GetSelectedLevelData();
		
		objText.gameObject.SetActive(false);
		objSpriteTemplate.gameObject.SetActive(false);
		
		// Only DestroyCube, DefeatBoss and DropToBottom use the target count; every other
		// objective lays out a single element.
		if (levelData.objective != TALRORALevelData.OBJECTIVE.DestroyCube && levelData.objective != TALRORALevelData.OBJECTIVE.DefeatBoss && levelData.objective != TALRORALevelData.OBJECTIVE.DropToBottom)
			SetupPaperElements(1);
		else
			SetupPaperElements(levelData.targetNumber.Count);
											
		this.toShow = true;

		AudioManager.inst.PlaySound(3031); // TUTO_PAPER_UNFOLD
	}
	
	/// <summary>
	/// Returns false in every case; once toDestroy is set, presses no longer despawn the popup.
	/// </summary>
	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		if (toDestroy) return false;
		
		if (pressed)
		{
			PopupInSceneManager.inst.DespawnPopup(this);
		}
		return false;
	}
	
	public override void AfterFinishEvent()
	{
		// TUTO_PAPER_INTO_BOARD
		AudioManager.inst.PlaySound(3032);

		GameSceneManager.inst.SetShowGUI(true);

		MessageData message = new MessageData ()
		{
			To = (int)SceneManager.SceneID.GameScene,
			From = (int)SceneManager.SceneID.HowToPlayPopup,
			EventType = (int)SceneStateManager.SceneEvent.GameStart,
		};
		
		SceneManager.inst.PushMessageData (message);
	}
		
	void SetupPaperElements(int objCount)
	{
		// Paper width grows by 10% per extra objective: 3 objectives give an x-scale of 1 + 2 *
		// 0.1 = 1.2.
		paperBG.localScale = new Vector3(1 + (objCount - 1)*0.1f, paperBG.localScale.y, 1);
		switch (levelData.objective)
		{
			case TALRORALevelData.OBJECTIVE.ReachScore:
			{
				objText.gameObject.SetActive(true);
				
				// "N0" formats with group separators and no decimals, e.g. 25000 becomes 25,000 in
				// an English culture.
				string scoreStr = levelData.scoreTarget[0].ToString("N0");
				objText.GetComponentInChildren<TextCtrl>().Text = scoreStr;
				titleText.GetComponentInChildren<TextCtrl>().Text = Localization.T("IntroScore");
				break;
			}
			case TALRORALevelData.OBJECTIVE.DropToBottom:
			case TALRORALevelData.OBJECTIVE.DestroyCube:
			case TALRORALevelData.OBJECTIVE.DestroyGel:
			case TALRORALevelData.OBJECTIVE.DefeatBoss:
			{
				switch (levelData.objective)
				{
				case TALRORALevelData.OBJECTIVE.DestroyGel:
					titleText.GetComponentInChildren<TextCtrl>().Text = Localization.T("IntroMud");
					break;
				case TALRORALevelData.OBJECTIVE.DestroyCube:
					titleText.GetComponentInChildren<TextCtrl>().Text = Localization.T("IntroOrder");
					break;
				case TALRORALevelData.OBJECTIVE.DefeatBoss:
					titleText.GetComponentInChildren<TextCtrl>().Text = Localization.T("IntroBoss");
					break;
				case TALRORALevelData.OBJECTIVE.DropToBottom:
					titleText.GetComponentInChildren<TextCtrl>().Text = Localization.T("IntroDrop");
					break;
				}
			
				//Cloning sprite according to no. of cubes required
				float startingPosX = 100.0f;				
				// Sprites are spaced 100 units apart and centred on zero: with 3 targets posX
				// starts at -100, giving -100, 0 and 100.
				float posX = -startingPosX * (objCount-1) * 0.5f;

				// DestroyGel arrives with objCount 1, so posX is 0 and one mud sprite is centred.
				if (levelData.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
				{
					CloneObjectiveSprite(posX, "Obj_mud");
				}
				else
				{
					for (var i = 0; i < objCount; i++)
					{
						// Sprite names come from each target type, so targetType needs at least
						// objCount entries.
						CloneObjectiveSprite(posX + startingPosX*i, "Obj_"+levelData.targetType[i], true);
					}
				}

				break;
			}

		}
								
		if (levelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack)
		{
			// For TimeAttack, objConfig holds the limit in seconds: 95 seconds appends " in
			// 01.35".
			int constraintSec = (int)levelData.objConfig;
			TimeSpan t = TimeSpan.FromSeconds( constraintSec );
			
			string timeStr = string.Format("{0:D2}.{1:D2}", t.Minutes, t.Seconds);
			
			TextCtrl lbl = titleText.GetComponentInChildren<TextCtrl>();
			lbl.Text += " in " + timeStr;
		}
	}
	
	void CloneObjectiveSprite(float posX, string spriteName, bool doGlittering = false)
	{
		// Clones the inactive template under the same parent, copies its scale and its y and z
		// position, and activates the copy.
		Transform newTxt = (Transform)Instantiate(objSpriteTemplate);
		newTxt.parent = objSpriteTemplate.parent;
		
		newTxt.localScale = objSpriteTemplate.localScale;
		newTxt.localPosition = new Vector3(posX, objSpriteTemplate.localPosition.y, objSpriteTemplate.localPosition.z);
		newTxt.gameObject.SetActive(true);
		
		newTxt.GetComponentInChildren<SwitchSprite>().ChangeSprite(spriteName);
		
		// Requires an Anim child holding a Glittering child. Integer Random.Range excludes its
		// maximum, so the glitter lands at x -35..34 and y 25..89.
		Transform glitteringObj = newTxt.Find("Anim").Find("Glittering");
		if (doGlittering)
		{
			glitteringObj.localPosition = new Vector3(UnityEngine.Random.Range(-35, 35), UnityEngine.Random.Range(25, 90), glitteringObj.localPosition.z);
		}
		else
		{
			glitteringObj.gameObject.SetActive(false);
		}
	}
}

/*
 * Asks the player to confirm logout. Confirming logs out, clears the latest unlocked in-game
 * booster, adds one level play, selects level 1 and loads the GameScreen scene.
 */
using UnityEngine;
using GameScenes;

public class LogoutPopup : SnapSidePopup
{
	public Button2D buttonLogout;

	public override void Start()
	{
		base.Start();
		this.toShow = true;
	}
	
	public override bool ProcessInput (bool pressed, bool hold, bool released, Ray ray)
	{
		if (this.buttonClose != null && this.buttonClose.ProcessInput(pressed, hold, released, ray))
		{
			PopupInSceneManager.inst.DespawnPopup(this);
			return true;
		}
		if (this.buttonLogout != null && this.buttonLogout.ProcessInput(pressed, hold, released, ray))
		{			
			LoginHelper.GetInstance().Logout();
			
			if(BoosterManager.inst.LatestInGameBoosterUnlock != BoosterTypeDef.NoBooster)
			{
				BoosterManager.inst.LatestInGameBoosterUnlock = BoosterTypeDef.NoBooster;
			}

			UserProgressHandler.GetInstance().Controller.IncreaseLevelPlayCount(1);

			LevelDataManager.SelectLevelById(1);
			SceneManager.inst.LoadScene("GameScreen");
		}
		
		return false;
	}
}

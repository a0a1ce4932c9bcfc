/*
 * Asks the player to confirm giving up a level. Start pauses the game and registers the scene
 * state. No resumes the game and closes. Yes either tells level select that the level was quit and
 * loads it, or, when the popup came from the option popup, clears all popups and shows the fail
 * popup with failure analytics. Update closes the popup on Close messages unless the game scene is
 * running.
 */
using UnityEngine;
using GameScenes;

public class GiveupConfirmPopup : FoldingPopup
{

    //Variable to keep track of where this popup is opened from 
    private string callFrom = string.Empty;
    
    public Button2D ButtonYes;
    public Button2D ButtonNo;
    //------------------------------------------------------------------
    public override void Init(string param)
    {
        callFrom = param;
        base.Init(param);
    }
    
    //------------------------------------------------------------------
    public override void Start()
    {
        base.Start();
        toShow = true;
        AudioManager.inst.PlaySound(1005);
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.GiveupComfirmPopup);
        
        // Only closePopup resumes the game. Neither Yes path calls Resume.
        GameSceneManager.inst.Pause();
    }
    
    //------------------------ Input Button Event ------------------------
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        // No is tested first, so a press it consumes never reaches Yes.
        if (ButtonNo != null && ButtonNo.ProcessInput(pressed, hold, released, ray))
        {
            closePopup();
            return true;
        }
        
        if (ButtonYes != null && ButtonYes.ProcessInput(pressed, hold, released, ray))
        {
            // Just Skip Check It If the Callfrom=Optionpopup
            //If the Popup was opened from Optionpopup then just restart
            if (callFrom != PopupType.OptionPopup)
            {
                // Not from the option popup: IsLoading is cleared, a Quit message for
                // LevelSelectGUI is pushed and then the LevelSelect scene is loaded.
                SceneStateManager.IsLoading = false;
                
                // Inform Level Select Scene About This Event
                // To LevelSelectGUI
                // From Popup
                // EventType: LEvel Quit
                MessageData message = new MessageData()
                {
                    To = (int)SceneStateManager.SceneStateType.LevelSelectGUI,
                    From = (int)SceneStateManager.SceneStateType.Popup,
                    EventType = (int)SceneStateManager.SceneEvent.Quit
                };
                SceneManager.inst.PushMessageData(message);
                SceneManager.inst.LoadScene("LevelSelect", true, true);
                
                AudioManager.inst.PlaySound(1006);
            }
            else
            {
                // Restart the level
                PopupInSceneManager.inst.DespawnAllPopup();
				// From the option popup: every popup is despawned, including this one, and
				// IsLoading is set before the fail popup spawns.
				SceneStateManager.IsLoading = true;
				
				// Logs the failure with the current score and percent complete, and also logs
				// heart-out when the hearts are 0 or fewer.
				AnalyticsHelper.getInstance().LevelFailed(GameSceneManager.Score, GameSceneManager.PercentComplete);
				if (UserItemHandler.GetInstance().Controller.Hearts <= 0) {
					AnalyticsHelper.getInstance().HeartOut();
				}
				
                PopupInSceneManager.inst.SpawnPopup(PopupType.FailPopup, string.Empty, null);
				// Set after the fail popup spawns.
				LevelSelect.levelResultSwrveMessage = "levelQuit";
            }

            // Runs after either Yes branch.
            if(WeekendEventManager.GetInstance().IsUserInEvent)
                WeekendEventManager.GetInstance().LevelFailure();

            return true;
        }
        return false;
    }
    
    #region Updater
    
    // Update is called once per frame
    public override void Update()
    {
        base.Update();
        CheckSceneStateMessage();
    }
    
    private void CheckSceneStateMessage()
    {
        System.Collections.Generic.List<MessageData> messageList = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.GiveupComfirmPopup);
        if (messageList != null && messageList.Count > 0)
        {
            Utils.LogWarning("GiveupConfirmPopup.CheckSceneStateMessage() MSG.Count: " + messageList.Count);
            // If in GameScene there will be chance that it will automatically close now
            // Check it whether the user is in GameScene or not
            if (GameSceneManager.IsRunning) return;
            // Check again popup message receive
            foreach (MessageData msg in messageList)
            {
                if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
                {
                    Utils.LogWarning("GiveupConfirmPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    closePopup();
                }
            }
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.GiveupComfirmPopup);
        }
    }
    
    #endregion Updater
    
    #region Close Popup
    
    private void closePopup()
    {
        // Order: the scene state goes back, the game resumes, the popup despawns and then the
        // close sound plays.
        SceneStateManager.SwitchToPreviousScene();
        GameSceneManager.inst.Resume();
        PopupInSceneManager.inst.DespawnPopup(this, false, false);
        AudioManager.inst.PlaySound(1006);
    }
    #endregion Close Popup
}

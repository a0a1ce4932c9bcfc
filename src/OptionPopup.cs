/*
 * Runs the options popup. Start binds the close, language and quit buttons and the title and
 * version labels found under TransformNode, fills in localized text for the current scene and
 * marks OptionScene as the current scene state. ProcessInput then routes taps: close despawns the
 * popup, sends a Close message to GameScene and returns to the previous scene state; quit opens
 * the debrief popup during gameplay or loads WelcomeScreen elsewhere; language opens the language
 * popup. Each frame, Update polls for Close messages addressed to OptionScene and closes the popup
 * the same way. Scene names, compared as strings, decide which buttons and texts appear.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameScenes;

public class OptionPopup : BasePopup
{
    private Button2D buttonClose;
    private Button2D buttonMore;
    private Button2D buttonQuit;
    private Button2D buttonLanguage;
    private Switch  swMusic;
    private Switch  swSFX;
    private TextCtrl titleText;
    private TextCtrl musicText;
    private TextCtrl soundText;
    private TextCtrl followUsText;
    private TextCtrl versionText;
    
	void Start ()
    {        
        
        // All controls are looked up by child name under TransformNode. If that node is missing,
        // Start does nothing else and the popup is never marked to show.
        node    = transform.Find("TransformNode");

        if (node != null)
        {
            // ButtonClose is required here, because a failed Find would throw. The language and
            // quit buttons are optional and are checked for null first.
            buttonClose     = node.Find("ButtonClose").gameObject.GetComponent<Button2D>();


            if((node.Find("ButtonLanguage")) != null)
            {
                buttonLanguage = node.Find("ButtonLanguage").gameObject.GetComponent<Button2D>();
            }

            if((node.Find("ButtonQuit")) != null)
            {
                buttonQuit = node.Find("ButtonQuit").gameObject.GetComponent<Button2D>();
                // The quit button stays visible only on GameScreen; on every other scene it is
                // deactivated.
                if(SceneManager.inst.currentSceneName != "GameScreen")
                {
                    buttonQuit.gameObject.SetActive(false);
                }
            }
            titleText       = node.Find("Title").GetComponent<TextCtrl>();
            
            versionText = node.Find("Version").GetComponent<TextCtrl>();
           
            // The version label is set from a fixed literal.
            versionText.Text = "v 1.59.00";
            // SetAllText runs after the title and the optional buttons are found, since it writes
            // into them.
            SetAllText();

            toShow = true;
        
            // Marks OptionScene as current, so closing later can return to the prior state through
            // SwitchToPreviousScene.
            SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.OptionScene);
        }
        
	}
	   
    /// <summary>
    /// Buttons are tested in a fixed order, and the first one that reports a hit ends the call with
    /// true. The language button and the two switches never return true, so input that reaches them
    /// still ends in false.
    /// </summary>
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {

        if (toDestroy)   return false;

        if (buttonClose != null)
        {
            if (buttonClose.ProcessInput(pressed, hold, released, ray))
            {
                // Closing despawns the popup, tells GameScene through a Close message that options
                // were closed, and then restores the prior scene state.
                PopupInSceneManager.inst.DespawnPopup(this, false);
                SceneManager.inst.PushMessageData(new MessageData
                {
                    To = (int)SceneStateManager.SceneStateType.GameScene,
                    From = (int)SceneStateManager.SceneStateType.OptionScene,
                    EventType = (int)SceneStateManager.SceneEvent.Close
                  
                });
                SceneStateManager.SwitchToPreviousScene();
                return true;
            }
        }

        if (buttonMore != null)
        {
            if (buttonMore.ProcessInput(pressed, hold, released, ray))
            {
                return true;
            }
        }

        if (buttonQuit != null)
        {
            if (buttonQuit.ProcessInput(pressed, hold, released, ray))
            {

                // During gameplay, quitting flags loading and goes through the debrief popup with
                // the "Quit" parameter. Elsewhere it loads WelcomeScreen directly.
                if(SceneManager.inst.currentSceneName == "GameScreen")
                {
                    PopupInSceneManager.inst.DespawnPopup(this, false, true);
                    SceneStateManager.IsLoading = true;
                    PopupInSceneManager.inst.SpawnPopup("DebriefMGSPopup", "Quit", null);
                }
                else
                {
                    SceneManager.inst.LoadScene("WelcomeScreen", false, true);
                }
                return true;
            }
        }

        if (buttonLanguage != null)
        {
            if (buttonLanguage.ProcessInput(pressed, hold, released, ray))
            {
                PopupInSceneManager.inst.SpawnPopup("LanguagePopup", string.Empty, null);
            }
        }

        if (swMusic != null) swMusic.ProcessInput(pressed, hold, released, ray);
        if (swSFX != null) swSFX.ProcessInput(pressed, hold, released, ray);

        return false;
    }

    /// <summary>
    /// Picks localization keys by the current scene name and uppercases them. A scene name that
    /// matches none of the branches leaves the title and the quit label unchanged.
    /// </summary>
    public override void SetAllText() {
        if (buttonQuit != null)
        {
            // This uses Contains rather than equality, so any scene whose name includes
            // LevelSelect matches.
            if (SceneManager.inst.currentSceneName.Contains("LevelSelect"))
            {
                buttonQuit.SetText(Localization.T("OptionQuitOnLevelSelect").ToUpper());
            }
            else if (SceneManager.inst.currentSceneName == "GameScreen")
            {
                buttonQuit.SetText(Localization.T("OptionQuitOnMGS").ToUpper());
            }
        }

        if (buttonLanguage != null)
        {
            buttonLanguage.SetText(Localization.T("Languages").ToUpper());
        }

        Debug.Log(SceneManager.inst.currentSceneName);
        if (SceneManager.inst.currentSceneName == "WelcomeScreen")
        {
            titleText.Text = Localization.T("OptionTitleOnWelcomeScreen").ToUpper();
        }
        else if (SceneManager.inst.currentSceneName == "GameScreen")
        {
            titleText.Text = Localization.T("OptionTitleOnMGS").ToUpper();
        }
        else if (SceneManager.inst.currentSceneName.Contains("LevelSelect"))
        {
            titleText.Text = Localization.T("OptionTitle").ToUpper();
        }
    }

    /// <summary>
    /// Polls the messages addressed to OptionScene. A Close message resumes the game if a
    /// GameSceneManager exists, despawns this popup and restores the prior scene state.
    /// </summary>
    private void CheckSceneStateMessage()
    {

        List<MessageData> datas = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.OptionScene);
        if (datas != null && datas.Count > 0)
        {
            Utils.LogWarning("OptionPopup.CheckSceneStateMessage() MSG.Count: " + datas.Count);
            foreach (MessageData msg in datas)
            {
                if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
                {
                    Utils.LogWarning("OptionPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    if (GameSceneManager.inst != null)
                        GameSceneManager.inst.Resume();

                    PopupInSceneManager.inst.DespawnPopup(this, false, true);
                    SceneStateManager.SwitchToPreviousScene();
                }
            }
            // The queue is cleared only after the loop, so each message is handled once, and
            // several Close messages in one batch each run the close steps.
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.OptionScene);
        }

    }
    
    public override void Update()
    {
        base.Update();
        CheckSceneStateMessage();
    }
    

}

/*
 * A side popup of developer controls for forcing level results, changing hearts, gold and level
 * progress, toggling scene objects and simulated server failure, showing identifiers, and
 * exercising friend requests and feedback mail. Start syncs the switch buttons with current scene
 * and backend state, clones two extra buttons from buttonWin1 and fills the info texts.
 * ProcessInput tests each control in a fixed order; actions aimed at gameplay despawn the popup
 * and push a MessageData to the gameplay scene, while progress resets rewrite level unlocks and
 * reload LevelSelect.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneRel.Request;

public class DebugPopup : SnapSidePopup
{

    public Button2D buttonDebugConsole;
    public Button2D buttonWin1;
    public Button2D buttonWin2;
    public Button2D buttonWin3;
    public Button2D buttonFail;
    public Button2D buttonUnlocked;
    public Button2D buttonFB;
    public Button2D buttonRefillHeart;
    public Button2D buttonSync;
    public Button2D buttonResetData;
    public Button2D buttonGold;
    public Button2D buttonSendMail;
    public Button2D buttonResetDataToGate95;
    public Button2D buttonResetDataToGate20;
    public Button2D buttonResetDataToGate35;
    public Button2D buttonResetDataToGate50;
    public Button2D buttonResetDataToGate65;
    public Button2D buttonResetDataToGate80;
    public Button2D buttonResetToLevel4;
    public Button2D buttonResetToLevel16;
    public Button2DSwitch buttonCA1;
    public Button2DSwitch buttonCA3;
    public Button2DSwitch buttonCA4;
    public Button2DSwitch buttonServerFail;
    public TextCtrl serverUrlText;
    public TextCtrl versionText;
    public TextCtrl AdsIdText;
    public TextCtrl DeviceIdTxt;
    public Slider Slide;

    public Button2D buttonGetMessage;
    public Button2D buttonMakeRequest;

    public Button2D CBQuite;
    public Button2D CBFail;
    public Button2D CBMoreApp;
    public Button2D CBVideo;
    /// <summary>
    /// Base Start runs first, then each switch takes its state from what it controls, so the first
    /// tap flips the real current state rather than whatever the switch started with.
    /// </summary>
    public override void Start()
    {
        base.Start();
        buttonCA1.IsOn = SceneManager.inst.pass1.activeSelf;
        buttonCA3.IsOn = SceneManager.inst.pass3.activeSelf;
        buttonCA4.IsOn = SceneManager.inst.pass4.activeSelf;
        // Without a backend handler the failure switch keeps its initial state, and its branch in
        // ProcessInput skips the write in that case too.
        if (PPLSDK.BackendHandler != null)
        {
            buttonServerFail.IsOn = PPLSDK.BackendHandler.SimulateFailure;
        }

        // Two extra buttons are built at runtime by cloning buttonWin1 under the same parent and
        // placing them at buttonResetDataToGate80's position, replacing anything assigned to these
        // fields beforehand. Translate defaults to the object's own axes, so the get-message
        // button ends up 200 units down from that spot and the make-request button 100 left and
        // 200 down.
        buttonGetMessage = Instantiate(buttonWin1) as Button2D;
        buttonGetMessage.transform.parent = buttonWin1.transform.parent;
        buttonGetMessage.transform.localPosition = buttonResetDataToGate80.transform.localPosition;
        buttonGetMessage.transform.localScale = buttonWin1.transform.localScale;
        buttonGetMessage.transform.Translate(0f, -200f, 0f);

        buttonMakeRequest = Instantiate(buttonWin1) as Button2D;
        buttonMakeRequest.transform.parent = buttonWin1.transform.parent;
        buttonMakeRequest.transform.localPosition = buttonResetDataToGate80.transform.localPosition;
        buttonMakeRequest.transform.localScale = buttonWin1.transform.localScale;
        buttonMakeRequest.transform.Translate(-100f, -200f, 0f);

        serverUrlText.Text = PPLSDK.HostName;
        versionText.Text = "Game: 1.59.00 - PPLSDK: ";

        // Identifiers are only queried outside the editor; in the editor these two texts keep
        // their existing content.
        if(!Application.isEditor) 
        {
            AdsIdText.Text = "User ID: " + PPLSDK.BackendHandler.GetUserID();
            DeviceIdTxt.Text = "Ads ID: " + UniqueIdentifiers.Inst.GetAdvertisingID();
        }

        ToShowList.Add(buttonGetMessage);
        ToShowList.Add(buttonMakeRequest);

        toShow = true;
        // Only logs reward-video availability; nothing else in this popup depends on it.
        if(VideoAdsController.GetInstance().IsRewardVideoAvailable)
        {
            Debug.LogWarning("DEBUG: Video Reward Avaliable");
        }
    }

    /// <summary>
    /// Controls are tested top to bottom, and the first branch that returns ends the call with
    /// true. Branches for buttonWin1, buttonSync, buttonGetMessage and buttonMakeRequest do not
    /// return, so later checks still run in the same call and the method can end with false after
    /// they act.
    /// </summary>
    override public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        // Closing despawns the popup and pushes a Close message to the gameplay scene, tagged as
        // coming from PopupHalloween; the heart refill branch sends the same message after adding
        // a heart.
        if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray))
        {

            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            MessageData message = new MessageData()
            {
                To = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                From = (int)SceneManager.ScenceMessageControl.PopupHalloween,
                EventType = (int)SceneManager.SceneEventMessageControl.Close
            };
            SceneManager.inst.PushMessageData(message);
            return true;
        }

        if (buttonDebugConsole != null && buttonDebugConsole.ProcessInput(pressed, hold, released, ray))
        {
            // Flips the FPS HUD console visibility and leaves this popup open.
            HUDFPS.GetInstance().ShowConsole = !HUDFPS.GetInstance().ShowConsole;
            return true;
        }
        if (buttonUnlocked != null && buttonUnlocked.ProcessInput(pressed, hold, released, ray))
        {
            Main.IsFromLoaderScene = false;
            UserProgressHandler.GetInstance().Controller.UnlockAllLevel();
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonWin1 != null && buttonWin1.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            // The score is set to the level's first target before the Win message is queued, so
            // gameplay sees a score that meets it; buttonWin2 and buttonWin3 use indexes 1 and 2,
            // so scoreTarget needs at least three entries for all three buttons.
            GameScenes.GameSceneManager.boardManager.Score = GameScenes.GameSceneManager.inst.CurrentLevelData.scoreTarget[0];
            MessageData message = new MessageData()
            {
                To = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                From = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                EventType = (int)SceneManager.SceneEventMessageControl.Win
            };
            SceneManager.inst.PushMessageData(message);
        }
        if (buttonWin2 != null && buttonWin2.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            GameScenes.GameSceneManager.boardManager.Score = GameScenes.GameSceneManager.inst.CurrentLevelData.scoreTarget[1];
            MessageData message = new MessageData()
            {
                To = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                From = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                EventType = (int)SceneManager.SceneEventMessageControl.Win
            };
            SceneManager.inst.PushMessageData(message);
            return true;
        }
        if (buttonWin3 != null && buttonWin3.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            GameScenes.GameSceneManager.boardManager.Score = GameScenes.GameSceneManager.inst.CurrentLevelData.scoreTarget[2];
            MessageData message = new MessageData()
            {
                To = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                From = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                EventType = (int)SceneManager.SceneEventMessageControl.Win
            };
            SceneManager.inst.PushMessageData(message);
            return true;
        }
        // Sends the same kind of message as the win buttons with EventType Fail and leaves the
        // score untouched.
        if (buttonFail != null && buttonFail.ProcessInput(pressed, hold, released, ray))
        {
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            MessageData message = new MessageData()
            {
                To = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                From = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                EventType = (int)SceneManager.SceneEventMessageControl.Fail
            };
            SceneManager.inst.PushMessageData(message);
            return true;
        }

        if (buttonRefillHeart != null && buttonRefillHeart.ProcessInput(pressed, hold, released, ray))
        {
            UserItemHandler.GetInstance().Controller.AddHeart(1);
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            MessageData message = new MessageData()
            {
                To = (int)SceneManager.ScenceMessageControl.GamePlayScene,
                From = (int)SceneManager.ScenceMessageControl.PopupHalloween,
                EventType = (int)SceneManager.SceneEventMessageControl.Close
            };
            SceneManager.inst.PushMessageData(message);
            return true;
        }
        if (buttonSync != null && buttonSync.ProcessInput(pressed, hold, released, ray))
        {
            // Each tap spends eight hearts at once.
            UserItemHandler.GetInstance().Controller.UseHeart(8);
        }
        if (buttonFB != null && buttonFB.ProcessInput(pressed, hold, released, ray))
        {
            SceneManager.inst.LoadScene("FBTestScene", false, true);
            return true;
        }

        if (buttonCA1 != null && buttonCA1.ProcessInput(pressed, hold, released, ray))
        {
            // IsOn is read after the switch has handled the input, and that value becomes the pass
            // object's active state; buttonCA3 and buttonCA4 follow the same pattern.
            SceneManager.inst.pass1.SetActive(buttonCA1.IsOn);
            return true;
        }
        if (buttonCA3 != null && buttonCA3.ProcessInput(pressed, hold, released, ray))
        {
            SceneManager.inst.pass3.SetActive(buttonCA3.IsOn);
            return true;
        }
        if (buttonCA4 != null && buttonCA4.ProcessInput(pressed, hold, released, ray))
        {
            SceneManager.inst.pass4.SetActive(buttonCA4.IsOn);
            return true;
        }
        if (buttonServerFail != null && buttonServerFail.ProcessInput(pressed, hold, released, ray))
        {
            // When no backend handler exists the switch still reports the input as handled, but no
            // failure simulation changes.
            if (PPLSDK.BackendHandler != null)
            {
                PPLSDK.BackendHandler.SimulateFailure = buttonServerFail.IsOn;
            }
            return true;
        }
        
        // The slider only consumes input here; its value is not read in this method.
        if (Slide != null && Slide.ProcessInput(pressed, hold, released, ray))
        {
            return true;
        }
        

        // Logs the user out and reloads LevelSelect; no progress calls are made in this branch.
        if (buttonResetData != null && buttonResetData.ProcessInput(pressed, hold, released, ray))
        {
            LoginHelper.GetInstance().Logout();
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonGold != null && buttonGold.ProcessInput(pressed, hold, released, ray))
        {
            // Grants 15 gold directly through the gold store, with no purchase flow.
            PPLSDK.GoldStore.GiveGold(15);
            return true;
        }
        if (buttonGetMessage != null && buttonGetMessage.ProcessInput(pressed, hold, released, ray))
        {
            // Results arrive later through the callback, which only logs each request id; the tap
            // itself is not reported as handled.
            PPLSDK.RequestCenter.GetMessage((List<RequestData> msgs) =>
            {
                foreach (var msg in msgs)
                {
                    Debug.Log(msg.requestId);
                }
            }
            );
        }
        if (buttonMakeRequest != null && buttonMakeRequest.ProcessInput(pressed, hold, released, ray))
        {
            PPLSDK.RequestCenter.SendToFriend(RequestData.ItemType.Heart, null, 0, null, null, null);
        }
        if (buttonResetDataToGate95 != null && buttonResetDataToGate95.ProcessInput(pressed, hold, released, ray))
        {
            // Every level is locked before unlocking up to the given id, so the reset can also
            // move progress backwards; a player at level 60 pressing this button ends up with
            // levels only up to id 95 open, and LevelSelect is reloaded to show it. The reset
            // buttons below follow the same order with their own ids.
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(95);
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonResetDataToGate20 != null && buttonResetDataToGate20.ProcessInput(pressed, hold, released, ray))
        {
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(20);
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonResetDataToGate35 != null && buttonResetDataToGate35.ProcessInput(pressed, hold, released, ray))
        {
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(35);
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonResetDataToGate50 != null && buttonResetDataToGate50.ProcessInput(pressed, hold, released, ray))
        {
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(50);
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonResetDataToGate65 != null && buttonResetDataToGate65.ProcessInput(pressed, hold, released, ray))
        {
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(65);
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonResetDataToGate80 != null && buttonResetDataToGate80.ProcessInput(pressed, hold, released, ray))
        {
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(200);
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonResetToLevel4 != null && buttonResetToLevel4.ProcessInput(pressed, hold, released, ray))
        {
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(4);
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }
        if (buttonResetToLevel16 != null && buttonResetToLevel16.ProcessInput(pressed, hold, released, ray))
        {
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(22);
            SceneManager.inst.LoadScene("LevelSelect", false, true);
            return true;
        }

        if (buttonSendMail != null && buttonSendMail.ProcessInput(pressed, hold, released, ray))
        {
            string recipient = "support+feedback" + "@" + "mail.example";
            // Escaping first and then replacing any literal plus that remains with %2B sends a
            // plus in the address percent-encoded instead of leaving it to be read as a space.
            recipient = WWW.EscapeURL(recipient).Replace("+", "%2B");
            PPLSDK.SendFeedbackViaEmail(recipient, "Feedback");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only logs the flag it receives.
    /// </summary>
    void rewardItemCallback(bool hasVideoReward)
    {
        Debug.LogWarning("DEBUG:rewardItemCallback " + hasVideoReward);
    }
}

/*
 * Shows a prompt to connect the social login. Init swaps in other title and body texts when the
 * param is "MessageCenter". A connect press opens the logout popup if the player is already logged
 * in. Otherwise it hides the content, shows the hourglass and starts a LoginHelper login. The
 * login callback restores the gold-changed subscription and then goes to the brief popup or the
 * message center on success, or shows an error popup on failure. Update polls messages addressed
 * to this popup's scene state and closes it on a Close event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FirstFacebookPromptPopup : SnapSidePopup
{

    public Button2D ButtonClose;
    public Button2D ButtonConnect;
    public TextCtrl TitleText;
    public TextCtrl BodyText;
    public Element HourGlass;

    /// <summary>
    /// Set only by Init("MessageCenter"). It decides whether closing or a successful login leads to
    /// the message center or to the brief popup.
    /// </summary>
    private bool isMessageCenter = false;
    /// <summary>
    /// True from the start of a login until its callback runs. It stops a second connect press from
    /// starting another login.
    /// </summary>
    private bool isLoggingIn;

    public int LevelId { get; set; }
    public LevelSelectGUI LevelGuiRegerence { get; set; }

    public override void Init(string param)
    {
        base.Init(param);
        // Any other param keeps the title and body texts the popup already has.
        if (param == "MessageCenter")
        {
            isMessageCenter = true;
            // Title: Connect now
            TitleText.Text = Localization.T("FirstFacebookTitle2");
            // Body: Connect Facebook to save your progress and synchronize it when changing devices!
            BodyText.Text = Localization.T("FirstFacebookBody2");
        }
        toShow = true;
    }

    public override void Start()
    {
        base.Start();
        // Puts the hourglass halfway between x 540 and the x of the "Anim/Paper" child, at half
        // the screen height in APP_SCALE units. For example, with Paper at x 100 the hourglass
        // sits at x (540 + 100) * 0.5 = 320.
        HourGlass.transform.localPosition = new Vector3((540.0f + transform.Find("Anim/Paper").localPosition.x) * 0.5f, Screen.height * 0.5f / Main.APP_SCALE, HourGlass.transform.localPosition.z);
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.FirstFacebookPrompPopup);
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        // Close is tested first, so a press it consumes returns before the connect button sees any
        // input.
        if (ButtonClose != null && ButtonClose.ProcessInput(pressed, hold, released, ray))
        {
            closePopup();
            return true;
        }
        // The button's ProcessInput runs before the isLoggingIn test, so while a login is pending
        // a press is consumed by the button and nothing else happens.
        if (ButtonConnect != null && ButtonConnect.ProcessInput(pressed, hold, released, ray) && !isLoggingIn)
        {
            if (PPLSDK.IsLoggedIn)
            {
                // When already logged in, the press opens the logout popup and this popup stays
                // open.
                PopupInSceneManager.inst.SpawnPopup(PopupType.LogoutPopup, string.Empty, null);
            }
            else
            {
                isLoggingIn = true;
                // The content is hidden while the hourglass shows. Only the failure branch shows
                // it again, because success closes the popup.
                contentGrp.gameObject.SetActive(false);
                HourGlass.Initialize();
                // This captured instance is used inside the callback. Gold-changed events stay
                // unsubscribed until the login finishes, and they are resubscribed whatever the
                // result.
                LevelSelectGUI currentLevelSelectGui = LevelSelectGUI.GetInstance();
                if (currentLevelSelectGui != null)
                {
                    currentLevelSelectGui.UnsubscribeGoldChangedEvent();
                }
                LoginHelper.GetInstance().Login(delegate(bool success)
                {
                    isLoggingIn = false;
                    if (currentLevelSelectGui != null)
                    {
                        currentLevelSelectGui.SubscribeGoldChangedEvent();
                    }
                    HourGlass.Destroy();
                    if (success)
                    {
                        // Call Close popup and back to brief scene
                        if (isMessageCenter) {
                            closeAndOpenMessageCenter();
                        } else {
                            closeCurrentPopupAndOpenBrieftScene();
                        }
                        StandardEventWrapper.GetInstance().LoginEvent();
                        LevelSelectGUI.GetInstance().UpdateMaxHeartNumber();
                        LevelSelectGUI.GetInstance().UpdateSwitchHeartBar();
                    }
                    else
                    {
                        PopupInSceneManager.inst.SpawnPopup(PopupType.ErrorPopup, string.Empty, null);
                        contentGrp.gameObject.SetActive(true);
                        // Re-initializes the connect button together with the restored content, so
                        // a failed login leaves the popup ready for another try.
                        ButtonConnect.Initialize();
                    }
                });
            }
            return true;
        }
        return false;
    }

    #region Close Popup
    private void closePopup()
    {
        // The scene state goes back first. From the message center the popup is only despawned;
        // otherwise closing also opens the brief popup.
        SceneStateManager.SwitchToPreviousScene();
        if (isMessageCenter)
        {
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
        }
        else
        {
            closeCurrentPopupAndOpenBrieftScene();
        }
    }

    private void closeCurrentPopup()
    {
        // After despawning, a Close message is pushed to LevelSelectGUI so the level select scene
        // learns that this popup was closed.
        PopupInSceneManager.inst.DespawnPopup(this, false, false);
        // Inform Level Select Scene About This Event
        // To LevelSelectGUI
        // From Popup
        // EventType: Close
        MessageData message = new MessageData()
        {
            To = (int)SceneStateManager.SceneStateType.LevelSelectGUI,
            From = (int)SceneStateManager.SceneStateType.Popup,
            EventType = (int)SceneStateManager.SceneEvent.Close
        };
        SceneManager.inst.PushMessageData(message);
    }

    private void closeCurrentPopupAndOpenBrieftScene()
    {
        closeCurrentPopup();
        // LevelId and LevelGuiRegerence must be set by whoever spawns the popup before this runs.
        // The level is selected before the brief popup spawns, and a null LevelGuiRegerence throws
        // here.
        LevelDataManager.SelectLevelById(LevelId);
        PopupInSceneManager.inst.SpawnPopup(PopupType.BriefPopup, String.Empty, null);
        LevelGuiRegerence.SetShowGUI(false);
    }

    private void closeAndOpenMessageCenter()
    {
        // Unlike closePopup, this neither switches to the previous scene state nor pushes a Close
        // message.
        PopupInSceneManager.inst.DespawnPopup(this, false, false);
        PopupInSceneManager.inst.SpawnPopup(PopupType.MessageCenterPopup, String.Empty, null);
    }

    #endregion Close Popup

    #region Updater

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
        CheckSceneStateMessage();
    }

    private void CheckSceneStateMessage()
    {
        // Each Close message addressed to this popup calls closePopup. The list is then cleared so
        // every message is handled only once.
        List <MessageData>  messageList = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.FirstFacebookPrompPopup);
        if (messageList != null && messageList.Count > 0)
        {
            Utils.LogWarning("FirstFacebookPromptPopup.CheckSceneStateMessage() MSG.Count: " + messageList.Count);
            foreach (MessageData msg in messageList)
            {
                if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
                {
                    Utils.LogWarning("FirstFacebookPromptPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    closePopup();
                }
            }
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.FirstFacebookPrompPopup);
        }
    }

    #endregion Updater
}

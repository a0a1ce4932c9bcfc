/*
 * Centered message popup with an OK button, a close button and optional callbacks set by the
 * caller. Start registers its scene state, adds the close button to the show list and scales the
 * popup to the screen. OK runs its callback and closes only when a callback exists. Close runs its
 * callback if set and always closes. Update closes the popup on a Close message addressed to its
 * scene state.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericMessagePopup : SnapCenterPopup
{
    /// <summary>
    /// Both delegates return bool, but ProcessInput ignores the result.
    /// </summary>
    public delegate bool CloseButtonDelegate();
    public delegate bool OKButtonDelegate();

    public Button2D BtnOK;
    public Button2D BtnClose;
    public TextCtrl DescriptionText;

    private OKButtonDelegate okButtonCallback = null;
    private CloseButtonDelegate closeButtonCallback = null;

    private Transform transformNode = null;
    private Transform buttonTransformNode = null;

    // Use this for initialization
    void Start()
    {
        base.Start();
        toShow = true;
        
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.GenericMessagePopup);

        // Only BtnClose is added to ToShowList here, BtnOK is not.
        ToShowList.Add(BtnClose);

        UpdateLayoutSpecialCase();
    }

    private void UpdateLayoutSpecialCase()
    {
        float finalScale = 1.0f;
        // Both branches choose the scale the same way. With an empty scene name, the scale is
        // multiplied by APP_SCALE and the popup is placed by world position at the screen center.
        // Otherwise the local scale is used and the local position is divided by APP_SCALE.
        if (string.IsNullOrEmpty(SceneManager.inst.currentSceneName))
        {
            // A width/height ratio above 0.75 fits the height to 1240, and anything else fits the
            // width to 768. For example, 2048x1536 (ratio 1.33) gives 1536/1240 ≈ 1.24, while
            // 1080x1920 (ratio 0.5625) gives 1080/768 ≈ 1.41, both then divided by APP_SCALE.
            if (((float)Screen.width / (float)Screen.height) > 0.75f)
            {
                finalScale = Screen.height / 1240.0f / Main.APP_SCALE;
            }
            else
            {
                finalScale = Screen.width / 768.0f / Main.APP_SCALE;
            }
            // Here APP_SCALE cancels the division above, so the applied scale is
            // Screen.height/1240 or Screen.width/768.
            transform.localScale = new Vector3(Main.APP_SCALE * finalScale, Main.APP_SCALE * finalScale, 1f);
            transform.position = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, transform.position.z);
        }
        else
        {
            if (((float)Screen.width / (float)Screen.height) > 0.75f)
            {
                finalScale = Screen.height / 1240.0f / Main.APP_SCALE;
            }
            else
            {
                finalScale = Screen.width / 768.0f / Main.APP_SCALE;
            }
            transform.localScale = new Vector3(finalScale, finalScale, 1f);
            transform.localPosition = new Vector3(Screen.width / (2.0f * Main.APP_SCALE), Screen.height / (2.0f * Main.APP_SCALE), transform.localPosition.z);
        }
    }

    public void SetupOKButtonCallback(OKButtonDelegate callBack)
    {
        okButtonCallback = callBack;
    }

    public void SetupCloseButtonCallback(CloseButtonDelegate callBack)
    {
        closeButtonCallback = callBack;
    }

    public void SetDescriptionText(string descriptionText)
    {
        // The argument is a localization key, not the text that is shown.
        DescriptionText.Text = Localization.T(descriptionText);
    }

    /// <summary>
    /// Acts on the child "Anim". Without animation, a button being turned off is shrunk to 0.0001
    /// and one being turned on is reset to 1. With animation, ScaleOUT or ScaleIN plays. The
    /// disabled flag is set in both cases.
    /// </summary>
    public void SetupButton(Button btn, bool active, bool playAnim = true)
    {
        if (!active)
        {
            if (!playAnim)
            {
                btn.transform.Find("Anim").localScale = new Vector3(0.0001f, 0.0001f, 1f);
            }
            else
            {
                btn.transform.Find("Anim").GetComponent<Animation>().Play("ScaleOUT");
            }
            btn.disabled = true;
        }
        else
        {
            if (!playAnim)
            {
                btn.transform.Find("Anim").localScale = new Vector3(1f, 1f, 1f);
            }
            else
            {
                btn.transform.Find("Anim").GetComponent<Animation>().Play("ScaleIN");
            }
            btn.disabled = false;
        }
    }

    private void getTransformNode()
    {
        if (transformNode == null)
        {
            // Caches the "TransformNode" child and also assigns it to the inherited node field.
            transformNode = base.transform.Find("TransformNode").transform;
            node = transformNode;
        }
    }

    private void getButtonTransformNode()
    {
        if (buttonTransformNode == null)
        {
            buttonTransformNode = BtnOK.transform.Find("Anim").transform;
        }
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (BtnOK != null && BtnOK.ProcessInput(pressed, hold, released, ray))
        {
            // Without an OK callback, the press is consumed but the popup stays open.
            if (okButtonCallback != null)
            {
                okButtonCallback();
                ClosePopup();
            }
            return true;
        }
        else if (BtnClose != null && BtnClose.ProcessInput(pressed, hold, released, ray))
        {
            if (closeButtonCallback != null)
            {
                // The callback's return value is ignored, and the popup closes regardless.
                closeButtonCallback();
            }
            ClosePopup();
            return true;
        }

        return false;
    }

    #region Close Popup

    public void ClosePopup()
    {
        PopupInSceneManager.inst.DespawnPopup(this, false, false);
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
        List<MessageData> messageList = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.GenericMessagePopup);
        if (messageList != null && messageList.Count > 0)
        {
            foreach (MessageData msg in messageList)
            {
                if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
                {
                    // Unlike ClosePopup, this passes true as the last despawn argument and also
                    // switches to the previous scene state.
                    PopupInSceneManager.inst.DespawnPopup(this, false, true);
                    SceneStateManager.SwitchToPreviousScene();
                }
            }
            // The messages are cleared after the loop, so each one is handled only once.
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.GenericMessagePopup);
        }
    }
    #endregion Updater
}

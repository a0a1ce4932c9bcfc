using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Popup that links to the game's social page. While it is open, it marks the scene state as
/// ComingSoonPopup and closes when a Close message is sent to that state.
/// </summary>
public class ComingSoonPopup : SnapCenterPopup 
{
	public Button2D buttonConnect;
	public Button2D buttonClose;

	public TextCtrl DetailText;

	public override void Start()
	{
		base.Start();
		// Set after base.Start() so that base setup cannot overwrite the request to show.
		toShow = true;

        // Registers this popup as the current scene state, so messages addressed to
        // ComingSoonPopup reach CheckSceneStateMessage.
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.ComingSoonPopup);
        AnalyticsHelper.getInstance().VisitCrossPromoScreenAds(string.Empty);
	}

    /// <summary>
    /// Close is checked before Connect, so a press that hits both closes the popup. Connect leaves
    /// the popup open and returns false.
    /// </summary>
    override public bool ProcessInput (bool pressed, bool hold, bool released , Ray ray)
	{
        if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray))
        {
            closePopup();
            return true;
        }
        if (buttonConnect != null && buttonConnect.ProcessInput(pressed, hold, released, ray))
        {
            AnalyticsHelper.getInstance().VisitLink(Analytics.ScreenType.ComingSoonScreen);
            // Real time is sampled before the first OpenURL so the time spent inside that call
            // can be measured.
            float timeLocalLevel = Time.realtimeSinceStartup;
            ApplicationHelper.OpenURL(GameConfig.inst.FacebookID, true);
            // If one second or less of real time passed while opening FacebookID, the web
            // FacebookUrl is opened as well. If more time passed, only the first link is used.
            if ((Time.realtimeSinceStartup - timeLocalLevel) <= 1f)
            {
                ApplicationHelper.OpenURL(GameConfig.inst.FacebookUrl, true);
            }
        }

		return false;
	}

	void closePopup()
	{	
		PopupInSceneManager.inst.DespawnPopup ( this, false, false );
	}
	public override void Update()
	{
		base.Update();
        CheckSceneStateMessage();
	}

    /// <summary>
    /// Polls the messages queued for ComingSoonPopup once per frame. Every message in the list is
    /// handled, then the whole queue is cleared.
    /// </summary>
    private void CheckSceneStateMessage()
    {
        List<MessageData> messageDataList = SceneStateManager.GetMessageDataListFromDestination((byte)SceneStateManager.SceneStateType.ComingSoonPopup);
        if (messageDataList != null && messageDataList.Count > 0)
        {
            Utils.LogWarning("BriefPopup.CheckSceneStateMessage() MSG.Count: " + messageDataList.Count);
            foreach (MessageData msg in messageDataList)
            {
                // Only Close events act here. Other event types are dropped when the queue is
                // cleared below.
                if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
                {
                    Utils.LogWarning("BriefPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    closePopup();
                }
            }

            // Cleared only when the list was non-empty. Without this, the same Close would be
            // handled again on every frame.
            SceneStateManager.ClearMessageDataFromDestination((byte)SceneStateManager.SceneStateType.ComingSoonPopup);
        }
    }

}

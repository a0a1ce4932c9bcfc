/*
 * Shows the rewards picked for the weekend event in up to three animated boxes and then sends the
 * player back to level select. Start reads the selected rewards from the event manager and hands
 * them to SetupReward. SetupReward lays out and fills the panels, plays an intro clip chosen by
 * reward count, and schedules ShowButton for when that clip ends. Pressing OK, or a Close message
 * handled by CheckSceneStateMessage, despawns the popup, exits the event and loads LevelSelect.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WeekendRewardPopup : SnapCenterPopup
{
    [SerializeField]
    private Button2D ButtonOK;
    [SerializeField]
    private PresetPosition[] boosterPanelPos;
    [SerializeField]
    private Transform[] rewardPanel;
    [SerializeField]
    private SpriteRenderer[] rewardAnimSprites;
    [SerializeField]
    private Animation mainAnim;

    private List<Reward> rewardList;

    public override void Start()
    {
        base.Start();

        rewardList = WeekendEventManager.GetInstance().SelectedReward;
        SetupReward(rewardList);
        
    }

    public override void Init(string param)
    {
        base.Init(param);
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (ButtonOK != null && ButtonOK.ProcessInput(pressed, hold, released, ray))
        {
            // The popup is despawned before the event is exited and the scene is switched.
            // Returning true consumes the press.
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            WeekendEventManager.GetInstance().ExitEvent();
            SceneManager.inst.LoadScene("LevelSelect", true, true);
            return true;
        }

        return false;
    }

    public void SetupReward(List<Reward> input)
    {
        rewardList = input;

        // All three panels are reset and placed from the preset for this reward count, so
        // boosterPanelPos needs an entry at index Count. With two rewards, boosterPanelPos[2]
        // decides which of the three panels are visible.
        for (int i = 0; i < 3; i++)
        {
            rewardPanel[i].Find("Anim").GetComponent<Animation>().Play("rewardbox_idle");
            rewardPanel[i].localPosition = boosterPanelPos[rewardList.Count].pos[i];
            rewardPanel[i].gameObject.SetActive(boosterPanelPos[rewardList.Count].active[i]);
        }

        // Only the first Count panels get an icon and an amount, shown as x followed by the value,
        // e.g. x3. The matching animation sprite gets the same icon.
        for (int i = 0; i < rewardList.Count; i++)
        {
            rewardPanel[i].Find("Anim/Reward").GetComponent<SpriteRenderer>().sprite = SpriteManager.GetSpriteByKey(RewardStringConvertor.GetClipString(rewardList[i].RewardType), SpriteManager.Category.Generic);
            rewardPanel[i].Find("Anim/Amount").GetComponent<TextCtrl>().Text = "x" + rewardList[i].Value.ToString();

            rewardAnimSprites[i].sprite = SpriteManager.GetSpriteByKey(RewardStringConvertor.GetClipString(rewardList[i].RewardType), SpriteManager.Category.Generic);
        }

        // The intro clip is named by count, e.g. reward2 for two rewards. The button is shown once
        // that clip has run for its full length.
        string animName = "reward" + rewardList.Count;

        mainAnim.Play(animName);
        
        Invoke("ShowButton", mainAnim[animName].length);
    }

    private void ShowButton()
    {
        // toShow belongs to the base popup and is set here only after the intro finishes.
        toShow = true;
    }

    void CheckSceneStateMessage()
    {
        // Reads only the messages addressed to this popup's scene type, then clears them so they
        // are not handled twice.
        List<MessageData> messageDataList = SceneStateManager.GetMessageDataListFromDestination(SceneType.WEEKEND_POPUP_REWARD);
        if (messageDataList != null && messageDataList.Count > 0)
        {
            Utils.LogWarning("WeekendRewardPopup.CheckSceneStateMessage() MSG.Count: " + messageDataList.Count);
            foreach (MessageData msg in messageDataList)
            {
                if (msg.EventType == SceneEvent.Close)
                {
                    Utils.LogWarning("WeekendRewardPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    closePopup();
                }
            }
            SceneStateManager.ClearMessageDataFromDestination(SceneType.WEEKEND_POPUP_REWARD);
        }
    }

    private void closePopup()
    {
        // Takes the same exit as OK, preceded by switching the scene state back and followed by
        // the click sound.
        SceneStateManager.SwitchToPreviousScene();
        PopupInSceneManager.inst.DespawnPopup(this, false, false);
        WeekendEventManager.GetInstance().ExitEvent();
        SceneManager.inst.LoadScene("LevelSelect", true, true);
        AudioManager.inst.PlaySound(SupportItemUtil.btnClick, 0f);
    }
}

[System.Serializable]
public class PresetPosition
{
    public Vector3[] pos;
    public bool[] active;
}

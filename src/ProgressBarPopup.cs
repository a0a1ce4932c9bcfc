/*
 * Shows the weekly event progress bar, plays its next progress step and then moves the event on.
 * Init records whether the result was a win. Start resets input, sets the scene state and primes
 * WeeklyProgressPanel. A coroutine then waits for the step animation and afterwards shows rewards,
 * loads the next event level or, after a loss, exits the event and reopens its entry popup.
 * Touches are ignored. A Close message addressed to ProgressBarPopup, polled in Update, closes the
 * popup early through closePopup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GameScenes;

public class ProgressBarPopup : SnapCenterPopup {

    private WeeklyProgressPanel progressPanel;
    private Boolean IsWin;

    public override void Start()
    {
        base.Start();

        // Input axes are reset both before and after multi-touch is switched off, so held input
        // from the previous screen reads as released here.
        Input.ResetInputAxes();
        Debug.LogWarning("ProgressBarPopup.Start() : ResetInput");

        
        
        Input.multiTouchEnabled = false;
        Input.ResetInputAxes();

        toShow = true;
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.ProgressBarPopup);

        AudioManager.inst.PlaySound((int)SfxSoundEvents.SND.POPUP_TROPHY, 0.0f);

        // WeeklyProgressPanel must sit on the same GameObject. It is primed with the current event
        // level index and the win state before the coroutine plays the next step.
        progressPanel = this.gameObject.GetComponent<WeeklyProgressPanel>();
        progressPanel.SetProgressAnimation(WeekendEventManager.GetInstance().CurrentLevelIndex , IsWin);
        StartCoroutine(WeeklyNextCoroutine());
    }

    /// <summary>
    /// Only the exact param "win" sets IsWin. Start reads IsWin, so it has an effect there only if
    /// Init ran first.
    /// </summary>
    public override void Init(string param)
    {
        base.Init(param);

        if (param == "win")
        {
            IsWin = true;
        }


    }

    IEnumerator WeeklyNextCoroutine()
    {
        // The length is read before PlayNext starts the animation, and the coroutine waits that
        // long before acting on the result.
        float nextAnimationLength = progressPanel.GetNextAnimationLength();
        PlayNextProgress();
        yield return new WaitForSeconds(nextAnimationLength);

        if (IsWin)
        {
            // On a win, a completed event leads to the reward popup; otherwise the next event
            // level loads.
            if (WeekendEventManager.GetInstance().IsEventComplete)
            {
                PopupInSceneManager.inst.DespawnPopup(this, false);
                PopupInSceneManager.inst.SpawnPopup(PopupType.WeekendRewardPopup, string.Empty);
            }
            else
            {
                WeekendEventManager.GetInstance().LoadLevel();
            }
        }
        else
        {
            // A loss exits the event and reopens the entry popup, whose unlock button restarts the
            // event.
            WeekendEventManager.GetInstance().ExitEvent();
            PopupInSceneManager.inst.DespawnPopup(this, false);
            EntryWeeklyChallengePopup entryWeeklyChallengePopup = (EntryWeeklyChallengePopup)PopupInSceneManager.inst.SpawnPopup(PopupType.EntryWeeklyChallengePopup, string.Empty);
            entryWeeklyChallengePopup.SetUpUnlockButtonCallback(() =>
            {
                WeekendEventManager.GetInstance().StartEvent();
            });
        }


    }

    /// <summary>
    /// Returns false on every path, so this popup never consumes input.
    /// </summary>
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (toDestroy) return false;

        if (LoginHelper.GetInstance().IsLoggingIn())
        {
            return false;
        }


        return false;

    }

    private void PlayNextProgress()
    {
        progressPanel.PlayNext();
    }

    private void CheckSceneStateMessage()
    {
        List<MessageData> datas = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.ProgressBarPopup);
        if (datas != null && datas.Count > 0)
        {
            Utils.LogWarning("ProgressBarPopup.CheckSceneStateMessage() MSG.Count: " + datas.Count);
            foreach (MessageData msg in datas)
            {
                if (msg.EventType == (int)SceneStateManager.SceneEvent.Close)
                {
                    Utils.LogWarning("ProgressBarPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    closePopup();
                }
            }
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.ProgressBarPopup);
        }

    }

    /// <summary>
    /// Runs on a Close message. It restores the prior scene state and despawns the popup, then
    /// shows rewards or loads the next level while the user is still in the event. Otherwise it
    /// exits the event and loads LevelSelect.
    /// </summary>
    private void closePopup()
    {
        SceneStateManager.SwitchToPreviousScene();
        PopupInSceneManager.inst.DespawnPopup(this, false);
        if (WeekendEventManager.GetInstance().IsUserInEvent)
        {
            if (WeekendEventManager.GetInstance().IsEventComplete)
            {
                PopupInSceneManager.inst.DespawnPopup(this, false);
                PopupInSceneManager.inst.SpawnPopup(PopupType.WeekendRewardPopup, string.Empty);
            }
            else
            {
                WeekendEventManager.GetInstance().LoadLevel();
            }

        }
        else
        {
            WeekendEventManager.GetInstance().ExitEvent();
            SceneManager.inst.LoadScene("LevelSelect", true, true);
        }
        AudioManager.inst.PlaySound((int)SfxSoundEvents.SND.POPUP_OFF, 0.0f);

    }

    public override void Update()
    {
        base.Update();
        CheckSceneStateMessage();
    }



    

}

/*
 * Provides the data module for UserProgress, stored under the id "UserProgress", built with its
 * model and merger and starting in OFFLINE sync mode. Each load or save completion runs the base
 * handling first and logs the result. It then raises OnLoadEvent or OnSaveEvent for subscribers.
 */
using System;
using UnityEngine;
using NorneRel.Data;

public class PlayerProgressDataModule : DataModuleAbstract<UserProgress>
{
    private const string ID = "UserProgress";

    public event Action<bool> OnLoadEvent;
    public event Action<bool> OnSaveEvent;

    public PlayerProgressDataModule(IDataCenter dataCenter) : base(dataCenter, new PlayerProgressModel(), new PlayerProgressMerger(), SyncMode.OFFLINE, null)
    {
        
    }

    public void SetSyncMode(SyncMode syncMode)
    {
        // Replaces the OFFLINE mode passed to the base constructor and affects the syncs that
        // follow.
        this.syncMode = syncMode;
    }

    public override string GetID()
    {
        return ID;
    }

    public override void OnLoadComplete(bool success)
    {
        base.OnLoadComplete(success);

        Debug.Log(string.Format("Player Progress load result: {0}", success));

        // The null check skips raising the event when nothing has subscribed.
        if (OnLoadEvent != null)
            OnLoadEvent(success);
    }

    public override void OnSaveComplete(bool success)
    {
        base.OnSaveComplete(success);

        Debug.Log(string.Format("Player Progress save result: {0}", success));

        if (OnSaveEvent != null)
            OnSaveEvent(success);
    }
}

/*
 * Drives a manual test of the data-center sync: InitializePPLSDK waits for a server UTC date, then
 * initializes the SDK. Its callback fetches the IDataCenter service, subscribes to its pull and
 * push completion events, and attaches an online PlayerProgressDataModule that holds a fresh
 * UserProgress. Pull, Save and Push all act on that shared state, so they need
 * DataCenterInitialized to be true first. Each finished pull or push recounts the permanent
 * boosters.
 */
using UnityEngine;
using NorneRel;
using NorneRel.Data;

public class CoreDataTester : MonoBehaviour
{
    private IDataCenter dataCenter;
    private PlayerProgressDataModule playerProgress; 

    public bool DataCenterInitialized { get; set; }
    public bool FBLoggedIn { get; set; }
    public int PermanentBoosterCount { get; set; }

    private void HandleOnPullFinishEvent(bool success)
    {
        // Only a success is logged, but the count is refreshed after a failed pull as well.
        if (success)
        {
            Debug.Log("Data Center Pull Completed. Success = " + success);
        }

        Refresh();
    }

    private void HandleOnPushFinishEvent(bool success)
    {
        if (success)
        {
            Debug.Log("Data Center Push Completed. Success = " + success);
        }

        Refresh();
    }

    public void InitializePPLSDK()
    {
        DateTimeUtil.Inst.GetDate(DateTimeUtil.TimeStandard.UTCServer, "dd/MM/yyyy", (result, time) => {
            PPLSDK.Init("JewelCubes", "YOUR_GAME_SECRET_KEY", "00.00.00", success => {
                dataCenter = Services.GetService<IDataCenter>();
                dataCenter.OnPullFinishEvent += HandleOnPullFinishEvent;
                dataCenter.OnPushFinishEvent += HandleOnPushFinishEvent;

        	    playerProgress = new PlayerProgressDataModule(dataCenter);
                playerProgress.SetSyncMode(SyncMode.ONLINE);   
                playerProgress.Data = new UserProgress();
    		
        		DataCenterInitialized = true;
            }, null);
        });
    }

    public void Pull()
    {
        dataCenter.Pull();
    }

    public void Save()
    {
        // Each call appends another identical entry, so the count grows by one per save once it is
        // refreshed.
        playerProgress.Data.PermanentBoosterList.Add("test_booster");
        playerProgress.Save();
    }

    public void Push()
    {
        dataCenter.Push();
    }

    public void Refresh()
    {
        PermanentBoosterCount = playerProgress.Data.PermanentBoosterList.Count;
    }
}

/*
 * Scene-persistent singleton that loads player progress from PPLSDK.PlayerProgressStore, owns the
 * UserProgressController built on it, and forwards the controller's unlock, score and play count
 * events back to the store. When the store reports a progress change, the model is rebuilt and
 * handed to the controller, which revalidates it. Initialize must run before Controller is used,
 * since the field stays null until then.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserProgressHandler : MonoBehaviour {

    public UserProgressController Controller;
    private static UserProgressHandler instance;

    private UserProgress userProgress;
    public float timeOutLimit = 20f;

    /// <summary>
    /// The most recent Awake sets the instance field, and the object survives scene loads.
    /// </summary>
    private void Awake() {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    
    
    private void Update() {
    
    }

    /// <summary>
    /// Creates a fresh host object when none exists yet; Initialize still has to be called on it.
    /// </summary>
    public static UserProgressHandler GetInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject("UserProgressHandler");
            instance = go.AddComponent<UserProgressHandler>();
        }
        return instance;
    }

    public int GetLastUnlockedWorldIdCallback(){
        return Controller.GetLastUnlocedkWorldId();
    }

    public void Initialize(AdventureData adventureData, List<LevelData> levelData)
    {
        userProgress = new UserProgress();
        userProgress.GenerateFromPlayerProgress(PPLSDK.PlayerProgressStore.GetPlayerProgress());
        PPLSDK.PlayerProgressStore.PlayerProgressChanged +=PlayerProgressChangedCallback;
        PPLSDK.PlayerProgressStoreChangedEvent += PlayerProgressStoreChangedCallback;

        // Validation in the constructor may already unlock nodes, but listeners are attached only
        // afterwards, so those first unlocks are not forwarded to the store.
        Controller = new UserProgressController(userProgress, adventureData, levelData);

        Controller.LevelUnlockEvent += LevelUnlockCallback;
        Controller.SetScoreEvent += SetScoreCallback;
        Controller.IncreasePlayCountEvent += IncreasePlayCountCallback;
        Controller.GateUnlockEvent += GateUnlockCallback;

        // add get world unlock delegate
        if(M3SceneManager.HasInstance()){
            M3SceneManager.GetInstance().SetGetLastUnlockedWorldIdCallback(GetLastUnlockedWorldIdCallback);
        }
    }

    public void LevelUnlockCallback(int levelId){
        PPLSDK.PlayerProgressStore.UnlockLevel(levelId);
    }

    public void SetScoreCallback(int levelId, int score, bool forceUpdate){
        PPLSDK.PlayerProgressStore.SetLevelScore(levelId, score, forceUpdate);
    }

    public void GateUnlockCallback(int gateId){
        PPLSDK.PlayerProgressStore.UnlockGate(gateId);
    }

    /// <summary>
    /// Attaches the progress listener to whatever store PPLSDK.PlayerProgressStore now returns.
    /// </summary>
    private void PlayerProgressStoreChangedCallback(){
        PPLSDK.PlayerProgressStore.PlayerProgressChanged +=PlayerProgressChangedCallback;
    }

    /// <summary>
    /// Rebuilds the model from scratch rather than patching it, and SetUserDataModel then
    /// revalidates it.
    /// </summary>
    private void PlayerProgressChangedCallback(){
        userProgress = new UserProgress();
        userProgress.GenerateFromPlayerProgress(PPLSDK.PlayerProgressStore.GetPlayerProgress());
        Controller.SetUserDataModel(userProgress);
    }

    private void IncreasePlayCountCallback(int levelId){
        PPLSDK.PlayerProgressStore.IncreasePlayCount(levelId);
    }
}

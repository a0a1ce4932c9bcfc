/*
 * A scene singleton that survives scene loads and owns the FriendProgressController. It keeps the
 * controller in step with PPLSDK.FriendStore change events and forwards level unlocks and scores
 * to PPLSDK.PlayerProgressStore. Initialize must run before Controller is used.
 */
using UnityEngine;

public class FriendProgressHandler : MonoBehaviour
{
    private static FriendProgressHandler instance;
    public FriendProgressController Controller;
    public float timeOutLimit = 20;

    void Awake()
    {
        // Each Awake takes over the static reference.
        instance = this;
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    void Update()
    {
    }

    public static FriendProgressHandler GetInstance()
    {
        // When no instance exists, a new object is created; AddComponent runs Awake on it.
        if (instance == null)
        {
            GameObject singletonObj = new GameObject("FriendProgressHandler");
            instance = singletonObj.AddComponent<FriendProgressHandler>();
        }
        return instance;
    }

    public void Initialize()
    {
        // Calling this twice subscribes twice. Progress changes also rebuild the idle list, while
        // score changes only replace the score list.
        PPLSDK.FriendStore.FriendLevelProgressChanged += friendProgressChangedCallback;
		PPLSDK.FriendStore.FriendLevelScoreChanged += friendScoreChangedCallback;

		Controller = new FriendProgressController( PPLSDK.FriendStore.GetFriendProgressList(),
                                                 PPLSDK.FriendStore.GetFriendScoreList());
    }

    public void LevelUnlockCallback(int levelId)
    {
        PPLSDK.PlayerProgressStore.UnlockLevel(levelId);
    }

    public void SetScoreCallback(int levelId, int score)
    {
        PPLSDK.PlayerProgressStore.SetLevelScore(levelId, score);
    }

    private void friendProgressChangedCallback()
    {
        Controller.SetFriendProgressList(PPLSDK.FriendStore.GetFriendProgressList());
        Controller.GenerateIdleFriendDict();
    }
    private void friendScoreChangedCallback()
    {
        Controller.SetFriendScoreList( PPLSDK.FriendStore.GetFriendScoreList());
    }
    private void IncreasePlayCountCallback(int levelId)
    {
        PPLSDK.PlayerProgressStore.IncreasePlayCount(levelId);
    }
}

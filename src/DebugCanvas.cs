/*
 * Builds a debug-only overlay whose buttons change game state: clearing the cache, changing hearts
 * and gold, unlocking levels and forcing a level win or loss. In debug builds, Start keeps the
 * object alive across scene loads; in other builds it destroys the object. Start then subscribes
 * OnLoadSceneDone, so each loaded scene shows only the panel children meant for it. The panel
 * starts hidden, and the toggle button flips it.
 */
using UnityEngine;
using UnityEngine.UI;
using GameScenes;

public class DebugCanvas : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Button toggleButton;
    [SerializeField]
    private GameObject debugPanel;

    [SerializeField]
    private UnityEngine.UI.Button clearCache;
    [SerializeField]
    private UnityEngine.UI.Button loseHeart;
    [SerializeField]
    private UnityEngine.UI.Button getHeart;
    [SerializeField]
    private UnityEngine.UI.Button gold;
    [SerializeField]
    private UnityEngine.UI.Button unlockAll;
    [SerializeField]
    private UnityEngine.UI.Button unlock;
    [SerializeField]
    private InputField unlockInput;
    [SerializeField]
    private UnityEngine.UI.Button win1;
    [SerializeField]
    private UnityEngine.UI.Button win2;
    [SerializeField]
    private UnityEngine.UI.Button win3;
    [SerializeField]
    private UnityEngine.UI.Button lose;

    void Start()
    {
        if (Debug.isDebugBuild)
        {
            DontDestroyOnLoad(gameObject);
            debugPanel.SetActive(false);
            SceneManager.inst.OnLoadSceneDoneCallback += OnLoadSceneDone;
            // Applies the child filter once at startup as if MainScene had just loaded.
            OnLoadSceneDone("MainScene");
            ButtonsAddListener();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void ButtonsAddListener()
    {
        toggleButton.onClick.AddListener(OnToggleButton);
        clearCache.onClick.AddListener(() => Caching.CleanCache());
        loseHeart.onClick.AddListener(() => UserItemHandler.GetInstance().Controller.UseHeart(1u));
        getHeart.onClick.AddListener(() => UserItemHandler.GetInstance().Controller.AddHeart(1u));
        gold.onClick.AddListener(() => PPLSDK.GoldStore.GiveGold(10));
        unlockAll.onClick.AddListener(() =>
        {
            Main.IsFromLoaderScene = false;
            // Every level is locked before all are unlocked, so the unlock starts from a uniform
            // state, and then LevelSelect is loaded again.
            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevel();
            SceneManager.inst.LoadScene("LevelSelect", false, true);
        });
        unlock.onClick.AddListener(() =>
        {
            // Only an empty field is skipped; any other text is handed to int.Parse after all
            // levels have already been locked.
            if(string.IsNullOrEmpty(unlockInput.text)) return;

            UserProgressHandler.GetInstance().Controller.LockAllLevel();
            UserProgressHandler.GetInstance().Controller.UnlockAllLevelToLevelId(int.Parse(unlockInput.text));
            SceneManager.inst.LoadScene("LevelSelect", false, true);
        });
        win1.onClick.AddListener(() =>
        {
            // Each win button sets the board score to one entry of the level's scoreTarget array
            // (index 0, 1 or 2), then pushes a GameManagerEvent.Clear message through
            // SceneManager.
            GameSceneManager.boardManager.Score = GameSceneManager.inst.CurrentLevelData.scoreTarget[0];
            var messageData = new MessageData() { To = 4, From = 4, EventType = (int)GameManagerEvent.Clear};
            SceneManager.inst.PushMessageData(messageData);
        });
        win2.onClick.AddListener(() =>
        {
            GameSceneManager.boardManager.Score = GameSceneManager.inst.CurrentLevelData.scoreTarget[1];
            var messageData = new MessageData() { To = 4, From = 4, EventType = (int)GameManagerEvent.Clear };
            SceneManager.inst.PushMessageData(messageData);
        });
        win3.onClick.AddListener(() =>
        {
            GameSceneManager.boardManager.Score = GameSceneManager.inst.CurrentLevelData.scoreTarget[2];
            var messageData = new MessageData() { To = 4, From = 4, EventType = (int)GameManagerEvent.Clear };
            SceneManager.inst.PushMessageData(messageData);
        });
        lose.onClick.AddListener(() =>
        {
            // Sends MoveOut instead of Clear, with the same To and From values, and leaves the
            // score untouched.
            var messageData = new MessageData() { To = 4, From = 4, EventType = (int)GameManagerEvent.MoveOut};
            SceneManager.inst.PushMessageData(messageData);
        });
    }

    void OnLoadSceneDone(string sceneName)
    {
        Transform t = null;
        for (int i = 0; i < debugPanel.transform.childCount; i++)
        {
            t = debugPanel.transform.GetChild(i);
            // A child stays visible only when its name is a substring of the scene name, e.g. a
            // child named Level is shown for LevelSelect and hidden for MainScene.
            t.gameObject.SetActive(sceneName.Contains(t.name));
        }
    }

    void OnToggleButton()
    {
        debugPanel.SetActive(!debugPanel.activeSelf);
    }
}

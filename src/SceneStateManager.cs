/*
 * Tracks the current screen or popup and keeps a stack of visited scene states. It also turns back
 * and menu key presses into messages, queued in OutputMessageList for other components to collect
 * by destination. Init must run first because it creates the list and the stack. Some methods
 * check _isInit, but SetCurrentSceneState, ResetSceneState, SwitchToPreviousScene and
 * ClearMessageData use the list or stack without checking. Update polls keys and calls
 * PressBackButton, which chooses a destination and an event from CurrentScene and queues at most
 * one pending message per destination. Setting a new current scene drops every pending message.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static partial class SceneStateManager
{
    /// <summary>
    /// Pending outgoing messages. Consumers read their own with GetMessageDataListFromDestination
    /// and remove them with ClearMessageDataFromDestination. The list is created only in Init, so
    /// it is null before then.
    /// </summary>
    public static List<MessageData> OutputMessageList { get; private set; }

    public enum SceneEvent
    {
        Open,
        Close,
        GotoScene,
        CloseApp,
        Cancel,
        Quit,
        /// <summary>
        /// GameStart takes its number from another enum's START, so casting it to int for
        /// MessageData.EventType gives that same event code.
        /// </summary>
        GameStart = (int)GameScenes.GAMESCENEMANAGER_EVENT_TYPE.START
    }

    public enum SceneStateType
    {
        SceneManager,
        WelcomeScene,
        OptionScene,
        LanguageScene,
        HowToPlayScene,
        LoginFailScene,
        AdventureScene,
        BriefingScene,
        InstructionScene,
        ShopPopup,
        BoosterExplanationScene,
        MessageCenterPopup,
        GamePlayScene,
        EngageGameBooster,
        AdvertisementScene,
        GoldStorePopup,
        Idle,
        HeartRefillPopup,
        FailConfirmation,
        BoosterActive,
        WinPopupSummary,
        FailPopupSummary,
        CreditScene,
        BoosterUnlock,
        GiveupComfirmPopup,
        AdventCalendarScene,
        StarterPackagePopup,
        FirstFacebookPrompPopup,
        ChapterGatePopup,
        ComingSoonPopup,
        GenericMessagePopup,
        ProgressBarPopup,
        WeekendRewardPopup,
        EntryWeeklyChallengePopup,
        // Receivers on the direct channel (SceneManager.PushMessageData).
        GameManager = SceneState.GameScreen,
        /// <summary>
        /// GameScene has the same value as GameManager, so the two compare equal and cannot be told
        /// apart at run time.
        /// </summary>
        GameScene = GameManager,
        LevelSelectGUI = SceneState.LevelSelect,
        Popup = SceneState.Popup,
    }

    private static bool _isInit = false;

    /// <summary>
    /// Visited scene states with the most recent on top. SetCurrentSceneState pushes onto it and
    /// SwitchToPreviousScene pops from it.
    /// </summary>
    private static System.Collections.Generic.Stack<SceneStateType> _sceneStateHistory;

    public static SceneStateType CurrentScene { get; private set; }
    public static SceneStateType PreviousScene { get; private set; }

    /// <summary>
    /// While true, Update ignores key presses. It is set from outside this class.
    /// </summary>
    public static bool IsLoading { get; set; }

    /// <summary>
    /// IsLoading is reset on every call, but the list, the history and the scene fields are only
    /// built on the first call. Later calls therefore keep the existing history and messages. The
    /// history starts with a single SceneManager entry.
    /// </summary>
    public static void Init()
    {
        IsLoading = false;
        if (!_isInit)
        {
            Utils.LogWarning("SceneStateManager.Init() Call");
            OutputMessageList = new List<MessageData>();
            CurrentScene = SceneStateType.SceneManager;
            PreviousScene = SceneStateType.SceneManager;
            _sceneStateHistory = new System.Collections.Generic.Stack<SceneStateType>();
            _sceneStateHistory.Push(CurrentScene);
            _isInit = true;
            IsLoading = false;
        }
    }

    public static void ClearMessageData()
    {
        OutputMessageList.Clear();
    }

    /// <summary>
    /// GetMessageDataListFromDestination returns a separate list, so removing from
    /// OutputMessageList inside this loop does not disturb the enumeration.
    /// </summary>
    public static void ClearMessageDataFromDestination(int messageDestination)
    {
        if (_isInit)
        {
            Utils.LogWarning("SceneStateManager.ClearMessageDataFromDestination() messageDestination: " + messageDestination);
            List<MessageData> messageList = GetMessageDataListFromDestination(messageDestination);
            foreach(MessageData message in messageList)
            {
                OutputMessageList.Remove(message);
            }
        }
    }

    /// <summary>
    /// PreviousScene takes the old CurrentScene value, not the entry below the top of the stack.
    /// </summary>
    public static void SetCurrentSceneState(SceneStateType state)
    {
        Utils.LogWarning("SceneStateManager.SetCurrentSceneState() NewState: " + state.ToString());
        PreviousScene = CurrentScene;
        CurrentScene = state;

        int i = 1;
        foreach (var scene in _sceneStateHistory)
        {
            Utils.LogWarning("SceneStateManager.SetCurrentSceneState() SceneStateHistory B4 Push: " + i + " : " + scene);
            i++;
        }

        // This is to prevent the history from accumulating
        if (_sceneStateHistory.Count > 0)
        {
            // Stack.ToArray returns items in pop order, so list[0] is the top of the stack.
            SceneStateType[] list = _sceneStateHistory.ToArray();
            if (list[0] != CurrentScene)
            {
                _sceneStateHistory.Push(CurrentScene);
            }
        }
        else
        {
            _sceneStateHistory.Push(CurrentScene);
        }

        i = 1;
        foreach (var scene in _sceneStateHistory)
        {
            Utils.LogWarning("SceneStateManager.SetCurrentSceneState() SceneStateHistory After Push: " + i + " : " + scene);
            i++;
        }

        // Every pending message is dropped, including those for other destinations, so anything
        // not consumed before a scene change is lost.
        ClearMessageData();
    }

    /// <summary>
    /// Only PreviousScene changes. The history stack and CurrentScene are left as they are.
    /// </summary>
    public static void SetPreviousSceneState(SceneStateType state)
    {
        Utils.LogWarning("SceneStateManager.SetPreviousSceneState() NewState: " + state.ToString());
        PreviousScene = state;
    }

    /// <summary>
    /// Empties the history but leaves CurrentScene and PreviousScene unchanged. Until a scene is
    /// set again, SwitchToPreviousScene has nothing to pop.
    /// </summary>
    public static void ResetSceneState()
    {
        Utils.LogWarning("SceneStateManager.ResetSceneState()");
        _sceneStateHistory.Clear();
    }

    /// <summary>
    /// Pops the current entry and makes the new top current. It neither reads nor updates
    /// PreviousScene and does not clear messages. For example, [ShopPopup, Welcome, SceneManager]
    /// becomes [Welcome, SceneManager] with CurrentScene set to Welcome.
    /// </summary>
    public static void SwitchToPreviousScene()
    {
        Utils.LogWarning("SceneStateManager.SwitchToPreviousScene() PreviousScene: " + PreviousScene.ToString());

        int i = 1;
        foreach (var scene in _sceneStateHistory)
        {
            Utils.LogWarning("SceneStateManager.SwitchToPreviousScene() SceneStateHistory : " + i + " : " + scene);
            i++;
        }

        if (_sceneStateHistory.Count > 0)
        {
            _sceneStateHistory.Pop();

            // With a single entry, the pop empties the stack and CurrentScene keeps its old value.
            if (_sceneStateHistory.Count > 0)
            {
                CurrentScene = _sceneStateHistory.Peek();
            }
            Utils.LogWarning("SceneStateManager.SwitchToPreviousScene() CurrentScene: " + CurrentScene.ToString());
        }
    }

    /// <summary>
    /// Returns a new list built by ToList, or null before Init. Callers should check for null.
    /// </summary>
    public static List<MessageData> GetMessageDataListFromDestination(int messageDestination)
    {
        if (_isInit)
        {
            return OutputMessageList.Where(m => m.To == messageDestination).ToList<MessageData>();
        }
        return null;
    }

    /// <summary>
    /// Only logs. No message is queued for the menu key.
    /// </summary>
    public static void PressMenuButton()
    {
        if (_isInit)
        {
            Utils.LogWarning("SceneStateManager.PressMenuButton() Call ");
            Utils.LogWarning("SceneStateManager.PressMenuButton() CurrentScene: " + CurrentScene.ToString());
            // No menu button for the time being
        }
    }

    /// <summary>
    /// Most popups and overlays receive Close addressed to themselves. Welcome and Adventure
    /// receive CloseApp. GamePlay receives Open carrying GiveupComfirmPopup as data, which asks the
    /// game screen to show the give-up confirmation. Any scene without a case produces no message.
    /// </summary>
    public static void PressBackButton()
    {
        if (_isInit)
        {
            Utils.LogWarning("SceneStateManager.PressBackButton() Call ");
            Utils.LogWarning("SceneStateManager.PressBackButton() CurrentScene: " + CurrentScene.ToString());
            switch (CurrentScene)
            {
                case SceneStateType.WelcomeScene:
                    AddMessageDataToOutputList((int)Target.Welcome, SceneEvent.CloseApp, SceneStateType.WelcomeScene);
                    break;
                case SceneStateType.AdventureScene:
                    AddMessageDataToOutputList((int)Target.Adventure, SceneEvent.CloseApp, SceneStateType.AdventureScene);
                    break;
                case SceneStateType.GamePlayScene:
                    AddMessageDataToOutputList((int)Target.GamePlay, SceneEvent.Open, SceneStateType.GiveupComfirmPopup);
                    break;
                case SceneStateType.GiveupComfirmPopup:
                    AddMessageDataToOutputList((int)Target.GiveupComfirmPopup, SceneEvent.Close, SceneStateType.GiveupComfirmPopup);
                    break;
                case SceneStateType.ShopPopup:
                    AddMessageDataToOutputList((int)Target.ShopPopup, SceneEvent.Close, SceneStateType.ShopPopup);
                    break;
                case SceneStateType.HeartRefillPopup:
                    AddMessageDataToOutputList((int)Target.HeartRefillPopup, SceneEvent.Close, SceneStateType.HeartRefillPopup);
                    break;
                case SceneStateType.GoldStorePopup:
                    AddMessageDataToOutputList((int)Target.GoldStorePopup, SceneEvent.Close, SceneStateType.GoldStorePopup);
                    break;
                case SceneStateType.StarterPackagePopup:
                    AddMessageDataToOutputList((int)Target.StarterPackagePopup, SceneEvent.Close, SceneStateType.StarterPackagePopup);
                    break;
                case SceneStateType.FirstFacebookPrompPopup:
                    AddMessageDataToOutputList((int)Target.FirstFacebookPromptPopup, SceneEvent.Close, SceneStateType.FirstFacebookPrompPopup);
                    break;
                case SceneStateType.MessageCenterPopup:
                    AddMessageDataToOutputList((int)Target.MessageCenterPopup, SceneEvent.Close, SceneStateType.MessageCenterPopup);
                    break;
                case SceneStateType.HowToPlayScene:
                    AddMessageDataToOutputList((int)Target.HowToPlay, SceneEvent.Close, SceneStateType.HowToPlayScene);
                    break;
                case SceneStateType.BriefingScene:
                    AddMessageDataToOutputList((int)Target.BriefingScene, SceneEvent.Close, SceneStateType.BriefingScene);
                    break;
                case SceneStateType.ChapterGatePopup:
                    // The chapter gate popup is closed through the AdventureCheckpoint target
                    // rather than a target with its own name.
                    AddMessageDataToOutputList((int)Target.AdventureCheckpoint, SceneEvent.Close, SceneStateType.ChapterGatePopup);
                    break;
                case SceneStateType.OptionScene:
                    AddMessageDataToOutputList((int)Target.Setting, SceneEvent.Close, SceneStateType.OptionScene);
                    break;
                case SceneStateType.BoosterExplanationScene:
                    AddMessageDataToOutputList((int)Target.BoosterExplanation, SceneEvent.Close, SceneStateType.BoosterExplanationScene);
                    break;
                case SceneStateType.ComingSoonPopup:
                    AddMessageDataToOutputList((int)Target.ComingSoonPopup, SceneEvent.Close, SceneStateType.ComingSoonPopup);
                    break;
                case SceneStateType.ProgressBarPopup:
                    AddMessageDataToOutputList((int)Target.ProgressBarPopup, SceneEvent.Close, SceneStateType.ProgressBarPopup);
                    break;
                case SceneStateType.WeekendRewardPopup:
                    AddMessageDataToOutputList((int)Target.WeekendRewardPopup, SceneEvent.Close, SceneStateType.WeekendRewardPopup);
                    break;
                case SceneStateType.EntryWeeklyChallengePopup:
                    AddMessageDataToOutputList((int)Target.EntryWeeklyChallengePopup, SceneEvent.Close, SceneStateType.EntryWeeklyChallengePopup);
                    break;
            }
        }
    }

    /// <summary>
    /// GetKeyDown is true only on the frame a key goes down, so this must run every frame to catch
    /// presses. Nothing is handled while Idle, while loading, or before Init.
    /// </summary>
    public static void Update()
    {
        if ((CurrentScene != SceneStateType.Idle) && _isInit && (!IsLoading))
        {
            //Check if Android Back Button
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                PressBackButton();
            }//Check if Android Menu Button
            else if (Input.GetKeyDown(KeyCode.Menu))
            {
                PressMenuButton();
            }

            //Check if Editor
            if (Application.isEditor)
            {
                if (Input.GetKeyDown(KeyCode.A))
                {
                    PressMenuButton();
                }
                else if (Input.GetKeyDown(KeyCode.S))
                {
                    PressBackButton();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing if a message for the same destination is already pending. Repeated presses
    /// before the consumer reads its messages queue only the first message, even if a later press
    /// would carry a different event. Data is a one-element list holding the scene state value.
    /// </summary>
    private static void AddMessageDataToOutputList(int destination, SceneEvent eventType, SceneStateType sceneState)
    {
        if (OutputMessageList.FirstOrDefault(m => m.To == destination) == null)
        {
            Utils.LogWarning("SceneStateManager.AddMessageDataToOutputList() destination: " + destination + " event: " + eventType.ToString() + " SceneType: " + sceneState.ToString());
            MessageData message = new MessageData();
            message.From = (int)Target.SceneManager;
            message.To = destination;
            message.EventType = (int)eventType;
            List<object> dataList = new List<object>();
            dataList.Add(sceneState);
            message.Data = dataList; 
            OutputMessageList.Add(message);
        }
    }
}

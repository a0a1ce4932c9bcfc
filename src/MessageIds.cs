using S = SceneStateManager.SceneStateType;
using E = GameScenes.GAMESCENEMANAGER_EVENT_TYPE;

// Message-routing ids. MessageData.To and EventType are ints; every id holds the number its
// receiver tests for, and the names of one receiver share one value.
// Direct channel, SceneManager.PushMessageData: To picks the receiver (SceneStateManager.SceneState).
// The game manager is 4; its events are GAMESCENEMANAGER_EVENT_TYPE: 1 resume, 2 pause, 3 no move,
// 4 win, 5 lose, 6 start, 7 shuffle, 9 extra moves, 11 hide the GUI. LevelSelect takes
// LevelSelect.EventType.
// Back-key channel, SceneStateManager.OutputMessageList: Target is the destination each screen polls,
// mostly its SceneStateType number; the events are SceneStateManager.SceneEvent.

public static partial class SceneStateManager
{
	public static class SceneState
	{
		public const int SceneManager = (int)S.SceneManager;
		public const int GameScreen = 4;
		public const int LevelSelect = (int)S.AdventureScene;
		/// <summary>PopupInSceneManager; no screen state has this number.</summary>
		public const int Popup = 99;
	}

	public static class SceneStateDestination
	{
		public const int BoardSystem = SceneState.GameScreen;
		public const int PopupMessage = SceneState.Popup;
		public const int EntryWeeklyChallengePopup = (int)S.EntryWeeklyChallengePopup;
	}

	public static class MessageDestination
	{
		public const int UseInSceneMapChapter = (int)S.AdventureScene;
	}
}

public enum Target
{
	SceneManager = (int)S.SceneManager,
	Welcome = (int)S.WelcomeScene,
	Setting = (int)S.OptionScene,
	/// <summary>Not HowToPlayScene's 4: the game manager polls 4 and clears it every frame.</summary>
	HowToPlay = (int)S.InstructionScene,
	Adventure = SceneStateManager.MessageDestination.UseInSceneMapChapter,
	BriefingScene = (int)S.BriefingScene,
	ShopPopup = (int)S.ShopPopup,
	BoosterExplanation = (int)S.BoosterExplanationScene,
	MessageCenterPopup = (int)S.MessageCenterPopup,
	/// <summary>GoldStorePopup polls 12.</summary>
	GoldStorePopup = 12,
	HeartRefillPopup = (int)S.HeartRefillPopup,
	GiveupComfirmPopup = (int)S.GiveupComfirmPopup,
	FirstFacebookPromptPopup = (int)S.FirstFacebookPrompPopup,
	AdventureCheckpoint = (int)S.ChapterGatePopup,
	ComingSoonPopup = (int)S.ComingSoonPopup,
	ProgressBarPopup = (int)S.ProgressBarPopup,
	WeekendRewardPopup = (int)S.WeekendRewardPopup,
	EntryWeeklyChallengePopup = SceneStateManager.SceneStateDestination.EntryWeeklyChallengePopup,
	/// <summary>StarterPackagePopup polls 40.</summary>
	StarterPackagePopup = 40,
	GamePlay = (int)S.GameManager
}

public static class SceneType
{
	public const int GameScreen = SceneStateManager.SceneState.GameScreen;
	public const int MapScreen = SceneStateManager.SceneState.LevelSelect;
	public const int OptionScene = (int)S.OptionScene;
	public const int MessageCenterPopup = (int)S.MessageCenterPopup;
	public const int WEEKEND_POPUP_REWARD = (int)Target.WeekendRewardPopup;
}

public static class SceneEvent
{
	public const int Close = (int)SceneStateManager.SceneEvent.Close;
}

public static class SceneEventDef
{
	public const int Resume = (int)E.RESUME;
	public const int Close = (int)SceneStateManager.SceneEvent.Close;
}

/// <summary>
/// Events for the map's own destination; nothing in the game sends the first two.
/// </summary>
public enum MapSceneMessage
{
	Option = (int)SceneStateManager.SceneEvent.Open,
	OpenWelcomeScreen = (int)SceneStateManager.SceneEvent.GotoScene
}

public enum NormalSceneMessage
{
	CloseApp = (int)SceneStateManager.SceneEvent.CloseApp
}

public enum GameManagerEvent
{
	Clear = (int)E.WIN,
	MoveOut = (int)E.LOSE
}

public enum BasicMessageEvent
{
	CLOSE_POPUP = (int)SceneStateManager.SceneEvent.Close,
	/// <summary>Sent on every close of the fail popup; the game manager has no case for it.</summary>
	CONFIRM_POPUP = (int)E.QUIT,
	CONFIRM_POPUP_VIDEO = (int)E.ADDGAMECONSTRAINT
}

namespace GameScenes
{
	public static class Destination
	{
		public const int MAIN_GAME = SceneStateManager.SceneState.GameScreen;
		public const int SYSTEM = SceneStateManager.SceneState.SceneManager;
		public const int STARTER_PACKAGE_POPUP = (int)Target.StarterPackagePopup;
	}
}

public partial class SceneManager
{
	public enum SceneID
	{
		GameScene = SceneStateManager.SceneState.GameScreen,
		HowToPlayPopup = (int)S.HowToPlayScene
	}

	public enum SceneIndex
	{
		GameScene = SceneStateManager.SceneState.GameScreen
	}

	public enum SceneName
	{
		InsideGame = SceneStateManager.SceneState.LevelSelect,
		MapParchment = (int)S.ChapterGatePopup
	}

	/// <summary>
	/// CloseCurrent, sent when the chapter gate closes, makes the map unlock the chapter it can pass.
	/// </summary>
	public enum SceneEvent
	{
		CloseCurrent = (int)LevelSelect.EventType.UnlockNewChapter
	}

	public enum GameEvent
	{
		EnableFirstClick = (int)E.START
	}

	public enum ScenceMessageControl
	{
		GamePlayScene = SceneStateManager.SceneState.GameScreen,
		PopupHalloween = SceneStateManager.SceneState.Popup
	}

	public enum SceneEventMessageControl
	{
		Close = (int)E.RESUME,
		Win = (int)E.WIN,
		Fail = (int)E.LOSE
	}
}

public partial class MessageData
{
	public static class ID
	{
		public const int SceneManager = SceneStateManager.SceneState.SceneManager;
		public const int PopupInScene = SceneStateManager.SceneState.Popup;
	}

	public static class Event
	{
		public const int Spawn = 0;
		public const int SpawnSpecialPopup = 1;
		public const int Despawn = 2;
	}

	public static class SceneEvent
	{
		public const int Close = (int)SceneStateManager.SceneEvent.Close;
	}

	/// <summary>
	/// GooglePlayServiceManager's queue. The map polls MapScene, which gets both the sign-in and the
	/// sign-out results.
	/// </summary>
	public static class MessageDestination
	{
		public const int PLAY_SERVICE = 0;
		public const int CONTROLLER = 1;
		public const int PLAYER_STATE = 2;
		public const int MapScene = PLAYER_STATE;
	}

	public static class MessageEventType
	{
		public const int GPS_LOGIN_SUCCESS = 1;
		public const int GPS_LOGIN_FAIL = 2;
		public const int GPS_SIGN_OUT = 3;
		public const int GPS_UNLOCKACHIEVEMENT_SUCCESS = 4;
		public const int GPS_UNLOCKACHIEVEMENT_FAIL = 5;
		public const int GPS_INCREMENTACHIEVEMENT_SUCCESS = 6;
		public const int GPS_INCREMENTACHIEVEMENT_FAIL = 7;
		public const int GPS_SHOWACHIEVEMENT_FAIL = 8;
		public const int GooglePlayAPIConnectFinish = GPS_LOGIN_SUCCESS;
		public const int GooglePlaySignOutFinish = GPS_SIGN_OUT;
	}
}

public partial class LevelSelect
{
	/// <summary>
	/// Events LevelSelect.MessageReciever handles; a popup's Close (1) shows the map GUI again.
	/// </summary>
	public enum EventType
	{
		SetGUIEnable = 1,
		SetGUIDisable,
		DoReInit,
		UnlockNewChapter,
		InvitationSendSuccess,
		SocialStateChangedInPopup,
		SocialStateChangedNotInPopup
	}
}

namespace GameScenes
{
	public partial class GameSceneManager
	{
		/// <summary>
		/// GameReset, sent when the no-move animation ends, makes the game shuffle the board.
		/// </summary>
		public enum MessageType
		{
			GameReset = (int)GAMESCENEMANAGER_EVENT_TYPE.NOMOREMOVE
		}
	}
}

// UI state and setting enums shared by the scenes, popups and GUI parts. Values that go into
// Animator integers ("MainState", "SubState", "Current State") follow member order.

public enum GUIMainState
{
	FlyOut,
	FlyIn,
	ActiveIdle
}

public enum GUISubState
{
	None,
	GoalReminder
}

/// <summary>
/// Held by AnimatedSprite2D and SwitchSprite; no state is named by the code.
/// </summary>
public enum IndependentGUIState
{
}

public enum GUIAniState
{
	INACTIVE,
	ACTIVE
}

/// <summary>
/// 0, the state a new button starts in, is NORMAL.
/// </summary>
public enum CLICK_STATE
{
	NORMAL,
	UP,
	DOWN,
	DISABLED
}

public enum SWITCH_STATE
{
	ON,
	OFF
}

/// <summary>
/// Parsed by name, ignoring case, from transition XML.
/// </summary>
public enum TRANS_TYPE
{
	NONE,
	POSITION,
	ROTATION,
	SCALE,
	COLOR,
	NUMBER,
	GLOBAL_POSITION,
	NUMBER_TEXTCTRL,
	PARENT
}

/// <summary>
/// (int) indexes AudioManager.bgm; NONE is the "no music" sentinel and indexes nothing. A level's
/// bgm text is parsed to a member name.
/// </summary>
public enum BGM
{
	NONE = -1,
	WELCOME_SCENE,
	GAMEPLAY,
	WIN,
	LOSE
}

public enum GameSettingSwtichType
{
	None,
	Music,
	Sound
}

/// <summary>
/// Where start-up goes for the player's furthest level; read by name from ComebackSequenceData.xml.
/// </summary>
public enum ComebackSequenceTo
{
	None,
	BriefPopup,
	GameScene,
	AssetBundleWarning
}

/// <summary>
/// The three "checking" names are one state.
/// </summary>
public enum InternetStatus
{
	Checking,
	CheckingConnectivity = Checking,
	IsChecking = Checking,
	Connected,
	NoConnectivity,
	BadInternet
}

/// <summary>
/// Scene names; ToString gives the name SceneManager.LoadScene takes.
/// </summary>
public enum SceneEnum
{
	LevelSelect
}

public static class LevelConstraintDef
{
	public const TALRORALevelData.CONSTRAINT Move = TALRORALevelData.CONSTRAINT.MoveCount;
}

/// <summary>
/// Sender and receiver ids of the tutorial's messages to the game scene.
/// </summary>
public static class MessageChanel
{
	public const int Tutorial = 1;
	public const int StageSceneController = 2;
}

// Tutorial enums; tutorial XML names the members.
public enum TutorialAnimType
{
	Popup,
	Hint,
	Text,
	Sprite,
	SetupPositionAndPlayAnimation,
	PlayStateAnimationOnly,
	SetupObjectPositionAndPlayAnimation
}

/// <summary>
/// (int) indexes TutorialManager's sprite prefabs; the name is the sprite's asset key.
/// </summary>
public enum TutorialAnimSpriteType
{
	NewBie1
}

public enum TutorialAnimPositionType
{
	Center,
	TopLeft,
	World,
	BottomLeft
}

public enum TutorialPrefabPositionType
{
	BoardPosition,
	BoardPositionFlipX,
	WorldPosition,
	LocalPosition
}

/// <summary>
/// Defines the numeric ids 1 through 51 that name the program's managers, popups, scene objects and
/// utilities. They are plain int constants, so the compiler checks neither how they are used nor
/// whether they are unique. Every current value is distinct and the run has no gaps. A new id needs
/// a number not already taken, such as 52, or two names become indistinguishable wherever ids are
/// compared. Because they are const, their values are copied into compiled callers, so a changed
/// number reaches other assemblies only after those are rebuilt.
/// </summary>
public class MessageDefinition
{
    public const int BOARD_MANAGER = 1;
    public const int CUBES_MANAGER = 2;
    public const int LEVEL_MANAGER = 3;
    public const int GAMESCENE_MANAGER = 4;
    public const int LEVELSELECT_MANAGER = 5;
    public const int POPUP_MANAGER = 6;
    public const int CUBE_OBJECT = 7;
    public const int OBSTACLE_OBJECT = 8;
    public const int PORTAL_OBJECT = 9;
    public const int PORTAL_MANAGER = 10;
    public const int PURCHASE_UTILITY = 11;
    public const int GOLDSTORE_POPUP = 12;
	public const int CHARTBOOST_UTILITY = 13;
	public const int SERVER_USER_MANAGER = 14;
	public const int ADSVERTISMENT_UTILITY = 15;
    public const int SCENESTATE_MANAGER = 16;
	public const int WELCOME_SCENE = 17;
	public const int FLURRY_UTILITY = 18;
	public const int TAPJOY_UTILITY = 19;
	public const int OPTION_POPUP = 20;
    public const int LANGUAGE_POPUP = 21;
	public const int HOWTOPLAY_POPUP = 22;
	public const int ERROR_POPUP = 23;
	public const int BRIEF_POPUP = 24;
	public const int INFO_POPUP = 25;
	public const int SHOP_POPUP = 26;
	public const int CONFIRMBUYCHARM_POPUP = 27;
	public const int MAIL_POPUP = 28;
	public const int HEARTREFILL_POPUP = 29;
    public const int BOOSTER_MANAGER = 30;
	public const int SCENE_MANAGER = 31;
	public const int CONGRATSBUYCHARM_POPUP = 32;
	public const int SERVERDOWN_POPUP = 33;
    public const int CREDIT_POPUP = 34;
	public const int UNLOCK_BOOSTER_POPUP = 35;
    public const int LEVEL_SELECT_GUI = 36;
    public const int FRIEND_PROGRESS_HANDLER = 37;
    public const int TUTORIAL_MANAGER = 38;
	public const int GIVEUP_POPUP = 39;
    public const int STARTERPACK_POPUP = 40;
    public const int FIRST_FACEBOOK_POPUP = 41;
    public const int MESSAGE_CENTER_POPUP = 42;
    public const int CHAPTER_GATE_POPUP = 43;
    public const int BOOSTERINFO_POPUP = 44;
    public const int ACHIEVEMENT_MANAGER = 45;
    public const int GOOGLE_PLAY_SERVICE_MANAGER = 46;
    public const int COMING_SOON_POPUP = 47;
    public const int GENERIC_MESSAGE_POPUP = 48;
    public const int PROGRESSBAR_POPUP = 49;
    public const int WEEKENDREWARD_POPUP = 50;
    public const int ENTRYWEEKLYCHALLENGE_POPUP = 51;
}

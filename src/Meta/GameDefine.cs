/// <summary>
/// The Play Games message queue as the achievement manager reads it: its destination and the event
/// types GooglePlayServiceManager writes there.
/// </summary>
public static class GameDefine
{
	public static class MessageDestinationDefinition
	{
		public const int Achievement = MessageData.MessageDestination.CONTROLLER;
	}

	public enum PlayServiceEventType
	{
		LOGIN_SUCCESS = MessageData.MessageEventType.GPS_LOGIN_SUCCESS,
		LOGIN_FAIL = MessageData.MessageEventType.GPS_LOGIN_FAIL,
		ACHIEVEMENT_UNLOCK_SUCCESS = MessageData.MessageEventType.GPS_UNLOCKACHIEVEMENT_SUCCESS
	}
}

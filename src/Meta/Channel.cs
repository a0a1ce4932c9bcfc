/// <summary>Debug output channels; DebugEx prints a channel whose flag is enabled.</summary>
[System.Flags]
public enum Channel
{
	NotificationManager = 1,
	Errors = 2,
	InternetChecker = 4,
	GoldTransactionSyncWorker = 8,
	PPLSDKCallbacks = 16
}

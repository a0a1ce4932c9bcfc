/// <summary>
/// This is where you will set and increment the SDK version.
/// This is done in its own file so that it is easy to set this version #
/// if you are currently working on a file that the SDK build system is copying.
/// 
/// When incrementing the version #, please update the PPLSDK source code comments with a date and description.
/// </summary>
public class PPLSDKBundleData
{
	// The version # of the SDK's source scripts. To be incremented everytime Android specific edits are made to the source.
	public static string CoreVersion = "1.10.00";
}

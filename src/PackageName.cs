/*
 * Reads the running Android app's package name through JNI by calling getPackageName on Unity's
 * current activity.
 */
using UnityEngine;

public class PackageName
{
	public PackageName ()
	{
	}

	public static string GetPackageName()
	{
		AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = cls.GetStatic<AndroidJavaObject>("currentActivity");
		return currentActivity.Call<string>("getPackageName");
	}
}

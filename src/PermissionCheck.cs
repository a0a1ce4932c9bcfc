using UnityEngine;
using System;

public class PermissionCheck : MonoBehaviour
{
	private static PermissionCheck inst;
	public const string WRITE_EXTERNAL_STORAGE = "android.permission.WRITE_EXTERNAL_STORAGE";
	public const string READ_PHONE_STATE = "android.permission.READ_PHONE_STATE";
	
	event Action<string,bool> onPermissionCheck;
	
	AndroidJavaClass nativePermissionCheck;

    static PermissionCheck()
    {
        GameObject permissionObj = new GameObject("AndroidPermissionCheck");
        inst = permissionObj.AddComponent<PermissionCheck>();
    }

	public static PermissionCheck GetInstance ()
	{
		return inst;
	}
	
	public event Action<string,bool> OnPermissionCheck {
		add {
			onPermissionCheck += value;
		}
		remove {
			onPermissionCheck -= value;
		}
	}
	
	
	void Awake()
	{
		#if UNITY_ANDROID

		nativePermissionCheck = new AndroidJavaClass("obravo.android.checkpermission.CheckAppPermission");
		nativePermissionCheck.CallStatic("Init",new object[]{"AndroidPermissionCheck","PermissionCheckCallback"});

		#endif
	}
	
	public bool HasPermission(string permission)
	{
		#if UNITY_ANDROID
		return nativePermissionCheck.CallStatic<bool>("CheckIfHasPermission",new object[]{permission});
		#else
		return false;
		#endif
	}
	
	public void AskPermission(string permission)
	{
		#if UNITY_ANDROID
		nativePermissionCheck.CallStatic("AskPermission",permission);
		#endif
	}
	
	public void PermissionCheckCallback(string message)
	{
		if(onPermissionCheck != null)
		{
			string[] msg = message.Split("|".ToCharArray());
			
			bool result = bool.Parse(msg[1]);
			
			onPermissionCheck(msg[0],result);
		}
	}
}

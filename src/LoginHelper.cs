/*
 * Wraps PPLSDK login and logout, refreshing user and friend progress data and sending analytics
 * events. Only one pending login callback is stored, in a static field. GetInstance creates a
 * hosting GameObject on first use.
 */
using UnityEngine;

public class LoginHelper : MonoBehaviour
{
    public static event System.Action OnLoginSucessEvent;
    
    private static System.Action<bool> loginCallback;
    private static LoginHelper instance;
    
    public bool IsLoggingIn()
    {
        // True from Login until the SDK reports the result.
        return loginCallback != null;
    }
    
    public void Login( System.Action<bool> loginCallback)
    {
        // A second Login before the first finishes replaces the stored callback, so only the last
        // caller hears the result.
        LoginHelper.loginCallback = loginCallback;
        
        PPLSDK.Login( onLoginCallback);
    }
    
    public void Logout()
    {
        PPLSDK.Logout();
        
        // User progress is rebuilt from the SDK's progress store after logging out.
        updateUserProgressData();

        AnalyticsHelper.getInstance().FBLogout();
        StandardEventWrapper.GetInstance().LogoutEvent();
    }
    
    private void onLoginCallback( bool success)
    {
        if( success)
        {
            AnalyticsHelper.getInstance().FBLogin();
            
            updateUserProgressData();
            updateFriendProgressData();
            
            // Subscribers are told only on success, before the caller's own callback.
            if(OnLoginSucessEvent != null)
                OnLoginSucessEvent();
        }
        
        // The caller is notified on both success and failure. The callback is cleared just before,
        // ending IsLoggingIn.
        System.Action<bool> callback = loginCallback;
        loginCallback = null;
        callback.Invoke( success);
    }
    
    private void updateUserProgressData()
    {
        UserProgress userData = new UserProgress();
        userData.GenerateFromPlayerProgress( PPLSDK.PlayerProgressStore.GetPlayerProgress() );
        UserProgressHandler.GetInstance().Controller.SetUserDataModel( userData );
    }
    
    private void updateFriendProgressData()
    {
        FriendProgressHandler.GetInstance().Initialize();
    }
    
    public static LoginHelper GetInstance()
    {
        // Created on first call and then reused; the new GameObject is not marked to survive scene
        // loads here.
        if( instance == null)
            instance = new GameObject( "LoginHelper").AddComponent<LoginHelper>();
        return instance;
    }
}

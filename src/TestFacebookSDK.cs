/*
 * Test harness that, on Start, sets up a backend handler and logs the status code of one request.
 * The login helpers call PPLSDK.Login and log its state. PPLSDKInitCallback logs in if needed and
 * loads the profile picture onto a new GameObject named "Avata".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestFacebookSDK : MonoBehaviour {
	
	private ISocialHelper social;

	// Use this for initialization
	void Start () {
	    NorneRel.BackendHandler backendHandler = new NorneRel.BackendHandler();
        backendHandler.Init(this, "1", "blablabla", "1.00.00");
        backendHandler.MakeBackendRequest("https://game-test.backend.example/api/v2/users/1/message_count", (result) =>
        {
            Debug.Log("Status Code " + result.StatusCode);
        });
	}

    public void Callback(BackendResult result)
    {
        
    }
	
	// Update is called once per frame
   	void Update () {
	}
	
	/// <summary>
	/// A coroutine: it must be started with StartCoroutine, and it waits one second before logging
	/// in.
	/// </summary>
	public IEnumerator waitToLogin(){
       
		yield return new WaitForSeconds (1.0f);
		
		PPLSDK.Login(LoginCallback);
	}
	
	public void LoginCallback(bool success) {		
        Debug.Log("LoginCallback ::" + success + " IsLoggedIn" + PPLSDK.IsLoggedIn + " AccountId" + PPLSDK.AccountId);
	}
    
    private void PPLSDKInitCallback(bool success)
    {
        Debug.Log("PPLSDKInitCallback ::" + success + " IsLoggedIn" + PPLSDK.IsLoggedIn + " AccountId" + PPLSDK.AccountId);
        if (!PPLSDK.IsLoggedIn)
            PPLSDK.Login(LoginCallback);
        // These lines run straight after the Login call without waiting for LoginCallback, so the
        // picture load is attempted whether or not the login has finished.
        var avata = new GameObject("Avata");
        PPLSDK.SocialHelper.LoadProfilePicture(PPLSDK.SocialHelper.SocialUserId, avata.transform);
    }
}

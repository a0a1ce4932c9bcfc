/*
 * Persists across scene loads as a singleton and drives scene transitions through a three-state
 * machine. LoadScene, accepted only in Normal, records the previous and next names and moves to
 * Destroying; Update then waits for popups to clear, switches to Loading and starts StartLoader,
 * which tears down the old camera, map and RTCamera objects and loads the next scene additively.
 * Meanwhile Update spawns the mini loader shown during Loading, and LoadSceneDone re-finds the new
 * cameras, starts music, initialises the scene, removes the loader and returns to Normal. Each
 * frame it also keeps the pass cameras and overlays aligned with the camera and forwards messages
 * addressed to it.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

// Game Management.
//
// Manage scences awake.
public partial class SceneManager : MonoBehaviour
{
	//	Redefinitions -----------------------------------------
	public enum ScenceState
	{
		Loading, Normal, Destroying
	}
	
	//External objects ----------------
	public static SceneManager inst = null;

	/// <summary>
	/// The active scene's "Camera" object; it is re-found by name after each load, and the pass
	/// objects and overlays are placed relative to it.
	/// </summary>
	public GameObject currentScene = null;

	//	External objects ----------------
	public GameObject pass1;
	public GameObject pass3;
	public GameObject pass4;

	public ScenceState state = ScenceState.Normal;

	public string currentSceneName = null;
	public string previousSceneName = null;

    [HideInInspector]
    public GameObject previousScene = null;

    public Transform miniLoaderPrefab = null; // Progress transition.
	public Transform miniLoaderWorldTransitionPerfab = null; // Progress transition.
	
	Transform miniLoader = null; // Progress transition.
	Transform mapFocusTarget = null;
	Vector3 initPos;

	/// <summary>
	/// A scene named here is never unloaded when a load leaves it.
	/// </summary>
	List<string> keepSceneList = new List<string>()
	{
		"MainScene", "LoaderScene"
	};

    Transform adsLoader = null; // Load an ASD App.
    bool toShowAds = false;
    bool isFading = false;
    /// <summary>
    /// Seconds left in the ads wait after a load; CheckSceneStateMessage only completes a close
    /// request once this reaches zero.
    /// </summary>
    float adsDelayTime = 0;

    Button buttonContinue = null;
    Button buttonNext = null;
    ClickItem buttonLostCubesAds = null;

	Texture2D screenShot = null;

    // -------------------------------
    public event System.Action<string> OnLoadSceneDoneCallback;
    
    void Awake()
    {
        inst = this;
		// Keeps this object alive across scene loads and unloads.
		DontDestroyOnLoad(gameObject);
    }

    void Start()
	{

		initPos = new Vector3(Screen.width * 0.5f , Screen.height * 0.5f , 0);
		Utils.LogWarning("SceneManager:Start() ");

		Prime31.EtceteraAndroid.initTTS();

		string id = SystemInfo.deviceUniqueIdentifier;
		Utils.LogWarning("UID : " + id);

		// Dev platform.
		int version = 0;
		using (AndroidJavaClass ajc = new AndroidJavaClass("android.os.Build$VERSION")) {
			version = ajc.GetStatic<int>("SDK_INT");
		}

        // Picks an alert dialog theme by Android SDK level: one for 21 and above, another for 15
        // to 20, and none at 14 or below.
        if (version >= 21) Prime31.EtceteraAndroid.setAlertDialogTheme(16974374);
        else if (version > 14) Prime31.EtceteraAndroid.setAlertDialogTheme(2);

        // --------------------

        SceneStateManager.Init();
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.SceneManager);
    }

	public void SetCameraPosition(Vector3 newPos)
	{
		currentScene.transform.position = newPos;
		OnChangeCameraPosition();
	}

	public void TranslateCamera(Vector3 diff)
	{
		currentScene.transform.Translate(diff);
		OnChangeCameraPosition();
	}

	//	OnChangCameraPosition - Change the position of the pass objects to render without perspective
	//	responsibility : changeCameraPosition 
	//		-> OnChangCameraPosition  
	public void OnChangeCameraPosition()
	{
        // Does nothing until a camera object exists.
        if (currentScene != null)
        {
			if(pass1 != null)
            	pass1.transform.position = currentScene.transform.position;
			if(pass3 != null)
            	pass3.transform.position = currentScene.transform.position;
			if(pass4 != null)
            	pass4.transform.position = currentScene.transform.position;
            
			AudioManager.inst.UpdatePosition();

			if (miniLoader != null)
			{
				Vector3 p = currentScene.GetComponent<Camera>().transform.position;
				p.z = -60.0f;

				// Screen.width / 2 is integer division before the cast, so a width of 1081 pixels
				// adds 540, not 540.5.
				miniLoader.transform.position = p + new Vector3((float)(Screen.width / 2), (float)(Screen.height / 2), 0.0f);
			}

			// The ads loader is placed at depth -17, the mini loader at -60, and the map focus
			// target keeps its own depth.
			if (adsLoader != null)
			{
				Vector3 p = currentScene.GetComponent<Camera>().transform.position;
				p.x = p.x + (Screen.width * 0.5f);
				p.y = p.y + (Screen.height * 0.5f);
				p.z = -17.0f;

				adsLoader.transform.position = p;
			}
            if(mapFocusTarget)
            {
				Vector3 p = currentScene.GetComponent<Camera>().transform.position;
				p.x = p.x + (Screen.width * 0.5f);
				p.y = p.y + (Screen.height * 0.5f);
                mapFocusTarget.position = p;
            }
            
        }
	}

	void UpdateLayout()
	{
		if (currentScene == null) return;

		// Scales the camera by APP_SCALE and copies that scale to each pass camera so all passes
		// stay in step.
		currentScene.transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1);
		
		if (pass1 != null) pass1.transform.localScale = currentScene.transform.localScale;
		if (pass3 != null) pass3.transform.localScale = currentScene.transform.localScale;
		if (pass4 != null) pass4.transform.localScale = currentScene.transform.localScale;
	}

	void Update()
	{
		
		if (Main.doUpdateLayout)
		{
			UpdateLayout();
        }


		if (state == ScenceState.Loading)
		{
			// Wait until showing ads.
			if ( toShowAds == false ) 
			{
				if ( miniLoader == null )
				{
					// Placed at the screen centre offset from the camera, the same spot
					// OnChangeCameraPosition keeps it at.
					Vector3 ppp = currentScene.GetComponent<Camera>().transform.position + new Vector3((float)(Screen.width / 2), (float)(Screen.height / 2), 0.0f);
					ppp.z = -60.0f;
					
					// Tent-select maps use the plain loader; other transitions use the world
					// loader, whose cloud colours depend on the previous and next scene names.
					if (LevelSelect.approachMapType == LevelSelect.ApproachMapType.TENTSELECT)
					{
						miniLoader = Instantiate(miniLoaderPrefab, ppp, Quaternion.identity) as Transform;
					}
					else
					{
						miniLoader = Instantiate(miniLoaderWorldTransitionPerfab, ppp, Quaternion.identity) as Transform;
						JungleMiniLoader_Cloud jungle = miniLoader.GetComponent<JungleMiniLoader_Cloud>();
						jungle.SetupCloudColor(previousSceneName, currentSceneName);
					}
				}
            }
        }
		else if (state == ScenceState.Normal)
		{
			// Wait until removed" 
			if ( toShowAds == false && miniLoader != null )
			{
				// In the frame after LoadSceneDone sets Normal this destroys the loader; that
				// coroutine waits one frame before dropping its reference, so the object is
				// removed here first.
				Destroy(miniLoader.gameObject);
			}
            else if (adsLoader != null)
            {
                Destroy(adsLoader.gameObject);
                toShowAds = false;
            }
		}
		else if (state == ScenceState.Destroying)
		{
			// Check poppting Messages.
			if ( PopupInSceneManager.inst == null || PopupInSceneManager.inst.IsClean() )
			{
				// A load only begins once no popup is still showing; LoadScene already asked all
				// popups to despawn.
				state = ScenceState.Loading;
				
				SceneStateManager.IsLoading = true;
				StartCoroutine(StartLoader(currentSceneName));
			}
		}

        // Runs every frame in any state, after the transition logic above.
        SceneStateManager.Update();
        AchievementManager.Update();

        CheckSceneStateMessage();
    }


    /// <summary>
    /// Routes a message to the handler on the current camera object by its destination state; popup
    /// messages go to the popup manager, and nothing is sent while no scene is set.
    /// </summary>
    public void PushMessageData(MessageData messageData)
    {
        if (currentScene != null)
        {
            switch (messageData.To)
            {
                case SceneStateManager.SceneState.LevelSelect:
                    {
                        LevelSelect scn = currentScene.GetComponent<LevelSelect>();
                        if (scn != null) scn.MessageReciever(messageData);
                    }
                    break;
                case SceneStateManager.SceneState.GameScreen:
                    {
                        GameScenes.GameSceneManager scn = currentScene.GetComponent<GameScenes.GameSceneManager>();
                        if (scn != null) scn.MessageReciever(messageData);
                    }
                    break;
                case SceneStateManager.SceneState.Popup:
                    PopupInSceneManager.inst.MessageReciever(messageData);
                    break;
            }
        }
    }

    public void LoadScene(string sceneName, bool toShowAds = false, bool fading = true)
    {
        Debug.Log("Load " + sceneName);
        // Calls made while a load is in progress are dropped, not queued.
        if (state == ScenceState.Normal)
        {
            this.toShowAds = false;
            previousSceneName = currentSceneName;
            currentSceneName = sceneName;

            // LevelSelect scenes are named per world: before asset bundles load the name becomes
            // "LevelSelect1"; otherwise a selected level with an unfinished lotto picks that
            // level's world (a level in world 3 gives "LevelSelect3"), and failing that the last
            // unlocked world is used.
            if (currentSceneName == "LevelSelect")
            {
                var userProgress = UserProgressHandler.GetInstance().Controller;
                LottoResult lottoResult = userProgress.GetLottoResult();

                int welcomeWorldId = 1;

                if (LevelDataManager.GetSelectedLevelData() != null && lottoResult.Status != LottoResult.LottoStatus.Finished)
                {
                    welcomeWorldId = LevelDataManager.GetWorldIdByLevelId(LevelDataManager.GetSelectedLevelData().id);
                    Debug.Log("loadSceneName currentLevelData != null");
                }
                else
                {
                    welcomeWorldId = userProgress.GetLastUnlocedkWorldId();
                    Debug.Log("loadSceneName currentLevelData == null");
                }

                if (!SceneBundleManager.inst.CheckAssetsBundleLoaded())
                {
                    currentSceneName += "1";
                }
                else
                {
                    currentSceneName += welcomeWorldId.ToString();
                }

                
            }

            if (PopupInSceneManager.inst != null)
            {
                PopupInSceneManager.inst.DespawnAllPopup();
            }

            state = ScenceState.Destroying;
        }
    }

    /// <summary>
    /// Waits, then calls the other overload; the request is still dropped if a load is running when
    /// the wait ends.
    /// </summary>
    public void LoadScene(float wait, string sceneName, bool toShowAds = false, bool fading = true)
    {
        StartCoroutine(LoadSceneCoroutine(wait, sceneName, toShowAds, fading));
    }

    IEnumerator LoadSceneCoroutine(float wait, string sceneName, bool toShowAds = false, bool fading = true)
    {
        yield return new WaitForSeconds(wait);

        LoadScene(sceneName, toShowAds, fading);
    }

	IEnumerator StartLoader(string loadSceneName)
	{
        Debug.Log("StartLoader");
		// Set up state.
		SceneStateManager.IsLoading = true;
		state = ScenceState.Loading;
		// The old map and camera are renamed so the Find calls after the additive load pick up the
		// new scene's "Map" and "Camera" rather than these.
		GameObject map = GameObject.Find("Map");
		if (map)
		{
			map.name = "PrevMap";
		}
		currentScene.name = "PrevCamera";
		GameObject rtCamera = GameObject.Find("RTCamera");
		
		// Wait until showing ads.
		if ( toShowAds == false ) 
		{
			// If the loader doesn't exist yet, yielding one frame lets Update, now in the Loading
			// state, spawn it before the check below.
			if ( miniLoader == null ) 
			{
				yield return null;
			}
		}
		else
		{
			if (adsLoader == null)
			{
				
				yield return null;
			}
		}

		if ( miniLoader != null )
		{
			JungleMiniLoader jungle = miniLoader.GetComponent<JungleMiniLoader>();
			
			// Wait until the Miniloader complete its jobs.
			while ( jungle.IsLoading() == false ) {
				yield return null;
			}
		}

		// Unload resources used in previous scene.
		currentScene.GetComponent<BaseScene>().Destroy();

		// For perspectives scene.
		SetCameraPosition(new Vector3(0.0f, 0.0f, 0.0f));

		// Now Destroy all childs of the currentScene. And...

		if (currentScene)
		{
            foreach (Transform child in currentScene.transform)
            {
                Destroy(child.gameObject);
            }
        }
        if (map)
        {
            foreach (Transform child in map.transform)
            {
                Destroy(child.gameObject);
            }
            Destroy(map);
        }

		if (rtCamera)
		{
			foreach (Transform child in rtCamera.transform)
			{
				Destroy(child.gameObject);
			}
			Destroy(rtCamera);
		}
		
        // Unload unused resources.
        Resources.UnloadUnusedAssets();

		yield return new WaitForSeconds(0.1f);
        Debug.Log("Final Load Scene Name " + loadSceneName);
		
		// Load Scene.
		AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(loadSceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
		
		yield return async;
		
		// Destroy old scene if exist.
		if (currentScene)
		{
			// The old camera object, whose children are already gone, is removed only after the
			// new scene has loaded; a previousSceneName such as "GameScreen" is then unloaded,
			// while "MainScene" is kept.
			Destroy(currentScene);

			// unload scene
			// mem  leak 를 방지하기 위해, gamePlay screen과 level Select는 loader Screen을 거치지 않고 바로 scene간 이동하므로
			//               이 부분에서 unload will occure.
			if (!string.IsNullOrEmpty(previousSceneName) && 
			    false == keepSceneList.Contains(previousSceneName)) {
				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(previousSceneName);
			}
		}

		// Picks up the new scene's objects; LoadSceneDone looks them up again before using them.
		currentScene = GameObject.Find("Camera");

		pass1 = GameObject.Find("Camera_1st_pass");
		pass3 = GameObject.Find("Camera_3rd_pass");
		pass4 = GameObject.Find("Camera_4th_pass");
		yield return new WaitForSeconds(0.10f);
		
		if ( toShowAds == false )
		{
			StartCoroutine(LoadSceneDone());
		}
		else
		{
            // While the ads wait runs, the scene state is reported as the advertisement scene.
            SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.AdvertisementScene);
			adsDelayTime = GameConfig.inst.StaticAdsContinueTime;

			// Counts the configured ads time down by frame time before finishing the load.
			while (adsDelayTime > 0)
			{
                adsDelayTime -= Time.deltaTime;
				yield return null;
			}
			StartCoroutine(LoadSceneDone());
		}
    }

    IEnumerator LoadSceneDone()
	{
        Debug.Log("LoadSceneDone");

		currentScene = GameObject.Find("Camera");
		pass1 = GameObject.Find("Camera_1st_pass");
		pass3 = GameObject.Find("Camera_3rd_pass");
		pass4 = GameObject.Find("Camera_4th_pass");

	    // Gameplay music comes from the selected level's bgm name; any exception while looking it
	    // up or parsing it as a BGM value falls back to the default gameplay track.
	    if (currentSceneName.Equals("GameScreen"))
	    {
			Main.IsFromLoaderScene = false;
		    try
            {
				BGM bgmSelect = (BGM)System.Enum.Parse(typeof(BGM), LevelDataManager.GetSelectedLevelData().bgm);
				AudioManager.inst.PlayBGM(bgmSelect);
		    }
		    catch
		    {
			    AudioManager.inst.PlayBGM(BGM.GAMEPLAY);
		    }

	    }
		else if (currentSceneName.Contains("Level"))
		{
			// Contains also matches numbered names such as "LevelSelect3".
			LevelSelect scn = currentScene.GetComponent<LevelSelect>();
			AudioManager.inst.PlayBGM(scn.BGMMusic);
		}



        // Set the layout from the most common aspect ratio.
        currentScene.transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1);

        // Wait until the scene is ready for presentation.
        BaseScene scene = currentScene.GetComponent<BaseScene>();

        // Init runs only after the new scene reports it is done.
        while (scene.isDone == false)
        {
            yield return null;
        }
        scene.Init();

		GameObject map = GameObject.Find("Map");

		if (map)
		{
            // Stored so that OnChangeCameraPosition, called next, moves the focus target to the
            // screen centre over the camera.
            mapFocusTarget = map.transform.Find("MapFocusTarget");
        }

		OnChangeCameraPosition();


        // Subscribers receive the full scene name, including any world number appended by
        // LoadScene.
        if (OnLoadSceneDoneCallback != null) OnLoadSceneDoneCallback(currentSceneName);

        yield return new WaitForSeconds(0.1f);

        LoaderScene.DestroyLogoLoader();

        // The loader is asked to remove itself, and the state stays Loading until it reports it
        // can be destroyed.
        JungleMiniLoader jungle = miniLoader.GetComponent<JungleMiniLoader>();
        jungle.ChangeState(JungleMiniLoader.MiniloaderState.Removing);


        while (jungle.IsReadyToBeDestroyed() == false)
        {
            yield return null;
        }

        // Set up normal state.
        state = SceneManager.ScenceState.Normal;
        SceneStateManager.IsLoading = false;

        yield return 0;
        miniLoader = null;
        adsLoader = null;
    }

	public bool IsLoading()
	{
		return state == ScenceState.Loading;
	}


	public bool IsFading()
	{
		return isFading;
	}

    private void CheckExitAndroidAppCondition()
    {
        // Check for Call Back Button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Prime31.EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraExitOkCancelPressed;
            Prime31.EtceteraAndroid.showAlert("Warning", "Do you want to exit game?", "OK", "Cancel");
        }
    }
    /// <summary>
    /// For Android exiting only.
    /// </summary>
    /// <param name="msg"></param>
    void onEtceteraExitOkCancelPressed(string msg)
    {
        // Any answer other than OK only unsubscribes, so the next Escape press subscribes afresh.
        if (msg.ToLowerInvariant() == "ok")
        {
            Utils.LogWarning("Main:Exit App OK");
            StopAllCoroutines();
            Application.Quit();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
            Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= onEtceteraExitOkCancelPressed;
        }
        else
        {
            Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= onEtceteraExitOkCancelPressed;
        }
    }

    private void CheckSceneStateMessage()
    {
        List<MessageData> msgDataList = SceneStateManager.GetMessageDataListFromDestination(SceneStateManager.SceneState.SceneManager);

        if (msgDataList != null && msgDataList.Count > 0)
        {
            Utils.LogWarning("SceneManager.CheckSceneStateMessage() MSG.Count: " + msgDataList.Count);

            foreach (MessageData msg in msgDataList)
            {
                switch (msg.EventType)
                {
                    case (int)SceneStateManager.SceneEvent.CloseApp:
                        Utils.LogWarning("SceneManager.CheckSceneStateMessage() msg.EventType: SceneEvent.CloseApp");

                        // Wait to destory the PopupMessage.
                        if (adsDelayTime <= 0.0f)
                        {
                            // A close request starts LoadSceneDone and returns to the previous
                            // scene state only once the ads wait has run out; otherwise it is
                            // dropped, since every message for this manager is cleared below.
                            StartCoroutine(LoadSceneDone());
                            SceneStateManager.SwitchToPreviousScene();
                        }
                        break;
                }
            }
            SceneStateManager.ClearMessageDataFromDestination(SceneStateManager.SceneState.SceneManager);
        }
    }
}

/*
 * Runs the boot sequence: Start finds the "Camera" object and places a splash image 0.705 along z
 * from it, then StartLoader spawns a shared loading logo, plays the splash fade and polls IsFading
 * until it clears. Once "MainScene" has loaded additively, isDestroy is set, and Update tears down
 * this scene's camera tree as soon as no fade is running. A second fade path captures the camera
 * into a texture on a screen block, shows it, and fades it out. IsFading is the shared flag: each
 * fade sets it when it starts, and its despawn method clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Game Management.
//
// Manage scences awake.
public class LoaderScene : BaseScene {
	//External objects ----------------
	public GameObject currentScene = null;
	public Transform splashScreenImagePrefab = null;
	public Transform miniLoaderPrefab = null; // Progress transition.

	public Transform NoWelcomeSceneLoader = null;
	public Transform screenBlockPrefab = null;

	//  Internal attributes ----------------------------------
	private static Transform logoLoader = null;

	private Transform splashScreenImage = null;
	private ClickItem screenBlock = null;
	private Vector3 initPos;

	Texture2D screenShot = null;

	bool IsFading = false;
	bool isDestroy = false;

	public override void Start()
    {
		currentScene = GameObject.Find("Camera");

		initPos = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);

		Vector3 p = currentScene.GetComponent<Camera>().transform.position;
		p.z = p.z + 0.705f;
        splashScreenImage = Instantiate(splashScreenImagePrefab, p, Quaternion.identity) as Transform;
        splashScreenImage.GetComponent<ExpandBG>().UpdateLayout();
        

        Debug.LogWarning("LoaderScene:Start");
		StartCoroutine(StartLoader());
    }



    /// <summary>
    /// logoLoader is static so it can be removed from outside once the next scene is ready; with no
    /// loader this does nothing.
    /// </summary>
    public static void DestroyLogoLoader()
    {
        if (logoLoader != null)Destroy(logoLoader.gameObject);
    }

    private IEnumerator StartLoader()
    {
        Debug.LogWarning("LoaderScene:StartLoader");

        logoLoader = Instantiate(miniLoaderPrefab, Vector3.zero, Quaternion.identity) as Transform;
        Main.IsFromLoaderScene = true;
        logoLoader.GetComponent<ExpandBG>().UpdateLayout();
       
        yield return 0;

        // StartCoroutine runs the splash coroutine up to its first yield, which sets IsFading
        // before the polling loop below reads it; with no splash image the flag is left as it was.
        StartCoroutine(PlayFadeSplashScreenTransition());

        while (IsFading)
        {
            yield return new WaitForSeconds(0.1f);
        }
       
        AsyncOperation async = Application.LoadLevelAdditiveAsync("MainScene");
        yield return async;

        // Update reads this and waits for any running fade to end before destroying the scene.
        isDestroy = true;
    }

	void SpawnFadingScreen()
	{
		
		IsFading = true;
        if (screenBlock == null)
		{
            screenBlock = (Instantiate(screenBlockPrefab, Vector3.zero, Quaternion.identity) as Transform).gameObject.GetComponent<ClickItem>();
            screenBlock.Init();
            screenBlock.transform.localScale = new Vector3( ((float)Screen.width / 128), ((float)Screen.height / 128), 1);

			// Invisible on start.
			screenBlock.transform.Find("Anim").Find("Sprite").GetComponent<Renderer>().enabled = false;
		}

		screenBlock.transform.position = initPos + new Vector3(0, currentScene.GetComponent<Camera>().transform.position.y, currentScene.GetComponent<Camera>().transform.position.z + 0.3f);

		StartCoroutine(CaptureScreen());
	}

	void DespawnScreenBlock()
	{
		if (screenBlock != null)
		{
			// The captured screenshot is held by the sprite's material, so it is freed here before
			// the block itself is destroyed.
			DestroyImmediate(screenBlock.transform.Find("Anim").Find("Sprite").GetComponent<Renderer>().material.mainTexture, false);
			Destroy(screenBlock.gameObject);
			screenBlock = null;

			IsFading = false;
		}
	}

	IEnumerator CaptureScreen()
	{
		// Waiting for the end of the frame lets the camera finish its normal drawing before it is
		// redirected into the render texture.
		yield return new WaitForEndOfFrame();

		RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
		currentScene.GetComponent<Camera>().targetTexture = rt;

		// create new texture
		screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		currentScene.GetComponent<Camera>().Render();
		
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);

		// apply
		screenShot.Apply();
		
		// Restores the camera and the active target so later frames draw to the screen again.
		currentScene.GetComponent<Camera>().targetTexture = null;
		RenderTexture.active = null; // added to avoid errors  
		Destroy(rt);
		
		screenBlock.transform.Find("Anim").Find("Sprite").GetComponent<Renderer>().material.mainTexture = screenShot;

		// Visible.
		screenBlock.transform.Find("Anim").Find("Sprite").GetComponent<Renderer>().enabled = true;

	    // The material now holds the texture; clearing the field leaves DespawnScreenBlock to free
	    // it.
	    screenShot = null;
	}

	IEnumerator PlayFadeTransition()
	{
		if (screenBlock != null)
		{
			Transition transition = screenBlock.transform.Find("Anim").Find("Sprite").GetComponent<Transition>();

			transition.ActivateNode("FadeOut");

			yield return new WaitForSeconds(0.5f);

			DespawnScreenBlock();
        }
	}

	IEnumerator PlayFadeSplashScreenTransition()
    {
        if ( splashScreenImage != null)
        {
            IsFading = true;
            yield return new WaitForSeconds(0.5f);
            splashScreenImage.GetComponent<Animator>().SetTrigger("Play");

            // Wait until animation played.
            yield return new WaitForSeconds(1.0f);

            DespawnSplashScreen();
        }
    }

    void DespawnSplashScreen()
    {
        if (splashScreenImage != null)
        {
            Destroy(splashScreenImage.gameObject);
            splashScreenImage = null;

            IsFading = false;
        }
    }

    void DestroyScene() {
		// Cleared first so Update does not run the teardown again on the next frame.
		isDestroy = false;

		if (currentScene)
		{
            foreach (Transform child in currentScene.transform)
            {
                Destroy(child.gameObject);
            }
        }

		Destroy(currentScene.gameObject);

        splashScreenImage = null;
        screenBlock = null;
		
        Resources.UnloadUnusedAssets();
    }

	public override void Update()
	{
		if ( !IsFading && isDestroy ) {
			DestroyScene();
		}
	}
}

/*
 * Runs the title screen: it places the screen groups on start, then each frame waits until
 * Main.inst allows the play button and reveals it once. After that it routes mouse input in
 * priority order (open popups, then play, login, policy, settings and finally the option buttons),
 * and at most one of them acts per frame. Play chooses a world id, and a world above 1 whose asset
 * bundles aren't loaded goes through a connection-check coroutine. While that coroutine runs, all
 * input handling pauses. Play and login set blockInput, and only a failed login clears it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TitleScreen : MonoBehaviour
{

    public Button2D PlayButton;
    public Button2D LoginButton;
    public Button2D SettingsButton;
    public Button2D PolicyButton;
    public Button2D[] OptionButtons;

    public InternetChecker ConnectionChecker;

    bool playButtonShown = false;
    bool optionsShown = false;
    bool playedLoaderInSound = false;
    bool checkingConnection = false;
    bool blockInput = false;
    bool showDebugButtons = false;

    void Start()
    {
        Main.SkipTitleScreen = false;

        checkingConnection = false;

        // Positions are in screen pixels: RightGrp sits at the right edge, MidGrp is horizontally
        // centred, and Logo is at the top centre. The children must exist under these exact names,
        // or Find returns null.
        Transform right = transform.Find("RightGrp");
        right.position = new Vector3(Screen.width, 0, 0);

        Transform center = transform.Find("MidGrp");
        center.position = new Vector3(Screen.width/2f, 0, 0);

        Transform center2 = transform.Find("Logo");
        center2.position = new Vector3(Screen.width/2f, Screen.height, 0);
    }

    // Update is called once per frame
    void Update()
    {
        // Main.inst may not exist yet, so nothing runs until it does.
        if (Main.inst == null)
        {
            return;
        }

        // This reveal happens once, guarded by playButtonShown. Option buttons are activated but
        // set hidden with no delay, which matches optionsShown starting false.
        if (Main.inst.CanShowPlayButton && !playButtonShown)
        {
            playButtonShown = true;
            var anim = GetComponent<Animator>();
            anim.SetTrigger("StartPlay");
            if (PPLSDK.IsLoggedIn)
            {
                LoginButton.gameObject.SetActive(false);
            }
            foreach(Button2D btn in OptionButtons)
            {
                btn.gameObject.SetActive(true);
                btn.SetShow(false, 0f);
            }
            
        }

        // No input is handled before the reveal, or while the connection coroutine is waiting for
        // a result.
        if (!playButtonShown || checkingConnection)
            return;

        // Sound 1001 plays once, on the first frame that input is handled.
        if (!playedLoaderInSound)
        {
            AudioManager.inst.PlaySound(1001, 0f);
            playedLoaderInSound = true;
        }

        // Popups get the mouse first, and they do so even while blockInput is set. If a popup
        // consumes the input, no title button sees it this frame.
        if (PopupInSceneManager.inst.ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0),
            Input.GetMouseButtonUp(0), GetRay(Input.mousePosition)))
            return;

        if (blockInput)
            return;

        if (PlayButton.ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0),
            Input.GetMouseButtonUp(0), GetRay(Input.mousePosition)))
        {
            // Input is blocked at once, so further clicks during loading can't start play a second
            // time.
            blockInput = true;
            UserProgressController uPCtler = UserProgressHandler.GetInstance().Controller;
            var lottoResult = uPCtler.GetLottoResult();
            // The default world is 1. If a level is selected and the lotto result isn't Finished,
            // that level's world is used; otherwise the last unlocked world is used.
            int loadSceneName = 1;
            if (LevelDataManager.GetSelectedLevelData() != null && lottoResult.Status != LottoResult.LottoStatus.Finished)
            {
                loadSceneName = LevelDataManager.GetWorldIdByLevelId(LevelDataManager.GetSelectedLevelData().id);
                Debug.Log("loadSceneName currentLevelData != null");
            }
            else
            {
                loadSceneName = uPCtler.GetLastUnlocedkWorldId();
                Debug.Log("loadSceneName currentLevelData == null");
            }
            // A world above 1 with bundles not yet loaded is checked for connectivity first. World
            // 1, or any world with loaded bundles, goes straight to PlayButtonPressed(true).
            if(loadSceneName > 1 && !SceneBundleManager.inst.CheckAssetsBundleLoaded())
            {
                StartCoroutine(internetConnectionChecker());
            }
            else
            {
                Main.inst.PlayButtonPressed(true);
            }
        }
        else if(LoginButton.ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0),
            Input.GetMouseButtonUp(0), GetRay(Input.mousePosition)))
        {
            blockInput = true;
            // On success, play starts with the bundle-loaded state as its flag and input stays
            // blocked. On failure, input is re-enabled and an error popup is shown.
            LoginHelper.GetInstance().Login((bool success) =>
            {
                if (success)
                {
                    Main.inst.PlayButtonPressed(SceneBundleManager.inst.CheckAssetsBundleLoaded());
                }      
                else
                {
                    blockInput = false;
                    PopupInSceneManager.inst.SpawnPopup(PopupType.ErrorPopup, string.Empty, null);
                }
            });
        }
        else if(PolicyButton.ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0),
            Input.GetMouseButtonUp(0), GetRay(Input.mousePosition)))
        {
            // Opening the policy page doesn't block input, so the title screen stays usable.
            ApplicationHelper.OpenURL(GameConfig.inst.GetStaticPolicyURL(), true);
        }
        else if (SettingsButton.ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0),
            Input.GetMouseButtonUp(0), GetRay(Input.mousePosition)))
        {
            // Hiding staggers in reverse order and showing in forward order. With three buttons,
            // hiding uses delays 0.2, 0.1 and 0 for indices 0, 1 and 2, while showing uses 0, 0.1
            // and 0.2.
            if (optionsShown)
            {
                for (int i = 0; i < OptionButtons.Length; i++)
                {
                    var btn = OptionButtons[i];
                    btn.gameObject.SetActive(true);
                    btn.SetShow(false, (OptionButtons.Length - i - 1) * 0.1f);
                }
            }
            else
            {
                for(int i = 0; i< OptionButtons.Length; i++)
                {
                    var btn = OptionButtons[i];
                    btn.gameObject.SetActive(true);
                    btn.SetShow(true, i * 0.1f);
                }
            }

            optionsShown = !optionsShown;
        }
        else
        {
            // Option buttons only get input that none of the main buttons took, and the first one
            // that consumes it ends the frame.
            foreach (Button2D btn in OptionButtons)
            {
                if (btn.ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0),
                    Input.GetMouseButtonUp(0), GetRay(Input.mousePosition)))
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// With no current scene this returns a default Ray. Otherwise it casts through the Camera
    /// component on the current scene's object.
    /// </summary>
    Ray GetRay(Vector2 inputPosition)
    {
        return (SceneManager.inst.currentScene == null) ? new Ray() :
            SceneManager.inst.currentScene.GetComponent<Camera>().ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0));
    }

    /// <summary>
    /// Each pass starts a check, waits 1.5 seconds, then polls every frame until the status leaves
    /// CheckingConnectivity. No connectivity, bad internet and connected all call
    /// PlayButtonPressed(false). Any other status calls nothing, and passes repeat until the status
    /// is Connected.
    /// </summary>
    IEnumerator internetConnectionChecker()
    {
        checkingConnection = true;
        do
        {
            ConnectionChecker.CheckInternet();
            yield return new WaitForSeconds(1.5f);
            while (ConnectionChecker.ConnectivityStatus == InternetStatus.CheckingConnectivity)
                yield return null;
            // Clearing the flag here resumes Update's input handling after each completed check.
            checkingConnection = false;
            if (ConnectionChecker.ConnectivityStatus == InternetStatus.NoConnectivity ||
                ConnectionChecker.ConnectivityStatus == InternetStatus.BadInternet)
            {
                Main.inst.PlayButtonPressed(false);
            }
            else if (ConnectionChecker.ConnectivityStatus == InternetStatus.Connected)
            {
                Main.inst.PlayButtonPressed(false);
            }
        } while (ConnectionChecker.ConnectivityStatus != InternetStatus.Connected);
    }


    void OnGUI()
    {
    }
    
}

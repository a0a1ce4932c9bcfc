using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps screens loaded from Resources and an ordered history; index 0 of activeScreens and
/// screenStacks is the top.
/// </summary>
public class BaseUIScreenManager : MonoBehaviour
{
    protected static BaseUIScreenManager _instance;
    [SerializeField]
    protected GameObject uiRoot; // the root GameObject to parent all screens
    [SerializeField]
    protected string firstScreen;

    [SerializeField]
    protected string screenPrefabLocation = "UI/Screens"; // location of UIScreen prefabs in Resources folder

    // holds reference to all screen prefabs
    private Dictionary<string, GameObject> loadedPrefabs = new Dictionary<string, GameObject>();

    // holds reference to all initialized screens
    protected Dictionary<string, UIScreen> loadedScreens = new Dictionary<string, UIScreen>();
    private List<string> loadedScreenNames = new List<string>();

    // stack collection of all active screens
    private List<UIScreen> activeScreens = new List<UIScreen>();
    private List<string> screenStacks = new List<string>();

    /// <summary>
    /// Class containing all information to initiate your screen.
    /// Handles the ability to show screens on top of one another with Intro and Outro animations (using Mecanim)
    /// To create a screen, extend this class and use Instance.Show(screenName);
    /// </summary>
    public class UIScreen : MonoBehaviour
    {
        [SerializeField]
        protected bool isModal;
        [SerializeField]
        protected bool isRootScreen;
        [SerializeField]
        protected bool isKeepTransform;

        // Legacy support
        [SerializeField]
        private AnimationClip enterClip;
        [SerializeField]
        private AnimationClip exitClip;

        private Animation assignedAnimation;
        private bool isExiting;

        private const string CLIP_ENTER_NAME = "ClipEnter";
        private const string CLIP_EXIT_NAME = "ClipExit";

        // Mecanim Animation Triggers
        [HideInInspector]
        public int introTrigger;
        [HideInInspector]
        public int outroTrigger;

        // Mecanim Animation States
        [HideInInspector]
        public int finishState;
        protected const string MECANIM_ENTER_TRIGGER = "Intro";
        protected const string MECANIM_EXIT_TRIGGER = "Outro";
        protected const string MECANIM_FINISH_STATE = "Base Layer.Finish";

        /// <summary>
        /// Gets the name of this screen
        /// </summary>
        public string ScreenName
        {
            get { return gameObject.name; }
        }

        public bool IsModal
        {
            get { return isModal; }
        }

        public bool IsRootScreen
        {
            get { return isRootScreen; }
        }

        public bool IsKeepTransform
        {
            get { return isKeepTransform; }
        }

        // assigns animator states
        private void Awake()
        {
            introTrigger = Animator.StringToHash(MECANIM_ENTER_TRIGGER);
            outroTrigger = Animator.StringToHash(MECANIM_EXIT_TRIGGER);

            finishState = Animator.StringToHash(MECANIM_FINISH_STATE);
        }

        protected virtual void OnDestroy()
        {
            if (BaseUIScreenManager.Instance != null)
            {
                BaseUIScreenManager.Instance.Remove(this);
            }
        }

        /// <summary>
        /// Default show the screen, override to change functionality
        /// </summary>
        public virtual void Show()
        {
            BaseUIScreenManager.Instance.ShowHidden(this.ScreenName);

            if (enterClip != null)
            {
                this.PlayEnterAnim();
            }
        }

        /// <summary>
        /// Default hide the screen, override to change functionality
        /// </summary>
        public virtual void Hide()
        {
            BaseUIScreenManager.Instance.Hide(this.ScreenName);
        }

        public virtual void Hide(System.Action hideCallback)
        {
            BaseUIScreenManager.Instance.Hide(this.ScreenName, hideCallback);
        }

        /// <summary>
        /// isExiting is reset once the exit clip finishes, so later backs on this screen work again.
        /// </summary>
        public virtual void OnBack()
        {
            if (exitClip != null && !isExiting)
            {
                StartCoroutine("PlayExitAnim");
                isExiting = true;
            }
            else if (!isExiting)
            {
                BaseUIScreenManager.Instance.BackHidden();
            }
        }

        private void PlayEnterAnim()
        {
            VerifyAnimationComponent();

            AttachClipIfNeeded(enterClip, CLIP_ENTER_NAME);
            GetComponent<Animation>().Play(CLIP_ENTER_NAME);
        }

        private IEnumerator PlayExitAnim()
        {
            VerifyAnimationComponent();

            AttachClipIfNeeded(exitClip, CLIP_EXIT_NAME);
            GetComponent<Animation>().Play(CLIP_EXIT_NAME);

            // The history is popped and the previous screen shown after the exit clip finishes.
            while (GetComponent<Animation>() != null && GetComponent<Animation>().isPlaying)
            {
                yield return null;
            }

            isExiting = false;
            BaseUIScreenManager.Instance.Hide(this.ScreenName);
            BaseUIScreenManager.Instance.ExecuteHideCallback();
        }

        private void VerifyAnimationComponent()
        {
            if (assignedAnimation == null)
            {
                assignedAnimation = gameObject.AddComponent<Animation>();
            }
        }

        private void AttachClipIfNeeded(AnimationClip clip, string clipName)
        {
            if (assignedAnimation.GetClip(clipName) == null)
            {
                assignedAnimation.AddClip(clip, clipName);
            }
        }
    }

    // property accessors
    public static BaseUIScreenManager Instance
    {
        get { return _instance; }
    }

    //! initialization MonoBehaviour methods
    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// automatically shows the first screen assigned to 'firstScreen' field in the inspector.
    /// </summary>
    void Start()
    {
        this.Show(firstScreen);
    }

    /**
    *	Called on every frame by Unity.
    *	Allows this MonoBehaviour to check keypresses for controls (i.e. ESC clicked).
  */
    void Update()
    {
        // check keypresses for:
        // escape key to send a back command to screen on top of stack
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.Back();
        }
    }
    //! end initialization

    /*
    *	Loads and returns a Unity GameObject with a UIScreen attached.
    *	@param screenName Name of the screen GameObject to load.
  */
    public GameObject GetScreenPrefab(string screenName)
    {
        if (loadedPrefabs.ContainsKey(screenName))
            return loadedPrefabs[screenName];

        // attempt to load prefab
        Object prefab =
            Resources.Load(screenPrefabLocation + "/" + screenName);

        if (prefab == null)
        {
            return null;
        }

        // cast object to GameObject
        GameObject go = prefab as GameObject;

        // add it to the list
        loadedPrefabs.Add(screenName, go);

        return go;
    }

    /*
  *	Removes all of the screen's references in this class, neatening things up! 
*/
    public void Remove(UIScreen uiScreen)
    {
        loadedScreens.Remove(uiScreen.gameObject.name);

        if (activeScreens.Contains(uiScreen))
        {
            activeScreens.Remove(uiScreen);
        }
    }

    /*
    * Attempts to find the active screen in the stack by comparing their names.
    * Returns a reference to the screen if found, else returns null.
    * @param screenName Name of the screen to find in the active screens stack.
    */
    public UIScreen GetActiveScreen(string screenName)
    {
        for (int i = 0; i < activeScreens.Count; i++)
        {
            if (activeScreens[i].name == screenName)
            {
                return activeScreens[i];
            }
        }

        return null;
    }

    // 1. attempts to instantiate new screen
    // 2. hides current screen
    // 3. shows new screen
    /// <summary>
    /// Attempts to show a screen, screenName follows the name of the prefab
    /// Loads the screen if it hasn't been loaded yet, uses it if it has been loaded
    /// Make it active immediately and calls its Show method
    /// </summary>
    /// <param name="screenName"> Name of the screen to show</param>
    public void Show(string screenName)
    {
        GameObject screenPrefab = GetScreenPrefab(screenName);

        if (GetActiveScreen(screenName) != null
                || screenPrefab == null
                || uiRoot == null)
        {
            return;
        }

        UIScreen uiScreen;

        if (!loadedScreens.ContainsKey(screenName))
        {
            GameObject newScreenObj = Instantiate(screenPrefab) as GameObject;
            newScreenObj.transform.parent = uiRoot.transform;
            newScreenObj.name = screenName;

            uiScreen = newScreenObj.GetComponent<UIScreen>();

            if (uiScreen.IsKeepTransform)
                CopyTransformData(newScreenObj.transform, screenPrefab.transform);
            else
                CopyTransformData(newScreenObj.transform);

            // Deactivated right away so the screen only turns on through ShowHidden.
            newScreenObj.SetActive(false);

            uiScreen = newScreenObj.GetComponent<UIScreen>();

            this.loadedScreens.Add(screenName, uiScreen);
            this.loadedScreenNames.Add(screenName);
        }
        else
        {
            uiScreen = this.loadedScreens[screenName];
        }

        this.BringToFront(uiScreen);
        uiScreen.Show();
    }

    /// <summary>
    /// Expects the screen to be in loadedScreens already, as Show ensures; calling it first throws.
    /// </summary>
    public void ShowHidden(string screenName)
    {
        if (GetActiveScreen(screenName) != null
                || GetScreenPrefab(screenName) == null
                || uiRoot == null)
        {
            return;
        }

        var _screen = loadedScreens[screenName];

        // A non-modal screen hides every active screen, leaving only itself active.
        if (!_screen.IsModal)
        {
            this.ClearScreen();
        }

        // A root screen clears the history and destroys every other loaded screen.
        if (_screen.IsRootScreen)
        {
            this.ClearStacks(screenName);
        }
        // Removing an earlier entry moves the name to the top instead of duplicating it.
        if (screenStacks.Contains(screenName))
            screenStacks.Remove(screenName);

        activeScreens.Insert(0, _screen);
        screenStacks.Insert(0, screenName);
        _screen.gameObject.SetActive(true);

        if (_screen.GetComponent<Animator>() != null)
        {
            _screen.GetComponent<Animator>().SetTrigger("Intro");
        }
    }

    /*
    * Sends a back command to the screen on top of the stack.
  */
    public void Back()
    {
        if (activeScreens.Count > 0)
        {
            this.activeScreens[0].OnBack();
        }
    }

    /*
* Returns the specified component of the screen on top of the stack,
* or null if no screen is active.
*/
    public T GetScreenComponent<T>() where T : Component
    {
        if (activeScreens.Count == 0)
        {
            return null;
        }

        return activeScreens[0].gameObject.GetComponent<T>();
    }

    //! stack handling methods
    public void BackHidden()
    {
        // The bottom screen of the history is never backed out of.
        if (screenStacks.Count > 1)
        {
            // The pop and re-show wait for the hide to finish, including its outro animation.
            Hide(screenStacks[0], () => {
                screenStacks.RemoveAt(0);
                Show(screenStacks[0]);
            });
        }
    }

    public void ExecuteHideCallback()
    {
        if (screenStacks.Count > 1)
        {
            screenStacks.RemoveAt(0);
            Show(screenStacks[0]);
        }
    }

    public void ClearStacks(string screenName)
    {
        screenStacks.Clear();

        for (int i = 0; i < loadedScreenNames.Count; i++)
        {
            if (!loadedScreenNames[i].Equals(screenName))
            {
                if (loadedScreens.ContainsKey(loadedScreenNames[i]))
                {
                    var ctrl = loadedScreens[loadedScreenNames[i]];
                    loadedScreens.Remove(ctrl.ScreenName);
                    Destroy(ctrl.gameObject);

                    // Decrementing i keeps the next name from being skipped after RemoveAt.
                    loadedScreenNames.RemoveAt(i);
                    i--;
                }
            }
        }
    }
    //! end stack handling methods

    //! utility methods
    private void ClearScreen()
    {
        // loop through all screens in activeScreens, hiding each
        while (this.activeScreens.Count > 0)
        {
            this.activeScreens[0].Hide();
        }
    }

    public virtual void Hide(string screenName)
    {
        Hide(screenName, null);
    }

    public virtual void Hide(string screenName, System.Action hideCallback)
    {
        if (!loadedScreens.ContainsKey(screenName))
        {
            return;
        }

        var _screen = loadedScreens[screenName];
        activeScreens.Remove(_screen);

        if (_screen.GetComponent<Animator>() != null)
        {
            StartCoroutine(DelayHideScene(_screen.gameObject, hideCallback));
        }
        else
        {
            _screen.gameObject.SetActive(false);
            if (hideCallback != null)
                hideCallback();
        }
    }

    /// <summary>
    /// Waits every frame until the animator reaches "Base Layer.Finish"; a controller without that
    /// state never deactivates the panel.
    /// </summary>
    IEnumerator DelayHideScene(GameObject panelObject, System.Action hideCallback)
    {
        Animator currentAnimator = panelObject.GetComponent<Animator>();
        UIScreen screen = panelObject.GetComponent<UIScreen>();

        currentAnimator.SetTrigger(screen.outroTrigger);

        while (currentAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != screen.finishState)
        {
            yield return null;
        }

        panelObject.SetActive(false);

        if (hideCallback != null)
            hideCallback();
    }

    public bool IsVisible(string screenName)
    {
        for (int i = 0; i < activeScreens.Count; i++)
        {
            if (activeScreens[i].ScreenName == screenName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Without a source, resets to identity so the screen sits at the root's origin whatever the
    /// prefab stored.
    /// </summary>
    public static void CopyTransformData( Transform dest, Transform src = null)
    {
        if ((bool)src)
        {
            dest.transform.localScale = src.transform.localScale;
            dest.transform.localPosition = src.transform.localPosition;
            dest.transform.localRotation = src.transform.localRotation;
        }
        else
        {
            dest.transform.localScale = Vector3.one;
            dest.transform.localPosition = Vector3.zero;
            dest.transform.localRotation = Quaternion.identity;
        }
    }

    void BringToFront(UIScreen screen)
    {
        // Last sibling index draws the screen on top of its siblings under the root.
        screen.transform.SetSiblingIndex(uiRoot.transform.childCount - 1);
    }
}

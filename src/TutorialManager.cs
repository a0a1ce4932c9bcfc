/*
 * Runs a stage's scripted tutorial as a sequence of phases loaded from an XML file. StartTutorial
 * loads the file, builds the phase list and starts InitPhase, which spawns or reuses animated
 * guide objects and marks the phase ready. The phase then advances in one of several ways: Update
 * polls animation and destroy phases, PushEvent checks gameplay events, ProcessInput watches the
 * next button, and instruction phases finish on their own. NextPhase tears down the old phase with
 * DestoryPhase before starting the next one. Objects shared across phases live in tutorialAsset,
 * and messages for the scene controller pile up in OutputMessageList until ClearTutorialMessage.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using GameScenes;
using GameScenes.Data.Board;

using class_id = System.Int32;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Static handle to the instance, assigned in Start, so other scene code can reach the manager
    /// without a lookup.
    /// </summary>
    public static TutorialManager inst;
    /// <summary>
    /// The running tutorial, or null when none is active; every public entry point checks it first.
    /// </summary>
    private Tutorial currentTutorial = null;    
    /// <summary>
    /// Stage name passed to the completion event in NextPhase; it is cleared only after that
    /// report.
    /// </summary>
    private string currentTutorialID = string.Empty;
    /// <summary>
    /// Indexed by the integer value of TutorialAnimSpriteType in InitPhase, so element order must
    /// follow the enum order.
    /// </summary>
    public Transform[] TutorialAnimationSpritePrefabs;
    public Transform ButtonNextPrefab;
    /// <summary>
    /// Set only while an instruction phase is showing its button; while it is non-null,
    /// ProcessInput consumes all input.
    /// </summary>
    private Button2D buttonNext = null;
    private Action finishCallback;
    /// <summary>
    /// Screen centre and top-left corner in unscaled units, used as the origins for the Center and
    /// TopLeft position types.
    /// </summary>
    private Vector3 centerPosition;
    private Vector3 topLeft;
    public static bool IsAlwaysShow = true;
    /// <summary>
    /// Static, so the hidden state is shared by every instance; DestoryPhase resets it to false for
    /// each new phase.
    /// </summary>
    private static bool isHidden = false;
    /// <summary>
    /// Seconds ShowGuideSequence waits before fading the guide back in.
    /// </summary>
    public float TutorialHiddenDelay;
    //OutputMessageList
    public List<MessageData> OutputMessageList { get; private set; }
    //StartTutorial
    private GameScenes.Data.Board.BoardData referenceBoardData;
    //InitPhase        
    private Dictionary<string, Transform> tutorialAsset; //object in Tutorial.xml with special position and animtaor for support tutorial interaction
    /// <summary>
    /// While true, StartTutorial skips the user copy and always reads the app file, then writes it
    /// to user storage.
    /// </summary>
    private static bool forceReplace = true;//for test

    void Start()
    {
        inst = this;
        // Scales the whole manager by the app scale so children can be laid out in unscaled screen
        // units.
        transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
        // Dividing by APP_SCALE gives unscaled units; for example, a 1280x720 screen at scale 2
        // puts the centre at (320,180,0).
        centerPosition = new Vector3((Screen.width / Main.APP_SCALE) / 2, (Screen.height / Main.APP_SCALE) / 2, 0f);
        topLeft = new Vector3(0f, (Screen.height / Main.APP_SCALE), 0f);
        // Created here, so addMessageDataToOutputList must not run before Start.
        OutputMessageList = new List<MessageData>();
    }

    void Update()
    {
        // GetCurrentPhase is null once the cursor has run past the last phase, so a finished
        // tutorial is skipped here.
        if (currentTutorial!=null && currentTutorial.GetCurrentPhase() != null)
        {
            //handle animation control phase.
            if (currentTutorial.GetCurrentPhase() is AnimationControlPhase)
            {
                AnimationControlPhase animCtrlPhase = (AnimationControlPhase)(currentTutorial.GetCurrentPhase());
                // Waits, checking every frame, until an earlier phase has registered the named
                // asset.
                if (tutorialAsset.ContainsKey(animCtrlPhase.PrefabName))
                {
                    //TutorialGuide manager special object
                    Transform prefab = tutorialAsset[animCtrlPhase.PrefabName];

                    //animation complete call NextPhase
                    bool isComplete = animCtrlPhase.CheckIsAnimationPlay(prefab);
                    if (isComplete)
                    {
                        NextPhase();
                    }
                    
                }
            }
            //handle destroy animation phase.
            else if (currentTutorial.GetCurrentPhase() is DestroyAnimationPhase)
            {
                DestroyAnimationPhase destroyPhase = (DestroyAnimationPhase)(currentTutorial.GetCurrentPhase());
                // Destroys the registered object and advances in the same frame; the phase stays
                // current until the asset is present.
                if (tutorialAsset.ContainsKey(destroyPhase.PrefabToDestroy))
                {
                    //TutorialGuide manager special object
                    Transform prefab = tutorialAsset[destroyPhase.PrefabToDestroy];

                    GameObject.Destroy(prefab.gameObject);
                    NextPhase();
                }
            }
        }
    }

    public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {        
        // Without a next button the tutorial does not claim the input, so the caller goes on to
        // handle it.
        if (currentTutorial == null || buttonNext == null)
        {            
            return false;
        }

        // Returns true whether or not the button was hit, so all input is blocked while the button
        // is on screen.
        if(buttonNext.ProcessInput(pressed, hold, released, ray))
        {
            NextPhase();
        }        
        return true;
    }

    public bool IsOn()
    {
        return (currentTutorial != null);
    }

    public bool StartTutorial(string StageName, GameScenes.Data.Board.BoardData boardData, Action finishCallback)
    {
        // Recreated at each start, so assets registered by an earlier tutorial are no longer
        // reachable.
        tutorialAsset = new Dictionary<string, Transform>();        
        string tutorialID;

        // Landscape screens load a separate layout file with the suffix _Landscape.xml.
        if (Main.IsLandscape())
        {
            tutorialID = "Tutorial/" + StageName + "_Landscape.xml";
        }
        else
        {
            tutorialID = "Tutorial/" + StageName + ".xml";
        }

        string file = FileManager.LoadUserFile(tutorialID);
        string xml = string.Empty;
        // An empty string from the loaders means the file is absent.
        if (!forceReplace && file != string.Empty)
        {
            currentTutorial = XML.DeserializeObject<Tutorial>(file);
            xml = file;
        }
        else
        {            
            //first time test from app resource            
            string appFile = FileManager.LoadAppFile(tutorialID);
            if (appFile != string.Empty)
            {
                currentTutorial = XML.DeserializeObject<Tutorial>(appFile);
                FileManager.SaveUserFile(tutorialID, appFile); //test by use app xml file
                xml = appFile;
            }
            else
            {
                //no tutorial in user document, so tell brief popup to tank!
                addMessageDataToOutputList(GameSceneCommandEvent.StartSpawnBriefBooster);
                return false;
            }
        }

        referenceBoardData = boardData;
        if (xml != string.Empty)
        {
            // The serializer's phase list is replaced with concrete phase subclasses built by the
            // factory from the same XML.
            currentTutorial.phraseList = TutorialPhaseTypeFactory.GetTutorialPhaseObjectList(xml);            
            StandardEventWrapper.GetInstance().TutorialStart(StageName);
            currentTutorialID = StageName;
            // The first phase is built over several frames; input is ignored until InitPhase sets
            // IsReady.
            StartCoroutine(InitPhase(currentTutorial.GetCurrentPhase()));
        }
        // Both this path and the missing-file path return false; callers learn whether a tutorial
        // is running from IsOn.
        return false;        
    }

    /// <summary>
    /// Check input is valid for processing for phase of tutorial.        
    /// </summary>
    /// <returns>true for valid and proceed input,false for discard inputName.</returns>            
    public bool IsInputValid(string stageName, string inputName)
    {   
        // Input for other stages, or input when no tutorial is running, passes through untouched.
        if( currentTutorial==null || ! currentTutorial.Name.Equals(stageName) )
        {
            return true;
        }

        //ignore input
        if (!(currentTutorial.GetCurrentPhase().IsReady))
        {
            return false;
        }

        List<string> validlist = currentTutorial.GetCurrentPhase().ValidInputList;
        string targetCondition = currentTutorial.GetCurrentPhase().TargetCondition;
        
        bool isValid = currentTutorial.GetCurrentPhase().IsInputValid(stageName, inputName);
                
        return isValid;
        
    }

    public void HideGuide()
    {
        if (currentTutorial == null)
        {
            return;
        }       

        //ignore input
        if (!(currentTutorial.GetCurrentPhase().IsReady))
        {
            return;
        }

        // Stops any pending fade-in so a quick hide after a show does not bring the guide back.
        StopCoroutine("ShowGuideSequence");
                
        if (!isHidden)
        {
            // Finds the holder that InitPhase named after the phase, and fades only the Arrow and
            // Sprite children; other guide objects stay visible.
            Transform holder = transform.Find(currentTutorial.GetCurrentPhase().Name);
            Animation[] anims = holder.GetComponentsInChildren<Animation>();
            foreach (Animation anim in anims)
            {                             
                //only handle text/finger                
                if ( (anim.gameObject.name == "Arrow") || (anim.gameObject.name == "Sprite") )
                {
                    anim.Play("FadeOut");
                }
            }
        }

        // Set even when already hidden, so repeated calls play the fade-out only once.
        isHidden = true;
    }

    public void ShowGuide()
    {
        if (currentTutorial == null)
        {
            return;
        }

        //ignore input
        if (!(currentTutorial.GetCurrentPhase().IsReady))
        {
            return;
        }

        StopCoroutine("ShowGuideSequence");
        // Started by name so the string form of StopCoroutine in HideGuide, ShowGuide and
        // DestoryPhase can cancel it.
        StartCoroutine("ShowGuideSequence");
    }

    private IEnumerator ShowGuideSequence()
    {
        // The guide reappears only after the delay, and a HideGuide call during the wait cancels
        // the fade-in.
        yield return new WaitForSeconds(TutorialHiddenDelay);

        isHidden = false;
                                
        Transform holder = transform.Find(currentTutorial.GetCurrentPhase().Name);        
        Animation[] anims = holder.GetComponentsInChildren<Animation>();
        foreach (Animation anim in anims)
        {                    
            //only handle text/finger
            if ( (anim.gameObject.name == "Arrow") || (anim.gameObject.name == "Sprite") )
            {
                // Plays each animation's default clip, which is taken to be the fade-in that
                // mirrors the FadeOut clip.
                anim.Play();
            }
        }        
    }    

    public Boolean PushEvent(string stageName, string eventName)
    {        
        // Events from another stage, or events with no tutorial running, are reported as accepted.
        if (currentTutorial == null || !(currentTutorial.Name.Equals(stageName)))
        {
            return true;
        }

        // A matching event advances the tutorial; a wrong event resets the phase's progress and
        // returns false.
        if (currentTutorial.GetCurrentPhase().CheckTargetCondition(stageName, eventName) )
        {
            Debug.Log("Pass Tutorial Condition : " + eventName);
            NextPhase();   
            return true;
        }
        else
        {
            currentTutorial.GetCurrentPhase().ResetPhase();
            return false;            
        }        
        
    }

    /// <summary>
    /// Lets the scene clear a phase's partial progress without sending an event.
    /// </summary>
    public void ForceResetPhase(string stageName)
    {
        if (currentTutorial != null && currentTutorial.Name.Equals(stageName))
        {
            currentTutorial.GetCurrentPhase().ResetPhase();
        }
    }

    private void NextPhase()
    {
        if (currentTutorial == null)
        {
            return;
        }

        // The outgoing phase is torn down first, so its out animations are triggered before the
        // cursor moves on.
        StartCoroutine(DestoryPhase(currentTutorial.GetCurrentPhase()));

        TutorialPhase tutPhase = currentTutorial.NextPhase();

        // A null phase means the list is exhausted, which ends the tutorial.
        if (tutPhase == null)
        {
            currentTutorial = null;
            // Reported before currentTutorialID is cleared so the event carries the stage name.
            StandardEventWrapper.GetInstance().TutorialComplete(currentTutorialID);
            currentTutorialID = string.Empty;

            //tutorial event out, signal to BoardManager to update Strategy state
            addMessageDataToOutputList(GameSceneCommandEvent.StartSpawnBriefBooster);
        }else
            StartCoroutine(InitPhase(tutPhase));                    
    }

    /// <summary>
    /// Builds one phase's visuals, waiting each object's Delay in turn so the delays add up, then
    /// applies the phase's type-specific setup and marks it ready.
    /// </summary>
    private IEnumerator InitPhase(TutorialPhase phase)
    {
        // The holder is named after the phase because HideGuide and ShowGuide find it by that
        // name.
        GameObject holder = new GameObject();
        holder.name = phase.Name;
        holder.transform.parent = transform;
        holder.transform.localScale = Vector3.one;

        foreach (TutorialAnimation anim in phase.ShowingObjectList)
        {            
            yield return new WaitForSeconds(anim.Delay);

            // Overwrites the animation's stored Position with the scaled value; for example,
            // (10,-20,0) at scale 2 becomes (20,-40,0), which the Center type places at
            // (340,140,0) on a 1280x720 screen.
            anim.Position = anim.Position * Main.APP_SCALE;
            Vector3 pos;
            if (anim.PositionType == TutorialAnimPositionType.Center)
            {
                pos = centerPosition + anim.Position;
            }
            else if (anim.PositionType == TutorialAnimPositionType.TopLeft)
            {
                pos = topLeft + anim.Position;
            }
            else if (anim.PositionType == TutorialAnimPositionType.World)
            {
                pos = anim.Position;
            }
            else
            {
                pos = anim.Position;
            }
            
            Transform sprite = null; 
            // An object already registered under the sprite's enum name is reused, which lets
            // later phases act on an object spawned earlier.
            if (tutorialAsset.ContainsKey(anim.SpriteName.ToString()))
            {
                sprite = tutorialAsset[anim.SpriteName.ToString()];
            }
            else
            {                
                // The enum value is the array index; the world position given here is then
                // replaced by localPosition under the holder.
                sprite = Transform.Instantiate(TutorialAnimationSpritePrefabs[(int)(anim.SpriteName)], pos, Quaternion.identity) as Transform;
                                            
                sprite.parent = holder.transform;
                sprite.localPosition = new Vector3(pos.x,pos.y,pos.z);
                sprite.localScale = Vector3.one;                                                                            
                // Named by the enum string so later lookups in tutorialAsset and
                // playAnimationForPhase match it.
                sprite.name = anim.SpriteName.ToString();
            }

            if (anim.TaType == TutorialAnimType.Hint)
            {                    
                if (GameSceneManager.boardManager == null)
                {
                    continue; //in case Main scene has problem                    
                }                

                // Copies the scale and x/y of the board's 1_BoardTile onto the hint's BoardTile
                // child, with z set to 0, then fades in the hint's filler sprites.
                Transform tileToHint = sprite.transform.Find("BoardTile"); 
                Transform tilebase = GameSceneManager.boardManager.transform.Find("1_BoardTile"); 
                               
                //Find hint target tile, move hint prefab to the place and play FadeIn animation.
                Vector3 localPosition = tilebase.localPosition;

                tileToHint.localScale = tilebase.localScale;
                tileToHint.localPosition = new Vector3(localPosition.x,localPosition.y,0f);

                tk2dSprite[] fillAtTile = tileToHint.Find("Filler").GetComponentsInChildren<tk2dSprite>();
                foreach (tk2dSprite fill in fillAtTile)
                {
                    ((Animation)fill.GetComponent("Animation")).Play("FadeIn");
                }
            }
            else if (anim.TaType == TutorialAnimType.Text)
            {
                // Attr names a public field of LocalizationResources; reflection reads that field
                // from Localization.res and shows it in upper case.
                if (anim.Attr != null && !(anim.Attr.Equals(string.Empty)) )
                {                    
                    tk2dTextMesh textMesh = (tk2dTextMesh)sprite.Find("TransformNode").Find("Text").GetComponent("tk2dTextMesh");

                    //Set text in specific property of localized strings
                    textMesh.text = ((string)typeof(LocalizationResources).GetField(anim.Attr).GetValue(Localization.res)).ToUpper();
                    // tk2d text meshes show a new text only after Commit.
                    textMesh.Commit();
                }
            }
            else if (anim.TaType == TutorialAnimType.Sprite)
            {                
                // Only sprites with a TransformNode/Filler child get the FadeIn; the rest stay as
                // spawned.
                if (sprite.Find("TransformNode").Find("Filler")!=null)
                {                    
                    tk2dSprite[] fillAtTile = sprite.Find("TransformNode").Find("Filler").GetComponentsInChildren<tk2dSprite>();
                    foreach (tk2dSprite fill in fillAtTile)
                    {
                        ((Animation)fill.GetComponent("Animation")).Play("FadeIn");
                    }
                }
            }
            else if (anim.TaType == TutorialAnimType.SetupPositionAndPlayAnimation)
            {
                if (GameSceneManager.boardManager == null)
                {
                    continue; //in case Main scene has problem                    
                }

                Transform parent = GameSceneManager.inst.transform;
                Vector3 tilebaseLocalPosition = parent.localPosition;

                // Sets the local position and unit scale, adds the game scene's world x/y, then
                // re-parents the object under the game scene.
                sprite.localPosition = new Vector3(pos.x, pos.y, pos.z);
                sprite.localScale = Vector3.one;
                sprite.localScale = new Vector3(1f, 1f, 1f);

                sprite.localPosition = sprite.localPosition + new Vector3(parent.position.x, parent.position.y, 0f);
                sprite.parent = parent;

                // Registered so later phases can reach this object by its sprite name.
                if (!tutorialAsset.ContainsKey(sprite.name))
                {
                    tutorialAsset.Add(sprite.name, sprite);
                }
                
                // Places child prefabs in absolute positions, because no base position is passed.
                setupPrefabDataListInTutorialAnimation(anim);                

                playAnimationForPhase(anim, true);
            }
            else if (anim.TaType == TutorialAnimType.PlayStateAnimationOnly)
            {                
                // Only replays the in-animation on an object that an earlier phase registered;
                // nothing is spawned.
                if (tutorialAsset.ContainsKey(anim.SpriteName.ToString()))
                {                    
                    playAnimationForPhase(anim, true);
                }
            }
            else if (anim.TaType == TutorialAnimType.SetupObjectPositionAndPlayAnimation)
            {
                if ( tutorialAsset.ContainsKey(anim.SpriteName.ToString()) )
                {
                    if (!tutorialAsset.ContainsKey(sprite.name))
                    {
                        tutorialAsset.Add(sprite.name, sprite);
                    }
                    // Passes pos as the base, so child prefab positions are relative to this
                    // animation's position.
                    setupPrefabDataListInTutorialAnimation(anim, pos);                    
                    
                    playAnimationForPhase(anim, true);
                }
            }
        }

        // Runs only after every object is shown; IsReady is then set so input checks and guide
        // hiding start acting.
        initPhaseDetail(phase);

        phase.IsReady = true;
    }

    /// <summary>
    /// Resets the guide's hidden state, triggers each object's out animation and removes the next
    /// button so ProcessInput stops taking input.
    /// </summary>
    private IEnumerator DestoryPhase(TutorialPhase phase)
    {
        isHidden = false;
        StopCoroutine("ShowGuideSequence");

        foreach (TutorialAnimation anim in phase.ShowingObjectList)
        {
            playAnimationForPhase(anim, false);            
        }

        if (buttonNext != null)
        {
            buttonNext.SetShow(false, 0f);
            // The Destroyed trigger is left to the button's Animator to play its exit.
            buttonNext.transform.Find("Anim").GetComponent<Animator>().SetTrigger("Destroyed");
            buttonNext = null;
        }

        yield return new WaitForSeconds(1f);
    }

    public void ClearTutorialMessage()
    {
        // A new list is assigned rather than cleared, so a list a caller already holds keeps its
        // messages.
        OutputMessageList = new List<MessageData>();
    }
    
    #region PRIVATE_FUNCTION
    private void initPhaseDetail(TutorialPhase phase)
    {
        // Matches on the lower-cased full type name, so these cases match only types declared
        // outside any namespace.
        string type = phase.GetType().ToString().ToLowerInvariant();
        switch (type)
        {
            case "instructionphase":
                InstructionPhase ip = (InstructionPhase)phase;                
                // TargetCondition doubles as the tutorialAsset key of the object that holds the
                // next button.
                if (tutorialAsset.ContainsKey(ip.TargetCondition))
                {
                    Transform buttonNextObject = tutorialAsset[ip.TargetCondition];
                    buttonNext = buttonNextObject.GetComponentInChildren<Button2D>();
                    // Resets and restarts the reused button so it shows again from its Init state.
                    buttonNext.ResetInitial();
                    buttonNext.transform.Find("Anim").GetComponent<Animator>().CrossFade("Init", 0.1f);
                    buttonNext.Start();
                    buttonNext.Init();
                    buttonNext.Initialize();
                }
                break;

            case "gameplaycommandphase":
                GameplayCommandPhase gcp = (GameplayCommandPhase)phase;
                if (gcp.DisableCombineCube)
                {                    
                    addMessageDataToOutputList(GameSceneCommandEvent.DisableCubeCombine);
                }else
                    addMessageDataToOutputList(GameSceneCommandEvent.EnableCubeCombine);

                // Command phases only send the cube-combine toggle and move straight on to the
                // next phase.
                NextPhase();//auto proceed next phase.
                break;
        }
    }

    /// <summary>
    /// Triggers AnimIn when a phase starts or AnimOut when it ends, on the Animator of the
    /// registered object; nothing happens without a registered object or an Animator.
    /// </summary>
    private void playAnimationForPhase(TutorialAnimation anim, bool isPlayStartAnimation)
    {
        if (tutorialAsset.ContainsKey(anim.SpriteName.ToString()))
        {
            Transform prefab = tutorialAsset[anim.SpriteName.ToString()];
            Animator animator = prefab.GetComponent<Animator>();

            if (animator != null)
            {
                if (isPlayStartAnimation)
                {
                    if (anim.AnimIn != string.Empty)
                    {
                        animator.SetTrigger(anim.AnimIn);

                        //使用 State 轉替動畫
                        animator.SetBool(anim.StateName, true);
                    }
                }
                else
                {
                    if (anim.AnimOut != string.Empty)
                        animator.SetTrigger(anim.AnimOut);
                }
            }
        }
    }

    /// <summary>
    /// Positions named children of a registered object from PrefabDataList; with basePos set,
    /// positions are offsets from it instead of absolute.
    /// </summary>
    private void setupPrefabDataListInTutorialAnimation(TutorialAnimation anim, Vector3? basePos = null)
    {   
        if (tutorialAsset.ContainsKey(anim.SpriteName.ToString()))
        {
            Transform prefabHolder = tutorialAsset[anim.SpriteName.ToString()];
                     
            if (prefabHolder != null)
            {                               
                foreach (TutorialPrefabData prefabData in anim.PrefabDataList)
                {                    
                    // Entries whose child cannot be found are skipped.
                    Transform prefab = prefabHolder.Find(prefabData.Name);
                    if (prefab != null)
                    {
                        switch (prefabData.PositionType)
                        {
                            case TutorialPrefabPositionType.BoardPosition:                    
                                if (referenceBoardData != null)
                                {
                                    //reset to global
                                    if (basePos == null)
                                    {                                        
                                        // x is the column and y the row, and TileList is indexed
                                        // row first; for example, Position (2,3,-1) reads
                                        // TileList[3][2] and keeps z as -1.
                                        int colIndex2 = (int)(prefabData.Position.x);
                                        int rowIndex2 = (int)(prefabData.Position.y);
                                        Debug.Log("X COUNT: " + referenceBoardData.TileList.Count);
                                        Debug.Log("Y COUNT: " + referenceBoardData.TileList[0].Count);                                                                      
                                        Debug.Log(String.Format("x: {0} y: {1}",colIndex2,rowIndex2));
                                        Vector3 tilePosition2 = referenceBoardData.TileList[rowIndex2][colIndex2].GlobalPositionInScene;                                    
                                        // Lowered by half a tile height from the tile's global
                                        // position.
                                        prefab.position = new Vector3(tilePosition2.x, tilePosition2.y - (GenericBoardTileData.TILE_GLOBAL_HEIGHT/2), prefabData.Position.z);
                                            
                                        //Calculate Board Scale Z                      
                                        float scale2 = (Main.IsLandscape()) ? Main.BOARD_SCALE_LANDSCAPE * Main.BOARD_OBJECTSCALE : Main.BOARD_SCALE * Main.BOARD_OBJECTSCALE;
                                        prefab.localScale = new Vector3(scale2, scale2, 1f);
                                    }
                                    //base on center of board for handle board offset/cam position shaking in event.
                                    else
                                    {
                                        int colIndex = (int)(prefabData.Position.x);
                                        int rowIndex = (int)(prefabData.Position.y);                                    
                                        Vector3 tilePosition = referenceBoardData.TileList[rowIndex][colIndex].GlobalPositionInScene;
                                        tilePosition = new Vector3(tilePosition.x, tilePosition.y - (GenericBoardTileData.TILE_GLOBAL_HEIGHT / 2), prefabData.Position.z);

                                        float scale = (Main.IsLandscape()) ? Main.BOARD_SCALE_LANDSCAPE * Main.BOARD_OBJECTSCALE : Main.BOARD_SCALE * Main.BOARD_OBJECTSCALE;                                    
                                        // The tile position is added to basePos, so the child
                                        // follows the base position when the board is offset.
                                        prefab.position = basePos.Value;
                                        prefab.position = prefab.position + tilePosition;
                                        prefab.localScale = new Vector3(scale, scale, 1f);
                                    }
                                }               
                                break;
                            case TutorialPrefabPositionType.BoardPositionFlipX:
                                if (referenceBoardData != null)
                                {
                                    //reset to global
                                    if (basePos == null)
                                    {
                                        int colIndex = (int)(prefabData.Position.x);
                                        int rowIndex = (int)(prefabData.Position.y);
                                        Vector3 tilePosition = referenceBoardData.TileList[rowIndex][colIndex].GlobalPositionInScene;
                                        prefab.position = new Vector3(tilePosition.x, tilePosition.y - (GenericBoardTileData.TILE_GLOBAL_HEIGHT / 2), prefabData.Position.z);

                                        //Calculate Board Scale Z
                                        float scale = Main.BOARD_SCALE * Main.BOARD_OBJECTSCALE;
                                        prefab.localScale = new Vector3((-1)*scale, scale, 1f);
                                    }
                                    //base on center of board for handle board offset/cam position shaking in event.
                                    else
                                    {
                                        int colIndex = (int)(prefabData.Position.x);
                                        int rowIndex = (int)(prefabData.Position.y);
                                        Vector3 tilePosition = referenceBoardData.TileList[rowIndex][colIndex].GlobalPositionInScene;
                                        tilePosition = new Vector3(tilePosition.x, tilePosition.y - (GenericBoardTileData.TILE_GLOBAL_HEIGHT / 2), prefabData.Position.z);

                                        float scale = Main.BOARD_SCALE * Main.BOARD_OBJECTSCALE;
                                        Vector3 target = basePos.Value;
                                        prefab.position = target + tilePosition;
                                        prefab.localScale = new Vector3((-1)*scale, scale, 1f);
                                    }
                                }
                                break;
                            case TutorialPrefabPositionType.WorldPosition:                                                
                                // Absolute world position, or an offset from basePos.
                                if (basePos == null)
                                {                                    
                                    prefab.position = new Vector3(prefabData.Position.x, prefabData.Position.y, prefabData.Position.z);
                                }
                                else
                                {
                                    prefab.position = basePos.Value;                                                                        
                                    prefab.position = prefab.position + new Vector3(prefabData.Position.x, prefabData.Position.y, prefabData.Position.z);
                                }
                                break;
                            case TutorialPrefabPositionType.LocalPosition:
                                if (basePos == null)
                                {
                                    prefab.localPosition = new Vector3(prefabData.Position.x, prefabData.Position.y, prefabData.Position.z);                                    
                                }
                                else
                                {
                                    // With a base, the child starts from the screen centre rather
                                    // than basePos, and its x/y offset is multiplied by APP_SCALE.
                                    prefab.position = centerPosition;                                                                       
                                    prefab.localPosition += new Vector3(prefabData.Position.x*Main.APP_SCALE, prefabData.Position.y*Main.APP_SCALE, prefabData.Position.z); 
                                }
                                break;
                        }                        
                    }
                }
            }
        }        
    }

    /// <summary>
    /// Queues a command for the stage scene controller; the command's enum value is stored as
    /// EventType.
    /// </summary>
    private void addMessageDataToOutputList(GameSceneCommandEvent command)
    {
        MessageData msg = new MessageData();
        msg.From = MessageChanel.Tutorial;
        msg.To = MessageChanel.StageSceneController;
        msg.EventType = (int)command;
        OutputMessageList.Add(msg);
    }    
    #endregion

}

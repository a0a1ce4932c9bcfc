/*
 * Loads three XML lists of level-driven sequence rules into static fields and answers lookups
 * against them: where to go on comeback, whether an asset shows at the current level, and which
 * camera pan belongs to a level. Init must run before the display and camera methods, which use
 * their lists without a null check. An asset is matched by its parent name plus the Transform's
 * name, and the first matching rule wins. setDisplayAsset decides show or hide by level, then
 * displayAsset switches on the asset kind to enable, animate or deactivate it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
public class SequenceManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to whichever instance woke last; the static methods never read it.
    /// </summary>
    public static SequenceManager inst;
    
	/// <summary>
	/// Static, so these lists are shared by every instance and filled only by Init.
	/// </summary>
	static List<ComebackSequenceData> comebackDatas;
    static List<DisplayAssetSequenceData> displayAssetSequenceDatas;
    static List<PanCameraSequenceData> panCameraSequenceDatas;
 
    void Awake()
    {
        inst = this;
    }
    
    // we have to get all the data before doing anything
    #region Init
	public static void Init(){
		string xmlcomeback = FileManager.LoadAppFile("ComebackSequenceData.xml");
        string xmldisplay = FileManager.LoadAppFile("DisplayAssetSequenceData.xml");
        string xmlPanCameraEvent = FileManager.LoadAppFile("PanCameraSequenceData.xml");
        
        comebackDatas = XML.DeserializeObject<List<ComebackSequenceData>>(xmlcomeback);
        displayAssetSequenceDatas = XML.DeserializeObject<List<DisplayAssetSequenceData>>(xmldisplay);
        panCameraSequenceDatas = XML.DeserializeObject<List<PanCameraSequenceData>>(xmlPanCameraEvent);
	}
    #endregion
    
	#region GetData
	public static ComebackSequenceTo GetSceneToLoadWhenComeback(int currentUnlockLevelId){
		// Exists guarantees that FirstOrDefault finds a row, so reading GotoSequence cannot hit
		// null. Returns None when the list was never loaded or the level has no row.
		if(comebackDatas != null && comebackDatas.Exists(x => x.LevelID == currentUnlockLevelId)){
			return comebackDatas.FirstOrDefault(x => x.LevelID == currentUnlockLevelId).GotoSequence;
		}
		return ComebackSequenceTo.None;
	}
	#endregion
    
    #region Play
    /// <summary>
    /// Returns true when the matching rule's level is the current level or later, and false when
    /// that level is already past or no rule matches. For example, a rule at level 5 gives true at
    /// levels 3 and 5 and false at level 6.
    /// </summary>
    public static bool IsAssetShouldPlayFromSequenceEvent(Transform prefab, string from, int currentLevelId)
    {
        var prefabname = prefab.name;
        if (displayAssetSequenceDatas.Exists (d => d.AssetParentName == from && d.AssetName == prefabname)) {
            var assetDisplayData = displayAssetSequenceDatas.FirstOrDefault (d => d.AssetParentName == from && d.AssetName == prefabname);
            
            if (assetDisplayData != null) {
                if (assetDisplayData.ShowAssetAtLevel < currentLevelId)
                    return false;//Do not display because the prefabs have been a stated from the level before
                else
                    return true; //Asset Stated, so will not show the through the display Asset Event
            }
        }
        return false;
    }
    #endregion
    
    #region DisplayAsset
    /// <summary>
    /// True only on an exact level match. A rule at level 5 gives false at levels 4 and 6, the same
    /// result as having no rule.
    /// </summary>
    public static bool IsAssetShouldDisplay(Transform prefab, string from, int currentLevelId){
        var prefabname = prefab.name;
        if (displayAssetSequenceDatas.Exists (d => d.AssetParentName == from && d.AssetName == prefabname)) {
            var assetDisplayData = displayAssetSequenceDatas.FirstOrDefault (d => d.AssetParentName == from && d.AssetName == prefabname);
            
            if (assetDisplayData != null) {
                if (assetDisplayData.ShowAssetAtLevel == currentLevelId)
                    return true;//Show
                else
                    return false; //Do not show 
            }
        }
        return false;//Default will not show
    }
    
    /// <summary>
    /// A prefab with no matching rule is left untouched. Otherwise the level decision is made by
    /// setDisplayAsset.
    /// </summary>
    public static void SetDisplayForAsset(Transform prefab, string from, int currentLevelId)
    {
        var prefabname = prefab.name;
        
        var assetDisplayData = displayAssetSequenceDatas.FirstOrDefault (d => d.AssetParentName == from && d.AssetName == prefabname);
        
        if (assetDisplayData == null)
            return;
        setDisplayAsset(assetDisplayData, prefab , currentLevelId);
    }

	/// <summary>
	/// Hides the asset through its kind-specific path whatever the level is; prefabs without a rule
	/// are skipped.
	/// </summary>
	public static void ForceHideAsset(Transform prefab, string from, int currentLevelId)
	{
		var prefabname = prefab.name;

		var assetDisplayData = displayAssetSequenceDatas.FirstOrDefault (d => d.AssetParentName == from && d.AssetName == prefabname);

		if (assetDisplayData == null)
			return;
		displayAsset(assetDisplayData, prefab, false);
	}
    
    /// <summary>
    /// Filters by parent name once, then matches each prefab by name within that subset, skipping
    /// prefabs that have no rule.
    /// </summary>
    public static void SetDisplayForAssets(Transform[] prefablist, string from , int currentLevelId)
    {
        var displayEvents = displayAssetSequenceDatas.Where(d=> d.AssetParentName == from).ToList();
        
        foreach (var prefab in prefablist) {
            var prefabname = prefab.name;
            var assetDisplayData = displayEvents.FirstOrDefault (d =>  d.AssetName == prefabname);
            
            if (assetDisplayData == null)
                continue;
            setDisplayAsset(assetDisplayData, prefab , currentLevelId);
						
        }
    }
    
    /// <summary>
    /// Three outcomes for a rule at level 5: at level 5 the asset is shown and the method returns
    /// true; at level 3 it is hidden; at level 7 it is left as it is. The last two return false,
    /// and both public callers ignore the result.
    /// </summary>
    static bool setDisplayAsset(DisplayAssetSequenceData assetDisplayData, Transform prefab ,int currentLevelId)
    {
        if (assetDisplayData.ShowAssetAtLevel == currentLevelId) {//Show
            displayAsset(assetDisplayData , prefab , true);
            return true;
        } else if (assetDisplayData.ShowAssetAtLevel > currentLevelId) {//Do not show but need to init it to hide	
            displayAsset(assetDisplayData , prefab , false);
        }
        return false; //Default will not show
    }
    
    /// <summary>
    /// Each kind expects a specific part: a Button2D, a FriendPanel, or a child named "Anim"
    /// carrying an Animation. If that part is missing, the access throws a NullReferenceException.
    /// GUI only toggles the prefab's active state.
    /// </summary>
    static void displayAsset(DisplayAssetSequenceData assetDisplayData, Transform prefab , bool isShow){
        
        switch (assetDisplayData.TypeOfAsset) {
        case DisplayAssetSequenceData.AssetType.CloseButton:
            {
                var closeBtn = prefab.GetComponent<Button2D>();
                // Showing enables and initializes the button before activating its GameObject.
                // Hiding runs SetShow(false, 0.1f) and disables input before deactivating it.
                if(isShow){
                    closeBtn.EnableButton(true);
                    closeBtn.Initialize();
                    closeBtn.gameObject.SetActive(true);
                }else{
                    closeBtn.SetShow(false, 0.1f);
                    closeBtn.EnableButton(false);
                    closeBtn.gameObject.SetActive(false);
                }
            }
            
            break;
        case DisplayAssetSequenceData.AssetType.Button:
            {
                // A plain Button only switches input and initialization; its GameObject's active
                // state is not changed here.
                var _btn2D = prefab.GetComponent<Button2D>();
                if(isShow){
                    _btn2D.EnableButton(true);
                    _btn2D.Initialize();
                }else{
                    _btn2D.EnableButton(false);
                }
            }
            break;
        case DisplayAssetSequenceData.AssetType.HeartBarPanel:
            {
                // HeartBarPanel toggles the whole prefab, whereas HeartBar further down toggles
                // only the "Anim" child and leaves the prefab active. Both play "BARtop-In" when
                // shown.
                var anim = prefab.Find("Anim");
                if(isShow){
                    prefab.gameObject.SetActive(true);
                    anim.GetComponent<Animation>().Play("BARtop-In");
                }else{
                    prefab.gameObject.SetActive(false);
                }
            }
            break;
        case DisplayAssetSequenceData.AssetType.FacebookBar:
            {
                var _facebookPanel = prefab.GetComponent<FriendPanel>();
                // Nothing happens on hide for this kind; the panel stays as it was.
                if(isShow){
                    _facebookPanel.StartBase();
                    _facebookPanel.Initialize();
                }
            }
            break;
        case DisplayAssetSequenceData.AssetType.HeartBar:
            {
                var _heartbarAnim = prefab.Find("Anim");
                if(isShow){
                    _heartbarAnim.gameObject.SetActive(true);
                    _heartbarAnim.GetComponent<Animation>().Play("BARtop-In");
                }else{
                    _heartbarAnim.gameObject.SetActive(false);
                }
            }
            break;
        case DisplayAssetSequenceData.AssetType.GUI:
            {
                if(isShow){
                    prefab.gameObject.SetActive(true);
                }else{
                    prefab.gameObject.SetActive(false);
                }
            }
            break;
        case DisplayAssetSequenceData.AssetType.QuiteButtonInPause:
            {
                // Unlike CloseButton, this kind never changes the GameObject's active state, and
                // hiding passes 0f to SetShow rather than 0.1f.
                var quitButtonPause = prefab.GetComponent<Button2D>();
                if(isShow){
                    quitButtonPause.EnableButton(true);
                    quitButtonPause.SetShow(true, 0.1f);
                }else{
                    quitButtonPause.SetShow(false,0f);
                    quitButtonPause.EnableButton(false);
                }
            }
            break;
        // All seven AssetType values have cases above, so this branch is reached only by an int
        // cast to AssetType outside the defined values.
        default:
            break;
            
        }
    }
    #endregion
    

	#region Camera
	/// <summary>
	/// Returns the first rule for that level, or null when there is none.
	/// </summary>
	public static PanCameraSequenceData GetCameraSequence(int levelId){
		return panCameraSequenceDatas.FirstOrDefault(p=>p.LevelIdToPanCamera == levelId);
	}
	#endregion
}

/*
 * Loads per-level ad settings from an XML file and uses them to build and page through an ad
 * panel. Load tries the user copy first, then the app copy, and falls back to empty defaults.
 * InitializeAds finds the level's entry and picks a prefab by reflection: the entry's
 * adsLoaderName must equal one of this component's Transform or Transform[] fields. It places a
 * copy named "Ads" under the panel's "ContentGrp" and fills its texts from a matching AdsSetting.
 * InitNextPage relies on the entry and page that InitializeAds left behind. Start must run first,
 * since it sets inst, calls Load and resolves the fallback prefab.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

public class AdsLoaderManager : MonoBehaviour
{
	/// <summary>
	/// Set in Start, so it holds the most recently started instance.
	/// </summary>
	public static AdsLoaderManager inst;
	/// <summary>
	/// Replaced as a whole on every Load call.
	/// </summary>
	public AdsLoaderSetting setting;

	/// <summary>
	/// These field names are looked up by string from the settings, so renaming one sends that
	/// entry to the fallback prefab; Tip is an array so it can serve multi-page entries.
	/// </summary>
	public Transform[] Tip;
	public Transform LostCubes;
	public Transform Offer;

	/// <summary>
	/// Prefab used whenever the reflection lookup in InitializeAds throws.
	/// </summary>
	private Transform defaultAds;
	/// <summary>
	/// Set only when a level has an entry, so a level without one leaves the previous entry in
	/// place for InitNextPage.
	/// </summary>
	private AdsLoader currentAdsSetting;
	private int currentPage = 0;
	// Use this for initialization
	void Start ()
	{		
		inst = this;
		// Load must come before the lookup below, which reads setting.defaultAdsName.
		Load();
		try{
		// An unknown name makes GetField return null and GetValue throw, which the catch turns
		// into LostCubes.
		defaultAds = this.GetType().GetField(setting.defaultAdsName).GetValue(this) as Transform;
		}catch{
			defaultAds = LostCubes;
		}
	}

	/// <summary>
	/// True unless the level id is in skipAdsLoaderList; unlike IsShowTipOfTheDay it does not check
	/// setting for null.
	/// </summary>
	public bool IsAdsNeeded(int levelId)
	{

		bool result = !setting.skipAdsLoaderList.Exists(m => m == levelId);

		return result;
	}
	
	public bool IsShowTipOfTheDay(int levelId)
	{
		bool result = false;
		if(setting != null){
			// List.Find returns the first match, so only the first entry for a level counts.
			if(setting.adsLoaderList.Find(m => m.level == levelId) != null){
				result = true;
			}
		}
		return result;
	}

	public void InitializeAds(int levelId ,Transform adsLoader, Button nextButton)
	{
		Transform adsModel = null;
		Transform adsPlaceHolder = null;

		// If the list has several entries for the level, only the first one is used.
		AdsLoader adsSetting =  setting.adsLoaderList.Find( m => m.level == levelId);

		if(adsSetting != null){
			currentAdsSetting = adsSetting;
			currentPage = 0;
			try{
				if(adsSetting.multiPage){
					// For multi-page entries the named field must be a Transform[], and pageNo
					// picks the starting page; a wrong name or out-of-range page throws and falls
					// back to defaultAds.
					Transform[] temp = this.GetType().GetField(adsSetting.adsLoaderName).GetValue(this) as Transform[];
					currentPage = adsSetting.pageNo;
					adsModel = temp[currentPage];
				}else{
					adsModel = this.GetType().GetField(adsSetting.adsLoaderName).GetValue(this) as Transform;
				}
			}catch{
				adsModel = defaultAds;
			}
			adsPlaceHolder = Instantiate(adsModel, Vector3.zero, Quaternion.identity) as Transform;

		}else{
			// With no entry nothing is instantiated, so adsPlaceHolder stays null and all text
			// setup below is skipped.
			adsModel = adsLoader;
		}

		if(adsPlaceHolder != null){
			// The Download label is localized only if the prefab has a ButtonDownload child, and
			// it expects the path Anim/Text under it.
			Transform btnDownload = adsPlaceHolder.Find("ButtonDownload");
			if(btnDownload != null){
				tk2dTextMesh text = btnDownload.Find("Anim").Find("Text").GetComponent<tk2dTextMesh>();
				text.text = Localization.T("Download").ToUpper();
				text.Commit();
			}
			// Resetting the local position and scale after reparenting sets the copy at the
			// group's origin; the name "Ads" is what InitNextPage searches for.
			adsPlaceHolder.parent = adsLoader.Find("ContentGrp").transform;
			adsPlaceHolder.transform.localPosition = Vector3.zero;
			adsPlaceHolder.transform.localScale = Vector3.one;
			adsPlaceHolder.name = "Ads";
		}

		if(adsSetting != null){
			// Matching on both name and page lets each page carry its own texts; with no match the
			// prefab's own texts stay.
			AdsSetting currentSetting =  setting.adsSettings.Find( m => m.adsLoaderName == adsSetting.adsLoaderName && m.pageNo == currentPage);
			if(currentSetting != null){
				// Each text is replaced only when its tag gives a non-empty string; the targets
				// are TopPlank/Text, Text and Text2.
				string header = XmlTaglocalization.GetLocalizationTextFromTag(currentSetting.headerTag);
				
				if(!string.IsNullOrEmpty(header)){
					tk2dTextMesh headerText = adsPlaceHolder.Find("TopPlank").Find("Text").GetComponent<tk2dTextMesh>();
					headerText.text = header.ToUpper();
					headerText.Commit();
				}
				
				string title =  XmlTaglocalization.GetLocalizationTextFromTag(currentSetting.titleTag);
				
				if(!string.IsNullOrEmpty(title)){
					tk2dTextMesh titleText = adsPlaceHolder.Find("Text").GetComponent<tk2dTextMesh>();
					titleText.text =  title.ToUpper();
					titleText.Commit();
				}
				
				string body = XmlTaglocalization.GetLocalizationTextFromTag(currentSetting.bodyTag);
				
				if(!string.IsNullOrEmpty(body)){
					tk2dTextMesh bodyText = adsPlaceHolder.Find("Text2").GetComponent<tk2dTextMesh>();
					bodyText.text = body.ToUpper();
					bodyText.Commit();
				}
			}
		}
	}

	/// <summary>
	/// Moves to the next page and wraps around: with 3 pages, page 1 becomes 2 and page 2 becomes
	/// 0. Every path returns null.
	/// </summary>
	public Button InitNextPage(Transform adsLoader)
	{
		if(adsLoader == null){
			return null;
		}

		Transform adsModel = null;

		try{
			// Single-page entries, or having no entry at all, leave the panel untouched.
			if(currentAdsSetting != null && currentAdsSetting.multiPage){
				Transform[] temp = this.GetType().GetField(currentAdsSetting.adsLoaderName).GetValue(this) as Transform[];
				if(currentPage >= (temp.Length-1)){
					currentPage = 0;
				}else{
					currentPage++;
				}
				adsModel = temp[currentPage];
			}else{
				return null;
			}
		}catch{
			return null;
		}

		// If ContentGrp is missing, the page index has already advanced but nothing is redrawn.
		Transform containerGrp = adsLoader.Find("ContentGrp");
		
		if(containerGrp != null){
			Transform adsGrp =  containerGrp.Find("Ads");
			if(adsGrp != null){
				// Unity's Destroy is deferred to the end of the frame, so the old "Ads" object
				// still exists alongside the new one until then.
				Destroy(adsGrp.gameObject);
			}
			Transform adsPlaceHolder = Instantiate(adsModel, Vector3.zero, Quaternion.identity) as Transform;
			adsPlaceHolder.parent = adsLoader.Find("ContentGrp").transform;
			adsPlaceHolder.transform.localPosition = Vector3.zero;
			adsPlaceHolder.transform.localScale = Vector3.one;
			adsPlaceHolder.name = "Ads";
			
			AdsSetting currentSetting =  setting.adsSettings.Find( m => m.adsLoaderName == currentAdsSetting.adsLoaderName && m.pageNo == currentPage);
			if(currentSetting != null){
				string header = XmlTaglocalization.GetLocalizationTextFromTag(currentSetting.headerTag);
				if(!string.IsNullOrEmpty(header)){
					tk2dTextMesh headerText = adsPlaceHolder.Find("TopPlank").Find("Text").GetComponent<tk2dTextMesh>();
					headerText.text = header.ToUpper();
					headerText.Commit();
				}
				
				string title =  XmlTaglocalization.GetLocalizationTextFromTag(currentSetting.titleTag);
				if(!string.IsNullOrEmpty(title)){
					tk2dTextMesh titleText = adsPlaceHolder.Find("Text").GetComponent<tk2dTextMesh>();
					titleText.text =  title.ToUpper();
					titleText.Commit();
				}
				
				string body = XmlTaglocalization.GetLocalizationTextFromTag(currentSetting.bodyTag);
				if(!string.IsNullOrEmpty(body)){
					tk2dTextMesh bodyText = adsPlaceHolder.Find("Text2").GetComponent<tk2dTextMesh>();
					bodyText.text = body.ToUpper();
					bodyText.Commit();
				}
			}
		}
		return null;
	}

	public void Load()
	{
		// The file only counts as missing when the load returns an empty string.
		string content = FileManager.LoadUserFile("AdsLoaderSetting.xml");
		if(content == string.Empty){
			content = FileManager.LoadAppFile("AdsLoaderSetting.xml");
			if(content == string.Empty)
			{
				// With no file, defaults apply: every level needs ads and no level shows a tip.
				setting = new AdsLoaderSetting();
				return;
			}
		}
		setting = XML.DeserializeObject<AdsLoaderSetting>(content);
	}

	public void Save()
	{
		string result = setting == null? XML.SerializeObject(new AdsLoaderSetting()) : XML.SerializeObject(setting);
		// Written to the user copy, which Load prefers over the app copy next time.
		FileManager.SaveUserFile("AdsLoaderSetting.xml",result);
	}
}

/// <summary>
/// Data held in AdsLoaderSetting.xml and read and written by AdsLoaderManager.Load and Save.
/// </summary>
public class AdsLoaderSetting{
	/// <summary>
	/// Must match a Transform field name on AdsLoaderManager.
	/// </summary>
	public string defaultAdsName = "LostCubes";
	public List<AdsLoader> adsLoaderList = new List<AdsLoader>();
	/// <summary>
	/// Level ids listed here make IsAdsNeeded return false.
	/// </summary>
	public List<int> skipAdsLoaderList = new List<int>();
	/// <summary>
	/// Looked up by adsLoaderName together with pageNo.
	/// </summary>
	public List<AdsSetting> adsSettings = new List<AdsSetting>();
	public AdsLoaderSetting(){
		
	}
}

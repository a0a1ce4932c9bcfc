/*
 * Scene that downloads the asset bundles listed by SceneBundleManager, shows progress on a loader
 * bar, and moves on to the level select scene when done. A failed load opens an error popup and
 * blocks input until one of its buttons answers. "retry" waits until all popups are closed and
 * starts the same load again with the same callbacks.
 */
using System;
using System.Collections;
using UnityEngine;
using NorneRel.AssetBundle;

public class AssetBundleLoader : BaseScene
{
    [SerializeField]
	private LoaderBarBhv loaderBar;
	[SerializeField]
	private ExpandBG[] autoLayoutObjects;
	
	private String status = String.Empty;
	
	public override void Start ()
	{
		base.Start();
	}
	
	public override void Init ()
	{
		AssetBundleManager.GetInstance().LoadAssetBundles(SceneBundleManager.inst.AssetBundleNames, OnProgress, OnLoadBundleComplete);
	
		foreach(ExpandBG obj in autoLayoutObjects) {
			obj.UpdateLayout();
		}
	}
	
	IEnumerator LoadNextScene()
	{

		// Sets StopGame, then polls every half second until no scene is loading before it loads
		// LevelSelect.
		LoaderGameManager.GetInstance().StopGame = true;
		// wait for scene state
		while(SceneStateManager.IsLoading){
			yield return new WaitForSeconds(0.5f);
		}
		
		SceneManager.inst.LoadScene("LevelSelect", false, true);
	}
	
	void OnLoadBundleComplete(ILoadResult result)
    {

        if(result.IsSuccess){
			StartCoroutine(LoadNextScene());
		}
		else{
			string message =String.Empty;
			// The match is case-sensitive: any error containing "connect" is shown as a fixed
			// connection message, and other errors are shown as received.
			if ( result.ErrorMessage.Contains("connect")){
				message = "Failed to connect internet";
			}
			else{
				message = result.ErrorMessage;
			}

            // cant connect Download file
            // show error message for retry or quit game
            PopupInSceneManager.inst.SpawnPopup( "AssetBundleErrorPopup",  message
            	,ErrorPopupButtonCallback);
			LoaderGameManager.GetInstance().DisableInput = true;
		}
	}
	
	void OnProgress(float progress)
    {	
		// Progress is scaled by 100, so 0.42 becomes "42%" and 42 on the bar.
		status = string.Format("{0}%", progress*100);
		Debug.LogFormat(status);
		loaderBar.SetLoaderProgress(progress*100);
    }
	
	void ErrorPopupButtonCallback(string buttonAction)
	{
		// Input is re-enabled for any answer; actions other than retry and quit do nothing else.
		LoaderGameManager.GetInstance().DisableInput = false;
		switch(buttonAction)
		{
		case "retry":
			StartCoroutine(RetryLoader());
			break;
		case "quit":
			SceneManager.inst.LoadScene("LevelSelect1", false, true);
			LoaderGameManager.GetInstance().StopGame = true;
			break;
		}
	}
	
	IEnumerator RetryLoader() {
		while(!PopupInSceneManager.inst.IsClean()){
			yield return new WaitForSeconds(0.5f);
		}
		AssetBundleManager.GetInstance().LoadAssetBundles(SceneBundleManager.inst.AssetBundleNames, OnProgress, OnLoadBundleComplete);
	}
}

/*
 * Initializes remote asset bundle loading once per process, choosing the server from the SDK's
 * target environment, and afterwards checks whether the listed bundles have been downloaded.
 */
using UnityEngine;
using NorneRel.AssetBundle;

public class SceneBundleManager : MonoBehaviour
{
    public static SceneBundleManager inst;
    static bool _isInit = false;

    public string[] AssetBundleNames = null;


    void Start() {
        // The static handle is set in Start, so it is null before this component has started.
        inst = this;
    }

    public void Init()
    {
        if (_isInit) return;

        Utils.LogWarning("SceneBundleManager.Init() Call");
        string url = (PPLSDKConfig.inst.TargetServer == PPLSDKConfigData.Environment.Production) ? 
            "https://abs-prod.assets.example/junglecubes" :
            "https://abs-test.assets.example/junglecubes";

        AssetBundleManager.GetInstance().InitUsingRemoteAssetBundle(new string[] { }, url, true, (result) =>
        {
            if (result.IsSuccess)
            {
                // The flag is set only on success, so a failed initialization can be retried by
                // calling Init again.
                _isInit = true;
                AssetBundleNames = AssetBundleManager.GetInstance().GetAssetBundleNames();
            }
        });
    }

    public bool CheckAssetsBundleLoaded()
    {
        // Until Init succeeds, AssetBundleNames is still null when passed here.
        return AssetBundleManager.GetInstance().CheckIfDownloaded(AssetBundleNames);
    }
}

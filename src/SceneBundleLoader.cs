/*
 * Keeps a list of bundle entries that load prefabs from asset bundles and parent them under set
 * transforms, either automatically at Start or on request by key. Each entry loads through
 * AssetBundleManager and instantiates the asset only after a successful callback.
 */
using UnityEngine;
using System;
using System.Linq;

using NorneRel.AssetBundle;

public class SceneBundleLoader : MonoBehaviour
{
    [SerializeField]
    BundleObject[] bundleObjs;

    void Start()
    {
        foreach (var o in bundleObjs)
        {
            if (o.autoLoad)
                o.LoadAsset();
        }
    }

    public void LoadAsset(string key)
    {
        // Looks up the first entry whose key matches.
        var bundleObj = bundleObjs.FirstOrDefault(m => m.key == key);
        bundleObj.LoadAsset();
    }

    public void UnloadAllAssets() 
    {
        foreach (var o in bundleObjs)
        {
            o.UnloadAsset();
        }
    }

    
}

[Serializable]
public class BundleObject
{
    public string key;
    public string bundleName;
    public string assetName;
    public Transform parentObj;
    public bool autoLoad;

    public void LoadAsset() 
    {
        AssetBundleManager.GetInstance().LoadAsset<GameObject>(bundleName, assetName, Progress, LoadAssetSuccess);
    }

    void Progress(float progress)
    {
        Utils.Log("Progress : " + progress);
    }

    void LoadAssetSuccess(NorneRel.AssetBundle.ILoadResult result, GameObject asset) 
    {
        Utils.Log("LoadAssetSuccess : " + result.IsSuccess);

        if (result.IsSuccess && asset != null)
        {
            var go = GameObject.Instantiate(asset);
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // new parent.
            go.transform.SetParent(parentObj, false);
        }
    }

    public void UnloadAsset()
    {
        // Unloads by bundle name, so entries that share a bundle unload it together.
        AssetBundleManager.GetInstance().UnloadAssetBundle(bundleName, true);
    }
}

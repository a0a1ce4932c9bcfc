using UnityEngine;

namespace NorneRel.AssetBundle
{
    /// <summary>
    /// Asset bundles shipped with the app: the remote manager's loading, with the manifest and the bundles
    /// both read from StreamingAssets/AssetBundles/<platform>.
    /// </summary>
    public class LocalAssetBundleManager : RemoteAssetBundleManager
    {
        public LocalAssetBundleManager(MonoBehaviour engine)
            : base(engine, Application.streamingAssetsPath + "/AssetBundles/" + AssetBundleUtility.GetPlatformName(), true)
        {
        }
    }
}

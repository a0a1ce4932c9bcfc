/*
 * Callback-based asset bundle loading: each load call reports progress as a float through its own
 * progress delegate and finishes through a complete delegate carrying an ILoadResult with a
 * success flag and an error message. Init takes variant names and its own completion callback.
 * Asset loads are generic and limited to UnityEngine.Object types, and LoadAllAssets hands back an
 * array. Levels load either normally or additively, and UnloadAssetBundle takes a flag for loaded
 * instances.
 */
using System;
using UnityEngine;

namespace NorneRel.AssetBundle
{
    /// <summary>
    /// The progress delegates share one float signature but are distinct types, so a method group
    /// fits any of them, while a variable of one type cannot be passed where another is expected.
    /// </summary>
    public delegate void LoadAssetProgressDelegate(float progress);
    public delegate void LoadAssetCompleteDelegate<T>(ILoadResult result, T loadedAsset);

    public delegate void LoadAllAssetsProgressDelegate(float progress);
    public delegate void LoadAllAssetsCompleteDelegate<T>(ILoadResult result, T[] loadedAssets);

    public delegate void LoadAssetBundleProgressDelegate(float progress);
    public delegate void LoadAssetBundleCompleteDelegate(ILoadResult result);

    public delegate void LoadLevelProgressDelegate(float progress);
    public delegate void LoadLevelCompleteDelegate(ILoadResult result);

    /// <summary>
    /// Every completion delegate, Init's included, receives this same result type.
    /// </summary>
    public interface ILoadResult
    {
        bool IsSuccess { get; }
        string ErrorMessage { get; }
    }

    public delegate void AssetBundleManagerInitComplete(ILoadResult result);

    public interface IAssetBundleManager
    {
        void Init(string[] variants, AssetBundleManagerInitComplete completeCallback);
        bool CheckIfDownloaded(string assetBundleName);
        string[] GetAssetBundleNames();

        void LoadAssetBundle(string assetBundleName,
            LoadAssetBundleProgressDelegate progressCallback,
            LoadAssetBundleCompleteDelegate completeCallback);

        void LoadAsset<T>(string assetBundleName, string assetName,
            LoadAssetProgressDelegate progressCallback,
            LoadAssetCompleteDelegate<T> completeCallback) where T : UnityEngine.Object;

        void LoadAllAssets<T>(string assetBundleName,
            LoadAllAssetsProgressDelegate progressCallback,
            LoadAllAssetsCompleteDelegate<T> completeCallback) where T : UnityEngine.Object;

        void LoadLevel(string assetBundleName, string levelName,
            LoadLevelProgressDelegate progressCallback,
            LoadLevelCompleteDelegate completeCallback);

        void LoadLevelAdditive(string assetBundleName, string levelName,
            LoadLevelProgressDelegate progressCallback,
            LoadLevelCompleteDelegate completeCallback);

        void UnloadAssetBundle(string assetBundleName, bool unloadInstances);
    }
}

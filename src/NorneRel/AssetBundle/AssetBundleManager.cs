/*
 * Wraps one IAssetBundleManager implementation behind a single persistent MonoBehaviour and
 * forwards each load, check and unload request to it. A caller first gets the object from
 * GetInstance, then picks local, remote or hybrid loading with one of the InitUsing methods. Until
 * one of those has run, the forwarding methods do nothing and the queries return null or false.
 * The remote and hybrid set-ups build a server path from a base address, the platform name and an
 * optional build number. Loading several bundles at once goes through ProgressCollator, which
 * averages per-bundle progress and merges per-bundle results into one completion call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.AssetBundle
{
    /// <summary>
    /// AssetBundleを使った非同期アセットロードを提供するMonoBehaviourクラス
    /// </summary>
    public class AssetBundleManager : MonoBehaviour
    {
        #region variable

        /// <summary>
        /// Lazily created by GetInstance and shared by every caller in the process.
        /// </summary>
        private static AssetBundleManager inst;
        /// <summary>
        /// The active loading strategy. It is null until an InitUsing method has run, and every
        /// forwarding method below checks it before delegating.
        /// </summary>
        private IAssetBundleManager assetBundleManager;

        #endregion // variable


        #region public method

        /// <summary>
        /// AssetBundleManagerクラスの唯一のインスタンスを取得する
        /// </summary>
        /// <returns>AssetBundleManagerクラスの唯一のインスタンス</returns>
        public static AssetBundleManager GetInstance()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // destroyed instance is also replaced by a fresh one here.
            if (inst == null)
            {
                GameObject instObj = new GameObject("AssetBundleManager");
                // Keeps the host object alive across scene loads, so the loader and the strategy
                // it holds survive level changes.
                DontDestroyOnLoad(instObj);
                inst = instObj.AddComponent<AssetBundleManager>();
            }
            return inst;
        }

        /// <summary>
        /// ローカルのAssetBundleを使用するManagerをアクティブにする
        /// </summary>
        /// <param name="activeVariants">使用するAssetBundleのバリアント名</param>
        /// <param name="completeCallback">Manager初期化完了時コールバック</param>
        public void InitUsingLocalAssetBundle(string[] activeVariants, AssetBundleManagerInitComplete completeCallback)
        {
            // The already-initialized shortcut needs both an existing manager and a callback. It
            // then reports success, with the message in ErrorMessage, instead of building another
            // manager.
            if (assetBundleManager != null && completeCallback != null)
            {
                AssetBundleManagerResult result = new AssetBundleManagerResult();
                result.IsSuccess = true;
                result.ErrorMessage = "Already loaded";
                completeCallback(result);
            }
            else
            {
                // The strategy receives this component as its host. The wrapper lambda checks
                // completeCallback for null, so callers may pass none.
                assetBundleManager = new LocalAssetBundleManager(this);
                assetBundleManager.Init(activeVariants,
                    (ILoadResult result) =>
                    {
                        if (completeCallback != null)
                        {
                            completeCallback(result);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// リモートのAssetBundleを使用するManagerをアクティブにする
        /// </summary>
        /// <param name="activeVariants">使用するAssetBundleのバリアント名</param>
        /// <param name="remoteUrl">リモートURL</param>
        /// <param name="completeCallback">Manager初期化完了時コールバック</param>
        public void InitUsingRemoteAssetBundle(string[] activeVariants, string remoteUrl,
            bool useLocalManifest, AssetBundleManagerInitComplete completeCallback)
        {
            if (assetBundleManager != null && completeCallback != null)
            {
                AssetBundleManagerResult result = new AssetBundleManagerResult();
                result.IsSuccess = true;
                result.ErrorMessage = "Already loaded";
                completeCallback(result);
            }
            else
            {
                String serverPath = String.Empty;
                String buildNumber = AssetBundleUtility.GetBuildNumber();
                String developerAddress = AssetBundleUtility.GetDeveloperAddress();

                // The developer address, when its resource exists, replaces remoteUrl. With
                // remoteUrl "R", platform "ios" and build number "12", the path is "R/ios/12";
                // without a build number it is "R/ios".
                if (buildNumber != null)
                {
                    serverPath = String.Format("{0}/{1}/{2}",
                        (developerAddress != null) ? developerAddress : remoteUrl,
                        AssetBundleUtility.GetPlatformName(),
                        buildNumber);
                }
                else
                {
                    serverPath = String.Format("{0}/{1}",
                        (developerAddress != null) ? developerAddress : remoteUrl,
                        AssetBundleUtility.GetPlatformName());
                }

                assetBundleManager = new RemoteAssetBundleManager(this, serverPath, useLocalManifest);
                assetBundleManager.Init(activeVariants,
                    (ILoadResult result) =>
                    {
                        if (completeCallback != null)
                        {
                            completeCallback(result);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// ハイブリッドなAssetBundleを使用するManagerをアクティブにする
        /// </summary>
        /// <param name="activeVariants">使用するAssetBundleのバリアント名</param>
        /// <param name="remoteUrl">リモートURL</param>
        /// <param name="useLocalManifest">ローカルManifestを使用するかどうか</param>
        /// <param name="completeCallback">Manager初期化完了時コールバック</param>
        public void InitUsingHybridAssetBundle(string[] activeVariants, string remoteUrl,
            bool useLocalManifest, AssetBundleManagerInitComplete completeCallback)
        {
            if (assetBundleManager != null && completeCallback != null)
            {
                AssetBundleManagerResult result = new AssetBundleManagerResult();
                result.IsSuccess = true;
                result.ErrorMessage = "Already loaded";
                completeCallback(result);
            }
            else
            {
                // Uses the same server path rule as the remote set-up: the developer address over
                // remoteUrl, then the platform name, then the build number if one was found.
                String serverPath = String.Empty;
                String buildNumber = AssetBundleUtility.GetBuildNumber();
                String developerAddress = AssetBundleUtility.GetDeveloperAddress();

                if (buildNumber != null)
                {
                    serverPath = String.Format("{0}/{1}/{2}",
                        (developerAddress != null) ? developerAddress : remoteUrl,
                        AssetBundleUtility.GetPlatformName(),
                        buildNumber);
                }
                else
                {
                    serverPath = String.Format("{0}/{1}",
                        (developerAddress != null) ? developerAddress : remoteUrl,
                        AssetBundleUtility.GetPlatformName());
                }

                // The hybrid strategy gets the same server path and manifest flag as the remote
                // one; only the implementation class differs.
                assetBundleManager = new HybridAssetBundleManager(this, serverPath, useLocalManifest);
                assetBundleManager.Init(activeVariants,
                    (ILoadResult result) =>
                    {
                        if (completeCallback != null)
                        {
                            completeCallback(result);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// アクティブマネージャーに含まれるAssetBundleのAssetBundle名をリストアップする
        /// </summary>
        /// <returns>アクティブマネージャーに含まれるAssetBundleのAssetBundle名</returns>
        public String[] GetAssetBundleNames()
        {
            if (assetBundleManager != null)
            {
                return assetBundleManager.GetAssetBundleNames();
            }
            // Returns null, not an empty array, when no manager has been initialized.
            return null;
        }

        /// <summary>
        /// 複数のAssetBundleを任意のタイミングでロードする
        /// </summary>
        /// <param name="assetBundleNames">ロードするAssetBundleのAssetBundle名</param>
        /// <param name="progressCallback">ロード進捗コールバック</param>
        /// <param name="completeCallback">ロード完了コールバック</param>
        public void LoadAssetBundles(string[] assetBundleNames,
            LoadAssetBundleProgressDelegate progressCallback, LoadAssetBundleCompleteDelegate completeCallback)
        {
            // With no manager, a null array or an empty one, nothing is loaded and neither
            // callback is ever invoked.
            if (assetBundleManager != null
                && assetBundleNames != null && assetBundleNames.Length > 0)
            {
                // The collator is not stored here. It starts every load from its own constructor
                // and reports through the observer callbacks it hands to the manager.
                new ProgressCollator(assetBundleManager, assetBundleNames, progressCallback, completeCallback);
            }
        }

        /// <summary>
        /// 指定したAssetBundleがダウンロード済みか調べる
        /// </summary>
        /// <param name="assetBundleName">調べるAssetBundleのAssetBundle名</param>
        /// <returns>AssetBundleのダウンロード状態</returns>
        public bool CheckIfDownloaded(String assetBundleName)
        {
            // Short-circuits to false before initialization, so the strategy is never asked.
            return (assetBundleManager != null) &&
                       assetBundleManager.CheckIfDownloaded(assetBundleName);
        }
        /// <summary>
        /// 指定した複数のAssetBundleがダウンロード済みか調べる
        /// </summary>
        /// <param name="assetBundleNames">調べるAssetBundleのAssetBundle名</param>
        /// <returns>AssetBundleのダウンロード状態</returns>
        public bool CheckIfDownloaded(String[] assetBundleNames)
        {
            if (assetBundleManager != null)
            {
                // Stops at the first bundle not yet downloaded. An empty array yields true once a
                // manager exists and false before that.
                for (int i = 0; i < assetBundleNames.Length; i++)
                {
                    if (!assetBundleManager.CheckIfDownloaded(assetBundleNames[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 指定したAssetBundleをロードする
        /// </summary>
        /// <param name="assetBundleName">ロードするAssetBundleのAssetBundle名</param>
        /// <param name="progressCallback">ロード進捗コールバック</param>
        /// <param name="completeCallback">ロード完了コールバック</param>
        public void LoadAssetBundle(String assetBundleName,
            LoadAssetBundleProgressDelegate progressCallback, LoadAssetBundleCompleteDelegate completeCallback)
        {
            // Like the other forwarding methods, a call made before initialization is dropped
            // silently and no callback fires.
            if (assetBundleManager != null)
            {
                assetBundleManager.LoadAssetBundle(assetBundleName, progressCallback, completeCallback);
            }
        }
        /// <summary>
        /// 指定したAssetをロードする
        /// </summary>
        /// <typeparam name="T">ロードするassetのType型</typeparam>
        /// <param name="assetBundleName">ロードするassetの属するAssetBundleのAssetBundle名</param>
        /// <param name="assetName">assetのアセット名</param>
        /// <param name="progressCallback">ロード進捗コールバック</param>
        /// <param name="completeCallback">ロード完了コールバック</param>
        public void LoadAsset<T>(String assetBundleName, String assetName,
            LoadAssetProgressDelegate progressCallback, LoadAssetCompleteDelegate<T> completeCallback) where T : UnityEngine.Object
        {
            if (assetBundleManager != null)
            {
                assetBundleManager.LoadAsset<T>(assetBundleName, assetName, progressCallback, completeCallback);
            }
        }
        /// <summary>
        /// AssetBundle内にあるすべてのassetをロードする
        /// </summary>
        /// <typeparam name="T">ロードするassetのType型</typeparam>
        /// <param name="assetBundleName">ロードする、assetの属するAssetBundleのAssetBundle名</param>
        /// <param name="progressCallback">ロード進捗コールバック</param>
        /// <param name="completeCallback">ロード完了コールバック</param>
        public void LoadAllAsset<T>(String assetBundleName,
            LoadAllAssetsProgressDelegate progressCallback, LoadAllAssetsCompleteDelegate<T> completeCallback) where T : UnityEngine.Object
        {
            if (assetBundleManager != null)
            {
                assetBundleManager.LoadAllAssets<T>(assetBundleName, progressCallback, completeCallback);
            }
        }

        /// <summary>
        /// 指定したLevelをロードする
        /// </summary>
        /// <param name="assetBundleName">ロードするlevelの属するAssetBundleのAssetBundle名</param>
        /// <param name="levelName">ロードするlevelの名称</param>
        /// <param name="progressCallback">ロード進捗コールバック</param>
        /// <param name="completeCallback">ロード完了コールバック</param>
        public void LoadLevel(String assetBundleName, String levelName,
            LoadLevelProgressDelegate progressCallback, LoadLevelCompleteDelegate completeCallback)
        {
            if (assetBundleManager != null)
            {
                assetBundleManager.LoadLevel(assetBundleName, levelName, progressCallback, completeCallback);
            }
        }
        /// <summary>
        /// 指定したLevelを加算ロードする
        /// </summary>
        /// <param name="assetBundleName">ロードするlevelの属するAssetBundleのAssetBundle名</param>
        /// <param name="levelName">ロードするlevelの名称</param>
        /// <param name="progressCallback">ロード進捗コールバック</param>
        /// <param name="completeCallback">ロード完了コールバック</param>
        public void LoadLevelAdditive(String assetBundleName, String levelName,
            LoadLevelProgressDelegate progressCallback, LoadLevelCompleteDelegate completeCallback)
        {
            if (assetBundleManager != null)
            {
                assetBundleManager.LoadLevelAdditive(assetBundleName, levelName, progressCallback, completeCallback);
            }
        }

        /// <summary>
        /// AssetBundleをアンロードする
        /// </summary>
        /// <param name="assetBundleName">アンロードするAssetBundleのAssetBundle名</param>
        /// <param name="unloadInstances">アンロード時にインスタンスを破棄するかどうか</param>
        public void UnloadAssetBundle(String assetBundleName, bool unloadInstances)
        {
            if (assetBundleManager != null)
            {
                assetBundleManager.UnloadAssetBundle(assetBundleName, unloadInstances);
            }
        }
        #endregion // public method


        #region Class

        /// <summary>
        /// AssetBundleManager初期化結果クラス
        /// </summary>
        private class AssetBundleManagerResult : ILoadResult
        {
            /// <summary>
            /// A plain settable ILoadResult, used for the "Already loaded" report, for the
            /// collator's merged result and for each observer's placeholder result.
            /// </summary>
            public bool IsSuccess { get; set; }
            public String ErrorMessage { get; set; }
        }

        /// <summary>
        /// 進捗調整のクラス
        /// </summary>
        private class ProgressCollator
        {
            /// <summary>
            /// Counts the LoadComplete calls received; the merged result is sent once this equals
            /// the observer count.
            /// </summary>
            private Int32 completeProgressCount;
            public LoadAssetBundleProgressDelegate progressCallback;
            public LoadAssetBundleCompleteDelegate completeCallback;
            /// <summary>
            /// Holds one observer per bundle name, keyed by name, each keeping the latest progress
            /// and result of that bundle.
            /// </summary>
            private Dictionary<String, ProgressCollator.ProgressObserver> progressObserverList;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="assetBundleManager">IAssetBundleManagerインターフェイスクラスのインスタンス</param>
            /// <param name="assetBundleNames">ロードするAssetBundleのAssetBundle名</param>
            /// <param name="progressCallback">ロード進捗コールバック</param>
            /// <param name="completeCallback">ロード完了コールバック</param>
            public ProgressCollator(IAssetBundleManager assetBundleManager, String[] assetBundleNames,
                                    LoadAssetBundleProgressDelegate progressCallback, LoadAssetBundleCompleteDelegate completeCallback)
            {
                this.completeProgressCount = 0;
                this.progressCallback = progressCallback;
                this.completeCallback = completeCallback;

                // Names must be distinct: Dictionary.Add throws ArgumentException on a repeated
                // name. Because all observers are built first, that happens before any load has
                // started.
                this.progressObserverList = new Dictionary<String, ProgressCollator.ProgressObserver>();
                for (int i = 0; i < assetBundleNames.Length; i++)
                {
                    ProgressCollator.ProgressObserver progressObserver = new ProgressCollator.ProgressObserver(this, assetBundleNames[i]);
                    this.progressObserverList.Add(assetBundleNames[i], progressObserver);
                }

                // Loads start only after every observer is registered, so a progress or completion
                // callback that arrives at once already sees the full set when it averages or
                // counts.
                for (int i = 0; i < assetBundleNames.Length; i++)
                {
                    assetBundleManager.LoadAssetBundle(assetBundleNames[i],
                        this.progressObserverList[assetBundleNames[i]].LoadProgress,
                        this.progressObserverList[assetBundleNames[i]].LoadComplete);
                }
            }

            /// <summary>
            /// ロード進捗調整メソッド
            /// </summary>
            /// <param name="assetBundleName">AssetBundle名</param>
            /// <param name="progress">進捗</param>
            public void LoadProgress(String assetBundleName, float progress)
            {
                // Averages the stored progress of all observers and counts bundles that have not
                // reported yet as 0, so three bundles at 1.0, 0.5 and 0 give the caller 0.5. The
                // arguments are not read, since the observer has already stored its value.
                float totalProgress = 0.0f;
                foreach (KeyValuePair<String, ProgressCollator.ProgressObserver> pair in this.progressObserverList)
                {
                    totalProgress += pair.Value.progress;
                }
                totalProgress /= this.progressObserverList.Count;

                if (this.progressCallback != null)
                {
                    this.progressCallback(totalProgress);
                }
            }

            /// <summary>
            /// ロード完了調整メソッド
            /// </summary>
            /// <param name="assetBundleName">AssetBundle名</param>
            /// <param name="result">ロード結果</param>
            public void LoadComplete(String assetBundleName, ILoadResult result)
            {
                // Completion is counted per call, not per distinct bundle; the merge below runs
                // when the count equals the bundle count.
                this.completeProgressCount++;
                if (this.completeProgressCount == this.progressObserverList.Count)
                {
                    AssetBundleManagerResult totalResult = new AssetBundleManagerResult();
                    totalResult.IsSuccess = true;
                    totalResult.ErrorMessage = String.Empty;
                    // Success is the AND of every bundle's result. Non-empty error messages are
                    // joined with commas in the dictionary's enumeration order, so errors "a" and
                    // "b" give "a,b".
                    foreach (KeyValuePair<String, ProgressCollator.ProgressObserver> pair in this.progressObserverList)
                    {
                        totalResult.IsSuccess &= pair.Value.result.IsSuccess;
                        if (!String.IsNullOrEmpty(pair.Value.result.ErrorMessage))
                        {
                            if (String.IsNullOrEmpty(totalResult.ErrorMessage))
                            {
                                totalResult.ErrorMessage = pair.Value.result.ErrorMessage;
                            }
                            else
                            {
                                totalResult.ErrorMessage = String.Format("{0},{1}", totalResult.ErrorMessage, pair.Value.result.ErrorMessage);
                            }
                        }
                    }
                    if (this.completeCallback != null)
                    {
                        this.completeCallback(totalResult);
                    }
                }
            }

            /// <summary>
            /// 進捗結果オブザーバー
            /// </summary>
            private class ProgressObserver
            {
                private String assetBundleName;
                private ProgressCollator progressCollator;
                /// <summary>
                /// Public so the collator can read it directly when averaging.
                /// </summary>
                public float progress;
                public ILoadResult result;

                public ProgressObserver(ProgressCollator progressCollator, String assetBundleName)
                {
                    this.progress = 0.0f;
                    // The default until the bundle reports is not successful and has no error
                    // text.
                    this.result = new AssetBundleManagerResult(){IsSuccess = false, ErrorMessage = string.Empty};
                    this.progressCollator = progressCollator;
                    this.assetBundleName = assetBundleName;
                }

                /// <summary>
                /// ロード進捗更新
                /// </summary>
                /// <param name="progress">進捗</param>
                public void LoadProgress(float progress)
                {
                    // Stores the value before notifying the collator, because the collator
                    // recomputes the average from the stored values rather than from its argument.
                    this.progress = progress;
                    this.progressCollator.LoadProgress(assetBundleName, progress);
                }

                /// <summary>
                /// ロード完了調整メソッド
                /// </summary>
                /// <param name="result">ロード結果</param>
                public void LoadComplete(ILoadResult result)
                {
                    // Stored before the collator counts it, so the final merge includes this
                    // bundle's result.
                    this.result = result;
                    this.progressCollator.LoadComplete(assetBundleName, result);
                }
            }
        }

        #endregion // Class
    }
}

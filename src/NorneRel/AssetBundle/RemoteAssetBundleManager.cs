/*
 * Loads Unity asset bundles from a remote address and keeps a reference count and a list of
 * dependency names for each loaded bundle. Init fetches the platform manifest through a coroutine
 * on the supplied MonoBehaviour, and the load, asset, level and unload methods all resolve names
 * through that manifest and the active variants. A bundle load registers a ChainedProgress in
 * loadAssetCallbacks, starts a download coroutine, then recursively loads each dependency as a
 * child of that progress. When a download ends, its pending entry is removed, the bundle is
 * recorded in loadedAssetBundles on success, and the chained events fire. Unloading lowers counts
 * and releases dependencies when a count reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorneRel.AssetBundle {
    public class RemoteAssetBundleManager : IAssetBundleManager {
        /// <summary>
        /// Result handed to the completion callbacks, with IsSuccess and ErrorMessage filled in for
        /// each outcome.
        /// </summary>
        private class AssetBundleManagerLoadResult : ILoadResult {

            public bool IsSuccess { get; set; }

            public string ErrorMessage { get; set; }

        }

        /// <summary>
        /// Entry for one downloaded bundle. referenceCount starts at 1 for the request that started
        /// the download, and dependencies holds the variant-resolved names that are released when
        /// the count drops to zero.
        /// </summary>
        private class LoadedAssetBundle {
            public UnityEngine.AssetBundle assetBundle;
            public int referenceCount;
            public string[] dependencies;

            public LoadedAssetBundle (UnityEngine.AssetBundle assetBundle, string[] dependencies) {
                this.dependencies = dependencies;
                this.assetBundle = assetBundle;
                this.referenceCount = 1;
            }
        }

        /// <summary>
        /// Downloads in flight, keyed by variant name. An entry lives from LoadAssetInternal until
        /// the download coroutine ends, and later requests for the same name attach to it instead
        /// of starting a second download.
        /// </summary>
        private Dictionary<string, ChainedProgress> loadAssetCallbacks = new Dictionary<string, ChainedProgress>();
        /// <summary>
        /// Finished bundles keyed by variant name; every load, asset lookup and unload uses these
        /// keys.
        /// </summary>
        private Dictionary<string, LoadedAssetBundle> loadedAssetBundles =
            new Dictionary<string, LoadedAssetBundle>();

        private MonoBehaviour engine;
        private AssetBundleManifest assetBundleManifest;
        private string[] variants;
        private string remoteUrl;
        private bool useLocalManifest;

        public RemoteAssetBundleManager (MonoBehaviour engine, string remoteUrl, bool useLocalManifest)
        {
            this.remoteUrl = remoteUrl;
            this.useLocalManifest = useLocalManifest;
            this.engine = engine;
        }

        /// <summary>
        /// variants is stored first because every later name lookup passes it to
        /// GetActiveVariantName. completeCallback runs only after the manifest request finishes, so
        /// callers must wait for it before loading.
        /// </summary>
        public void Init(string[] variants, AssetBundleManagerInitComplete completeCallback) {
            this.variants = variants;
            if (useLocalManifest) {
                // The local manifest sits in a folder named after the platform and has the same
                // name, so a platform name P gives streamingAssetsPath/AssetBundles/P/P.
                string path = string.Format("{0}/{1}/{2}/{2}"
                , Application.streamingAssetsPath
                , "AssetBundles"
                , AssetBundleUtility.GetPlatformName());

                WWW www = new WWW(path);
                engine.StartCoroutine(LoadManifestCoroutine(www, completeCallback));

            } else {
                // The remote manifest is the bundle named after the platform, placed directly
                // under remoteUrl.
                string path = string.Format("{0}/{1}", remoteUrl, AssetBundleUtility.GetPlatformName());
                WWW www = new WWW(path);
                engine.StartCoroutine(LoadManifestCoroutine(www, completeCallback));
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the manifest has not been loaded.
        /// </summary>
        public string[] GetAssetBundleNames() {
            if (assetBundleManifest == null) {
                return null;
            }
            return assetBundleManifest.GetAllAssetBundles();
        }

        /// <summary>
        /// Throws before Init has completed. The cache check uses the remote address with the
        /// variant name, and takes the hash by the same variant name.
        /// </summary>
        public bool CheckIfDownloaded(string assetBundleName) {
            if (assetBundleManifest == null) {
                throw new Exception("This should be initialised first before checking for download.");
            }
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants,
                                                assetBundleName);
            string path = string.Format("{0}/{1}", remoteUrl, assetBundleVariantName);


            Hash128 version = assetBundleManifest.GetAssetBundleHash(assetBundleVariantName);
            return Caching.IsVersionCached(path, version);
        }

        public void LoadAssetBundle(string assetBundleName, LoadAssetBundleProgressDelegate progressCallback,
                                    LoadAssetBundleCompleteDelegate completeCallback) {
            // Before Init succeeds, the failure is reported through the callback, unlike the
            // exception in CheckIfDownloaded.
            if (assetBundleManifest == null) {
                if (completeCallback != null) {
                    completeCallback(new AssetBundleManagerLoadResult() {
                        IsSuccess = false,
                        ErrorMessage = "AssetBundleManager is not initialised properly."
                    });
                }
                return;
            }
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants,
                                                assetBundleName);
            // A load of this package is already running, so the new callbacks join it. The request
            // adds one reference when the load succeeds.
            if (loadAssetCallbacks.ContainsKey(assetBundleVariantName)) {
                // A null progressCallback adds nothing, because combining a delegate with null
                // leaves the event unchanged.
                loadAssetCallbacks[assetBundleVariantName].loadAssetBundleProgressEvent += progressCallback;
                // This handler is added before completeCallback, so the reference is already
                // counted when the caller's callback runs.
                loadAssetCallbacks[assetBundleVariantName].loadAssetBundleCompleteEvent += (ILoadResult result) => {
                    if (result.IsSuccess && loadedAssetBundles.ContainsKey(assetBundleVariantName)) {
                        loadedAssetBundles[assetBundleVariantName].referenceCount++;
                    }
                };
                loadAssetCallbacks[assetBundleVariantName].loadAssetBundleCompleteEvent += completeCallback;
                return;
            }
            // Already loaded packages report success here and add one reference.
            if (loadedAssetBundles.ContainsKey(assetBundleVariantName)) {
                loadedAssetBundles[assetBundleVariantName].referenceCount++;
                if (progressCallback != null) {
                    progressCallback(1f);
                }
                if (completeCallback != null) {
                    completeCallback(new AssetBundleManagerLoadResult() {
                        IsSuccess = true,
                        ErrorMessage = "Already loaded"
                    });
                }
                return;
            }
            // A null chainedProgress marks this as a top-level request whose callbacks belong to
            // the new pending entry.
            LoadAssetInternal(assetBundleVariantName, progressCallback, completeCallback, null);
        }

        public void LoadAsset<T>(string assetBundleName, string assetName, LoadAssetProgressDelegate progressCallback,
                                 LoadAssetCompleteDelegate<T> completeCallback) where T : UnityEngine.Object {
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants,
                                                assetBundleName);

            // Progress passes through unscaled. On success the completion reads the bundle from
            // loadedAssetBundles, which the download coroutine fills before it fires completion.
            LoadAssetBundle(assetBundleVariantName, (float progress) => {
                if (progressCallback != null) {
                    progressCallback(progress);
                }
            } , (ILoadResult result) => {
                if (result.IsSuccess) {
                    // LoadAsset returns null when the bundle has no asset of that name and type,
                    // and that is reported as a failure.
                    T asset = loadedAssetBundles[assetBundleVariantName].assetBundle.LoadAsset<T>(assetName);
                    bool isSuccess = asset != null;
                    if (completeCallback != null) {
                        completeCallback(new AssetBundleManagerLoadResult() {
                            IsSuccess = isSuccess,
                            ErrorMessage = !isSuccess ? string.Format("Failed to load asset {0}", assetName) : string.Empty
                        }, asset);
                    }
                } else {
                    if (completeCallback != null) {
                        completeCallback(result, null);
                    }
                }
            });
        }

        public void LoadAllAssets<T>(string assetBundleName, LoadAllAssetsProgressDelegate progressCallback,
                                     LoadAllAssetsCompleteDelegate<T> completeCallback) where T : UnityEngine.Object {
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants,
                                                assetBundleName);

            LoadAssetBundle(assetBundleVariantName, (float progress) => {
                if (progressCallback != null) {
                    progressCallback(progress);
                }
            } , (ILoadResult result) => {
                if (result.IsSuccess) {
                    T[] assets = loadedAssetBundles[assetBundleVariantName].assetBundle.LoadAllAssets<T>();
                    // An empty array, meaning no assets of type T, is reported as a failure.
                    bool isSuccess = assets.Length > 0;
                    if (completeCallback != null) {
                        completeCallback(new AssetBundleManagerLoadResult() {
                            IsSuccess = isSuccess,
                            ErrorMessage = !isSuccess ? string.Format("No assets found with type {0}", typeof(T).ToString()) : string.Empty
                        }, assets);
                    }
                } else {
                    if (completeCallback != null) {
                        completeCallback(result, null);
                    }
                }
            });
        }

        #region ILevelLoader implementation
        public void LoadLevel(string assetBundleName, string levelName, LoadLevelProgressDelegate progressCallback,
                              LoadLevelCompleteDelegate completeCallback) {
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants,
                                                assetBundleName);
            // The bundle download fills the first half of the reported range and the scene load
            // fills the second. For example, a bundle progress of 0.6 is reported as 0.3.
            LoadAssetBundle(assetBundleVariantName, (float progress) => {
                if (progressCallback != null) {
                    progressCallback(progress * 0.5f);
                }
            } , (ILoadResult result) => {
                if (result.IsSuccess) {
                    engine.StartCoroutine(LoadLevelAsyncCoroutine(levelName, false, progressCallback, completeCallback));
                } else {
                    if (completeCallback != null) {
                        completeCallback(result);
                    }

                }
            });
        }

        public void LoadLevelAdditive(string assetBundleName, string levelName, LoadLevelProgressDelegate progressCallback,
                                      LoadLevelCompleteDelegate completeCallback) {
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants,
                                                assetBundleName);
            // Same halving as LoadLevel; only the additive flag passed to the coroutine differs.
            LoadAssetBundle(assetBundleVariantName, (float progress) => {
                if (progressCallback != null) {
                    progressCallback(progress * 0.5f);
                }
            } , (ILoadResult result) => {
                if (result.IsSuccess) {
                    engine.StartCoroutine(LoadLevelAsyncCoroutine(levelName, true, progressCallback, completeCallback));
                } else {
                    if (completeCallback != null) {
                        completeCallback(result);
                    }

                }
            });
        }

        /// <summary>
        /// Runs once the bundle holding the scene is loaded, which makes the scene name loadable by
        /// SceneManager.
        /// </summary>
        private IEnumerator LoadLevelAsyncCoroutine(string levelName, bool isAdditive,
                LoadLevelProgressDelegate progressCallback, LoadLevelCompleteDelegate completeCallback) {
            AsyncOperation asyncOp = null;
            if (isAdditive) {
                asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
            } else {
                asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName);
            }
            // Polls every 0.01 s. A scene progress of 0.9 is reported as 0.5 + 0.45 = 0.95.
            while (!asyncOp.isDone) {
                yield return new WaitForSeconds(0.01f);
                if (progressCallback != null) {
                    progressCallback(0.5f + asyncOp.progress * 0.5f);
                }
            }

            // Once the operation reports isDone, the result is always a success.
            if (completeCallback != null) {
                completeCallback(new AssetBundleManagerLoadResult() {
                    IsSuccess = true,
                    ErrorMessage = string.Empty
                });
            }
        }
        #endregion


        /// <summary>
        /// The name is resolved to its variant name so it matches the keys used when loading.
        /// </summary>
        public void UnloadAssetBundle(string assetBundleName, bool unloadInstances) {
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants,
                                                assetBundleName);
            UnloadAssetInternal(assetBundleVariantName, unloadInstances);
        }

        #region private classes

        private IEnumerator LoadManifestCoroutine(WWW asyncWWW, AssetBundleManagerInitComplete completeCallback) {
            // Yielding the WWW suspends the coroutine until the request finishes.
            yield return asyncWWW;
            if (string.IsNullOrEmpty(asyncWWW.error) && asyncWWW.isDone) {
                // AssetBundleManifest is the name Unity gives the manifest asset inside the
                // platform bundle. On success ErrorMessage carries the request's empty or null
                // error.
                assetBundleManifest = asyncWWW.assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            } else {
                assetBundleManifest = null;
            }
            if (completeCallback != null) {
                completeCallback(new AssetBundleManagerLoadResult() {
                    IsSuccess = assetBundleManifest != null,
                    ErrorMessage = asyncWWW.error
                });
            }
        }

        /// <summary>
        /// Names that are not loaded are ignored, so an extra unload does nothing. Example: A
        /// depends on B and both have count 1; unloading A takes A to 0, unloads it, then recurses
        /// and takes B to 0, unloading B too.
        /// </summary>
        private void UnloadAssetInternal(string assetBundleName, bool unloadInstances) {
            if (loadedAssetBundles.ContainsKey(assetBundleName)) {
                LoadedAssetBundle item = loadedAssetBundles[assetBundleName];
                item.referenceCount--;
                if (item.referenceCount == 0) {
                    item.assetBundle.Unload(unloadInstances);
                    // Each dependency is released once, which matches the one reference it
                    // received when this bundle was loaded.
                    for (int i = 0; i < item.dependencies.Length; i++) {
                        UnloadAssetInternal(item.dependencies[i], unloadInstances);
                    }
                    loadedAssetBundles.Remove(assetBundleName);
                }
            }
        }

        /// <summary>
        /// Downloads one bundle and, recursively, its dependencies. chainedProgress is non-null
        /// only for dependency calls and is the parent progress they report into.
        /// </summary>
        private void LoadAssetInternal(string assetBundleName, LoadAssetBundleProgressDelegate progressCallback,
                                       LoadAssetBundleCompleteDelegate completeCallback, ChainedProgress chainedProgress) {
            string path = string.Format("{0}/{1}", remoteUrl, assetBundleName);

            // A dependency that is already loaded for another bundle gains a reference, so each
            // parent holds its own count.
            if (loadedAssetBundles.ContainsKey(assetBundleName)) {
                loadedAssetBundles[assetBundleName].referenceCount++;
                if (progressCallback != null) {
                    progressCallback(1f);
                }
                if (completeCallback != null) {
                    completeCallback(new AssetBundleManagerLoadResult() {
                        IsSuccess = true,
                        ErrorMessage = string.Empty
                    });
                }
                return;
            }

            // A dependency already downloading for another request is attached to this parent's
            // progress, and the parent's reference is counted when it succeeds. Top-level requests
            // for pending names were already joined in LoadAssetBundle.
            if (loadAssetCallbacks.ContainsKey(assetBundleName) && chainedProgress != null) {
                chainedProgress.AddChild(loadAssetCallbacks[assetBundleName]);
                loadAssetCallbacks[assetBundleName].loadAssetBundleCompleteEvent += (ILoadResult result) => {
                    if (result.IsSuccess && loadedAssetBundles.ContainsKey(assetBundleName)) {
                        loadedAssetBundles[assetBundleName].referenceCount++;
                    }
                };
                return;
            }

            // GetAllDependencies returns indirect dependencies too. Example: A needs B and C, and
            // B needs C. Loading A starts B, B's recursion starts C, then A's loop finds C pending
            // and attaches to it, so C ends with count 2, one from A and one from B.
            string[] _dependencies = assetBundleManifest.GetAllDependencies(assetBundleName);
            for (int i = 0; i < _dependencies.Length; i++) {
                // The names are converted to active variant names so they match the dictionary
                // keys and the manifest hash lookups.
                _dependencies[i] = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants,
                                   _dependencies[i]);
            }

            ChainedProgress progress = new ChainedProgress();
            if (completeCallback != null) {
                progress.loadAssetBundleCompleteEvent += completeCallback;
            }
            if (progressCallback != null)
            {
                progress.loadAssetBundleProgressEvent += progressCallback;
            }
            // The entry is registered before the coroutine starts and before the dependency
            // recursion, so recursive calls for the same name find it pending and do not add it
            // twice.
            loadAssetCallbacks.Add(assetBundleName, progress);
            if (chainedProgress != null) {
                chainedProgress.AddChild(progress);
            }

            // LoadFromCacheOrDownload reuses a cached copy whose hash matches the manifest hash
            // and otherwise downloads the bundle.
            engine.StartCoroutine(LoadAssetBundleCoroutine
                                  (WWW.LoadFromCacheOrDownload(path, assetBundleManifest.GetAssetBundleHash(assetBundleName))
                                   , assetBundleName, _dependencies)
                                 );
            for (int i = 0; i < _dependencies.Length; i++) {
                // Dependencies get no callbacks of their own. Their progress and completion are
                // reached only through progress as their parent.
                LoadAssetInternal(_dependencies[i], null, null, progress);
            }
        }

        /// <summary>
        /// Waits for a response under the same stall timeout. If the request succeeded and carries
        /// a LOCATION header, it downloads the bundle from that address through
        /// LoadAssetBundleCoroutine. Otherwise it fails the pending request.
        /// </summary>
        private IEnumerator RedirectLoadAssetBundleCoroutine(WWW asyncWWW, string assetBundleName, string[] dependencies) {
            float oldProgress = 0;
            // Seconds allowed without any progress increase, counted down in 0.25 s steps.
            float timeOut = 30;
            while (!asyncWWW.isDone && string.IsNullOrEmpty(asyncWWW.error) && timeOut > 0) {
                yield return new WaitForSeconds(0.25f);
                // Only a poll without progress uses up time, and any increase resets it to 30. So
                // 120 polls with no change in a row end the loop.
                if (oldProgress >= asyncWWW.progress) {
                    timeOut -= 0.25f;
                } else {
                    timeOut = 30;
                }
                oldProgress = asyncWWW.progress;
            }
            if (asyncWWW.isDone && string.IsNullOrEmpty(asyncWWW.error) && asyncWWW.responseHeaders.ContainsKey("LOCATION")) {
                string location = asyncWWW.responseHeaders["LOCATION"];
                asyncWWW.Dispose();
                yield return engine.StartCoroutine(LoadAssetBundleCoroutine(
                                                       WWW.LoadFromCacheOrDownload(location, assetBundleManifest.GetAssetBundleHash(assetBundleName))
                                                       , assetBundleName, dependencies));
            } else {
                // The pending entry is removed before the failure fires, so a new request for this
                // name starts a fresh download.
                ChainedProgress al = loadAssetCallbacks[assetBundleName];
                loadAssetCallbacks.Remove(assetBundleName);
                al.TriggerLoadAssetBundleCompleteEvent(new AssetBundleManagerLoadResult() {
                    IsSuccess = false,
                    ErrorMessage = (!string.IsNullOrEmpty(asyncWWW.error) ? asyncWWW.error : "Time out")
                });
                asyncWWW.Dispose();
            }
        }

        /// <summary>
        /// Polls the download every 0.25 s and forwards progress to the pending ChainedProgress. It
        /// then removes the pending entry and reports success or failure to all joined callbacks.
        /// </summary>
        private IEnumerator LoadAssetBundleCoroutine(WWW asyncWWW, string assetBundleName, string[] dependencies) {
            float oldProgress = 0;
            float timeOut = 30;
            // bugActive stays true until a progress increase is seen while progress is below 0.5,
            // and increases are forwarded only after that. A first rise seen at 0.7 is not
            // reported, while a first rise to 0.3 and every rise after it are.
            bool bugActive = true;
            while (!asyncWWW.isDone && string.IsNullOrEmpty(asyncWWW.error) && timeOut > 0) {
                yield return new WaitForSeconds(0.25f);
                if (oldProgress >= asyncWWW.progress) {
                    timeOut -= 0.25f;
                } else {
                    if (bugActive && asyncWWW.progress < 0.5f) {
                        bugActive = false;
                    }
                    if (!bugActive) {
                        loadAssetCallbacks[assetBundleName].TriggerLoadAssetBundleProgressEvent(asyncWWW.progress);
                    }
                    timeOut = 30;
                }
                oldProgress = asyncWWW.progress;
            }
            // The pending entry is removed before any event fires, so a handler that asks for this
            // bundle again sees it as loaded rather than pending.
            ChainedProgress chainedProgress = loadAssetCallbacks[assetBundleName];
            loadAssetCallbacks.Remove(assetBundleName);
            if (asyncWWW.isDone && string.IsNullOrEmpty(asyncWWW.error) && asyncWWW.assetBundle != null) {
                // The bundle is added before completion fires, so handlers such as LoadAsset's can
                // read it. Requests that joined while it was pending raise its count through the
                // handlers they attached.
                loadedAssetBundles.Add(assetBundleName, new LoadedAssetBundle(asyncWWW.assetBundle, dependencies));
                chainedProgress.TriggerLoadAssetBundleProgressEvent(1f);
                chainedProgress.TriggerLoadAssetBundleCompleteEvent(new AssetBundleManagerLoadResult() {
                    IsSuccess = true,
                    ErrorMessage = string.Empty
                });
            } else {
                // Failure covers a reported error, a stall longer than the timeout, or a finished
                // request with no bundle. The message is "Time out" when no error text was set.
                chainedProgress.TriggerLoadAssetBundleCompleteEvent(new AssetBundleManagerLoadResult() {
                    IsSuccess = false,
                    ErrorMessage = (!string.IsNullOrEmpty(asyncWWW.error) ? asyncWWW.error : "Time out")
                });
                // The request is disposed here only if it was still in progress, which happens
                // when the stall timeout ended the loop.
                if (!asyncWWW.isDone) {
                    asyncWWW.Dispose();
                }
            }
        }
        #endregion
    }
}

/*
 * Loads Unity asset bundles on demand and reports results through callbacks, running all waiting
 * as coroutines on a supplied MonoBehaviour. Init fetches the manifest, either from streaming
 * assets or from a remote URL, and loads need it to resolve variant names, dependencies and
 * hashes. Two dictionaries carry the shared state, both keyed by active variant name.
 * loadAssetCallbacks holds loads still in progress, so repeated requests join one download.
 * loadedAssetBundles holds finished bundles with reference counts, which UnloadAssetBundle
 * decrements, releasing dependencies in turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorneRel.AssetBundle
{
    public class HybridAssetBundleManager : IAssetBundleManager
    {
        /// <summary>
        /// Plain carrier for the success flag and message that every callback in this class
        /// receives.
        /// </summary>
        private class AssetBundleManagerLoadResult : ILoadResult
        {
            public bool IsSuccess { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Record for one finished bundle; dependencies holds active variant names so unloading can
        /// release exactly what loading acquired.
        /// </summary>
        class LoadedAssetBundle
        {
            public UnityEngine.AssetBundle assetBundle;
            public int referenceCount;
            public string[] dependencies;

            public LoadedAssetBundle(UnityEngine.AssetBundle assetBundle, string[] dependencies)
            {
                this.dependencies = dependencies;
                this.assetBundle = assetBundle;
                // Starts at 1 because the request that created the record counts as the first
                // reference.
                this.referenceCount = 1;
            }
        }

        /// <summary>
        /// Coroutine host; every manifest, bundle and scene load in this class is started on it.
        /// </summary>
        private MonoBehaviour engine;

        private AssetBundleManifest assetBundleManifest;
        /// <summary>
        /// Passed to GetActiveVariantName for every bundle and dependency name before it is used as
        /// a key or URL part.
        /// </summary>
        private string[] variants;

        private string remoteUrl;
        private bool useLocalManifest;

        /// <summary>
        /// An entry exists from the start of a download until its coroutine finishes; it lets later
        /// requests for the same bundle subscribe instead of downloading again.
        /// </summary>
        private Dictionary<string, ChainedProgress> loadAssetCallbacks = new Dictionary<string, ChainedProgress>();
        private Dictionary<string, LoadedAssetBundle> loadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();

        public HybridAssetBundleManager(MonoBehaviour engine, string remoteUrl, bool useLocalManifest)
        {
            this.remoteUrl = remoteUrl;
            this.useLocalManifest = useLocalManifest;
            this.engine = engine;
        }

        /// <summary>
        /// Picks the manifest source; the manifest bundle is named after the platform, so the local
        /// path is streamingAssets/AssetBundles/&lt;platform&gt;/&lt;platform&gt; and the remote
        /// one is remoteUrl/&lt;platform&gt;.
        /// </summary>
        public void Init(string[] variants, AssetBundleManagerInitComplete completeCallback)
        {
        	this.variants = variants;

        	if (useLocalManifest)
        	{
                string url = string.Format("{0}/{1}/{2}/{2}", Application.streamingAssetsPath, "AssetBundles", AssetBundleUtility.GetPlatformName());
           		engine.StartCoroutine(LoadManifestCoroutine(new WWW(url), completeCallback));
        	}
        	else
        	{
				string url = string.Format("{0}/{1}", remoteUrl, AssetBundleUtility.GetPlatformName());
           		engine.StartCoroutine(LoadManifestCoroutine(new WWW(url), completeCallback));
        	}
        }

        /// <summary>
        /// Returns null until the manifest has loaded.
        /// </summary>
        public string[] GetAssetBundleNames()
        {
        	if (assetBundleManifest == null)
        	{
        		return null;
        	}

        	return assetBundleManifest.GetAllAssetBundles();
        }

        /// <summary>
        /// Builds the same remoteUrl/name path that LoadAssetInternal downloads from, so the cache
        /// lookup by URL and manifest hash matches what the download stored.
        /// </summary>
        public bool CheckIfDownloaded(string assetBundleName)
        {
        	if (assetBundleManifest == null)
        	{
        		throw new System.Exception("This should be initialised first before checking for download.");
        	}

            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants, assetBundleName);
            string assetBundlePath = string.Format("{0}/{1}", remoteUrl, assetBundleVariantName);
            var hash = assetBundleManifest.GetAssetBundleHash(assetBundleVariantName);

            return Caching.IsVersionCached(assetBundlePath, hash);
        }

        /// <summary>
        /// Three cases follow: join an in-flight load, reuse a finished one, or start a new one;
        /// each successful request adds one reference that UnloadAssetBundle must later release.
        /// </summary>
        public void LoadAssetBundle(string assetBundleName, LoadAssetBundleProgressDelegate progressCallback, LoadAssetBundleCompleteDelegate completeCallback)
        {

            if (assetBundleManifest == null)
            {
                if (completeCallback != null)
                {
                    completeCallback(new AssetBundleManagerLoadResult { IsSuccess = false, ErrorMessage = "AssetBundleManager is not initialised properly." });
                }

                return;
            }

            var assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants, assetBundleName);               

            // The counting handler is subscribed before completeCallback, so the reference is
            // already added when the caller's callback runs; it only counts on success because a
            // failed load leaves no record.
            if (loadAssetCallbacks.ContainsKey(assetBundleVariantName))
            {
                loadAssetCallbacks[assetBundleVariantName].loadAssetBundleProgressEvent += progressCallback;
                loadAssetCallbacks[assetBundleVariantName].loadAssetBundleCompleteEvent += (ILoadResult result) =>
                {
                    if (result.IsSuccess && loadedAssetBundles.ContainsKey(assetBundleVariantName))
                    {
                        loadedAssetBundles[assetBundleVariantName].referenceCount++;
                    }
                };
                loadAssetCallbacks[assetBundleVariantName].loadAssetBundleCompleteEvent += completeCallback;
            }
            else if (loadedAssetBundles.ContainsKey(assetBundleVariantName))
            {
                loadedAssetBundles[assetBundleVariantName].referenceCount++;
                if (completeCallback != null)
                {
                    completeCallback(new AssetBundleManagerLoadResult { IsSuccess = true, ErrorMessage = "Already loaded" });
                }
            }
            else
            {
                // A null parent progress marks this as a top-level load rather than a dependency.
                LoadAssetInternal(assetBundleVariantName, progressCallback, completeCallback, null);
            }
        }

		/// <summary>
		/// The completion handler looks the bundle up in loadedAssetBundles, which the load
		/// coroutine fills before firing completion; a null asset is reported as failure.
		/// </summary>
		public void LoadAsset<T>(string assetBundleName, string assetName, LoadAssetProgressDelegate progressCallback, LoadAssetCompleteDelegate<T> completeCallback) where T : Object
        {
        	string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants, assetBundleName);
        	LoadAssetBundle(
        		assetBundleVariantName, 
        		(float progress) => 
        		{
        			if (progressCallback != null)
        			{
        				progressCallback(progress);
        			}
        		},
        		(ILoadResult result) => 
        		{
        			if (result.IsSuccess)
        			{
        				T assetInstance = loadedAssetBundles[assetBundleVariantName].assetBundle.LoadAsset<T>(assetName);
	        			bool isSuccess = assetInstance != null;
	        			if (completeCallback != null)
	        			{
	        				completeCallback(new AssetBundleManagerLoadResult { IsSuccess = isSuccess, ErrorMessage = isSuccess ? string.Empty : string.Format("Failed to load asset {0}", assetName) }, assetInstance);
	        			}
        			}
        			else if (completeCallback != null)
        			{
        				completeCallback(result, null);
        			}
        		}
        		);
        }

        /// <summary>
        /// Success requires at least one asset of type T, but an empty array is still handed to the
        /// callback alongside the failure.
        /// </summary>
        public void LoadAllAssets<T>(string assetBundleName, LoadAllAssetsProgressDelegate progressCallback, LoadAllAssetsCompleteDelegate<T> completeCallback) where T : Object
        {
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants, assetBundleName);
            LoadAssetBundle(
                assetBundleVariantName,
                (float progress) => 
                {
                    if (progressCallback != null)
                    {
                        progressCallback(progress);
                    }
                },
                (ILoadResult result) => 
                {
                    if (result.IsSuccess)
                    {
                        T[] assetInstances = loadedAssetBundles[assetBundleVariantName].assetBundle.LoadAllAssets<T>();
                        bool isSuccess = assetInstances.Length > 0;
                        if (completeCallback != null)
                        {
                            completeCallback(new AssetBundleManagerLoadResult { IsSuccess = isSuccess, ErrorMessage = isSuccess ? string.Empty : string.Format("No assets found with type {0}", typeof(T).ToString()) }, assetInstances);
                        }
                    }
                    else if (completeCallback != null)
                    {
                        completeCallback(result, null);
                    }
                }
                );
        }

        /// <summary>
        /// Progress is split into halves: the bundle download fills 0 to 0.5 and the scene load
        /// fills 0.5 to 1, so a bundle progress of 0.6 reports 0.3.
        /// </summary>
        public void LoadLevel(string assetBundleName, string levelName, LoadLevelProgressDelegate progressCallback, LoadLevelCompleteDelegate completeCallback)
        {
        	string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants, assetBundleName);
            LoadAssetBundle(
                assetBundleVariantName,
                (float progress) =>
                {
                    if (progressCallback != null)
                    {
                        progressCallback(progress * 0.5f);
                    }
                },
                (ILoadResult result) =>
                {
                    if (result.IsSuccess)
                    {
                    	// The scene is loaded by name only after its bundle has loaded, which lets
                    	// SceneManager find a scene stored in that bundle.
                    	engine.StartCoroutine(LoadLevelAsyncCoroutine(levelName, false, progressCallback, completeCallback));
                    }
                    else if (completeCallback != null)
                    {
                        completeCallback(result);
                    }
                }
                );
        }

        /// <summary>
        /// Same as LoadLevel but the scene is added to those already open.
        /// </summary>
        public void LoadLevelAdditive(string assetBundleName, string levelName, LoadLevelProgressDelegate progressCallback, LoadLevelCompleteDelegate completeCallback)
        {
        	string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants, assetBundleName);
            LoadAssetBundle(
                assetBundleVariantName,
                (float progress) =>
                {
                    if (progressCallback != null)
                    {
                        progressCallback(progress * 0.5f);
                    }
                },
                (ILoadResult result) =>
                {
                    if (result.IsSuccess)
                    {
                        engine.StartCoroutine(LoadLevelAsyncCoroutine(levelName, true, progressCallback, completeCallback));
                    }
                    else if (completeCallback != null)
                    {
                        completeCallback(result);
                    }
                }
                );
        }

        public void UnloadAssetBundle(string assetBundleName, bool unloadInstances)
        {
            string assetBundleVariantName = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants, assetBundleName);
            UnloadAssetInternal(assetBundleVariantName, unloadInstances);
        }

        /// <summary>
        /// Unknown names are ignored. Each dependency holds a reference for every bundle that
        /// loaded it. For example, A and C both depend on B, so B's count is 2; unloading A leaves
        /// B at 1 and B stays loaded.
        /// </summary>
        private void UnloadAssetInternal(string assetBundleName, bool unloadInstances)
        {
			LoadedAssetBundle loadedAssetBundle = null;

			if (loadedAssetBundles.ContainsKey(assetBundleName))
			{
				loadedAssetBundle = loadedAssetBundles[assetBundleName];

				loadedAssetBundle.referenceCount--;

				if (loadedAssetBundle.referenceCount == 0)
				{
					loadedAssetBundle.assetBundle.Unload(unloadInstances);

					// Once it's unloaded it means the reference will be 0.
					// So recursively unload the dependencies. 
			        for (int i = 0; i < loadedAssetBundle.dependencies.Length; ++i)
			        { 
			            UnloadAssetInternal(loadedAssetBundle.dependencies[i], unloadInstances);
			        }

					// Removed only after the dependencies, so a later load of this name starts
					// fresh.
					loadedAssetBundles.Remove(assetBundleName);
				}
			}
        }

        /// <summary>
        /// chainedProgress is the parent bundle's progress when this call loads a dependency, and
        /// null for a top-level request.
        /// </summary>
        private void LoadAssetInternal(string assetBundleName, LoadAssetBundleProgressDelegate progressCallback, LoadAssetBundleCompleteDelegate completeCallback, ChainedProgress chainedProgress)
        {
        	string assetBundleUrl = string.Format("{0}/{1}", remoteUrl, assetBundleName);

			// An already loaded bundle reports full progress and success immediately, without
			// starting a coroutine.
			if (loadedAssetBundles.ContainsKey(assetBundleName))
			{
				loadedAssetBundles[assetBundleName].referenceCount++;

				// It's already loaded. Just return the callbacks
				if (progressCallback != null)
				{
					progressCallback(1.0f);
				}

				if (completeCallback != null)
				{
					completeCallback(new AssetBundleManagerLoadResult { IsSuccess = true, ErrorMessage = string.Empty });
				}

				return;
			}

			// A dependency that is already downloading joins the parent's progress and gains a
			// reference when it succeeds. Top-level requests never reach here with an in-flight
			// name, because LoadAssetBundle handles those itself.
			if (loadAssetCallbacks.ContainsKey(assetBundleName) && chainedProgress != null)
			{
				chainedProgress.AddChild(loadAssetCallbacks[assetBundleName]);
				loadAssetCallbacks[assetBundleName].loadAssetBundleCompleteEvent += (ILoadResult result) =>
				{
					if (result.IsSuccess && loadedAssetBundles.ContainsKey(assetBundleName))
					{
						loadedAssetBundles[assetBundleName].referenceCount++;
					}
				};
				return;
			}

			// The manifest array is rewritten in place with active variant names, which are then
			// used both for loading and for the stored record.
			string[] dependencies = assetBundleManifest.GetAllDependencies(assetBundleName);

			for (int i = 0; i < dependencies.Length; ++i)
			{
				dependencies[i] = AssetBundleUtility.GetActiveVariantName(assetBundleManifest, variants, dependencies[i]);
			}

			// It's the first time to load this asset bundle. WWW is needed.
			ChainedProgress progress = new ChainedProgress();
			if (completeCallback != null)
			{
				progress.loadAssetBundleCompleteEvent += completeCallback;
			}

			if (progressCallback != null)
			{
				progress.loadAssetBundleProgressEvent += progressCallback;
			}
			// Registered before the dependencies start, so their recursive calls can see this load
			// as in flight.
			loadAssetCallbacks.Add(assetBundleName, progress);

			if (chainedProgress != null)
			{
				chainedProgress.AddChild(progress);
			}


			// Dependencies get no callbacks of their own; their progress is attached as children
			// of this load's progress.
			for (int i = 0; i < dependencies.Length; ++i)
			{ 
				LoadAssetInternal(dependencies[i], null, null, progress);
			}

			// A local copy is preferred. Otherwise LoadFromCacheOrDownload keys the cache on the
			// manifest hash, so a changed hash forces a new download.
			if (AssetBundleUtility.CheckAssetBundleExist(assetBundleName))
			{
				string localAssetPath = AssetBundleUtility.GetAssetLocalPath(assetBundleName);	
				engine.StartCoroutine(LoadAssetBundleCoroutine(new WWW(localAssetPath), assetBundleName, dependencies));
			}
			else
			{
				WWW asyncWWW = WWW.LoadFromCacheOrDownload(assetBundleUrl, assetBundleManifest.GetAssetBundleHash(assetBundleName));
				engine.StartCoroutine(LoadAssetBundleCoroutine(asyncWWW, assetBundleName, dependencies));
			}
		}

        /// <summary>
        /// Polls every 0.01 seconds and maps scene progress into the upper half, so an operation
        /// progress of 0.4 reports 0.7; completion is always reported as success.
        /// </summary>
        private IEnumerator LoadLevelAsyncCoroutine(string levelName, bool isAdditive, LoadLevelProgressDelegate progressCallback, LoadLevelCompleteDelegate completeCallback)
        {
        	AsyncOperation asyncOp = null;

        	if (isAdditive)
        	{
        		asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
        	}
        	else
        	{
        		asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName);
        	}

			while (!asyncOp.isDone)
			{
				yield return new WaitForSeconds(0.01f);

				if (progressCallback != null)
				{
					progressCallback(0.5f + asyncOp.progress * 0.5f);
				}
			}

			if (completeCallback != null)
			{
				completeCallback(new AssetBundleManagerLoadResult { IsSuccess = true, ErrorMessage = string.Empty });
			}
        }

        /// <summary>
        /// A missing manifest leaves assetBundleManifest null, which LoadAssetBundle and
        /// CheckIfDownloaded treat as not initialised; the success flag is derived from the
        /// manifest, not from the error string.
        /// </summary>
        private IEnumerator LoadManifestCoroutine(WWW asyncWWW, AssetBundleManagerInitComplete completeCallback)
    	{
			// Wait for download to complete
			yield return asyncWWW;

			// check for errors
			assetBundleManifest = string.IsNullOrEmpty(asyncWWW.error) && asyncWWW.isDone ? asyncWWW.assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest") : null;

            if (completeCallback != null)
            {
                completeCallback(new AssetBundleManagerLoadResult { IsSuccess = assetBundleManifest != null, ErrorMessage = asyncWWW.error });
            }
    	}

		/// <summary>
		/// If the response carries a LOCATION header, this follows it with a cached download under
		/// the manifest hash and waits for that nested coroutine; otherwise it clears the in-flight
		/// entry and reports the failure to every subscriber.
		/// </summary>
		private IEnumerator RedirectLoadAssetBundleCoroutine(WWW asyncWWW, string assetBundleName, string[] dependencies)
		{
			yield return asyncWWW;

			if (asyncWWW.isDone && string.IsNullOrEmpty(asyncWWW.error) && asyncWWW.responseHeaders.ContainsKey("LOCATION")) 
			{
				// continue load the asset bundle normally 
				var hash = assetBundleManifest.GetAssetBundleHash(assetBundleName);
				yield return engine.StartCoroutine(LoadAssetBundleCoroutine(WWW.LoadFromCacheOrDownload(asyncWWW.responseHeaders["LOCATION"], hash), assetBundleName, dependencies));
			}
			else
			{
				ChainedProgress chainedProgress = loadAssetCallbacks[assetBundleName];
				loadAssetCallbacks.Remove(assetBundleName);

				chainedProgress.TriggerLoadAssetBundleCompleteEvent(new AssetBundleManagerLoadResult { IsSuccess = false, ErrorMessage = asyncWWW.error});
			}
		}

        /// <summary>
        /// The loop stops on completion or on the first error. Progress goes to the in-flight
        /// entry, so subscribers that joined late receive it too.
        /// </summary>
        private IEnumerator LoadAssetBundleCoroutine(WWW asyncWWW, string assetBundleName, string[] dependencies)
		{
			// Wait for download to complete
			while (!asyncWWW.isDone && string.IsNullOrEmpty(asyncWWW.error))
			{
				yield return new WaitForSeconds(0.01f);
				loadAssetCallbacks[assetBundleName].TriggerLoadAssetBundleProgressEvent(asyncWWW.progress);
			}

			// We still have a refference of it. But we just don't add to the loadedssdets and the progress will not be used anymore.
			ChainedProgress chainedProgress = loadAssetCallbacks[assetBundleName];
			// The entry is removed and the record is added before completion fires, so handlers
			// that look the bundle up or count references find it loaded and no longer in flight.
			loadAssetCallbacks.Remove(assetBundleName);

			if (asyncWWW.isDone && string.IsNullOrEmpty(asyncWWW.error) && asyncWWW.assetBundle != null)
			{
				loadedAssetBundles.Add(assetBundleName, new LoadedAssetBundle(asyncWWW.assetBundle, dependencies));
				chainedProgress.TriggerLoadAssetBundleCompleteEvent(new AssetBundleManagerLoadResult { IsSuccess = true, ErrorMessage = string.Empty});
			}
			else
			{
				// On failure nothing is recorded, so the next request for this bundle starts a new
				// download.
				chainedProgress.TriggerLoadAssetBundleCompleteEvent(new AssetBundleManagerLoadResult { IsSuccess = false, ErrorMessage = asyncWWW.error });
			}
		}

		/// <summary>
		/// Loads from a file path instead of through WWW and records whatever bundle the request
		/// produced, then reports success.
		/// </summary>
		private IEnumerator LoadLocalAssetBundleCoroutine(string localAssetPath, string assetBundleName, string[] dependencies)
		{
			AssetBundleCreateRequest asyncOp = UnityEngine.AssetBundle.LoadFromFileAsync(localAssetPath);

			// Wait for download to complete
			while (!asyncOp.isDone)
			{
				yield return new WaitForSeconds(0.01f);
				loadAssetCallbacks[assetBundleName].TriggerLoadAssetBundleProgressEvent(asyncOp.progress);
			}

			// We still have a refference of it. But we just don't add to the loadedssdets and the progress will not be used anymore.
			ChainedProgress chainedProgress = loadAssetCallbacks[assetBundleName];
			loadAssetCallbacks.Remove(assetBundleName);

			loadedAssetBundles.Add(assetBundleName, new LoadedAssetBundle(asyncOp.assetBundle, dependencies));

			chainedProgress.TriggerLoadAssetBundleCompleteEvent(new AssetBundleManagerLoadResult { IsSuccess = true, ErrorMessage = string.Empty});
		}
    }

}

/*
 * Routes module loads and saves to local files, the data center's key-value store, or both,
 * depending on each module's SyncMode. It also sends and fetches user data from the backend. Each
 * operation builds a request object through a builder, runs Sync, and reports back through a
 * completion callback or the SyncedToServer and SyncedFromServer events. The constructor supplies
 * local storage and the backend handler, but SetDataCenterReference must be called before any
 * ONLINE or BOTH request, because those requests read the data center. Dispose clears every
 * reference, so later file and server calls fall back to their null-handling paths.
 */
using UnityEngine;
using JsonFx.Json;
using System;
using Core.Utilities;

namespace NorneRel.Data
{
#region SyncController
	/// <summary>
	///  An encoding/decoding & synchronization helper for web server & user data.
	/// </summary>
	public class SyncController : ISyncController
	{
		/// If the game is in DEBUG mode, this key will not be used for encrypting the data at all.
		private string cipherKey = "CIPHER_KEY_PLACEHOLDER";

		private IDataCenter 	dataCenter;
		private ILocalStorage 	localStorage;
		private IBackendHandler backendHandler;

		public event Action<ISyncRequest> SyncedToServer;
		public event Action<ISyncRequest> SyncedFromServer;

		public SyncController(ILocalStorage locStorage, IBackendHandler backendHandler)
		{
			localStorage = locStorage;
			this.backendHandler = backendHandler;
		}

		public void Dispose()
		{
			SyncedToServer = null;
			SyncedFromServer = null;

			dataCenter = null;

			localStorage = null;
			// Registered backend callbacks are cleared before the handler reference is dropped.
			if(backendHandler != null) backendHandler.ClearRegisteredCallbacks();
			backendHandler = null;
		}

		public void SetDataCenterReference(IDataCenter dataCenter)
		{
			this.dataCenter = dataCenter;
		}

		public void MakeSaveRequest(IDataModule module)
		{
			// An unmatched SyncMode leaves syncRequest null, so nothing runs and OnSaveComplete is
			// never called.
			SyncMode	sync = module.GetSyncMode();

			ISyncRequest 	syncRequest = null;

			switch (sync)
			{
				// The module is serialized when the request is built, not when it syncs.
				case SyncMode.OFFLINE:
					syncRequest = new SyncRequest<SyncToFileRequest>.Builder()
							.WithModuleID			(module.GetID())
							.WithLocalStorageReference(localStorage)
							.WithURL				(module.GetLocalPath())
							.WithData				(module.Serialize())
							.WithOnCompleteCallback	((request) => {module.OnSaveComplete(request.Successful);})
						.Build();
					break;
				case SyncMode.ONLINE:
					syncRequest = new SyncRequest<SyncToKVRequest>.Builder()
							.WithModuleID			(module.GetID())
							.WithDataCenterReference(dataCenter)
							.WithOnCompleteCallback	((request) => {module.OnSaveComplete(request.Successful);})
						.Build();
					break;
				// The key-value save runs only after the file save succeeds. If the file save
				// fails, OnSaveComplete reports false in this mode.
				case SyncMode.BOTH:
					syncRequest = new SyncRequest<SyncToFileRequest>.Builder()
							.WithModuleID			(module.GetID())
							.WithLocalStorageReference(localStorage)
							.WithURL				(module.GetLocalPath())
							.WithData				(module.Serialize())
							.WithOnCompleteCallback	((request) =>
								{
									if(request.Successful)
									{
										ISyncRequest syncRequest2 = new SyncRequest<SyncToKVRequest>.Builder()
											.WithModuleID			(module.GetID())
											.WithDataCenterReference(dataCenter)
											.WithOnCompleteCallback	((request2) => {module.OnSaveComplete(request2.Successful);})
										.Build();
										// The key-value request is built inside the callback, so
										// it uses whatever dataCenter holds when the file save
										// finishes.
										syncRequest2.Sync();
									}
									else
									{
										module.OnSaveComplete(false);
									}
								})
						.Build();
					break;
			}

			if (syncRequest != null)
			{
				syncRequest.Sync();
			}
		}

		public void MakeLoadRequest(IDataModule module)
		{
			SyncMode	sync = module.GetSyncMode();

			ISyncRequest 	syncRequest = null;

			switch (sync)
			{
				// A failed file read falls back to default data, yet OnLoadComplete still reports
				// false.
				case SyncMode.OFFLINE:
					syncRequest = new SyncRequest<SyncFromFileRequest>.Builder()
							.WithModuleID			(module.GetID())
							.WithLocalStorageReference(localStorage)
							.WithURL				(module.GetLocalPath())
							.WithOnCompleteCallback	((request) =>
								{
									if(request.Successful)
									{
										module.Deserialize(request.Result);
									}
									else
									{
										module.GenerateDefaultData();
									}
									module.OnLoadComplete(request.Successful);
								})
						.Build();
					break;
				case SyncMode.ONLINE:
					// SyncFromKVRequest always succeeds, so this path always calls LoadFromKV and
					// reports true.
					syncRequest = new SyncRequest<SyncFromKVRequest>.Builder()
							.WithModuleID			(module.GetID())
							.WithDataCenterReference(dataCenter)
							.WithOnCompleteCallback	((request) =>
								{
									if(request.Successful)
									{
										module.LoadFromKV();
									}
									module.OnLoadComplete(request.Successful);
								})
						.Build();
					break;
				case SyncMode.BOTH:
					syncRequest = new SyncRequest<SyncFromFileRequest>.Builder()
							.WithModuleID			(module.GetID())
							.WithLocalStorageReference(localStorage)
							.WithURL				(module.GetLocalPath())
							.WithOnCompleteCallback	((request) =>
								{
									// A revision of -1 on the data center leads to using the file
									// or default data. Any other revision loads from the key-value
									// store instead. In both cases OnLoadComplete reports whether
									// the file read succeeded, even when the data came from the
									// key-value store.
									if(dataCenter.GetRevision() == -1)
									{
										if (request.Successful)
										{
											module.Deserialize(request.Result);
										}
										else
										{
											module.GenerateDefaultData();
										}
									}
									else
									{
										module.LoadFromKV();
									}
									module.OnLoadComplete(request.Successful);
								})
						.Build();
					break;
			}

			if (syncRequest != null)
			{
				syncRequest.Sync();
			}
		}

		public void SyncFromServer()
 		{
			ISyncRequest dataSyncRequest;
			if(backendHandler == null)
			{
				// Without a backend handler, a SyncFail request still runs and fires
				// SyncedFromServer with Successful false and this message as its result.
				dataSyncRequest = new SyncRequest<SyncFail>.Builder()
					.WithResult("[SyncController]BackendHandler can't be null when syncing from server.")
					.WithOnCompleteCallback(OnSyncedFromServer)
					.Build();
			}
			else
			{
				string syncFromServerURL = GetUserDataURL(backendHandler.GetUserID());
				dataSyncRequest = new SyncRequest<SyncFromServerRequest>.Builder()
					.WithBackendHandlerReference(backendHandler)
					.WithURL(syncFromServerURL)
					.WithOnCompleteCallback(OnSyncedFromServer)
					.Build();
			}
			// Both branches call Sync, so listeners always receive exactly one completion for this
			// call.
			dataSyncRequest.Sync();
		}

		public void SyncToServer(string operations)
		{
			ISyncRequest syncToServerRequest;
			if(backendHandler == null)
			{
				syncToServerRequest = new SyncRequest<SyncFail>.Builder()
					.WithResult("[SyncController]BackendHandler can't be null when syncing to server.")
					.WithOnCompleteCallback(OnSyncedToServer)
					.Build();
			}
			else
			{
				string syncToServerURL = GetUserDataURL(backendHandler.GetUserID());
				syncToServerRequest = new SyncRequest<SyncToServerRequest>.Builder()
					.WithBackendHandlerReference(backendHandler)
					.WithURL(syncToServerURL)
					.WithData(operations)
					.WithOnCompleteCallback(OnSyncedToServer)
					.Build();
			}
			syncToServerRequest.Sync();
		}

		public void SyncFromFile<T>(string fileName, Action<T> onSyncComplete)
		{
			// Returns without calling onSyncComplete, unlike the not-found case below.
			if(localStorage == null)
			{
				Debug.LogWarning("[SyncController]SyncController.SyncFromFile | Trying to load data when localStorage is null.");
				return;
			}

			string data = localStorage.LoadData(fileName, cipherKey);
			// An empty read is retried with ".xml" appended, so "save" falls back to "save.xml".
			if (string.IsNullOrEmpty (data))
			{
				data = localStorage.LoadData(fileName + ".xml", cipherKey);
			}

			T value;
			if (!string.IsNullOrEmpty (data))
			{
				JsonReaderSettings settings = new JsonReaderSettings();
				settings.TypeHintName = "KVData";
				// The shared DataSerializer does the parsing, which is the JsonFX one unless
				// SetSerializer replaced it.
				value = DataSerializer.GetSerializer().Deserialize<T>(data);
			}
			else
			{
				Debug.LogWarning("[SyncController]SyncController.SyncFromFile | Did not find any cached data for '" + fileName + "'");
				// When nothing is found, the callback still runs with default(T), which is null
				// for reference types.
				value = default (T);
			}

			if (onSyncComplete != null)
			{
				onSyncComplete (value);
			}
		}

		public void SyncToFile (string fileName, object dataObject, bool optimizedSync = true)
		{
			if(localStorage == null)
			{
				return;
			}
			// Debug builds write with an empty key, but SyncFromFile always reads with cipherKey.
			// The optimizedSync flag is passed as both of the last two arguments.
			localStorage.SaveUserData(dataObject, fileName, Debug.isDebugBuild ? string.Empty : cipherKey, optimizedSync, optimizedSync);
		}

		protected virtual void OnSyncedToServer(ISyncRequest syncRequest)
		{
			if (SyncedToServer != null)
			{
				SyncedToServer(syncRequest);
			}
		}

		protected virtual void OnSyncedFromServer(ISyncRequest syncRequest)
		{
			if (SyncedFromServer != null)
			{
				SyncedFromServer(syncRequest);
			}
		}

		/// <summary>
		/// Builds the Datacubes URL; for userID "u1" and game "g", production gives
		/// ".../v2/users/u1/g", and other environments give ".../v2/games/g/users/u1".
		/// </summary>
		private string GetUserDataURL(string userID)
		{
			if(ServicesConfig.inst.TargetDataServer == ServicesConfigData.Environment.Production)
			{
				return string.Format("{0}/v2/users/{1}/{2}", ServicesConfig.inst.GetURL(ServicesConfigData.Server.Datacubes), userID, ServicesConfig.inst.GameName);
			}
			else return string.Format("{0}/v2/games/{1}/users/{2}", ServicesConfig.inst.GetURL(ServicesConfigData.Server.Datacubes),ServicesConfig.inst.GameName, userID);
		}
	}
#endregion

#region SyncRequests

	public class SyncFail : SyncRequest<SyncFail>
	{
		public SyncFail()
		{

		}

		/// <summary>
		/// Fails synchronously; its Result is whatever message the builder supplied.
		/// </summary>
		public override void Sync()
		{
			Successful = false;
			if (OnComplete != null)
			{
				OnComplete(this);
			}
		}

	}

	public class SyncFromFileRequest : SyncRequest<SyncFromFileRequest>
	{
		public SyncFromFileRequest()
		{

		}

		public override void Sync()
		{
			// Reads with an empty key, unlike SyncFromFile, which passes cipherKey.
			Result = LocalStorageRef.LoadData(URL, string.Empty);	//empty on purpose
			// Any empty or null read counts as a failure, and that failure drives default-data
			// generation in MakeLoadRequest.
			Successful = !string.IsNullOrEmpty(Result);
			if (OnComplete != null)
			{
				OnComplete(this);
			}
		}
	}
#endregion
#region SyncRequests

	/// <summary>
	/// Only exists to conform to SyncController
	/// </summary>
	public class SyncFromKVRequest : SyncRequest<SyncFromKVRequest>
	{
		public SyncFromKVRequest() : base()
		{
		}

		public override void Sync()
		{
			// Completes synchronously without touching any storage.
			Successful = true;
			Result = "success";

			if (OnComplete != null)
			{
				OnComplete(this);
			}
		}
	}

	public class SyncFromServerRequest : SyncRequest<SyncFromServerRequest>
	{
		public SyncFromServerRequest() {}

		public override void Sync()
		{
			// Issues a GET through the backend handler. The result arrives later in
			// HandleOnBackendRequestCompleted, not within Sync.
			BackendHandlerRef.MakeBackendRequest(URL, HandleOnBackendRequestCompleted, Data, IWWW2_HttpMethod.GET);
		}

		void HandleOnBackendRequestCompleted(BackendResult result)
		{
			// The body is kept even on failure, so listeners may see an error body in Result.
			Successful = result.Success;
			Result = result.Body;


			BenchmarkTimeGatherer.TagTime("Data Retrieved", "Data Cubes Init");

			if (Application.isEditor) Debug.Log("SYNC FROM SERVER RESULT: "+ Result);

			if (!Successful)
			{
				Debug.LogWarning("[DataCubesSync]Sync From Server Failed. Status Code: " + result.StatusCode);
			}

			if (OnComplete != null)
			{
				OnComplete(this);
			}
		}
	}
#endregion
}

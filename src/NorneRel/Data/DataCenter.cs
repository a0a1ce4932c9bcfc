/*
 * Keeps module data as a local key-value store, mirrors that store to a JSON file through the sync
 * controller, and reconciles it with a server by pulling server data and pushing queued operations
 * tagged with the last known revision. Callers wire it up with WithSyncController and
 * WithMonoEngine, reset it with Initialize, then call ProcessInit, which loads the cached file,
 * loads every module and, when online, starts a pull. Server replies arrive through the
 * controller's SyncedFromServer and SyncedToServer events. Their handlers rewrite the store,
 * update the revision, merge the registered modules and release the push or pull lock. Push and
 * pull are kept from overlapping because each sets its own lock and either lock blocks both.
 * Separate failure counters stop further attempts after five consecutive failures until focus
 * returns or Initialize runs.
 */
using NorneRel.Data;
using NorneRel.Utilities;
using NorneRel.Utilities.Mono;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Core.Utilities;

namespace NorneRel.Data
{
    public class DataCenter : IDataCenter, IDataCenterExtensionMethods
    {
        /// <summary>
        /// Registered modules keyed by their GetID value; the first registration of an ID is kept.
        /// </summary>
        private Dictionary<string, IDataModule> modulePool;

        /// <summary>
        /// Local key-value state, including the cached revision under kvRevisionKey; replaced
        /// wholesale when a non-empty cached file is read.
        /// </summary>
        private IKeyValueStorage kvCore;

        private ISyncController syncController;

        /// <summary>
        /// Operations waiting to be pushed; Push sends all of them and a successful reply calls
        /// RemoveLastBatch.
        /// </summary>
        private BatchProcessor<IOperationRequest> batchProcessor;

        private MonoUtility engine;

        private DataTransfer dataTransfer;

        /// <summary>
        /// Set when a push request is handed to the controller and cleared in
        /// HandleOnSyncToServerCompleted; while set, both Push and Pull refuse to start.
        /// </summary>
        private bool pushOperationsLocked;

        /// <summary>
        /// Set when a pull request is handed to the controller and cleared at the end of
        /// HandleOnSyncFromServerCompleted; while set, both Push and Pull refuse to start.
        /// </summary>
        private bool pullOperationsLocked;

        /// <summary>
        /// When true, both completion handlers take the failure path for every server reply. It is
        /// static, so it affects every instance at once.
        /// </summary>
        public static bool simulateServerFail = false;

        protected string accessToken;

        /// <summary>
        /// Only ProcessInit sets this; until then Push and Pull return without doing anything.
        /// </summary>
        private bool isOnline;

        /// <summary>
        /// Counts pulls that Push started because no revision was known; reset by a successful
        /// pull, by regaining focus or by Initialize.
        /// </summary>
        private int failedInitPullAttempts;

        private int failedPullAttempts;

        private int failedPushAttempts;

        public event Action OnPullStartEvent;

        public event Action OnPushStartEvent;

        public event Action OnTransferOfflineFinishedEvent;

        public event Action<bool> OnPullFinishEvent;

        public event Action<bool> OnPushFinishEvent;

        public event Action<bool> OnInitComplete;

        public bool HasInitialized
        {
            get;
            private set;
        }

        private string kvFileName = "kv-data.json";

        private string kvRevisionKey = "revision";

        /// <summary>
        /// Server revision the local store is based on. A value of -1 means none is known yet, and
        /// it makes Push pull instead, QueueForBatchPost drop requests and UpdateKV do nothing.
        /// </summary>
        protected int revision = -1;

        private int maxFailedInitPullAttemptsAllowed = 5;

        private int maxFailedPullAttemptsAllowed = 5;

        private int maxFailedPushAttemptsAllowed = 5;

        public DataCenter()
        {
            this.modulePool = new Dictionary<string, IDataModule>();
        }

        /// <summary>
        /// Replacing a controller first detaches and disposes the old one, so its completion events
        /// no longer reach this instance; the new one gets a back-reference through
        /// SetDataCenterReference.
        /// </summary>
        public IDataCenterExtensionMethods WithSyncController(ISyncController value)
        {
            if (this.syncController != null)
            {
                this.syncController.SyncedToServer -= new Action<ISyncRequest>(this.HandleOnSyncToServerCompleted);
                this.syncController.SyncedFromServer -= new Action<ISyncRequest>(this.HandleOnSyncFromServerCompleted);
                this.syncController.Dispose();
                this.syncController = null;
            }
            this.syncController = value;
            this.syncController.SetDataCenterReference(this);
            this.syncController.SyncedToServer += new Action<ISyncRequest>(this.HandleOnSyncToServerCompleted);
            this.syncController.SyncedFromServer += new Action<ISyncRequest>(this.HandleOnSyncFromServerCompleted);
            return this;
        }

        /// <summary>
        /// Auto-push is wired only when ServicesConfig.inst.AutoPushInterval is positive: the
        /// engine then calls Push every interval and reports focus changes. Otherwise the engine
        /// field stays unset and value is not kept.
        /// </summary>
        public IDataCenterExtensionMethods WithMonoEngine(MonoUtility value)
        {
            if (this.engine != null)
            {
                this.engine.UnregisterCallback(new Action(this.Push));
                this.engine.OnApplicationFocusEvent -= new Action<bool>(this.HandleOnApplicationFocusEvent);
                this.engine = null;
            }
            if (ServicesConfig.inst.AutoPushInterval > 0)
            {
                this.engine = value;
                this.engine.RegisterForRepeatedCallback(new Action(this.Push), ServicesConfig.inst.AutoPushInterval);
                this.engine.OnApplicationFocusEvent += new Action<bool>(this.HandleOnApplicationFocusEvent);
            }
            return this;
        }

        /// <summary>
        /// Losing focus flushes queued operations with a push. Regaining focus clears all three
        /// failure counters, which lets a session that hit a limit try again.
        /// </summary>
        private void HandleOnApplicationFocusEvent(bool focusStatus)
        {
            if (!focusStatus)
            {
                this.Push();
            }
            else
            {
                this.failedPullAttempts = 0;
                this.failedPushAttempts = 0;
                this.failedInitPullAttempts = 0;
            }
        }

        /// Should only be called after the SyncController and MonoEngine are loaded into the DataCubes
        public void ProcessInit(bool runOnlineInitProcess = true)
        {
            BenchmarkTimeGatherer.StartBatch("Data Cubes Init (Cached)");
            this.LoadKVFromFile();
            this.LoadAll();

            // Passing false leaves Push and Pull as no-ops for this instance unless ProcessInit
            // runs again with true.
            this.isOnline = runOnlineInitProcess;
            if (runOnlineInitProcess)
            {
                BenchmarkTimeGatherer.StartBatch("Data Cubes Init");
                this.Pull();
            }

            if (!this.HasInitialized)
            {
                this.HasInitialized = true;
                if (this.OnInitComplete != null)
                {
                    this.OnInitComplete(false);
                }
                BenchmarkTimeGatherer.EndBatch("Data Cubes Init (Cached)");
            }
        }

        /// <summary>
        /// Recreates the batch queue, the store and the transfer helper, and resets revision, locks
        /// and counters, so queued operations and cached values from before are discarded.
        /// Registered modules and the controller stay in place.
        /// </summary>
        public IDataCenterExtensionMethods Initialize()
        {
            if (this.batchProcessor != null)
            {
                this.batchProcessor.Dispose();
            }
            this.batchProcessor = new BatchProcessor<IOperationRequest>();

            if (this.kvCore != null)
            {
                this.kvCore.Dispose();
            }
            this.kvCore = new KeyValueStorage();

            this.dataTransfer = new DataTransfer(this);

            this.revision = -1;
            this.HasInitialized = false;
            this.pullOperationsLocked = false;
            this.pushOperationsLocked = false;
            this.failedInitPullAttempts = 0;
            this.failedPullAttempts = 0;
            this.failedPushAttempts = 0;

            return this;
        }

        public void SetAccessToken(string accessToken)
        {
            this.accessToken = accessToken;
        }

        /// <summary>
        /// Clears the module pool and releases the queue, store and controller; the transfer helper
        /// and engine are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (this.modulePool != null)
            {
                this.modulePool.Clear();
            }
            this.modulePool = null;
            if (this.batchProcessor != null)
            {
                this.batchProcessor.Dispose();
            }
            this.batchProcessor = null;
            if (this.kvCore != null)
            {
                this.kvCore.Dispose();
            }
            this.kvCore = null;
            if (this.syncController != null)
            {
                this.syncController.Dispose();
            }
            this.syncController = null;
        }

        /// <summary>
        /// A duplicate ID is ignored with a warning, keeping the module registered first.
        /// </summary>
        public void Register(IDataModule module)
        {
            if (this.modulePool.ContainsKey(module.GetID()))
            {
                Debug.LogWarning("[DataCubes]DataCenter.Register | Duplicate module with key '" + module.GetID() + "' found.");
                return;
            }
            this.modulePool.Add(module.GetID(), module);
        }

        /// <summary>
        /// An unknown ID returns null after a warning, so callers must check the result.
        /// </summary>
        public IDataModule GetDataModule(string moduleID)
        {
            if (!this.modulePool.ContainsKey(moduleID))
            {
                Debug.LogWarning("[DataCubes]DataCenter.GetDataModule | Module with key '" + moduleID + "' not found.");
                return null;
            }
            return this.modulePool[moduleID];
        }

        /// <summary>
        /// Without a controller the module is told at once that the save failed, so its completion
        /// callback still runs.
        /// </summary>
        public void Save(IDataModule module)
        {
            if (this.syncController == null)
            {
                Debug.LogWarning("[DataCubes]DataCenter.Save | SyncController can't be null.");
                module.OnSaveComplete(false);
                return;
            }
            this.syncController.MakeSaveRequest(module);
        }

        /// <summary>
        /// Same contract as Save: with no controller, OnLoadComplete(false) is called immediately.
        /// </summary>
        public void Load(IDataModule module)
        {
            if (this.syncController == null)
            {
                Debug.LogWarning("[DataCubes]DataCenter.Load | SyncController can't be null.");
                module.OnLoadComplete(false);
                return;
            }
            this.syncController.MakeLoadRequest(module);
        }

        public void SaveAll()
        {
            foreach (IDataModule current in this.GetRegisteredModules())
            {
                current.Save();
            }
        }

        public void LoadAll()
        {
            foreach (IDataModule current in this.GetRegisteredModules())
            {
                current.Load();
            }
        }

        /// <summary>
        /// Only modules in SyncMode.BOTH reload from disk; the push afterwards sends whatever
        /// operations are already queued.
        /// </summary>
        public void LoadFromFile()
        {
            foreach (IDataModule current in this.GetRegisteredModules())
            {
                if (current.GetSyncMode() == SyncMode.BOTH)
                {
                    current.LoadFromFile();
                }
            }

            this.Push();
        }

        public void Push()
        {
            if (!this.isOnline)
            {
                return;
            }

            // After five consecutive failed pushes, Push only clears its lock and returns, until
            // focus is regained or Initialize runs.
            if (this.FailedPushAttemptsReachedLimit())
            {
                this.pushOperationsLocked = false;
                return;
            }
            else if (this.pushOperationsLocked || this.pullOperationsLocked)
            {
                return;
            }
            // Operations are sent with the revision, so with none known a pull is started instead
            // to obtain one. After five such pulls without a successful one, Push simply returns.
            if (this.revision == -1)
            {
                if (!this.FailedInitPullAttemptsReachedLimit())
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogWarning("[DataCubes]DataCenter.Push | Revision number is -1. This means initial Pull failed or was never called. Initiating a Pull request.");
                    }
                    this.failedInitPullAttempts++;
                    this.Pull();
                }                
                return;
            }

            if (this.syncController == null)
            {
                Debug.LogWarning("[DataCubes]DataCenter.Push | SyncController can't be null.");
                return;
            }

            this.pushOperationsLocked = true;

            if (this.OnPushStartEvent != null)
            {
                this.OnPushStartEvent();
            }

            // Requests TotalCount operations, which is everything queued; GetPendingOperations
            // makes the same call with false as the second argument.
            IOperationRequest[] nextBatch = this.batchProcessor.GetNextBatch(this.batchProcessor.TotalCount, true);
            if (nextBatch.Length > 0)
            {
                // The store is written to file before the request goes out, so local values
                // persist even if the push never completes.
                this.SaveKVToFile(true);

                string syncData = this.BuildOperationsData(nextBatch);
                this.syncController.SyncToServer(syncData);
            }
            else
            {
                // With nothing queued, the push finishes at once with false and the lock is
                // released without contacting the server.
                if (this.OnPushFinishEvent != null)
                {
                    this.OnPushFinishEvent(false);
                }
                this.pushOperationsLocked = false;
            }
        }

        public void Pull()
        {
            if (!this.isOnline)
            {
                return;
            }

            // Unlike Push, a refused pull still raises OnPullFinishEvent(false), so listeners
            // waiting on the pull hear back.
            if (this.FailedPullAttemptsReachedLimit())
            {
                this.pullOperationsLocked = false;
                if (this.OnPullFinishEvent != null)
                {
                    this.OnPullFinishEvent(false);
                }
                return;
            }
            else if (this.pushOperationsLocked || this.pullOperationsLocked)
            {
                if (this.OnPullFinishEvent != null)
                {
                    this.OnPullFinishEvent(false);
                }
                return;
            }
            if (this.syncController == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("[DataCubes]DataCenter.Pull | SyncController can't be null.");
                }
                return;
            }

            this.pullOperationsLocked = true;

            if (this.OnPullStartEvent != null)
            {
                this.OnPullStartEvent();
            }

            // The lock stays held until HandleOnSyncFromServerCompleted runs.
            this.syncController.SyncFromServer();
        }

        /// <summary>
        /// Requests are dropped, with only a debug-build warning, while no revision is known, so
        /// nothing can be queued before a cached load or a pull supplies one.
        /// </summary>
        public void QueueForBatchPost(IOperationRequest[] requests)
        {
            if (this.batchProcessor == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("[DataCubes]DataCenter.QueueForBatchPost | BatchProcessor can't be null.");
                }
                return;
            }
            if (this.revision == -1)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("[DataCubes]DataCenter.QueueForBatchPost| Revision number is -1. This means initial Pull failed or was never called");
                }
                return;
            }
            this.batchProcessor.Add(requests);
        }

        /// <summary>
        /// Writes the whole store under kvFileName; optimize is passed through to the controller
        /// unchanged.
        /// </summary>
        public void SaveKVToFile(bool optimize = true)
        {
            this.syncController.SyncToFile(this.kvFileName, this.kvCore.GetObject(), optimize);
        }

        public void LoadKVFromFile()
        {
            this.syncController.SyncFromFile<Dictionary<string, string>>(this.kvFileName, new Action<Dictionary<string, string>>(this.HandleOnSyncFromFileCompleted));
        }

        /// <summary>
        /// Applies operations to the local store without queueing them. A false from Set is
        /// followed by Add for the same key, so for example key "coins" with value "10" either
        /// overwrites an existing entry or creates it.
        /// </summary>
        public void UpdateKV(IOperationRequest[] requests)
        {
            if (this.kvCore == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("[DataCubes]DataCenter.UpdateKV | kvCore can't be null.");
                }
                return;
            }
            if (this.revision == -1)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("[DataCubes]DataCenter.UpdateKV | Revision number is -1. This means initial Pull failed or was never called");
                }
                return;
            }
            if (requests != null && requests.Length > 0)
            {
                for (int i = 0; i < requests.Length; i++)
                {
                    IOperationRequest operationRequest = requests[i];
                    string key = operationRequest.GetKey();
                    string value = operationRequest.GetValue();
                    if (!this.kvCore.Set(key, value))
                    {
                        this.kvCore.Add(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when there is no store; otherwise the result comes straight from
        /// kvCore.Get.
        /// </summary>
        public string GetValue(string key)
        {
            if (this.kvCore == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("[DataCubes]DataCenter.GetValue | kvCore can't be null.");
                }
                return null;
            }
            return this.kvCore.Get(key);
        }

        public int GetRevision()
        {
            return this.revision;
        }

        public int GetOperationCount()
        {
            return this.batchProcessor.TotalCount;
        }

        public IEnumerable<IDataModule> GetRegisteredModules()
        {
            return this.modulePool.Values;
        }

        /// <summary>
        /// Runs the transfer from the given ID, then immediately checks for offline data to apply.
        /// </summary>
        public void Transfer(string fromId)
        {
            this.dataTransfer.TriggerTransfer(fromId);
            this.CheckTransferOffline();
        }

        public Scope GetKeyScope(string key)
        {
            return this.kvCore.GetKeyScope(key);
        }

        public IOperationRequest[] GetPendingOperations()
        {
            int totalCount = this.batchProcessor.TotalCount;
            return this.batchProcessor.GetNextBatch(totalCount, false);
        }

        public Dictionary<string, string> GetKVPairs()
        {
            return this.kvCore.GetKVPairs();
        }

        /// <summary>
        /// Callback for LoadKVFromFile. A non-empty cached dictionary becomes the new store, any
        /// offline transfer runs and all modules merge it. An empty or missing result gives a fresh
        /// empty store. In both cases the revision is read back from the "revision" entry.
        /// </summary>
        private void HandleOnSyncFromFileCompleted(Dictionary<string, string> result)
        {
            bool successful = false;
            if (result != null && result.Count > 0)
            {
                this.kvCore.Dispose();
                this.kvCore = new KeyValueStorage(result);
                this.CheckTransferOffline();
                this.MergeAll();
                successful = true;
                BenchmarkTimeGatherer.TagTime("Deserialized Data From File", "Data Cubes Init (Cached)");
            }
            else
            {
                if (this.kvCore != null)
                {
                    this.kvCore.Dispose();
                }
                this.kvCore = new KeyValueStorage();
            }
            // A missing or non-numeric entry, including the null GetValue returns without a store,
            // leaves revision at -1, so pushes will first pull.
            if (!int.TryParse(this.GetValue(this.kvRevisionKey), out this.revision))
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("DataCenter.HandleOnSyncFromFileCompleted | No revision cached");
                }
                this.revision = -1;
            }
            if (!this.HasInitialized && this.OnInitComplete != null)
            {
                this.HasInitialized = true;
                this.OnInitComplete(successful);
                BenchmarkTimeGatherer.EndBatch("Data Cubes Init (Cached)");
            }
        }

        /// <summary>
        /// On success the reply overwrites stored values and the revision and is saved to file;
        /// online transfers then run, modules merge, and both pull counters reset. A failure only
        /// increments failedPullAttempts; five in a row make Pull refuse. Because the lock is
        /// released last, a Pull called from an OnPullFinishEvent handler is refused.
        /// </summary>
        private void HandleOnSyncFromServerCompleted(ISyncRequest result)
        {
            if (result.Successful && !simulateServerFail)
            {
                DataResponse response = DataResponse.Create(result.Result);
                this.SaveDataToDataCore(response);
                BenchmarkTimeGatherer.TagTime("Deserialized & Saved", "Data Cubes Init");

                this.CheckTransferOnline();
                BenchmarkTimeGatherer.TagTime("Data Transferred", "Data Cubes Init");

                this.MergeAll();
                BenchmarkTimeGatherer.TagTime("Modules Updated", "Data Cubes Init");

                this.failedPullAttempts = 0;
                this.failedInitPullAttempts = 0;
            }
            else
            {
                this.failedPullAttempts++;
            }
            if (this.OnPullFinishEvent != null)
            {
                this.OnPullFinishEvent(result.Successful);
            }
            if (!this.HasInitialized && this.OnInitComplete != null)
            {
                this.HasInitialized = true;
                this.OnInitComplete(result.Successful);
            }
            BenchmarkTimeGatherer.EndBatch("Data Cubes Init");
            this.pullOperationsLocked = false;
        }
        /// <summary>
        /// Handles a push result. A reply body is parsed when present, and a failure is routed by
        /// its error code; the queued batch is only removed on the success path.
        /// </summary>
        private void HandleOnSyncToServerCompleted(ISyncRequest result)
        {
            DataResponse response = null;
            string resultResponse = result.Result;
            if (!string.IsNullOrEmpty(resultResponse))
            {
                response = DataResponse.Create(resultResponse);
            }
            else
            {
                Debug.LogWarning("[DataCubes]Error on Push");
            }

            if (!result.Successful || simulateServerFail)
            {
                if (response != null)
                {
                    ResponseError error = response.error;
                    // A stale revision adopts the server data and merges it without counting as a
                    // failure. An invalid operation only logs. Any other error, and a failure with
                    // no parseable reply, counts toward the five-failure limit.
                    if (error != ResponseError.StaleRevision)
                    {
                        if (error != ResponseError.InvalidOperation)
                        {
                            this.HandleDefaultError(response);
                        }
                        else
                        {
                            this.HandleInvalidOperation(response);
                        }
                    }
                    else
                    {
                        this.HandleStaleRevision(response);
                    }
                }
                else
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogWarning("[DataCubes]Unable to handle error with push.");
                    }
                    this.failedPushAttempts++;
                }
            }
            else
            {
                // successful scenario
                this.failedPushAttempts = 0;
                // On success the sent batch is dropped and the reply's revision is stored and
                // mirrored into the store, so the next push and the cached file both carry it.
                this.batchProcessor.RemoveLastBatch();
                this.revision = response.revision;
                this.UpdateKVCoreRevision(this.revision);
            }
            if (this.OnPushFinishEvent != null)
            {
                this.OnPushFinishEvent(result.Successful);
            }
            this.pushOperationsLocked = false;
        }

        /// <summary>
        /// Through SaveDataToDataCore the server's data and revision replace the local ones and are
        /// saved to file; MergeAll then pushes them into every module.
        /// </summary>
        private void HandleStaleRevision(DataResponse serverResponse)
        {
            Debug.LogWarning(string.Format("[DataCubes]Error response on server push: {0}\nExpected Revision: {1}\nActual Revision: {2}", serverResponse.error.ToString(), serverResponse.revision, this.revision));
            this.SaveDataToDataCore(serverResponse);
            this.MergeAll();
            Debug.Log("[DataCubes]<color=green>Stale Revision conflict resolved.</color>");
        }

        /// <summary>
        /// Logs the key and value of each entry in the reply's operation map; the failure counter
        /// is not advanced.
        /// </summary>
        private void HandleInvalidOperation(DataResponse serverResponse)
        {
            using (Dictionary<string, string>.Enumerator enumerator = serverResponse.operation.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, string> current = enumerator.Current;
                    Debug.LogWarning(string.Format("[DataCubes]Error for operation {0}:{1}", current.Key, current.Value));
                }
            }
        }

        /// <summary>
        /// Prefers the server's errorBody text and falls back to the error code name; each call
        /// counts one failed push.
        /// </summary>
        private void HandleDefaultError(DataResponse serverResponse)
        {
            if (!string.IsNullOrEmpty(serverResponse.errorBody))
            {
                Debug.LogWarning("[DataCubes]Error on Reponse: " + serverResponse.errorBody);
            }
            else
            {
                Debug.LogWarning("[DataCubes]Error on Reponse: " + serverResponse.error.ToString());
            }
            this.failedPushAttempts++;
        }

        private bool FailedPullAttemptsReachedLimit()
        {
            return this.failedPullAttempts >= this.maxFailedPullAttemptsAllowed;
        }

        private bool FailedPushAttemptsReachedLimit()
        {
            return this.failedPushAttempts >= this.maxFailedPushAttemptsAllowed;
        }

        private bool FailedInitPullAttemptsReachedLimit()
        {
            return this.failedInitPullAttempts >= this.maxFailedInitPullAttemptsAllowed;
        }        

        /// <summary>
        /// The revision is stored after deserializing, so the "revision" entry written by
        /// UpdateKVCoreRevision replaces any server key of that name before the file is saved.
        /// </summary>
        private void SaveDataToDataCore(DataResponse serverResponse)
        {
            if (this.kvCore == null)
            {
                Debug.LogWarning("[DataCubes]DataCenter.SaveDataToDataCore | kvCore can't be null");
                return;
            }

            this.kvCore.Deserialize(serverResponse.data);
            this.revision = serverResponse.revision;
            this.UpdateKVCoreRevision(this.revision);
            this.SaveKVToFile(true);
        }

        /// <summary>
        /// Two requests at revision 7 produce {"operations":[A,B],"revision":7}, where A and B are
        /// each request's ToJSONObject().print(false) text; no comma follows the last one.
        /// </summary>
        private string BuildOperationsData(IOperationRequest[] opRequests)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append("{\"operations\":[");
            for (int i = 0; i < opRequests.Length; i++)
            {
                stringBuilder.Append(opRequests[i].ToJSONObject().print(false));
                stringBuilder.Append((i + 1 >= opRequests.Length) ? string.Empty : ",");
            }

            stringBuilder.Append("],\"revision\":");
            stringBuilder.Append(this.revision);
            stringBuilder.Append("}");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Each module merges from the store, saves, and is told its load succeeded; this runs
        /// after a non-empty cached load, a successful pull and a stale-revision reply.
        /// </summary>
        private void MergeAll()
        {
            foreach (KeyValuePair<string, IDataModule> current in this.modulePool)
            {
                IDataModule value = current.Value;
                value.Merge();
                value.Save();
                value.OnLoadComplete(true);
            }
        }
        /// <summary>
        /// Only when dataTransfer.Transfer returns true for offline data are all modules saved and
        /// OnTransferOfflineFinishedEvent raised.
        /// </summary>
        private void CheckTransferOffline()
        {
            if (this.dataTransfer.Transfer(SyncMode.OFFLINE))
            {
                this.SaveAll();
                if (this.OnTransferOfflineFinishedEvent != null)
                {
                    this.OnTransferOfflineFinishedEvent();
                }
            }
        }

        private void CheckTransferOnline()
        {
            this.dataTransfer.Transfer(SyncMode.ONLINE);
        }

        /// <summary>
        /// Stores the revision field as text under "revision", the key
        /// HandleOnSyncFromFileCompleted parses on the next start; Contains decides between Set and
        /// Add.
        /// </summary>
        private void UpdateKVCoreRevision(int revisionNumber)
        {
            if (this.kvCore == null)
            {
                return;
            }
            string value = this.revision.ToString();
            if (this.kvCore.Contains(this.kvRevisionKey))
            {
                this.kvCore.Set(this.kvRevisionKey, value);
            }
            else
            {
                this.kvCore.Add(this.kvRevisionKey, value);
            }
        }

        // Api debug only
        public void Clear()
        {
            // In debug builds, discards the queue, queues an unset for every key in the store and
            // pushes them; in other builds it only logs.
            if (!Debug.isDebugBuild)
            {
                Debug.LogWarning("[DataCubes]DataCenter | Clear() shouldn't be called in non-debug build");
                return;
            }
            List<IOperationRequest> unsets = new List<IOperationRequest>();
            IEnumerable<string> keys = this.kvCore.GetKeys();
            foreach (string key in keys)
            {
                unsets.Add(new UnsetOperationRequest(key));
            }

            this.batchProcessor.RemoveAll();
            this.batchProcessor.Add(unsets.ToArray());
            this.Push();
        }
    }
}

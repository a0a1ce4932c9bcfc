/*
 * Central store for user data modules: modules register, then save and load locally, push and pull
 * against a server, and queue operation requests for batch posting. Initialize returns a builder
 * whose With methods return the same interface type for chained calls, ending in ProcessInit,
 * which returns void. Events signal the start and end of push and pull, init completion and
 * offline transfer completion.
 */
using System;
using System.Collections.Generic;

namespace NorneRel.Data
{
    public enum Scope
    {
        PRIVATE,
        PUBLIC
    }

    /// <summary>
    /// A flag set: BOTH equals OFFLINE | ONLINE (1 | 2 = 3), so test membership with HasFlag or a
    /// bit mask rather than equality.
    /// </summary>
    [Flags]
    public enum SyncMode
    {
        NONE = 0,
        OFFLINE = 1,
        ONLINE = 2,
        BOTH = 3
    }

    public interface IDataCenter
    {
        event Action<bool> OnPullFinishEvent;
        event Action<bool> OnPushFinishEvent;
        event Action OnPullStartEvent;
        event Action OnPushStartEvent;
        event Action OnTransferOfflineFinishedEvent;
        event Action<bool> OnInitComplete;

        bool HasInitialized { get; }
        IDataCenterExtensionMethods Initialize();
        void Dispose();
        // The data module is registered with data center
        // Data can be sent and received only through modules
        // Modules by default are synced to both KV and file
        void Register(IDataModule module);

        void Save(IDataModule module);
        void Load(IDataModule module);
        void SaveAll();
        void LoadAll();
        void LoadFromFile();

        void Push();
        void Pull();

        void QueueForBatchPost(IOperationRequest[] module);
        void UpdateKV(IOperationRequest[] module);

        /// <summary>
        /// optimze defaults to true when omitted.
        /// </summary>
        void SaveKVToFile(bool optimze = true);
        void LoadKVFromFile();

        string GetValue(string key);

        IDataModule GetDataModule(string moduleID);

        IEnumerable<IDataModule> GetRegisteredModules();

        int GetRevision();
        int GetOperationCount();

        IOperationRequest[] GetPendingOperations();

        void Transfer(string fromId);
        Scope GetKeyScope(string key);
        Dictionary<string, string> GetKVPairs();
    }

    public interface IDataCenterExtensionMethods
    {
        IDataCenterExtensionMethods WithSyncController(ISyncController value);
        IDataCenterExtensionMethods WithMonoEngine(NorneRel.Utilities.Mono.MonoUtility value);

        /// <summary>
        /// runOnlineInitProcesses defaults to false, so a bare ProcessInit() call skips the online
        /// init processes.
        /// </summary>
        void ProcessInit(bool runOnlineInitProcesses = false);
    }


}

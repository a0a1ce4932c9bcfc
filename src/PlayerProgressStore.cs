/*
 * Keeps the player's progress on the device and in step with the game backend. Two objects carry
 * the state: playerProgress is the full local view, and playerProgressQueue collects changes the
 * server has not yet confirmed. Mutating methods update one or both objects, persist both under
 * the keys "playerProgress" and "playerProgressQueue", and call saveAndSync. At most one request
 * runs at a time, guarded by syncInProgress. Pending queue items are POSTed first, and once a save
 * succeeds the full progress is fetched and merged in if no full sync has completed yet.
 * MergePlayerProgress pulls in another player's stored data and restarts that cycle.
 */
using System;
using System.Linq;

public class PlayerProgressStore : IPlayerProgressStore
{
    /// <summary>
    /// Raised after server progress has been merged into the local copy.
    /// </summary>
    public event Action PlayerProgressChanged;

    /// <summary>
    /// With syncImmediate, the constructor loads local data and starts a server round; otherwise it
    /// only loads local data, and no request is made until a mutating method calls saveAndSync.
    /// Without a backendHandler no saver or loader is created, and everything stays local.
    /// </summary>
    public PlayerProgressStore(ILocalStorage persistentStore = null,
                                IBackendHandler backendHandler = null,
                                bool syncImmediate = true,
                                bool saveLocally = true)
    {
        UseLocalData = saveLocally;
        this.persistentStore = persistentStore;
        this.backendHandler = backendHandler;

        playerProgress = new PlayerProgress();
        playerProgressQueue = new PlayerProgressQueue();

        if (backendHandler != null)
        {
            playerProgressSaver = new PlayerProgressSaver(backendHandler);
            playerProgressLoader = new PlayerProgressLoader(backendHandler);
        }

        if (syncImmediate)
            startupStuff();
        else
            loadFromPersistentStorage();
    }

    private PlayerProgress playerProgress;
    private PlayerProgressQueue playerProgressQueue;
    private ILocalStorage persistentStore;
    private IBackendHandler backendHandler;
    private PlayerProgressSaver playerProgressSaver;
    private PlayerProgressLoader playerProgressLoader;

    private Action<bool> mergeCompleteDelegate;
    /// <summary>
    /// Set only after a server load merges successfully; until then each successful queue save is
    /// followed by a full load.
    /// </summary>
    private bool firstFullSyncComplete;
    /// <summary>
    /// True while a save or load request is in flight; saveAndSync starts nothing while it is set.
    /// </summary>
    private bool syncInProgress = false;
    private bool useLocalData = true;
    public bool UseLocalData
    {
        get { return useLocalData; }
        set { useLocalData = value; }
    }
    /// <summary>
    /// Setting this changes only the local progress: unlike UnlockLevel, nothing is queued for the
    /// server or saved.
    /// </summary>
    public int LastLevelUnlocked
    {
        get
        {
            return playerProgress.LastLevelUnlocked;
        }
        set
        {
            playerProgress.LastLevelUnlocked = value;
        }
    }

    /// <summary>
    /// Merges the previous player's saved progress and queue into the current ones, then overwrites
    /// that player's storage with default progress and an empty queue so the same data cannot be
    /// merged twice. Nothing is read from the previous store when UseLocalData is off. The delegate
    /// gets true after a later server load merges, or false if a save or load fails.
    /// </summary>
    public void MergePlayerProgress(ILocalStorage persistentStoreForPreviousPlayer, Action<bool> MergeCompleteDelegate = null)
    {
        mergeCompleteDelegate = MergeCompleteDelegate;

        if (UseLocalData)
        {
            //Load Save Data from Disk
            PlayerProgress prevPlayerProgress = persistentStoreForPreviousPlayer.LoadUserData<PlayerProgress>("playerProgress", true);
            PlayerProgressQueue prevPlayerProgressQueue = persistentStoreForPreviousPlayer.LoadUserData<PlayerProgressQueue>("playerProgressQueue", true);

            if (prevPlayerProgress != null)
            {
                playerProgress.MergeWith(prevPlayerProgress);
                prevPlayerProgress = new PlayerProgress();
                prevPlayerProgress.GenerateDefaultData();

                persistentStoreForPreviousPlayer.SaveUserData(prevPlayerProgress, "playerProgress");
            }

            if (prevPlayerProgressQueue != null)
            {
                playerProgressQueue.MergeWith(prevPlayerProgressQueue);
                prevPlayerProgressQueue = new PlayerProgressQueue();

                persistentStoreForPreviousPlayer.SaveUserData(prevPlayerProgressQueue, "playerProgressQueue");
            }
        }

        // Makes the next successful save, or the direct call below, fetch and merge the server's
        // full progress.
        firstFullSyncComplete = false;

        // If nothing is sent and no request is in flight, the success callback runs at once so the
        // server load and merge still happen; without a backend the merge is reported done at once.
        if (!saveAndSync() && !syncInProgress)
        {
            if (backendHandler != null)
                queueSaveRequestCallback(true);
            else if (mergeCompleteDelegate != null)
            {
                mergeCompleteDelegate(true);
                mergeCompleteDelegate = null;
            }
        }
    }

    public void UnlockLevel(int levelNumber)
    {
        this.playerProgress.LastLevelUnlocked = levelNumber;
        // The queue gets the same change so that it is sent to the server.
        this.playerProgressQueue.LastLevelUnlocked = levelNumber;

        saveAndSync();
    }

    public void SetLevelScore(int levelNumber, int score, bool forceUpdate = false)
    {
        this.playerProgress.SubmitScoreForLevel(levelNumber, score, forceUpdate);
        this.playerProgressQueue.SubmitScoreForLevel(levelNumber, score, forceUpdate);

        saveAndSync();
    }

    public void IncreasePlayCount(int levelNumber)
    {
        // Play counts are saved locally only; the queue and the server never see them.
        this.playerProgress.IncreasePlayCount(levelNumber);

        saveToPersistentStorage();
    }

    public void UnlockGate(int gateId)
    {
        this.playerProgress.UnlockGate(gateId);
        this.playerProgressQueue.UnlockGate(gateId);

        saveAndSync();
    }

    public void AddPermanentBooster(string permanentBoosterName)
    {
        // Only the local progress records the booster; saving and sending pending items happen
        // only when the booster was newly added.
        if (this.playerProgress.AddPermanentBooster(permanentBoosterName))
        {
            saveAndSync();
        }
    }

    public bool AddFriendMapPiece(int gateId, string friendId)
    {
        if (playerProgress.AddFriendMapPiece(gateId, friendId))
        {
            playerProgressQueue.AddFriendMapPiece(gateId, friendId);
            saveAndSync();
            return true;
        }
        return false;
    }

    public void BuyMapPieces(int gateId, int mapPieces, bool reportToServer)
    {
        // With reportToServer false the purchase stays local, though saveAndSync still sends
        // whatever else is pending.
        playerProgress.BuyMapPieces(gateId, mapPieces);

        if (reportToServer)
        {
            playerProgressQueue.BuyMapPieces(gateId, mapPieces);
        }

        saveAndSync();
    }

    public SerializableDictionary<int, LevelProgressData> GetAllLevelProgressData()
    {
        if (playerProgress != null)
        {
            return playerProgress.AllLevelsData;
        }

        return null;
    }

    public LevelProgressData GetLevelProgressData(int levelNumber)
    {
        if (playerProgress.AllLevelsData.ContainsKey(levelNumber))
        {
            return playerProgress.AllLevelsData[levelNumber];
        }
        return null;
    }

    public ILocalStorage GetLocalStorage()
    {
        return persistentStore;
    }

    public PlayerProgress GetPlayerProgress()
    {
        if (playerProgress != null)
        {
            return playerProgress;
        }
        return null;
    }

    /// <summary>
    /// Replaces both objects with fresh defaults and saves them locally; nothing is sent to the
    /// server, and syncInProgress is left as it is.
    /// </summary>
    public void Reset()
    {
        this.playerProgress = new PlayerProgress();
        this.playerProgressQueue = new PlayerProgressQueue();

        this.playerProgress.GenerateDefaultData();

        this.saveToPersistentStorage();
    }

    private void AddLevelProgressData(LevelProgressData levelProgressData)
    {
        playerProgress.AddLevelProgressData(levelProgressData);
    }

    private void loadFromPersistentStorage()
    {
        if (this.persistentStore != null && UseLocalData)
        {
            PlayerProgress loadedPlayerProgress = this.persistentStore.LoadUserData<PlayerProgress>("playerProgress", true);
            PlayerProgressQueue loadedPlayerProgressQueue = this.persistentStore.LoadUserData<PlayerProgressQueue>("playerProgressQueue", true);

            if (loadedPlayerProgress != null)
            {
                this.playerProgress = loadedPlayerProgress;
            }

            if (loadedPlayerProgressQueue != null)
            {
                this.playerProgressQueue = loadedPlayerProgressQueue;
            }


        }
    }

    private void saveToPersistentStorage()
    {
        if (this.persistentStore != null && UseLocalData)
        {
            this.persistentStore.SaveUserData(this.playerProgress, "playerProgress");
            this.persistentStore.SaveUserData(this.playerProgressQueue, "playerProgressQueue");
        }
    }

    /// <summary>
    /// Returns true only when this call started a request. Persisting comes first, so local changes
    /// are stored even when no request can start.
    /// </summary>
    private bool saveAndSync()
    {
        this.saveToPersistentStorage();

        if (backendHandler != null && !syncInProgress && playerProgressQueue.SyncPending())
        {
            playerProgressQueue.MarkForSyncing();
            syncInProgress = true;
            playerProgressSaver.SaveToServer(playerProgressQueue, queueSaveRequestCallback);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Pending queue items take priority: if any exist they are sent, and the server load follows
    /// from queueSaveRequestCallback; otherwise the load starts at once.
    /// </summary>
    private void startupStuff()
    {
        this.loadFromPersistentStorage();

        if (backendHandler != null)
        {
            if (playerProgressQueue.SyncPending())
            {
                playerProgressQueue.MarkForSyncing();
                syncInProgress = true;
                playerProgressSaver.SaveToServer(playerProgressQueue, queueSaveRequestCallback);
            }
            else
            {
                playerProgressLoader.loadFromServer(loadAllPlayerProgressCallback);
            }
        }
    }

    private void loadAllPlayerProgressCallback(PlayerProgress receivedData)
    {
        if (receivedData != null)
        {
            // Server data is merged into the local progress rather than replacing it.
            playerProgress.MergeWith(receivedData);

            saveToPersistentStorage();
            firstFullSyncComplete = true;

            if (mergeCompleteDelegate != null)
            {
                mergeCompleteDelegate(true);
                mergeCompleteDelegate = null;
            }

            if (PlayerProgressChanged != null)
                PlayerProgressChanged();
        }
        else
        {
            if (mergeCompleteDelegate != null)
            {
                mergeCompleteDelegate(false);
                mergeCompleteDelegate = null;
            }
        }

        // Cleared last, after listeners have run.
        syncInProgress = false;
    }

    /// <summary>
    /// MergePlayerProgress also calls this directly with true, to go straight to the server load.
    /// On success, the marked items leave the queue and the result is saved; then either the first
    /// full load starts or, once that is done, any items queued in the meantime are sent. On
    /// failure the queue is left as it is, and only the merge delegate is told.
    /// </summary>
    private void queueSaveRequestCallback(bool status)
    {
        syncInProgress = false;
        if (status)
        {
            playerProgressQueue.RemovedSyncMarkedItems();
            saveToPersistentStorage();

            if (!firstFullSyncComplete)
            {
                playerProgressLoader.loadFromServer(loadAllPlayerProgressCallback);
            }
            else if (playerProgressQueue.SyncPending())
            {
                saveAndSync();
            }
        }
        else
        {
            if (mergeCompleteDelegate != null)
            {
                mergeCompleteDelegate(false);
                mergeCompleteDelegate = null;
            }
        }
    }
}

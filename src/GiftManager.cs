/*
 * Keeps per-player gift counts keyed by gift type and optional level, and records every change as
 * a queue of add and use transactions. The queue is saved locally and posted to the backend one
 * batch at a time. AddGift and UseGift adjust a count, append one transaction per unit, save, and
 * then try to send. SendPendingGiftTrasection moves the pending queue into an in-flight slot, and
 * sendingCallback either clears that slot or merges it back. After the first send attempt settles,
 * loadGift fetches the server's gift list once and replaces the local counts with it.
 */
using System;
using JsonFx.Json;
using UnityEngine;

public class GiftManager
{
    private ILocalStorage localStorageHandler;
    private IBackendHandler backendHandler;
    private Action<bool> initCallback;

    private GiftDataList giftDataList;
    /// <summary>
    /// Holds the batch currently posted to the backend. Null means no request is in flight, and
    /// only one batch is sent at a time.
    /// </summary>
    private GiftTransactionList sendingGiftTransectionList;
    private GiftTransactionList pendingGiftTransectionList = new GiftTransactionList ();

    /// <summary>
    /// Makes the server gift list load only once per manager, after the first send attempt.
    /// </summary>
    private bool isFirstStart = true;

    /// <summary>
    /// Local data must load before the legacy converter and the merge add to it. The final send
    /// flushes whatever they queued, or, when nothing needs sending, starts the one-time loadGift.
    /// </summary>
    public GiftManager (ILocalStorage localStorage, IBackendHandler backendHandler, ILocalStorage previousLocalStorage = null)
    {
        localStorageHandler = localStorage;
        this.backendHandler = backendHandler;
        loadLocally ();

        // This method's for loading old gift data format and convert them into GiftDataList instance
        oldGiftFormatConverter ();

        if (previousLocalStorage != null) {
            mergeWithOldData (previousLocalStorage);
        }
        SendPendingGiftTrasection ();
    }

    /// <summary>
    /// Finds the entry whose type and level both match; a null level matches only entries with a
    /// null level. It refuses if the entry is missing or holds fewer than quantity. With 3 held,
    /// using 2 leaves 1 and queues two use transactions, while using 4 returns false and changes
    /// nothing.
    /// </summary>
    public bool UseGift (string giftType, int? levelId = null, int quantity = 1)
    {
        GiftData gift = giftDataList.Find (g => g.GiftType == giftType && g.LevelId == levelId);
        if (gift == null || gift.Quantity - quantity < 0) {
            return false;
        }

        gift.Quantity -= quantity;
        for (int i = 0; i < quantity; i++) {
            pendingGiftTransectionList.CreateUseGift (giftType, levelId);
        }

        saveLocally ();
        SendPendingGiftTrasection ();

        return true;
    }

    /// <summary>
    /// Creates the entry on the first add and otherwise increments it. Like UseGift it queues one
    /// transaction per unit, so a quantity of 5 gives five add transactions.
    /// </summary>
    public void AddGift (string giftType, int? levelId = null, int quantity = 1)
    {
        GiftData gift = giftDataList.Find (g => (g.GiftType == giftType && g.LevelId == levelId));
        if (gift == null) {
            giftDataList.Add (new GiftData { 
                GiftType = giftType, 
                LevelId = levelId, 
                Quantity = quantity
            });
        } 
        else {
            gift.Quantity += quantity;
        }

        for (int i = 0; i < quantity; i++) {
            pendingGiftTransectionList.CreateAddGift (giftType, levelId);
        }

        saveLocally ();
        SendPendingGiftTrasection ();
    }

    public int GetGiftCount (string giftType, int? levelId = null)
    {
        GiftData gift = giftDataList.Find (g => g.GiftType == giftType && g.LevelId == levelId);
        if (gift == null) {
            return 0;
        }

        return gift.Quantity;
    }

    #region Backend Sync
    private class postGiftResult
    {
        public GiftTransactionList addFailed;
        public GiftTransactionList useFailed;
    }

    public void SendPendingGiftTrasection ()
    {
        // Returns early when there is no backend, a batch is already in flight, or nothing is
        // queued. In that branch the one-time server load starts only if no batch is in flight;
        // with a batch in flight it waits for sendingCallback.
        if (backendHandler == null || sendingGiftTransectionList != null || pendingGiftTransectionList.IsEmpty) {
            // Check if it has call for load gift or not
            if (isFirstStart && sendingGiftTransectionList == null) {
                isFirstStart = false;
                loadGift (); // Have to call for load gift if this is the first start and we already attemp to send pending gift
            }
            return;
        }

        // Swapping in a fresh queue lets AddGift and UseGift keep queueing during the request.
        // GenerateDefaultData gives the new queue empty lists so that appends work.
        sendingGiftTransectionList = pendingGiftTransectionList;
        pendingGiftTransectionList = new GiftTransactionList ();
        pendingGiftTransectionList.GenerateDefaultData ();

        string userItemID = backendHandler.GetUserItemID ();
        // Without a user item ID the batch has no URL. It is merged back into the pending queue
        // and the in-flight slot is cleared, so a later call can send it.
        if (string.IsNullOrEmpty (userItemID)) {
            Debug.LogWarning (String.Format ("SendPendingGiftTrasection | UserItemId is null or empty for AccountID {0}", userItemID));
            pendingGiftTransectionList.MergeWith (sendingGiftTransectionList);
            sendingGiftTransectionList = null;
            return;
        }

        string url = String.Format (BackendURL.Gift, userItemID);
        backendHandler.MakeBackendRequest (url, sendingCallback, sendingGiftTransectionList, IWWW2_HttpMethod.POST);
    }

    /// <summary>
    /// On success the sent batch is dropped and the queue saved, then any transactions queued in
    /// the meantime are sent next; once the queue is empty, the first-start load runs. On failure
    /// the batch is appended back to the pending queue and saved. It is retried only when something
    /// calls SendPendingGiftTrasection again.
    /// </summary>
    private void sendingCallback (BackendResult result)
    {
        if (result.Success) {
            sendingGiftTransectionList = null;
            saveLocally ();

            if (!pendingGiftTransectionList.IsEmpty) {
                SendPendingGiftTrasection ();
            } 
            else {
                // Check if it has call for load gift or not
                if (isFirstStart) {
                    isFirstStart = false;
                    loadGift (); // Have to call for load gift if this is the first start and we already attemp to send pending gift
                }
            }
        } 
        else {
            pendingGiftTransectionList.MergeWith (sendingGiftTransectionList);
            sendingGiftTransectionList = null;
            saveLocally ();
        }
    }

    /// <summary>
    /// Target type for the GET response. JsonReader fills its fields by name from gifts,
    /// levelNumber, giftType and giftAmount.
    /// </summary>
    private class getGiftResult {
        public getGiftData[] gifts;
    }

    private class getGiftData {
        public int? levelNumber;
        public string giftType;
        public int giftAmount;
    }
        
    /// <summary>
    /// Fetches the server's gift list for the current user. On success it replaces the local
    /// giftDataList entirely and saves it; a failed request leaves local counts untouched.
    /// </summary>
    private void loadGift ()
    {
        if (backendHandler == null) {
            return;
        }

        string userItemID = backendHandler.GetUserItemID ();
        if (string.IsNullOrEmpty (userItemID)) {
            Debug.LogWarning (String.Format ("loadGift | UserItemId is null or empty for AccountID {0}", userItemID));
            return;
        }

        string url = String.Format (BackendURL.Gift, userItemID);
        backendHandler.MakeBackendRequest (url, result => {
            if (result.Success) {
                getGiftResult remoteResult = JsonReader.Deserialize<getGiftResult> (result.Body);
                giftDataList = convertGetGiftResultTo (remoteResult);
                saveLocally ();
            }
        });
    }

    /// <summary>
    /// Maps each server entry one to one onto a GiftData, with levelNumber going to LevelId and
    /// giftAmount to Quantity. Duplicate entries are not combined.
    /// </summary>
    private GiftDataList convertGetGiftResultTo (getGiftResult remoteResult)
    {
        GiftDataList giftList = new GiftDataList ();

        foreach (getGiftData remoteGift in remoteResult.gifts) {
            GiftData gift = new GiftData();
            gift.GiftType = remoteGift.giftType;
            gift.LevelId = remoteGift.levelNumber;
            gift.Quantity = remoteGift.giftAmount;

            giftList.Add (gift);
        }

        return giftList;
    }
    #endregion

    #region Local Data
    /// <summary>
    /// Moves a previous store's pending transactions and gift counts into this manager. It then
    /// writes empty data back to that store, so the same data is not merged again on a later start.
    /// </summary>
    private void mergeWithOldData (ILocalStorage persistentStoreForPreviousPlayer)
    {
        GiftTransactionList oldPendingGiftTransectionList = persistentStoreForPreviousPlayer.LoadUserData<GiftTransactionList> (string.Empty, true);
        if (oldPendingGiftTransectionList != null) {
            pendingGiftTransectionList.MergeWith (oldPendingGiftTransectionList);

            // Delete data of that previous local storage
            oldPendingGiftTransectionList.GenerateDefaultData ();
            persistentStoreForPreviousPlayer.SaveUserData (oldPendingGiftTransectionList, string.Empty);
        }
        GiftDataList oldGiftDataList = persistentStoreForPreviousPlayer.LoadUserData<GiftDataList> (string.Empty, true);
        if (oldGiftDataList != null) {
            giftDataList.MergeWith (oldGiftDataList);

            // Delete data of that previous local storage
            oldGiftDataList.GenerateDefaultData ();
            persistentStoreForPreviousPlayer.SaveUserData (oldGiftDataList, string.Empty);
        }
        saveLocally (); // Save merge data
    }

    /// <summary>
    /// Both lists must come back non-null, because every other method uses them without checking.
    /// </summary>
    private void loadLocally ()
    {
        giftDataList = localStorageHandler.LoadUserData<GiftDataList>(string.Empty, true);
        pendingGiftTransectionList = localStorageHandler.LoadUserData<GiftTransactionList>(string.Empty, true);
    }

    private void saveLocally ()
    {
        localStorageHandler.SaveUserData(giftDataList, string.Empty);
        localStorageHandler.SaveUserData(pendingGiftTransectionList, string.Empty);
    }
    #endregion

    /// <summary>
    /// Converts legacy per-level counters for levels 1 to 100, stored under keys built from the
    /// social user ID and the level, into five_more_move gifts. A stored count of 3 at level 7
    /// becomes three AddGift calls, which give quantity 3 and three queued add transactions.
    /// Nothing happens when there is no social user ID.
    /// </summary>
    private void oldGiftFormatConverter ()
    {
        if (string.IsNullOrEmpty (PPLSDK.SocialUserId)) {
            return;
        }

        for (int i = 1; i < 101; i++) {
            string KEY_MORE_MOVE = "moreMove:" + PPLSDK.SocialUserId + ":" + i;  
            int count = PersistentStorage.GetInt (KEY_MORE_MOVE);
            if(count > 0) {
                for (int j = 0; j < count; j++) {
                    AddGift ("five_more_move", i);
                }
            }
            // Each key is deleted even when its count is zero or less, so the conversion does not
            // repeat on later starts.
            PersistentStorage.DeleteKey (KEY_MORE_MOVE);
        }
        saveLocally ();
    }
}

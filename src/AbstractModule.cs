/*
 * Keeps one user data object of type T and a queue of transaction strings in local storage, and
 * posts the queued transactions to the backend one at a time. Init loads both from storage, builds
 * the module URL, optionally merges in data from a previous storage, then starts sending. Each
 * successful post removes that transaction, saves state and sends the next. Once nothing is left
 * to send, a single remote load replaces the local data. The sendingTransaction field keeps only
 * one request in flight.
 */
using UnityEngine;

public abstract class AbstractModule<T> : IModule where T : IUserData, new()
{
	// To be configured in each module
    protected abstract T    mergeWithOldData (T newData, T oldData);
    protected abstract string genereateModuleUrl(string userId, string userItemId);
    protected abstract T    convertBackendResultToUserData(string body);
    protected abstract bool isOnline();

    private ILocalStorage   localStorageHandler;
    private IBackendHandler backendHandler;
    private System.Action<bool> initCallback;
    protected T userData;

    /// <summary>
    /// Transactions not yet confirmed by the backend. They are saved under transactionFilename next
    /// to userData, and loadLocally replaces this instance.
    /// </summary>
    private ModuleTransaction  pendingTransactionList = new ModuleTransaction();
    /// <summary>
    /// The transaction currently being posted. Any non-empty value means a request is in flight,
    /// and further sends wait for sendingCallback.
    /// </summary>
    private string              sendingTransaction;
    /// <summary>
    /// For example, if T is named PlayerData, the queue file name is "PlayerDataTransaction".
    /// </summary>
    private string              transactionFilename = typeof(T).Name + "Transaction";
    private string              moduleUrl;
    /// <summary>
    /// Makes loadRemotely run once, either after the queue first drains or when there is nothing to
    /// send.
    /// </summary>
    private bool                isFirstStart = true;

#region Public interface

    public void Init (ILocalStorage localStorage, IBackendHandler backendHandler, ILocalStorage previousLocalStorage = null)
    {
        this.localStorageHandler = localStorage;
        this.backendHandler      = backendHandler;

        // Must run before the merge below, so that old data is merged into the freshly loaded
        // data.
        this.loadLocally();

        if (isOnline() && backendHandler != null)
        {
            this.moduleUrl = BackendURL.CreateFullUrl(genereateModuleUrl(backendHandler.GetUserID(), backendHandler.GetUserItemID()));
        }

        if(previousLocalStorage != null) 
        {
            // The locally loaded data is passed as the new data and the previous storage's data as
            // the old.
            this.userData = mergeWithOldData(this.userData, previousLocalStorage.LoadUserData<T>(string.Empty, true));
            this.pendingTransactionList.Merge(previousLocalStorage.LoadUserData<ModuleTransaction>(this.transactionFilename, true));
        }

        // Sends the first pending transaction, or triggers the one-time remote load if there is
        // nothing to send.
        sendChangeToServer();
    }

#endregion

#region Protected interface

    protected void addTransaction (string transaction)
    {
        this.pendingTransactionList.Add(transaction);
        this.sendChangeToServer();
    }

    protected void setTransaction (string transaction)
    {
        // Discards every queued transaction before queuing the new one.
        this.pendingTransactionList.Clear();
        this.pendingTransactionList.Add(transaction);
        this.sendChangeToServer();
    }

    protected void sendChangeToServer()
    {
        if (this.isOnline() == false || this.backendHandler == null || this.pendingTransactionList.IsEmpty() || !string.IsNullOrEmpty(this.sendingTransaction))
        {
            // Triggers the first-start load only when no request is in flight; otherwise
            // sendingCallback triggers it after the queue drains.
            if (this.isFirstStart && string.IsNullOrEmpty(this.sendingTransaction))
            {
                this.isFirstStart = false;
                this.loadRemotely();
            }
            return;
        }

        this.sendingTransaction = pendingTransactionList.First;
        backendHandler.MakeBackendRequest (this.moduleUrl, new BackendCallback(this.sendingCallback), sendingTransaction, IWWW2_HttpMethod.POST);
    }

    private void sendingCallback (BackendResult result)
    {
        if (result.Success)
        {
            this.pendingTransactionList.Remove(this.sendingTransaction);
            this.sendingTransaction = null;
            this.saveLocally();

            if (this.pendingTransactionList.IsEmpty() == false)
            {
                this.sendChangeToServer();
            }
            else if (this.isFirstStart)
            {
                this.isFirstStart = false;
                this.loadRemotely();
            }
        }
        else
        {
            // The transaction stays queued and the in-flight marker is cleared. The next
            // addTransaction or sendChangeToServer call posts it again, and nothing is scheduled
            // here.
            this.saveLocally();
            this.sendingTransaction = null;
        }
    }

    protected void loadRemotely()
    {
        if (this.isOnline() == false  || this.backendHandler == null)
        {
            return;
        }

        backendHandler.MakeBackendRequest (this.moduleUrl, new BackendCallback(delegate(BackendResult result)
        {
            if (result.Success)
            {
                // The backend body replaces userData outright rather than being merged with it.
                this.userData = convertBackendResultToUserData (result.Body);
                this.saveLocally();
            }
        }));
    }

    protected void saveLocally ()
    {
        localStorageHandler.SaveUserData (userData,  string.Empty);
        localStorageHandler.SaveUserData (pendingTransactionList, this.transactionFilename );
    }

    protected void loadLocally ()
    {
        this.userData = localStorageHandler.LoadUserData<T>(string.Empty, true);
        this.pendingTransactionList = localStorageHandler.LoadUserData<ModuleTransaction>(this.transactionFilename, true);
    }

#endregion
}

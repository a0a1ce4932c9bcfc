using System;

/// <summary>
/// Sends queued transactions one at a time, in list order, starting from index ctr. A failed entry
/// stays in the queue, and ctr moves past it so the rest of the sync can continue.
/// </summary>
public class GoldTransactionSyncWorker
{
    private GoldTransactionList goldTransactionList;
    private bool transactionInProgress;
    private readonly Action completeCallback;
    private IBackendHandler backendHandler;
    
    private int ctr;

    public GoldTransactionSyncWorker(Action completeCallback, IBackendHandler backendHandler)
    {
        this.backendHandler = backendHandler;
        this.completeCallback = completeCallback;
    }

    
    public void sync(GoldTransactionList goldTransactionList)
    {
        this.goldTransactionList = goldTransactionList;

        if (!transactionInProgress && backendHandler != null)
        {
            ctr = 0;
            sendTransactionRecursive();
        }
    }

    private void sendTransactionRecursive()
    {
        if(transactionInProgress)
            return;

        // If ctr has already reached the end, the flag stays true and completeCallback is not
        // called. The next sync call only takes effect once the flag is cleared.
        transactionInProgress = true;

        if (goldTransactionList.Count <= ctr)
            return;

        var goldTransaction = goldTransactionList[ctr];

        if (goldTransaction.TransactionType == GoldTransactionType.BuyGold)
        {
            var gtt = new PurchaseTransactionSaver(backendHandler, goldTransaction.Json, callback,goldTransaction.httpMethod, goldTransaction.args);
            gtt.saveToServer();
        }
        else
        {
            var gtt = new GoldTransactionSaver(backendHandler, goldTransaction.Json, goldCallback, goldTransaction.TransactionType);
            gtt.saveToServer();

        }
    }

    private void goldCallback(bool success)
    {
        callback(success);
    }

    private void callback(bool success, bool verified = true, bool duplicate = false)

    {
        // onVerify gets true only for a verified, non-duplicate purchase. For non-purchase
        // entries, verified keeps its default of true.
        goldTransactionList[ctr].onVerify?.Invoke(verified && !duplicate);

        // A duplicate is removed like a success, because the backend already holds it. RemoveAt
        // keeps ctr pointing at the next entry.
        if (success || duplicate)
        {
            goldTransactionList.RemoveAt(ctr);
            transactionInProgress = false;

            //more transection needs to sync 
            if (goldTransactionList.Count > ctr)
            {
                sendTransactionRecursive();
            }

            else
                completeCallback();

        }
        else
        {
            DebugEx.Print(Channel.GoldTransactionSyncWorker, "Gold transaction server call failed");

            transactionInProgress = false;
            // Moves past the failed entry, but does not start the next one. Later entries wait for
            // the next sync call.
            ctr++;

        }
    }
}

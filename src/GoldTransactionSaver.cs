/*
 * Turns gold events into request bodies and sends them. GoldTransactionSaver picks an endpoint
 * from the transaction type, fills in the user item ID at construction, posts the stored JSON and
 * reports a bool. BuyTransactionData, FreeGoldTransactionData and SpendGoldTransactionData each
 * serialize one kind of gold event with JsonWriter. PlayerItemsLoader fetches the player's gold
 * and tickets and passes the parsed PlayerItems to its callback, or null on failure.
 */
using System;
using UnityEngine;

internal class GoldTransactionSaver
{
    private readonly string json;
    private readonly Action<bool> callback;
    private IBackendHandler backendHandler;
    readonly string ServerCallURL;

    public GoldTransactionSaver(IBackendHandler backendHandler,string json, Action<bool> callback, GoldTransactionType goldTransactionType)
    {
        this.backendHandler = backendHandler;
        this.json = json;
        this.callback = callback;
        // Only SpendGold, FreeGold and SpendGoldByAmount set a URL here, and the user item ID is
        // read once, at construction.
        if(goldTransactionType == GoldTransactionType.SpendGold)
            ServerCallURL = string.Format(BackendURL.BuyItemsWithGold, backendHandler.GetUserItemID());
        else if(goldTransactionType == GoldTransactionType.FreeGold)
            ServerCallURL = string.Format(BackendURL.AddFreeGold, backendHandler.GetUserItemID());   
        else if(goldTransactionType == GoldTransactionType.SpendGoldByAmount)
            ServerCallURL = string.Format(BackendURL.RemoveGold, backendHandler.GetUserItemID());                                                  
    }

    
    public void saveToServer()
    {
        backendHandler.MakeBackendRequest(ServerCallURL, backendCallback, json,IWWW2_HttpMethod.POST);
    }

    void backendCallback(BackendResult result)
    {
        // A 422 reply counts as success just like 200, so the caller sees true for it; every other
        // status gives false.
        if ((int)result.StatusCode == 200 || (int)result.StatusCode == 422)
        {
            callback(true);
        }
        else
        {
            callback(false);
        }
    }
}

public class BuyTransactionData : IJsonSerializable
{
    /// <summary>
    /// Exactly one of these two is set, chosen by the constructor overload, so the items serialize
    /// either as numbers or as strings.
    /// </summary>
    readonly BuyTransactionDataWithNumberValues transactionDataWithNumberValues;
    readonly BuyTransactionDataWithStringValues transactionDataWithStringValues;

    public BuyTransactionData(string itemType, int[] items)
    {
        transactionDataWithNumberValues = new BuyTransactionDataWithNumberValues(itemType, items);
    }

    public BuyTransactionData(string itemType , string[] items)
    {
        transactionDataWithStringValues = new BuyTransactionDataWithStringValues(itemType, items);
    }

    class BuyTransactionDataWithNumberValues
    {
        public string itemType;
        public int[] items;

        public BuyTransactionDataWithNumberValues(string itemType, int[] items)
        {
            this.itemType = itemType;
            this.items = items;
        }
    }

    class BuyTransactionDataWithStringValues
    {
        public string itemType;
        public string[] items;

        public BuyTransactionDataWithStringValues(string itemType, string[] items)
        {
            this.items = items;
            this.itemType = itemType;
        }
    }

    public string ToJson()
    {
        // Serializes the inner object directly, giving {"itemType":...,"items":[...]} with no
        // wrapper.
        if (transactionDataWithNumberValues != null)
        {
            return JsonFx.Json.JsonWriter.Serialize(transactionDataWithNumberValues);
        }
        else if (transactionDataWithStringValues != null)
        {
            return JsonFx.Json.JsonWriter.Serialize(transactionDataWithStringValues);
        }
        else
        {
            return null;
        }
    }
}

public class FreeGoldTransactionData : IJsonSerializable
{
    private FreeGoldDetailBody goldDetailBody;
    
    public FreeGoldTransactionData(int amount, string reason, DateTime addedAt)
    {
        FreeGoldDetail goldDetail = new FreeGoldDetail();
        goldDetail.amount = amount;
        goldDetail.reason = reason;
        goldDetail.addedAt = addedAt;

        goldDetailBody = new FreeGoldDetailBody();
        // A single entry is wrapped in a golds array, so reportAddGold(50, reason) yields
        // {"golds":[{"amount":50,"reason":...,"addedAt":...}]}.
        goldDetailBody.golds = new FreeGoldDetail[] { goldDetail };
    }

    public string ToJson()
    {
        return JsonFx.Json.JsonWriter.Serialize(goldDetailBody);
    }

    class FreeGoldDetailBody
    {
        public FreeGoldDetail[] golds;
    }

    class FreeGoldDetail
    {
        public int amount;
        public string reason;
        public DateTime addedAt;
    }
}

public class SpendGoldTransactionData : IJsonSerializable
{
    public int amount;
    public string reason;

    public SpendGoldTransactionData(int amount, string reason)
    {
        this.amount = amount;
        this.reason = reason;
    }

    public string ToJson()
    {
        // Serializes this object's public fields, giving {"amount":...,"reason":...}.
        return JsonFx.Json.JsonWriter.Serialize(this);
    }
}
/// <summary>
/// Shape of the user-items reply read by PlayerItemsLoader; JsonReader fills these fields by name.
/// </summary>
public class PlayerItems
{
       public  DateTime lastTicketAdded;
       public  DateTime currentTime;
       public  string systemMessage;
       public  int gold;
       public  int ticket;
}

public class PlayerItemsLoader
{
    private System.Action<PlayerItems> callback;

    string ServerCallURL;

    private IBackendHandler backendHandler;

    public PlayerItemsLoader(IBackendHandler backendHandler)
    {
        this.backendHandler = backendHandler;
        // Holds the unformatted template until loadPlayerItems formats it.
        ServerCallURL = BackendURL.GetUserItems;
    }

    // Main Function
    public void loadPlayerItems(Action<PlayerItems> callback)
    {
        // Stored for backendCallback. A second load on the same loader before the first one
        // returns replaces it.
        this.callback = callback;

        // The user item ID is read on each load, so the URL reflects the current user.
        ServerCallURL = string.Format(BackendURL.GetUserItems, backendHandler.GetUserItemID());

        backendHandler.MakeBackendRequest(ServerCallURL, backendCallback);
    }

    void backendCallback(BackendResult result)
    {
        // A failed request yields null rather than an exception, so callers must check for null
        // before reading gold.
        if (result.Success)
        {
            PlayerItems playerItems = JsonFx.Json.JsonReader.Deserialize<PlayerItems>(result.Body);
            callback(playerItems);            
        }
        else
        {
            callback(null);
        }
    }
}

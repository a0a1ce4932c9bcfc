/*
 * Wraps the backend requests for the player's item record: loading gold, hearts and the last heart
 * timestamp, posting a level start, and posting heart additions. Each public method formats a URL
 * with the handler's user item id, stores the caller's callback in a field and passes a reply
 * handler to MakeBackendRequest. Replies are parsed with JsonFx, and a successful level start also
 * raises UpdateHeart with the server's heart count. Each callback field holds one pending caller,
 * so a second call made before the reply arrives replaces the stored callback.
 */
using UnityEngine;

using JsonFx.Json;

public class UserItemBackend
{
    private IBackendHandler backendHandler;
	/// <summary>
	/// Shared by StartLevel and AddHeart; each StartLevel reply sets its own callback here just
	/// before StartLevelCallback runs.
	/// </summary>
	private BackendCallback onBackendCallback;

    public event System.Action<int> UpdateHeart;

    /// <summary>
    /// Caller waiting on LoadUseritem; it is cleared after one invocation so a later reply cannot
    /// call it again.
    /// </summary>
    private System.Action<UserItem> onUserItemLoaded;


    public UserItemBackend (IBackendHandler backendHandler)
	{
        this.backendHandler = backendHandler;
	}


	public void LoadUseritem(System.Action<UserItem> callback){
		string userItemURL = string.Format(BackendURL.GetUserItems, backendHandler.GetUserItemID());
        onUserItemLoaded = callback;
        backendHandler.MakeBackendRequest ( userItemURL, UserItemCallback);
	}

	private void UserItemCallback(BackendResult result){
        // Stays null on failure, so the callback receives null rather than a partly filled item.
        UserItem newUserItem = null;
		if(result.Success){
			PlayerItems playerItems = JsonFx.Json.JsonReader.Deserialize<PlayerItems>(result.Body);
            newUserItem = new UserItem();
            newUserItem.Gold = playerItems.gold;
            newUserItem.Hearts = playerItems.ticket;
            newUserItem.MostRecentTimeStamp = playerItems.lastTicketAdded;
		}else{
			Debug.LogWarning("[UserData]Loader User Item Failed: " + result.Body + "\n Status Code: " + result.StatusCode.ToString());
		}

        if (onUserItemLoaded != null)
        {
            onUserItemLoaded(newUserItem);
            onUserItemLoaded = null;
        }

	}

    public void OnHeartAdd(int heartChange)
    {
        // No callback is passed, so nothing in this class observes the reply.
        AddHeart(heartChange, null);
    }

    public void StartLevel(int levelNum, string[] buyBoosters = null, string[] consumeBoosters = null, string[] gifts = null, BackendCallback onStartLevel = null)
    {
        string userItemURL = string.Format(BackendURL.StartLevel, backendHandler.GetUserItemID());
        StartLevelRequest request = new StartLevelRequest(levelNum, buyBoosters, consumeBoosters, gifts);
        onBackendCallback = onStartLevel;
        // Restoring this request's callback inside the lambda sends the reply to this caller even
        // if another StartLevel or AddHeart overwrote the shared field while the request was in
        // flight.
        backendHandler.MakeBackendRequest(userItemURL, result => { onBackendCallback = onStartLevel; StartLevelCallback(result); }, request, IWWW2_HttpMethod.POST, null);
    }

    private void StartLevelCallback(BackendResult result)
    {
        if (result.Success)
        {
            StartLevelResult response = JsonFx.Json.JsonReader.Deserialize<StartLevelResult>(result.Body);
            // Only the ticket field of the reply is used, and it reaches UpdateHeart listeners as
            // the server's heart count.
            if (UpdateHeart != null)
            {
                UpdateHeart(response.ticket);
            }
        }

        // Runs on failure too, so callers must check result.Success themselves.
        if (onBackendCallback != null)
        {
            onBackendCallback(result);
        }
    }

    public void AddHeart(int numhearts, BackendCallback onAddHeart = null)
    {
        string userItemURL = string.Format(BackendURL.AddTicket, backendHandler.GetUserItemID());
        AddTicketRequest request = new AddTicketRequest(numhearts);
        onBackendCallback = onAddHeart;
        // The caller's callback goes straight to the request, so StartLevelCallback is not
        // involved and UpdateHeart is not raised for heart additions.
        backendHandler.MakeBackendRequest(userItemURL, onAddHeart, request, IWWW2_HttpMethod.POST, null);
    }


    /// <summary>
    /// Request body for AddHeart; JsonWriter serializes its public fields, with actionType fixed to
    /// "add".
    /// </summary>
    private class AddTicketRequest: IJsonSerializable{
        public int ticket;
        public string actionType = "add";

        public AddTicketRequest(int numHearts)
        {
            this.ticket = numHearts;
        }

        public string ToJson()
        {
            string data = JsonWriter.Serialize(this);
            return data;
        }
    }

    /// <summary>
    /// Reply shape for StartLevel; StartLevelCallback reads only ticket.
    /// </summary>
    private class StartLevelResult: IJsonSerializable{
        public int ticket;
        public int gold;

        public string lastTicketAdded;
        public string currentTime;
        public string errorMessage;

        public StartLevelResult()
        {
            lastTicketAdded = string.Empty;
            currentTime = string.Empty;
            errorMessage = "default";
        }

        public string ToJson()
        {
            string data = JsonWriter.Serialize(this);
            return data;
        }
    }

    /// <summary>
    /// POST body for StartLevel; the booster and gift arrays are passed through as given and may be
    /// null.
    /// </summary>
    private class StartLevelRequest: IJsonSerializable{
        public int levelNumber;
        public string[] buyBoosters;
        public string[] consumeBoosters;
        public string[] gifts;

        public StartLevelRequest(int levelNum, string[] buyBoosters = null, string[] consumeBoosters = null, string[] gifts = null)
        {
            this.levelNumber = levelNum;
            this.buyBoosters = buyBoosters;
            this.consumeBoosters = consumeBoosters;
            this.gifts = gifts;
        }

        public string ToJson()
        {
            string data = JsonWriter.Serialize(this);
            return data;
        }
    }

}

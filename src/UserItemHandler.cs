/*
 * A scene-persistent singleton that owns the player's UserItem, loads and saves it through
 * per-account local storage, and ticks heart regeneration each frame. Initialize must run before
 * Controller is used: it opens storage keyed by the account id (or "NoId"), loads the item, builds
 * the controller, clamps hearts and subscribes the autosave and account-change handlers. Until
 * then Update does nothing.
 */
using UnityEngine;
using System;

public class UserItemHandler : MonoBehaviour
{
    private static UserItemHandler instance;

    private UserItem userItem;

    private bool isInit;



    private ILocalStorage localStorage;


    public bool IsInit
    {
        get
        {
            return isInit;
        }
    }

    public UserItemController Controller;

    private void Awake()
    {
        instance = this;
        // Keeps the handler and its heart timer alive across scene loads.
        DontDestroyOnLoad(this.gameObject);
    }

    private void Update()
    {
        if (isInit == true)
        {
            Controller.UpdateHeart();
        }
    }

    public static UserItemHandler GetInstance()
    {
        if (instance == null)
        {
            GameObject userItemHandler = new GameObject("UserItemHandler");
            // AddComponent runs Awake at once, which assigns instance.
            instance = userItemHandler.AddComponent<UserItemHandler>();
        }

        return instance;
    }

	void OnPlayerProgressStoreChange()
	{
		string oldAccountId = PPLSDK.AccountId;
		int oldHeart = userItem.Hearts;
		DateTime oldTime = userItem.MostRecentTimeStamp;

        // Saves under the previous account's storage, before localStorage is replaced below.
        SaveDataLocally();

        if (string.IsNullOrEmpty(oldAccountId))
        {
            oldAccountId = "NoId";
        }

        localStorage = new LocalStorage(oldAccountId);

		if (oldAccountId != "NoId") {
			UserItem oldUserItem = localStorage.LoadUserData<UserItem>(string.Empty, false);

			bool containOldData = false;
			// When the first load returns nothing, the item from the second load is merged with
			// the in-memory values, keeping the higher heart count and the earlier timestamp, and
			// it is saved only if either value came from memory.
			if (oldUserItem == null) {
				oldUserItem = localStorage.LoadUserData<UserItem>(string.Empty, true);

				if(oldUserItem.Hearts < oldHeart){
					oldUserItem.Hearts = oldHeart;
					containOldData = true;
				}

				if(DateTime.Compare(oldUserItem.MostRecentTimeStamp, oldTime) > 0 ){
					oldUserItem.MostRecentTimeStamp = oldTime;
					containOldData = true;
				}
			} 

			// userItem itself is never reassigned, so the controller keeps the same reference.
			userItem.Copy (oldUserItem);
			
			if (containOldData) {
				localStorage.SaveUserData (userItem, string.Empty);
			}			
		}

        ClampHearts();
        Controller.UpdateHeart();
	}

    private void ClampHearts()
    {
        int heartSlot = Controller.GetHeartSlotCount();
        int maxHeart = Mathf.Clamp(userItem.Hearts, 0, heartSlot);
        // Storage is written only when clamping changed the count.
        if (maxHeart != userItem.Hearts)
        {
            userItem.Hearts = maxHeart;
            localStorage.SaveUserData(userItem, string.Empty);
        }
    }

    public void Initialize()
    {
        string userid = PPLSDK.AccountId;
        if (string.IsNullOrEmpty(userid))
        {
            userid = "NoId";
        }
        localStorage = new LocalStorage(userid);

        if (userItem == null)
        {
            // Loaded only on the first call; a later Initialize keeps the item in memory but
            // builds a new controller and subscribes again.
            userItem = localStorage.LoadUserData<UserItem>(string.Empty, true);
        }


        Controller = new UserItemController(userItem);
        ClampHearts();
        Controller.DataChangeEvent += DataChangeCallback;

        isInit = true;
		PPLSDK.PlayerProgressStoreChangedEvent += OnPlayerProgressStoreChange;

    }

	public void SaveDataLocally(){
        if (isInit == false || userItem == null || localStorage == null)
        {
            return;
        }
        localStorage.SaveUserData(userItem, string.Empty);
    }

    public void DataChangeCallback()
    {
        SaveDataLocally();
    }


    public void StartLevel(int levelNum, string[] buyBoosters = null, string[] consumeBoosters = null, string[] gifts = null, BackendCallback onStartLevel = null)
    {
        // Reports success immediately without any backend request; nothing happens if no callback
        // is given.
        if (onStartLevel != null)
        {
            BackendResult result = new BackendResult();
            result.Success = true;
            onStartLevel(result);
        }

    }

}

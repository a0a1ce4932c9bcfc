using UnityEngine;
using NorneRel.Data;
using NorneRel;

/// <summary>
/// The run fails if it does not end within 1 second.
/// </summary>
[IntegrationTest.Timeout(1)]
public class LocalIOTest : MonoBehaviour
{
    public UserProgress userProgress;   // this is the data model
    private PlayerProgressDataModule playerProgress;    // this is the game module
    private ISyncController syncController;
    private IDataCenter dataCenter;

    void Start()
    {
        // Services must be set up before GetService can return the data center.
        Services.Init("TestID", "TestToken", "TestVersion");

        // Get the existing Data Center
        dataCenter = Services.GetService<IDataCenter>();

        // Setup Sync Controller, a component in charge to manage data's storage
        NorneRel.BackendHandler backendHandler = new NorneRel.BackendHandler();
        // BackendHandler needs a MonoBehaviour to run on, so this test object is passed in.
        backendHandler.Init(this, "TestID", "TestToken", "TestVersion");      // BackendHandler is Monobehaviour, needs reference   
        ILocalStorage dataStorage = new DataStorage("test_id");
        syncController = new SyncController(dataStorage, backendHandler);

        // The data center gets its sync controller before any module is created against it.
        dataCenter.Initialize().WithSyncController(syncController);   

        // Create Data Modules
        playerProgress = new PlayerProgressDataModule(dataCenter);

        // setup model
        userProgress = new UserProgress();

        // TEST 1 : save, add a booster, then load
        Save();
        // The booster is added after the save, so a correct load must bring back the saved list
        // without it.
        AddToArrayList();
        Load();

        // check if the load was successful by loading without the booster in the array
        IntegrationTest.Assert(gameObject, userProgress.PermanentBoosterList.FindAll( elem => elem == "test_booster").Count == 0, "expected result to be no booster");

        // TEST 2 : re-save and load for player progress
        AddToArrayList();
        // Saving after the add stores the booster, so exactly one copy must come back on load.
        Save();
        Load();

        // check if exactly one booster is present
        IntegrationTest.Assert(gameObject, userProgress.PermanentBoosterList.FindAll( elem => elem == "test_booster").Count == 1, "expected result to be one booster");
    }


    /// <summary>
    /// Adds the booster "test_booster" to the player's progress booster list.
    /// </summary>
    public void AddToArrayList()
    {
        userProgress.PermanentBoosterList.Add("test_booster");
    }

    /// <summary>
    /// Calls the save method of the data module.
    /// </summary>
    public void Save()
    {
        // Hands the current object to the module before saving, so the module saves this instance.
        playerProgress.Data = userProgress;
        playerProgress.Save();  // save data to data model
    }

    /// <summary>
    /// Calls the load method of the data module.
    /// </summary>
    public void Load()
    {
        playerProgress.Load();  // load data from data model
        // The local field is replaced with the module's data, so later changes go to the loaded
        // object.
        userProgress = playerProgress.Data;
    }
}

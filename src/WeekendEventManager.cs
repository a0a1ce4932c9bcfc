/*
 * Runs the weekend challenge, a chain of three levels drawn from per-slot pools that are played in
 * order for one randomly chosen reward pack, with a cooldown started after a failure. The
 * constructor registers the instance, wires up the weekend level loader and restores the cooldown
 * and completion state from WeekendStatus.json. The first IsActive call that finds the event
 * active draws the levels and the reward from a generator seeded by the event end date. StartEvent
 * and LevelSuccess then step through that list, and SaveStatus writes the state back to the same
 * file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

public class WeekendEventManager
{
    /// <summary>
    /// Set by every constructor call, so GetInstance returns the most recently built manager, or
    /// null before the first one is built.
    /// </summary>
    private static WeekendEventManager instance;
    /// <summary>
    /// Used by SaveStatus and CheckResetEventCompleteStatus, but only the constructor and
    /// UpdateTime change it, so it should be refreshed before those calls.
    /// </summary>
    private DateTime currentDateTime;
    private DateTime? startCooldownDateTime = null;
    private WeekendEventConfigData currentActiveEvent;
    private const int numberOfLevels = 3;
    private const int depthOfPool = 6;
    private List<Reward> selectedReward = null;
    private List<TALRORALevelData> selectedLevelList = new List<TALRORALevelData>();
    private int currentLevelIndex = 0;
    private const string backgroundPrefab = "MiniLoaderBg/WeekendChallenge_Background";
    private bool eventComplete;
    private bool isUserInEvent = false;
    private WeekendEventSaveStatus lastStatus;

    private List<LevelPool> levelPoolIDs = new List<LevelPool>();
    private GiftManager giftManager;

    private static WeekendLevelDataManager.DelegateLoadLevelDataPack _delegateLoadLevelDataPack;

    public WeekendEventManager()
    {
        instance = this;

        // The loader delegate is static, so it is assigned once and reused, but Init still runs on
        // every construction.
        if (_delegateLoadLevelDataPack == null)
        {
            _delegateLoadLevelDataPack = TALRORAWeekendLevelDataLoaderDelegate.LoadLevelDataPack;
        }

        WeekendLevelDataManager.Init(_delegateLoadLevelDataPack);

        currentDateTime = DateTime.Now;
        isUserInEvent = false;
        startCooldownDateTime = null;

        loadStatus();

        isUserInEvent = false;
    }

    #region properties

    public bool IsUserInEvent
    {
        get { return isUserInEvent; }
        set { isUserInEvent = value; }
    }

    public int CurrentLevelIndex
    {
        get { return currentLevelIndex; }
    }

    public List<Reward> SelectedReward
    {
        get { return selectedReward; }
    }

    public bool IsEventComplete
    {
        get { return eventComplete; }
    }

    public WeekendEventConfigData CurrentWeekendEvent
    {
        get { return currentActiveEvent; }
        set { currentActiveEvent = value; }
    }
    #endregion properties

    #region methods

    public static WeekendEventManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Indexes selectedLevelList at 0, so an IsActive call must first have found the event active
    /// and filled the list.
    /// </summary>
    public void StartEvent()
    {
        isUserInEvent = true;
        currentLevelIndex = 0;
        LoadLevel();
        eventComplete = false;
    }

    public void ExitEvent()
    {
        isUserInEvent = false;
        LevelDataManager.ClearSelectedLevleData();
    }

    private void FinishEvent()
    {
        eventComplete = true;
        SaveStatus();
    }

    public void UpdateTime()
    {
        currentDateTime = DateTime.Now;
    }

    public void StartCooldownTime()
    {
        startCooldownDateTime = DateTime.Now;
        SaveStatus();
    }

    public bool IsActive()
    {
        return IsActive(DateTime.Now);
    }

    /// <summary>
    /// Also needs a progress controller and a last unlocked node strictly past the event's start
    /// level; with a start of 20, the event opens from node 21.
    /// </summary>
    public bool IsAvailable()
    {
        return IsActive() && UserProgressHandler.GetInstance().Controller != null && (UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId() > currentActiveEvent.StartEventAfterLevelID);
    }

    /// <summary>
    /// Besides the check, the first active result draws the levels and the reward, and later calls
    /// return early inside SelectLevelPoolAndReward.
    /// </summary>
    public bool IsActive(DateTime dateTime)
    {
        if (currentActiveEvent == null)
        {
            return false;
        }

        bool isEventActive = currentActiveEvent.IsEventIsActivateAtDate(dateTime);

        if (isEventActive)
        {
            SelectLevelPoolAndReward();
        }

        return isEventActive;
    }

    /// <summary>
    /// Adds the ASCII code of 'A' (65), so 0, 1 and 2 map to "A", "B" and "C".
    /// </summary>
    private string GetLetterFromNumber(int number)
    {
        return ((char)(65 + number)).ToString();
    }

    public void ResetCooldownTime()
    {
        startCooldownDateTime = null;
    }

    /// <summary>
    /// An expired cooldown is cleared in memory only, and the save file keeps the old ticks until
    /// the next SaveStatus.
    /// </summary>
    public bool IsCooldownTimeFinish()
    {
        if (startCooldownDateTime == null)
        {
            return true;
        }

        TimeSpan timeSpan = GetCooldownTimeCount();
        bool isCooldownTimeFinish = timeSpan.TotalSeconds <= 0;

        if (isCooldownTimeFinish)
        {
            startCooldownDateTime = null;
        }

        return isCooldownTimeFinish;
    }

    public string GetCooldownTimeCountText()
    {
        string timer = string.Empty;

        if (startCooldownDateTime == null || currentActiveEvent == null)
        {
            return timer;
        }

        TimeSpan timeSpan = GetCooldownTimeCount();

        // The seconds field is shown one higher, so 4.3 seconds left reads as 00:00:05.
        timer = timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + (timeSpan.Seconds + 1).ToString("00");
        return timer;
    }

    /// <summary>
    /// Remaining time is the start plus the configured hours, minus now. A start at 10:00 with 1.5
    /// hours, checked at 10:30, leaves one hour. The result goes negative after expiry, which
    /// IsCooldownTimeFinish treats as finished.
    /// </summary>
    public TimeSpan GetCooldownTimeCount()
    {
        TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0);

        if (startCooldownDateTime == null || currentActiveEvent == null)
        {
            return timeSpan;
        }

        float cooldownTime = currentActiveEvent.CooldownDurationInHour;
        DateTime chestCoolDownDateTime = startCooldownDateTime.Value.AddHours(cooldownTime);

        timeSpan = chestCoolDownDateTime - DateTime.Now;

        return timeSpan;
    }

    public void SaveStatus()
    {
        WeekendEventSaveStatus status = new WeekendEventSaveStatus();

        if (startCooldownDateTime == null)
        {
            status.StartCooldownTime = 0;
        }
        else
        {
            status.StartCooldownTime = startCooldownDateTime.Value.Ticks;
        }

        // LastEventEndTime is written only while the event is active at currentDateTime, and
        // otherwise stays 0. This IsActive call can also trigger the level draw.
        if (IsActive(currentDateTime) && currentActiveEvent != null)
        {
            status.LastEventEndTime = currentActiveEvent.EndDate.Ticks;
        }

        status.IsEventComplete = eventComplete;
        FileManager.SaveUserObject("WeekendStatus.json", status);
    }

    /// <summary>
    /// Logs the start of the level that currentLevelIndex points at, then loads the game screen.
    /// With three levels, the valid indexes are 0 to 2.
    /// </summary>
    public void LoadLevel()
    {
        LevelDataManager.SelectWeekendLevelByName(selectedLevelList[currentLevelIndex].name);
        AnalyticsHelper.getInstance().WeeklyLevelStart(selectedLevelList[currentLevelIndex].name, selectedLevelList[currentLevelIndex].objective.ToString());
        SceneManager.inst.LoadScene("GameScreen", false);
    }

    /// <summary>
    /// Only the success that moves the index from 2 to 3 pays out the reward and marks completion.
    /// Earlier successes just advance the index for the next LoadLevel.
    /// </summary>
    public void LevelSuccess()
    {
        currentLevelIndex++;

        if (currentLevelIndex == numberOfLevels)
        {
            giveReward();
            FinishEvent();
        }
    }

    public void LevelFailure()
    {
        StartCooldownTime();
    }

    #endregion methods

    #region private methods

    private void loadStatus()
    {
        string jsonStatus = FileManager.LoadUserFile("WeekendStatus.json");        
        lastStatus = new JsonReader(jsonStatus, new JsonReaderSettings
                                                       {                                                           
                                                           TypeHintName = "__type"
                                                       })
            .Deserialize<WeekendEventSaveStatus>();


        // A missing record or a zero value means no cooldown; any other value is read back as the
        // DateTime ticks that SaveStatus wrote.
        if (lastStatus == null || lastStatus.StartCooldownTime == 0)
        {
            startCooldownDateTime = null;
        }
        else
        {
            startCooldownDateTime = new DateTime(lastStatus.StartCooldownTime);
        }

        if (lastStatus == null)
        {
            return;
        }

        eventComplete = lastStatus.IsEventComplete;
    }

    /// <summary>
    /// Builds one pool per slot, with tags Level_A_001 to Level_A_006 for slot 0, B for slot 1 and
    /// C for slot 2, and leaves out any tag in the ignore list.
    /// </summary>
    private void FillLevelPool()
    {
        for (int i = 0; i < numberOfLevels; i++)
        {
            LevelPool pool = new LevelPool();
            levelPoolIDs.Add(pool);

            for (int j = 1; j <= depthOfPool; j++)
            {
                string levelTag = "Level_" + GetLetterFromNumber(i) + "_" + j.ToString("000");

                if (!currentActiveEvent.IgnoreLevelList.Contains(levelTag))
                {
                    pool.LevelIDs.Add(levelTag);
                }
            }
        }
    }

    private void SelectLevelPoolAndReward()
    {
        if (selectedLevelList.Count > 0)
        {
            return;
        }

        FillLevelPool();

        //Seed by event's ticks so it will be serverless sure the challenge remains the same for users in this block of time
        var seed = (int)currentActiveEvent.EndDate.Ticks;
        // The same end date gives the same sequence, so the three level picks come first and the
        // reward pick last. Changing the order or number of Next calls changes which levels and
        // reward are chosen.
        var randomLevelPerTime = new System.Random(seed);

        for (int i = 0; i < numberOfLevels; i++)
        {
            int levelIndex = randomLevelPerTime.Next(0, levelPoolIDs[i].LevelIDs.Count);
            var selectedLevel = WeekendLevelDataManager.GetLevelDataByName(levelPoolIDs[i].LevelIDs[levelIndex]) as TALRORALevelData;

            // A tag with no matching level data is skipped, which leaves fewer than three levels
            // in the list.
            if (selectedLevel != null)
                selectedLevelList.Add(selectedLevel);
        }

        selectedReward = currentActiveEvent.AvaliableRewardList[randomLevelPerTime.Next(0, currentActiveEvent.AvaliableRewardList.Count)].GetRewardData();
    }

    private void giveReward()
    {
        foreach (Reward reward in selectedReward)
        {
            if (reward.RewardType == RewardType.NULL)
            {
                continue;
            }

            PPLSDK.GiftManager.AddGift(reward.RewardType.ToString(), null, reward.Value);
        }

        AnalyticsHelper.getInstance().WeeklyRewards();
    }

    /// <summary>
    /// Clears a stored completion flag when the active event's end date differs from the saved one,
    /// so finishing an earlier event does not carry over. With no saved end time, the flag is left
    /// as it is.
    /// </summary>
    public void CheckResetEventCompleteStatus()
    {
        if (IsActive(currentDateTime))
        {
            if (lastStatus == null || lastStatus.LastEventEndTime == 0)
            {
                return;
            }

            if (eventComplete)
            {
                if (lastStatus.LastEventEndTime != currentActiveEvent.EndDate.Ticks)
                {
                    eventComplete = false;
                }
            }
        }
    }

    #endregion private methods

}

/// <summary>
/// Serialized to WeekendStatus.json; both times are DateTime ticks, and 0 means unset.
/// </summary>
public class WeekendEventSaveStatus
{
    public long StartCooldownTime;
    public bool IsEventComplete;
    public long LastEventEndTime;
}

class LevelPool
{
    public List<string> LevelIDs = new List<string>();
}

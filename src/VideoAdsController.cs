/*
 * Controls rewarded video ads through an IVideoAdsManager component on the same GameObject, and
 * keeps a saved status record for each configured ad. Start sets the static instance. InitData
 * must run next: it finds the mediator, loads VideoAdStatus.xml, matches the records to the
 * configuration and sets the next UTC-midnight reset. TriggerVideoAds and IsVideoAdReady first
 * check the mediator's availability. When controllerData is set, they also apply per-ad rules:
 * cooldown, daily per-ad and overall caps, and values that may only be used once. A play stores
 * its pending ad, and rewardItemCallback raises OnRecieveReward and records the usage. Update
 * clears counters whenever the reset time passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class VideoAdsController : MonoBehaviour
{
    public delegate void OnRecieveRewardEvent(string rewardName);
    /// <summary>
    /// Subscribers receive the reward name, or null when no named reward applies.
    /// </summary>
    public event OnRecieveRewardEvent OnRecieveReward;

    /// <summary>
    /// Per-trigger ad configuration; while it is null, the per-ad rules are skipped and plays go
    /// straight to the mediator.
    /// </summary>
    VideoAdControllerData controllerData;
    /// <summary>
    /// Saved counters, cooldowns and the next reset time; null until InitData runs.
    /// </summary>
    VideoAdOverallStatus adStatusData;

    static VideoAdsController instance;
    /// <summary>
    /// Pending play state, set by activateVideoReward and cleared after every rewardItemCallback,
    /// so only one play at a time is tracked.
    /// </summary>
    VideoAdData activeVideoAdData;
    string videoAdValue = string.Empty;

    /// <summary>
    /// Only IsVideoAdReady checks this set; TriggerVideoAds does not.
    /// </summary>
    HashSet<string> triggersInvisibleToPayingUsers = new HashSet<string>()
    {
        "HeartRefillPopup",
        "FailPopup",
        "FailConfirmPopup",
        "NewChapterGatePopup"
    };

    IVideoAdsManager mediator;

    /// <summary>
    /// GetInstance returns null until this Start has run.
    /// </summary>
    void Start()
    {
        instance = this;
    }

    /// <summary>
    /// Reads the mediator, so InitData must have run first.
    /// </summary>
    public bool IsRewardVideoAvailable
    {
        get
        {
            return mediator.IsRewardVideoAvailable;
        }
    }
    
    public void InitData()
    {
        mediator = gameObject.GetComponent<IVideoAdsManager>();
        if (mediator == null)
        {
            Debug.LogError("Please add an IVideoAdsManager component to VideoAdsController gameobject");
        }

        adStatusData = new VideoAdOverallStatus();

        // An empty load result keeps the freshly created status object.
        string saveFile = FileManager.LoadUserFile("VideoAdStatus.xml");
        if (saveFile != string.Empty)
        {
            adStatusData = XML.DeserializeObject<VideoAdOverallStatus>(saveFile);
        }

        // With no saved records, defaults are built; otherwise the saved records are matched to
        // the configuration. Both return early without a configuration.
        if (adStatusData.AdStatusList.Count == 0)
        {
            generateDefaultStatusData();
        }
        else
        {
            UpdateStatusData();
        }

        // A reset time is computed only when the stored ResetTime is -1, so a saved reset time is
        // kept.
        initResetTime();
    }

    public void InitLoadingData()
    {
    }

    /// <summary>
    /// Runs every frame and resets all counters once the current UTC ticks pass ResetTime.
    /// </summary>
    void Update()
    {
        if (adStatusData == null)
            return;

        if (DateTime.UtcNow.Ticks > adStatusData.ResetTime)
        {
            ResetAllAdsStatus();
        }
    }

    public event System.Action<bool> OnHasVideoAdsEvent;

    /// <summary>
    /// Raises OnHasVideoAdsEvent with the mediator's answer before calling the optional callback.
    /// </summary>
    public void CheckVideoReward(CheckVideoCompleteDelegate callback = null)
    {   
        mediator.CheckVideoReward((available) => {
            VideoAvailableEvent(available);
            if (callback != null)
                callback(available);
        });
    }

    void VideoAvailableEvent(bool available)
    {
        if (OnHasVideoAdsEvent != null)
        {
            OnHasVideoAdsEvent(available);
        }
    }

    public static VideoAdsController GetInstance()
    {
        return instance;
    }

    public bool TriggerVideoAds(string triggerPoint, string value)
    {
        Debug.LogWarning("VideoAdsController:TriggerVideoAds TriggerPoint:" + triggerPoint + " Value: " + value);

        // The mediator checks run before the empty-trigger check. An empty trigger that passes
        // them still plays with no callback and returns true.
        if (!mediator.IsRewardVideoAvailable || !mediator.IsVideoAdTriggerAvailable(triggerPoint))
        {
            Debug.LogWarning("VideoAdsController:TriggerVideoAdsFAIL TriggerPoint:" + triggerPoint + " Value: " + value);
            return false;
        }

        if (string.IsNullOrEmpty(triggerPoint))
        {            
            mediator.PlayRewardVideo(null, null);
            return true;
        }

        // Returns true when a play was requested, not when a reward was granted; the reward
        // arrives later through rewardItemCallback.
        if (controllerData != null)
        {
            VideoAdData data = getVideoDataFromTriggerPoint(triggerPoint);

            if (data == null || isVideoAdsReady(data, value) == false)
            {
                return false;
            }
            Debug.LogWarning("VideoAdsController:TriggerVideoAds Finish All Condition Check TriggerPoint:" + triggerPoint + " Value: " + value);
            return activateVideoReward(data, value, triggerPoint);
        }
        else
        {
            mediator.PlayRewardVideo(triggerPoint, rewardItemCallback);
        }

        return true;
    }

    /// <summary>
    /// levelId is the value checked against the list of values already used, with "0" as the
    /// default. Paying users get false for the triggers in triggersInvisibleToPayingUsers.
    /// </summary>
    public bool IsVideoAdReady(string triggerPoint, string levelId = "0")
    {
        Debug.LogWarning("VideoAdsController:IsVideoAdReady TriggerPoint:" + triggerPoint);
        if (triggersInvisibleToPayingUsers.Contains(triggerPoint) &&
            IsPayingUser())
        {
            return false;
        }
        if (!mediator.IsRewardVideoAvailable || !mediator.IsVideoAdTriggerAvailable(triggerPoint))
        {
            return false;
        }

        if (controllerData != null)
        {
            Debug.LogWarning("VideoAdsController:IsVideoAdReady IsRewardVideoAvailable");
            VideoAdData data = getVideoDataFromTriggerPoint(triggerPoint);
            if (data == null)
            {
                return false;
            }
            Debug.LogWarning("VideoAdsController:IsVideoAdReady data !=NULL");
            return isVideoAdsReady(data, levelId);
        }

        return true;
    }

    /// <summary>
    /// Checks in order that a status exists, the cooldown has ended, neither daily cap is reached
    /// and the value has not been used yet.
    /// </summary>
    bool isVideoAdsReady(VideoAdData adData, string value)
    {
        VideoAdStatus status = getVideoStatus(adData.Name);
        if (status == null)
        {
            return false;
        }

        if (!checkTimeAvaliable(status))
        {
            return false;
        }

        if (isCurrentTriggerTimeExceedLimit(adData, status))
        {
            return false;
        }

        if (!isTriggerValueAvaliable(adData, status, value))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clears counts and cooldowns but not DataValue, so values already used stay blocked after the
    /// reset.
    /// </summary>
    public void ResetAllAdsStatus()
    {   
        Debug.LogWarning("VideoAdsController:ResetAllAdsStatus!!!!!!!!!!!!!!!");
        foreach (VideoAdStatus adStatus in adStatusData.AdStatusList)
        {
            adStatus.CurrentAdsTriggerTime = 0;
            adStatus.StartTime = -1;
            adStatus.EndTime = -1;
        }

        // The next reset is the previous reset time plus one day, moved to midnight. Each call
        // advances one day, so after a three-day gap Update resets on three frames in a row before
        // it catches up.
        DateTime dt = new DateTime(adStatusData.ResetTime);
        DateTime newResetDateTime = dt.AddDays(1);


        Debug.LogWarning("VideoAdsController:ResetAllAdsStatus NewReset Day: " + newResetDateTime.Day + " Month: " + newResetDateTime.Month + " Year: " + newResetDateTime.Year);
        newResetDateTime = new DateTime(newResetDateTime.Year, newResetDateTime.Month, newResetDateTime.Day, 0, 0, 0, DateTimeKind.Utc);
        adStatusData.ResetTime = newResetDateTime.Ticks;
    }

    /// <summary>
    /// Adds records for newly configured ads and removes records whose ad is no longer configured,
    /// then saves.
    /// </summary>
    void UpdateStatusData()
    {   
        //if controllerData is null, then the logic will be default
        if (controllerData == null)
            return;

        //add new Data:
        foreach (VideoAdData adData in controllerData.VideoAdDataList)
        {
            bool nameExist = false;
            foreach (VideoAdStatus statusData in adStatusData.AdStatusList)
            {
                if (statusData.AdName.Equals(adData.Name))
                {
                    nameExist = true;
                    break;
                }
            }

            if (!nameExist)
            {
                VideoAdStatus newStatus = new VideoAdStatus();
                newStatus.AdName = adData.Name;
                newStatus.CurrentAdsTriggerTime = 0;
                newStatus.DataValue = new List<string>();
                newStatus.StartTime = -1;
                newStatus.EndTime = -1;
                newStatus.IsAvaliable = true;
                adStatusData.AdStatusList.Add(newStatus);
            }
        }

        //delete old data:
        for (int i = 0; i < adStatusData.AdStatusList.Count; i++)
        {
            VideoAdStatus stat = adStatusData.AdStatusList[i];
            bool nameExist = false;

            foreach (VideoAdData adData in controllerData.VideoAdDataList)
            {
                if (stat.AdName.Equals(adData.Name))
                {
                    nameExist = true;
                    break;
                }
            }

            if (!nameExist)
            {
                // Stepping i back after RemoveAt keeps the element that moved into slot i from
                // being skipped.
                adStatusData.AdStatusList.RemoveAt(i);
                i--;
            }
        }

        SaveStatusDataWhenQuit();
    }
    
    /// <summary>
    /// Builds one empty record for each configured ad and saves them.
    /// </summary>
    void generateDefaultStatusData()
    {
        //if controllerData is null, then the logic will be default
        if (controllerData == null)
            return;

        foreach (VideoAdData adData in controllerData.VideoAdDataList)
        {
            VideoAdStatus newStatus = new VideoAdStatus();

            newStatus.AdName = adData.Name;
            newStatus.CurrentAdsTriggerTime = 0;
            newStatus.DataValue = new List<string>();
            newStatus.StartTime = -1;
            newStatus.EndTime = -1;
            newStatus.IsAvaliable = true;

            adStatusData.AdStatusList.Add(newStatus);
        }

        SaveStatusDataWhenQuit();
    }

    /// <summary>
    /// Appends four sample ads to controllerData and saves it as JSON; controllerData must already
    /// exist.
    /// </summary>
    private void createDebugData()
    {
        VideoAdData d1 = new VideoAdData();
        d1.Name = "HeartRefill";
        d1.CooldownTime = 6f;
        d1.Reward = "1Heart";
        d1.ShowAmountPerday = 2;
        d1.TriggerPoint = "HeartRefillPopup";

        VideoAdData d2 = new VideoAdData();
        d2.Name = "FailPopup";
        d2.CooldownTime = 2f;
        d2.Reward = "FiveMoreMove";
        d2.ShowAmountPerday = 4;
        d2.TriggerPoint = "FailConfirmPopup";

        VideoAdData d3 = new VideoAdData();
        d3.Name = "ChapterGate";
        d3.CooldownTime = 0f;
        d3.Reward = "MapPiece";
        d3.ShowAmountPerday = 1;
        d3.TriggerPoint = "NewChapterGatePopup";
        d3.IsRepeatable = false;

        VideoAdData d4 = new VideoAdData();
        d4.Name = "SummaryFailPopup";
        d4.CooldownTime = 1f;
        d4.Reward = "CompensationPack";
        d4.ShowAmountPerday = 5;
        d4.TriggerPoint = "FailPopup";
        d4.IsRepeatable = true;

        controllerData.VideoAdDataList.Add(d1);
        controllerData.VideoAdDataList.Add(d2);
        controllerData.VideoAdDataList.Add(d3);
        controllerData.VideoAdDataList.Add(d4);

        FileManager.SaveJson(controllerData, "VideoAdController", false);
    }

    VideoAdData getVideoDataFromTriggerPoint(string triggerPoint)
    {
        return controllerData.VideoAdDataList.Where(x => x.TriggerPoint == triggerPoint).FirstOrDefault();
    }

    VideoAdStatus getVideoStatus(string name)
    {
        return adStatusData.AdStatusList.Where(x => x.AdName == name).FirstOrDefault();
    }


    /// <summary>
    /// Sums play counts across all ads; this total is checked against the overall daily cap.
    /// </summary>
    int getCurrentGlobalTriggerAmount()
    {
        return adStatusData.AdStatusList.Sum(x => x.CurrentAdsTriggerTime);
    }

    /// <summary>
    /// With ShowAmountPerday 2 and two plays today this returns true; it also returns true once the
    /// summed count reaches TotalTriggerAmountPerday.
    /// </summary>
    bool isCurrentTriggerTimeExceedLimit(VideoAdData adData, VideoAdStatus status)
    {
        if (status.CurrentAdsTriggerTime >= adData.ShowAmountPerday ||
            getCurrentGlobalTriggerAmount() >= controllerData.TotalTriggerAmountPerday)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Repeatable ads accept any value; other ads reject a value already recorded in DataValue.
    /// </summary>
    bool isTriggerValueAvaliable(VideoAdData adData, VideoAdStatus status, string value)
    {
        if (adData.IsRepeatable == true)
        {
            return true;
        }

        if (status.DataValue.Contains(value))
        {
            return false;
        }        

        return true;
    }

    /// <summary>
    /// A StartTime of -1 means no play since the last reset; otherwise the ad is blocked while
    /// EndTime is still now or later.
    /// </summary>
    bool checkTimeAvaliable(VideoAdStatus status)
    {
        Debug.LogWarning("VideoAdsController:checkTimeAvaliable StartTime: " + status.StartTime);
        if (status.StartTime != -1)
        {
            long d = DateTime.UtcNow.Ticks;
            if (status.EndTime >= d)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// At 15:00 UTC this gives 00:00 UTC of the next day.
    /// </summary>
    void initResetTime()
    {
        if (adStatusData.ResetTime == -1)
        {   
            DateTime d1 = DateTime.UtcNow.AddDays(1);      
            d1 = new DateTime(d1.Year, d1.Month, d1.Day, 0, 0, 0, DateTimeKind.Utc);
            adStatusData.ResetTime = d1.Ticks;
        }
    }

    /// <summary>
    /// Records the ad and value for the callback, then starts the video and sends an analytics
    /// event; counters change only once the reward arrives.
    /// </summary>
    bool activateVideoReward(VideoAdData adData, string value, string triggerPoint)
    {
        Debug.LogWarning("VideoAdsController:ActivateVideoReward " + adData.Name);
        VideoAdStatus status = getVideoStatus(adData.Name);
        if (status == null)
        {
            Debug.LogWarning("VideoAdsController:ActivateVideoReward status==null");
            return false;
        }

        activeVideoAdData = adData;
        videoAdValue = value;
        mediator.PlayRewardVideo(triggerPoint, rewardItemCallback);
        StandardEventWrapper.GetInstance().MarketingVideoAdsPresentStart("supersonic");

        Debug.LogWarning("VideoAdsController:ActivateVideoReward DONE");
        return true;
    }

    /// <summary>
    /// A CooldownTime of 6 sets EndTime six seconds from now. The play count is increased, and the
    /// value is recorded for non-repeatable ads. The record must exist, which activateVideoReward
    /// checks beforehand.
    /// </summary>
    void UpdateVideoAdStatus(VideoAdData adData, string value)
    {
        VideoAdStatus status = getVideoStatus(adData.Name);

        status.StartTime = DateTime.UtcNow.Ticks;
        DateTime endTime = DateTime.UtcNow.AddSeconds(adData.CooldownTime);
        status.EndTime = endTime.Ticks;
        
        status.CurrentAdsTriggerTime++;

        if (!adData.IsRepeatable)
        {
            status.DataValue.Add(value);
        }
    }

    /// <summary>
    /// With a configuration, the reward comes from the pending ad, and status is updated only when
    /// its Reward is not empty. Without one, the mediator's rewardData type is passed on. A failed
    /// play shows the error popup and records nothing.
    /// </summary>
    void rewardItemCallback(bool hasVideoReward,AdsRewardData rewardData)
    {
        if (hasVideoReward)
        {
            if (controllerData != null)
            {
                Debug.LogWarning("VideoAdsController:rewardItemCallback " + hasVideoReward);

                if (activeVideoAdData == null || string.IsNullOrEmpty(activeVideoAdData.Reward))
                {
                    OnRecieveReward(null);
                }
                else
                {
                    Debug.LogWarning("VideoAdsController:rewardItemCallback Reward: " + activeVideoAdData.Reward);
                    OnRecieveReward(activeVideoAdData.Reward);
                    UpdateVideoAdStatus(activeVideoAdData, videoAdValue);
                }
            }
            else if (rewardData != null)
            {
                OnRecieveReward(rewardData.rewardType);
            }
            else
            {
                OnRecieveReward(null);
            }


        }
        else
        {
            Debug.LogWarning("VideoAdsController:rewardItemCallback failed");
            PopupInSceneManager.inst.SpawnPopup(PopupType.ErrorPopup, string.Empty, null);
        }

        // The pending state is cleared on both success and failure.
        activeVideoAdData = null;
        videoAdValue = string.Empty;

    }

    /// <summary>
    /// Nothing is written while the configuration is null, so saved status exists only for
    /// configured ads.
    /// </summary>
    public void SaveStatusDataWhenQuit()
    {
        if (adStatusData == null || controllerData == null)
            return;

        Debug.LogWarning("AdsPromoManager:SaveStatusDataWhenQuit");
        string serializedString = XML.SerializeObject(adStatusData);
        FileManager.SaveUserFile("VideoAdStatus.xml", serializedString, false);
    }

    /// <summary>
    /// Adds to a running total in PlayerPrefs; calls with 0.99 and then 4.99 leave 5.98.
    /// </summary>
    public void SetIAPAmount(float amount)
    {
        float triggerAmount = amount;
        float playerPrefAmount = PlayerPrefs.GetFloat("VideoAdsManager/IAPAmount", 0f);
        triggerAmount += playerPrefAmount;
        PlayerPrefs.SetFloat("VideoAdsManager/IAPAmount", triggerAmount);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only checks that the key exists, so any SetIAPAmount call, even one with 0, makes the user
    /// count as paying.
    /// </summary>
    public bool IsPayingUser()
    {
        return PlayerPrefs.HasKey("VideoAdsManager/IAPAmount");
    }
}

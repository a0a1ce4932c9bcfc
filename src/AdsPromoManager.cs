/*
 * Manages promotion popups and the saved status of each one. Promotion definitions are added
 * through AddData. Each definition gets one status record in the static startTimeDic, which also
 * takes records loaded from AdsPromoStatus.xml when the constructor runs. A trigger picks the
 * first definition for its trigger point, spawns its popup and shows its icon in LevelSelectGUI.
 * It then stamps the start and end ticks, and while that StartTime is set the same promotion is
 * not shown again. On quit, started records are copied to statusDataToSave and written back as
 * XML. Each new AdsPromoManager replaces the static instance and both static collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the promotion definitions; the constructor creates the list so code that reads it right
/// away finds an empty list.
/// </summary>
public class PromotionPackage
{
    public List<PromopackageData> PromoDataList;

    public PromotionPackage()
    {
        PromoDataList = new List<PromopackageData>();
    }
}

public class AdsPromoManager
{
    public PromotionPackage PromotionData { get; private set; }

    /// <summary>
    /// Status records read from the save file in the constructor, and later rebuilt by
    /// updateBundleStatus just before they are written back.
    /// </summary>
    static List<PromoPackageStatusData> statusDataToSave;
    /// <summary>
    /// One status record per promotion name, holding the start and end ticks and the state flags,
    /// not only the start time.
    /// </summary>
    static Dictionary<string, PromoPackageStatusData> startTimeDic;

    static AdsPromoManager instance;

    public AdsPromoManager()
    {
        Debug.LogWarning("AdsPromoManager:AdsPromoManager");
        instance = this;
        PromotionData = new PromotionPackage();

        string savedFile = FileManager.LoadUserFile("AdsPromoStatus.xml");
        statusDataToSave = new List<PromoPackageStatusData>();

        startTimeDic = new Dictionary<string, PromoPackageStatusData>();

        // An empty load result leaves the empty list in place, so no saved records are applied.
        if (savedFile != string.Empty)
        {
            statusDataToSave = XML.DeserializeObject<List<PromoPackageStatusData>>(savedFile);
        }

        // PromotionData is still empty here, so this call adds nothing; saved records are only
        // matched once AddData registers definitions with the same names.
        setupStartTimeFromFile();
    }

    /// <summary>
    /// Parses ShopConfig.json into a local ClientConfigData, then appends two sample promotions: a
    /// timed, force-open gold shop promo and a zero-hour out-of-heart promo.
    /// </summary>
    void generateDebugData()
    {
        ClientConfigData testConfigFile = new ClientConfigData();

        string data = FileManager.LoadAppFile("ShopConfig.json");
        JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(data);
        testConfigFile.ShopConfig = reader.Deserialize<ShopConfigData>();

        PromopackageData p = new PromopackageData();
        p.Name = "TestPromo1";
        p.ActionType = "LinkURL";
        p.TimeLimitInHour = 24;
        p.PopupType = "PromoPopupWithButton";
        p.ForceOpen = true;
        p.ExternalImageURL = "https://cdn.example/promo/Test001.png";
        p.CounterActionSource = "http://www.studio.example/";
        p.IconType = "GoldIcon";
        p.TriggerPoint = "GoldShop";
        p.ButtonText = "Purchase";
        p.EnableBlackOverlay = true;


        PromopackageData p2 = new PromopackageData();
        p2.Name = "TestPromo2";
        p2.ActionType = "LinkURL";
        p2.TimeLimitInHour = 0;
        p2.PopupType = "PromoPopupWithoutButton";
        p2.ForceOpen = false;
        p2.ExternalImageURL = "https://cdn.example/promo/Test001.png";
        p2.CounterActionSource = "http://www.studio.example/";
        p2.IconType = "AdsIcon";
        p2.TriggerPoint = "OutOfHeart";
        p2.ButtonText = "Purchase2";
        p2.EnableBlackOverlay = true;


        PromotionData.PromoDataList.Add(p);
        PromotionData.PromoDataList.Add(p2);
    }

    public static AdsPromoManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Each call adds default records for new names and also reassigns every name found in
    /// statusDataToSave back to its saved record, so changes made since loading are replaced by the
    /// saved copy.
    /// </summary>
    public void AddData(PromopackageData data)
    {
        PromotionData.PromoDataList.Add(data);
        setupStartTimeFromFile();
    }

    public void TriggerOutofHeart()
    {
        RequestPromotionData(PromopackageData.TRIGGERPOINT_OUTOFHEART);
    }

    public void TriggerCloseGoldShop()
    {
        RequestPromotionData(PromopackageData.TRIGGERPOINT_GOLDSHOP);
    }

    /// <summary>
    /// Nothing happens when no definition matches the trigger point.
    /// </summary>
    void RequestPromotionData(string triggerPoint)
    {
        PromopackageData data = getPromoDataFromTriggerPoint(triggerPoint);

        if (data == null)
            return;

        SetupPromotion(data,false);
    }

    void SetupPromotion(PromopackageData data, bool startTime = false)
    {
        //if the promotion is already setup, ignore this logic
        if (IsPromoAlreadyActivate(data.Name))
        {
            Debug.LogWarning("AdsPromoManager: PromoAlreadyActivate: " + data.Name);
            return;
        }

        // The popup prefab is chosen by the definition's PopupType string.
        AdsPromotionPopup popup = spawnPopupAndGetComponent(data);
        popup.SetupPromoData(data);
        

        LevelSelectGUI.GetInstance().ShowPromoIcon(data.Name, true);
        LevelSelectGUI.GetInstance().ActivateNewPromoIcon(data.Name);

        // StartPromo sets StartTime, which makes IsPromoAlreadyActivate true for later triggers of
        // this name.
        StartPromo(data.Name);
    }

    /// <summary>
    /// A promotion counts as active once its record has a StartTime other than -1; no method in
    /// this class sets it back to -1.
    /// </summary>
    public bool IsPromoAlreadyActivate(string promoName)
    {
        if (startTimeDic.ContainsKey(promoName) == false)
            return false;

        return startTimeDic[promoName] != null && startTimeDic[promoName].StartTime != -1;
    }

    /// <summary>
    /// Sets EndTime to start plus TimeLimitInHour, e.g. 24 hours later for a limit of 24, or equal
    /// to StartTime for a limit of 0; unknown names are ignored.
    /// </summary>
    public void StartPromo(string promoName)
    {
        if (startTimeDic.ContainsKey(promoName))
        {
            PromoPackageStatusData currentStatusData = startTimeDic[promoName];

            DateTime dt = DateTime.UtcNow;
            currentStatusData.StartTime = dt.Ticks;

            DateTime endTime = new DateTime(startTimeDic[promoName].StartTime,DateTimeKind.Utc);
            PromopackageData pdata = GetExistPromotionDataFromType(promoName);

            endTime = endTime.AddHours(pdata.TimeLimitInHour);

            startTimeDic[promoName].EndTime = endTime.Ticks;
        }
    }

    /// <summary>
    /// Setting IsLastVisitDone removes the promotion from both list queries below.
    /// </summary>
    public void PurchasePromo(string promoName)
    {
        if (startTimeDic.ContainsKey(promoName))
        {
            startTimeDic[promoName].IsEventFinish = true;
            startTimeDic[promoName].IsLastVisitDone = true;
        }
    }

    /// <summary>
    /// An unknown name reports true, the same as a finished visit.
    /// </summary>
    public bool GetLastVisitIsDoneStatus(string promoName)
    {
        if (startTimeDic.ContainsKey(promoName) == false)
            return true;
        return startTimeDic[promoName].IsLastVisitDone;
    }

    /// <summary>
    /// Returns EndTime minus the current UTC time, which is negative once the promotion has ended;
    /// an unknown name gives zero.
    /// </summary>
    public TimeSpan GetTimeDifferentFromStartTime(string promoName)
    {
        if (startTimeDic.ContainsKey(promoName))
        {
            DateTime currentGMT = DateTime.UtcNow;
            DateTime startGMT = new DateTime(startTimeDic[promoName].StartTime, DateTimeKind.Utc);
            DateTime endGMT = new DateTime(startTimeDic[promoName].EndTime, DateTimeKind.Utc);
            TimeSpan remaining = endGMT.Subtract(currentGMT);

            return remaining;
        }
        else
        {
            return new TimeSpan(0, 0, 0);
        }
    }

    /// <summary>
    /// Marks the promotion finished once its remaining time is zero or less, and also marks the
    /// last visit when the caller asks for it.
    /// </summary>
    public void CheckTimeAndUpdateStatus(string promoName, bool isSetLastVisitStatus)
    {
        if (startTimeDic.ContainsKey(promoName))
        {            
            if (GetTimeDifferentFromStartTime(promoName).TotalSeconds <= 0)
            {
                startTimeDic[promoName].IsEventFinish = true;

                if (isSetLastVisitStatus)
                {
                    startTimeDic[promoName].IsLastVisitDone = true;
                }
            }      
        }
    }
    
    /// <summary>
    /// Returns every started record whose last visit is not done yet, in the dictionary's order.
    /// </summary>
    public List<PromoPackageStatusData> GetAllAvaliableBundleInSaveData()
    {
        List<PromoPackageStatusData> runningBundle = startTimeDic.Values.ToList();
        
        return runningBundle.Where(b => b.StartTime != -1 && b.IsLastVisitDone == false).ToList();
    }

    /// <summary>
    /// Narrows the same set to promotions that are force-open and already finished, and returns
    /// their names.
    /// </summary>
    public List<string> GetAllFinishPromotionWithoutLastVisit()
    {
        List<string> names = new List<string>();
        List<PromoPackageStatusData> statusList = startTimeDic.Values.ToList();

        names = statusList
            .Where(b => b.StartTime != -1 && b.IsLastVisitDone == false && b.IsForceOpen == true && b.IsEventFinish == true)
            .Select(s=>s.PromotionName)
            .ToList();

        return names;
    }

    /// <summary>
    /// Refreshes statusDataToSave from the live records before serializing, so only records that
    /// updateBundleStatus keeps are saved.
    /// </summary>
    public void SaveStatusDataWhenQuit()
    {
        if (startTimeDic == null || statusDataToSave == null)
            return;

        Debug.LogWarning("AdsPromoManager:SaveStatusDataWhenQuit");
        updateBundleStatus(startTimeDic.Values.ToList());
        string serializedString = XML.SerializeObject(statusDataToSave);
        FileManager.SaveUserFile("AdsPromoStatus.xml", serializedString, false);
    }

    /// <summary>
    /// Returns the first definition with this name, or null when none matches or the list is
    /// missing.
    /// </summary>
    public PromopackageData GetExistPromotionDataFromType(string bundleName)
    {
        if (PromotionData == null || PromotionData.PromoDataList == null)
            return null;

        return PromotionData.PromoDataList.Where(b =>b.Name == bundleName).FirstOrDefault();            
    }

    AdsPromotionPopup spawnPopupAndGetComponent(PromopackageData data)
    {
        if (data == null)
            return null;

        Debug.LogWarning("AdsPromoManager:spawnPopupAndGetComponent : " + data.Name);
        return PopupInSceneManager.inst.SpawnPopup(data.PopupType, string.Empty, null).transform.GetComponent<AdsPromotionPopup>();
    }

    /// <summary>
    /// Reads a JSON app file and deserializes it into a PromotionPackage.
    /// </summary>
    PromotionPackage GetAdsPromoData(string fileName)
    {
        string data = FileManager.LoadAppFile(fileName);
        JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(data);
        PromotionPackage tdata = reader.Deserialize<PromotionPackage>();

        Debug.Log("file loaded: " + fileName);
        return tdata;
    }

    /// <summary>
    /// Returns the first definition whose TriggerPoint matches, or null when the list is empty or
    /// nothing matches.
    /// </summary>
    PromopackageData getPromoDataFromTriggerPoint(string triggerPoint)
    {
        Debug.LogWarning("AdsPromoManager:getPromoDataFromTriggerPoint : " + triggerPoint+ " PromotionData.PromoDataList Count: "+ PromotionData.PromoDataList.Count);
        if (PromotionData.PromoDataList.Count == 0)
        {
            return null;
        }

        return PromotionData.PromoDataList.Where(x => x.TriggerPoint == triggerPoint).FirstOrDefault();
    }

    /// <summary>
    /// Works in two passes: first it creates default records for definitions without one, then it
    /// replaces any record whose name appears in the saved list.
    /// </summary>
    void setupStartTimeFromFile()
    {
        foreach (PromopackageData pdata in PromotionData.PromoDataList)
        {
            if (startTimeDic.ContainsKey(pdata.Name) == false)
            {
                PromoPackageStatusData data = new PromoPackageStatusData() { PromotionName = pdata.Name };

                // A promotion with no positive time limit starts with its last visit done, so it
                // never appears in the list queries.
                if (pdata.EnableCounter == false || pdata.IsShowOneTime == true)
                    data.IsLastVisitDone = true;
                // The record's IsForceOpen starts as true and is cleared when the definition's
                // IsForceOpen is false, for example for any zero-hour promotion.
                if (pdata.IsForceOpen == false)
                    data.IsForceOpen = false;

                startTimeDic.Add(pdata.Name,data);
            }
        }        

        // Saved records for names with no current definition are ignored.
        foreach (PromoPackageStatusData statusdata in statusDataToSave)
        {
            if (startTimeDic.ContainsKey(statusdata.PromotionName))
            {
                startTimeDic[statusdata.PromotionName] = statusdata;
            }            
        }        
    }

    /// <summary>
    /// Keeps only records with an EndTime. A record is marked finished when the hours since its end
    /// reach TimeLimitInHour; for a limit of 24, an end 30 hours ago qualifies but an end 5 hours
    /// ago does not.
    /// </summary>
    void updateBundleStatus(List<PromoPackageStatusData> currentStatusDatas)
    {
        statusDataToSave.Clear();
        DateTime currentGMT = DateTime.UtcNow;
        foreach (PromoPackageStatusData statusData in currentStatusDatas)
        {
            if (statusData.EndTime != -1)
            {                
                DateTime endGMT = new DateTime(statusData.EndTime, DateTimeKind.Utc);
                PromopackageData pdata = GetExistPromotionDataFromType(statusData.PromotionName);
                if (currentGMT.Subtract(endGMT).TotalHours >= pdata.TimeLimitInHour)
                {
                    statusData.IsEventFinish = true;
                }                    
                statusDataToSave.Add(statusData);
            }
        }
    }
}

/// <summary>
/// Saved per-promotion status; -1 in StartTime or EndTime means the promotion was never started.
/// </summary>
public class PromoPackageStatusData
{
    public string PromotionName;
    public bool IsEventFinish = false;
    public bool IsLastVisitDone = false;
    public long StartTime = -1;
    public long EndTime = -1;
    public bool IsForceOpen = true;
}

/// <summary>
/// One promotion definition as deserialized from JSON; the constants are the recognised trigger
/// point, popup, action and icon strings.
/// </summary>
public class PromopackageData
{
    public const string TRIGGERPOINT_GOLDSHOP = "GoldShop";
    public const string TRIGGERPOINT_OUTOFHEART = "OutOfHeart";
    public const string POPUPTYPE_WITHBUTTON = "PromoPopupWithButton";
    public const string POPUPTYPE_WITHOUTBUTTON = "PromoPopupWithoutButton";
    public const string COUNTER_ACTION_LINK = "LinkURL";
    public const string COUNTER_ACTION_PURCHASE = "Purchase";
    public const string ICON_TYPE_GOLD = "GoldIcon";
    public const string ICON_TYPE_BOOSTER = "BoosterIcon";
    public const string ICON_TYPE_ADS = "AdsIcon";
    public string Name;
    public float TimeLimitInHour;
    public bool ForceOpen;
    public string ExternalImageURL;
    public string ActionType;
    public string CounterActionSource;
    public string TriggerPoint;
    public bool EnableBlackOverlay;
    public string PopupType;
    public string IconType;
    public string ButtonText;

    /// <summary>
    /// The countdown is enabled only for a positive time limit.
    /// </summary>
    public bool EnableCounter {
        get
        {
            return TimeLimitInHour > 0f;
        }
    }

    /// <summary>
    /// A zero-hour limit always means not force-open; any other limit, negative included, uses
    /// ForceOpen.
    /// </summary>
    public bool IsForceOpen {
        get
        {
            if(TimeLimitInHour == 0)
            {
                return false;
            }
            else
            {
                return ForceOpen;
            }            
        }
    }

    /// <summary>
    /// Zero hours marks a one-time promotion with no countdown.
    /// </summary>
    public bool IsShowOneTime {
        get
        {
            return TimeLimitInHour == 0;
        }
    }
}

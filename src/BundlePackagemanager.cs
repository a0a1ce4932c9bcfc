/*
 * Tracks timed bundle offers. Init loads the offer definitions from the app file BundleEvents.xml
 * and the saved statuses from the user file BundleStatus.xml, then builds startTimeDic with one
 * status per defined bundle type, using the saved status wherever one exists. Init must run before
 * every other method except SaveStatusDataWhenQuit, which returns early if Init has not run.
 * StartBundle stamps the start and end ticks, CheckTimeAndUpdateStatus and PurchaseBundle set the
 * finish flags, and SaveStatusDataWhenQuit writes back only bundles that have an end time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameScenes;

public class BundlePackagemanager
{
    static List<BundleEventData> bundleEventList;
    static List<BundleStatusData> statusData;
    static Dictionary<BundleEventData.BundleType, BundleStatusData> startTimeDic;

    public static void Init()
    {
        string text = FileManager.LoadAppFile("BundleEvents.xml");
        bundleEventList = XML.DeserializeObject<List<BundleEventData>>(text);

        string statusText = FileManager.LoadUserFile("BundleStatus.xml");
        // New collections on every Init, so calling it again drops any status held only in memory.
        statusData = new List<BundleStatusData>();
        startTimeDic = new Dictionary<BundleEventData.BundleType, BundleStatusData>();
        if (statusText != string.Empty)
        {
            statusData = XML.DeserializeObject<List<BundleStatusData>>(statusText);
        }

        setupStartTimeFromFile();
    }

    public static BundleEventData GetExistBundleFromCurrentLevel(int levelId)
    {
        // First definition with this start level, or null if none matches.
        return bundleEventList.FirstOrDefault(b => b.StartLevel == levelId);
    }

    public static List<BundleEventData> GetAllExistBundleFromCurrentLevel(int levelId)
    {
        return bundleEventList.Where(b => b.StartLevel == levelId).ToList();
    }

    public static void StartBundle(BundleEventData.BundleType type)
    {
        // Types with no definition are ignored. Every key in startTimeDic comes from
        // bundleEventList, so GetExistBundleFromType finds a definition here.
        if (startTimeDic.ContainsKey(type))
        {
            BundleStatusData d = startTimeDic[type];
            DateTime dt = DateTime.UtcNow;
            d.StartTime = dt.Ticks;
            DateTime TargetDate = new DateTime(startTimeDic[type].StartTime, DateTimeKind.Utc);
            BundleEventData bundleData = GetExistBundleFromType(type);
            // End = start + DurationInHour; for example, a 48-hour bundle started now ends two
            // days later. Calling this again restarts both times.
            TargetDate = TargetDate.AddHours(bundleData.DurationInHour);
            startTimeDic[type].EndTime = TargetDate.Ticks;
        }
    }

    public static TimeSpan GetTimeDifferentFromStartTime(BundleEventData.BundleType type)
    {
        if (startTimeDic.ContainsKey(type))
        {
            DateTime StartBundleDate = new DateTime(startTimeDic[type].StartTime, DateTimeKind.Utc);
            DateTime EndBundleDate = new DateTime(startTimeDic[type].EndTime, DateTimeKind.Utc);
            // Remaining time is end minus now, which goes negative once the end has passed.
            TimeSpan TS = EndBundleDate.Subtract(DateTime.UtcNow);
            return TS;
        }
        // A type with no definition reports zero time left.
        return new TimeSpan(0, 0, 0);
    }

    public static List<BundleEventData.BundleType> GetAllAvaliableBundleInSaveData()
    {
        List<BundleEventData.BundleType> returnBundleType = new List<BundleEventData.BundleType>();
        List<BundleStatusData> result = startTimeDic.Values.ToList<BundleStatusData>();
        // Started bundles whose last visit is not done yet, whether or not they have finished.
        List<BundleStatusData> avaliableBundle = result.Where(b => b.StartTime != -1 && b.IsLastVisitDone == false).ToList<BundleStatusData>();
        returnBundleType = avaliableBundle.Select(s => s.BundleType).ToList<BundleEventData.BundleType>();
        return returnBundleType;
    }

    public static List<BundleEventData.BundleType> GetAllFinishEvenBundleWithoutLastVisit()
    {
        List<BundleEventData.BundleType> returnBundleType = new List<BundleEventData.BundleType>();
        List<BundleStatusData> result = startTimeDic.Values.ToList<BundleStatusData>();
        // Same filter as above, restricted to bundles already marked finished.
        List<BundleStatusData> avaliableBundle = result.Where(b => b.StartTime != -1 && b.IsLastVisitDone == false && b.IsEventFinish == true).ToList<BundleStatusData>();
        returnBundleType = avaliableBundle.Select(s => s.BundleType).ToList<BundleEventData.BundleType>();
        return returnBundleType;
    }

    public static BundleEventData GetExistBundleFromType(BundleEventData.BundleType type)
    {
        return bundleEventList.FirstOrDefault(b => b.BundlePackageType == type);
    }

    public static void SaveStatusDataWhenQuit()
    {
        if (startTimeDic == null || statusData == null) return;
        Debug.LogWarning("BundlePackageManager:SaveStatusDataWhenQuit");
        // Rebuilds statusData from the dictionary before serializing, so flags set since Init are
        // included.
        updateBundleStatus(startTimeDic.Values.ToList<BundleStatusData>());
        string text = XML.SerializeObject(statusData);

        FileManager.SaveUserFile("BundleStatus.xml", text);
    }

    public static void PurchaseBundle(BundleEventData.BundleType type)
    {
        if (startTimeDic.ContainsKey(type))
        {
            startTimeDic[type].IsEventFinish = true;
            startTimeDic[type].IsLastVisitDone = true;
        }
    }

    public static void CheckTimeAndUpdateStatus(BundleEventData.BundleType type, bool isSetLastVisitStatus)
    {
        if (startTimeDic.ContainsKey(type))
        {
            // Zero or negative remaining seconds mark the bundle finished; the last-visit flag is
            // set only when the caller asks for it.
            if (GetTimeDifferentFromStartTime(type).TotalSeconds <= 0)
            {
                startTimeDic[type].IsEventFinish = true;
                if (isSetLastVisitStatus)
                {
                    startTimeDic[type].IsLastVisitDone = true;
                }
            }
        }
    }

    public static bool GetLastVisitIsDoneStatus(BundleEventData.BundleType type)
    {
        if (startTimeDic.ContainsKey(type))
        {
            return startTimeDic[type].IsLastVisitDone;
        }
		// A type with no definition reports its last visit as done.
		return true;
    }

    static void updateBundleStatus(List<BundleStatusData> currentStatusDatas)
    {
        statusData.Clear();
        DateTime presentTime = DateTime.UtcNow;
        foreach (BundleStatusData b in currentStatusDatas)
        {
            // Only bundles with an end time are kept, so a bundle that never started is not saved
            // and is rebuilt from defaults at the next Init.
            if (b.EndTime != -1)
            {
                DateTime TargetDate = new DateTime(b.EndTime, DateTimeKind.Utc);
                BundleEventData bundleData = GetExistBundleFromType(b.BundleType);
                TimeSpan TS = TargetDate.Subtract(presentTime);
                // TS is the time left until the end. The bundle is marked finished when that is at
                // least its full duration; for example, with a 24-hour duration and the end 30
                // hours away.
                if (TS.TotalHours >= bundleData.DurationInHour)
                {
                    b.IsEventFinish = true;
                }
                statusData.Add(b);
            }
        }
    }

    static void setupStartTimeFromFile()
    {
        // One default, unstarted status per defined type; if two definitions share a type, the
        // first one creates the entry.
        foreach (BundleEventData b in bundleEventList)
        {
            if (!startTimeDic.ContainsKey(b.BundlePackageType))
            {
                startTimeDic.Add(b.BundlePackageType, new BundleStatusData()
                {
                    BundleType = b.BundlePackageType,
                    IsEventFinish = false,
                    IsLastVisitDone = false,
                });
            }
        }

        foreach (BundleStatusData b in statusData)
        {
            // Saved statuses replace the defaults only for types that are still defined; any
            // others are dropped. The dictionary then holds the same objects as statusData, so
            // flags set later land on them.
            if (startTimeDic.ContainsKey(b.BundleType))
            {
                startTimeDic[b.BundleType] = b;
            }
        }
    }
}

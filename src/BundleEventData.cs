/*
 * Data shapes for bundle offers: BundleEventData describes one configured offer, and
 * BundleStatusData holds the saved progress of one bundle type.
 */
using UnityEngine;
using GameScenes;

public class BundleEventData
{   
    public enum BundleType
    {
        None = 0,
        StarterPack = 1,
        HeartPack,
        FirstTimeBuyerPack,
    }

    public int StartLevel;
    public BundleType BundlePackageType;
    public float DurationInHour;
    public string ProductId;
    public string PopupName;
    public int Chapter;
    public string ItemVirtualId;
}

public class BundleStatusData
{
    public BundleEventData.BundleType BundleType;
    public bool IsEventFinish;
    public bool IsLastVisitDone;
    /// <summary>
    /// -1 marks a bundle that has not started; otherwise these hold UTC DateTime ticks set by
    /// StartBundle.
    /// </summary>
    public long StartTime = -1;
    public long EndTime = -1;
}

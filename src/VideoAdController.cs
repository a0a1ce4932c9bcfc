/*
 * Data holders for video-ad configuration and per-player ad status, with no behaviour beyond
 * constructors. VideoAdControllerData holds a list of VideoAdData entries and a daily trigger
 * total. VideoAdData describes one ad's trigger point, reward, cooldown and daily limit.
 * VideoAdStatus tracks one ad's state, and VideoAdOverallStatus groups those with a ResetTime.
 * Each constructor creates its list, so the lists are never null after construction.
 */
using System.Collections.Generic;

public class VideoAdControllerData{
	public List<VideoAdData> VideoAdDataList;
	public int TotalTriggerAmountPerday;

	public VideoAdControllerData() {
		VideoAdDataList = new List<VideoAdData>();
	}
}

public class VideoAdData
{
	public const string TRIGGERPOINT_HEARTREFILL_POPUP = "HeartRefillPopup";
	public const string TRIGGERPOINT_FAILCONFIRM_POPUP = "FailConfirmPopup";
	public const string TRIGGERPOINT_CHAPTERGATE_POPUP = "NewChapterGatePopup";
	public const string TRIGGERPOINT_FAIL_POPUP = "FailPopup";

	public const string REWARD_1HEART = "1Heart";
	public const string REWARD_5MOVE = "FiveMoreMove";
	public const string REWARD_MAPPIECE = "MapPiece";
	public const string REWARD_COMPENSATION_PACK = "CompensationPack";

	public string Name;
	public bool IsRepeatable = true;
	public float CooldownTime;
	public string TriggerPoint;
	public string Reward;
	public int ShowAmountPerday;

	public VideoAdData() {
	}
}

public class VideoAdStatus{
	public string AdName;
	public bool IsAvaliable;
	public int CurrentAdsTriggerTime;
	/// <summary>
	/// Both times start at -1 until code elsewhere assigns them.
	/// </summary>
	public long StartTime = -1;
	public long EndTime = -1;
	public List<string> DataValue;

	public VideoAdStatus(){
		DataValue = new List<string> ();
	}
}

public class VideoAdOverallStatus{
	public List<VideoAdStatus> AdStatusList;
	public long ResetTime = -1;

	public VideoAdOverallStatus() {
		AdStatusList = new List<VideoAdStatus> ();
	}

}

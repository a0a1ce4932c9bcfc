/// <summary>
/// Abstract class for HolidayRewards so that we can have different structure for different rewards.
/// For e.g. weighted rewards
/// </summary>
public abstract class HolidayEventRewardAbstract
{
    /// <summary>
    /// Shared by fixed and weighted rewards. The status starts as NotInitialized until the manager
    /// sets it.
    /// </summary>
    public int rewardAmount;
    public string date = string.Empty;
    public string campaign = string.Empty;
    public string rewardType = string.Empty;
    public string rewardId = string.Empty;

    public HolidayEventRewardManager.EventRewardStatus status = HolidayEventRewardManager.EventRewardStatus.NotInitialized;
}

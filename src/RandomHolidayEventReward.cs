/// <summary>
/// The structure here is dependent on the backend rewards list.
/// </summary>
public class RandomHolidayEventReward : HolidayEventRewardAbstract
{
    /// <summary>
    /// Relative weight of this option against the other entries in the same list.
    /// </summary>
    public int weight;
}

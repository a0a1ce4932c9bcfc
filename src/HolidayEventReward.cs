using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Holiday event reward class contains the reward amount and type.
/// It also uses the event campaign and reward date to uniquely identify a unique reward for the campaign, day and player.
/// </summary>
public class HolidayEventReward : HolidayEventRewardAbstract
{
    /// <summary>
    /// Weighted options for this reward. The list starts empty rather than null, so callers can
    /// iterate it directly.
    /// </summary>
    public List<RandomHolidayEventReward> randomRewardsList = new List<RandomHolidayEventReward>();
}

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Base for achievements made of several events; the achievement counts as complete only when every
/// event in AchievementEventList has reached its goal.
/// </summary>
public abstract class AbstractAchievement : IAchievementType
{
    //-------------------------------- Constructor --------------------------------//
    public AbstractAchievement()
    {
        IsAchievementComplete = false;
        IsFinishUpdateToGoogleService = false;
        AchievementEventList = new List<AchievementEventData>(); //INITIAL
    }

    //-------------------------------- Properties --------------------------------//
    public string Id { get; set; }
    public string AchievementType { get; set; }
    public string AchievementName { get; set; }
    public string Description { get; set; }
    public List<AchievementEventData> AchievementEventList { get; set; }
    public bool IsAchievementComplete { get; protected set; }
    public bool IsFinishUpdateToGoogleService { get; set; } //《《WARNING》》during send data to google service, user must no allow close application.

    public abstract void UpdateAchievement(List<AchievementMessage> messageList);

    /// <summary>
    /// An empty event list counts as complete, because zero finished events equals a count of zero.
    /// Once set, completion is never cleared here, not even by a reset.
    /// </summary>
    public void UpdateAchievementStatus()
    {
        int endEventCount = (AchievementEventList.Where(e => e.IsEventComplete()).Count());

        if (endEventCount == AchievementEventList.Count)
        {
            IsAchievementComplete = true;
        }
    }

    //call this method if you need to increase earn point in some achievement event
    /// <param name="eventDataType">Event that need to update</param>
    /// <param name="newPoint">The amount that use for increase point</param>
    public void SetAdditiveCurrentPointForAchievementEvent(AchievementEventDefinition.EventDataType eventDataType, int newPoint, string dataValue)
    {
        foreach (var achievementEvent in AchievementEventList)
        {
            // Passing false to CheckEventIsMath only tests the value and records it as ignored
            // when duplicates are rejected, so the point is added once, here, by newPoint and not
            // also by one.
            if (achievementEvent.EventDataType == eventDataType && !achievementEvent.IsEventComplete() && achievementEvent.CheckEventIsMath(dataValue, false))
            {
                achievementEvent.CurrentPoint += newPoint; //increase current point
            }
        }

        UpdateAchievementStatus();
    }

    //call this method if you need to reset earn point in some achievement event
    /// <param name="eventDataType">Event that need to update</param>
    public void ResetAchievementProgressForByAchievementEvent(AchievementEventDefinition.EventDataType eventDataType)
    {
        foreach (var achievementEvent in AchievementEventList)
        {
            if (achievementEvent.EventDataType == eventDataType)
            {
                achievementEvent.CurrentPoint = 0;
                achievementEvent.ClearIgnoreValue();
            }
        }

        UpdateAchievementStatus();
    }
}

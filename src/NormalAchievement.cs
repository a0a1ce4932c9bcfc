/*
 * Advances an achievement from a batch of game messages: each event receives only the messages
 * with its own event type, matched names add points, and the achievement is marked complete once
 * every event reaches its goal.
 */
using System.Collections.Generic;
using System.Linq;

public class NormalAchievement : AbstractAchievement
{
    public NormalAchievement()
    {
    }

    //If some event that not in Achievement's event list will not call this function.
    public override void UpdateAchievement(List<AchievementMessage> messageList)
    {
        if(!IsAchievementComplete)
        {
            foreach (var achievementEvent in AchievementEventList)
            {
                // CheckEventIsMath runs with its default, so each matching message adds one point.
                var messageEvent = messageList.Where(m => m.EventDataType == achievementEvent.EventDataType).ToList();

                foreach(var message in messageEvent)
                {
                    achievementEvent.CheckEventIsMath(message.ValueData);
                }
            }

            int endEventCount = (AchievementEventList.Where(e => e.IsEventComplete()).Count());
            if (endEventCount == AchievementEventList.Count)
            {
                IsAchievementComplete = true;
            }
        }
    }
}

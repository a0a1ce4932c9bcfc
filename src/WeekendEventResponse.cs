/*
 * Builds the current weekend event configuration from campaign parameters and stores it on the
 * weekend event manager during construction. Every key except ignoreLevelList must be present.
 */
using UnityEngine;
using System.Collections.Generic;
public class WeekendEventResponse : GameParametersResponse
{
    public WeekendEventResponse(Dictionary<string,object>dictionary):base(dictionary)
    {
        WeekendEventConfigData currentWeekendEvent = new WeekendEventConfigData();
        // The ID and name are fixed here, not read from parameters.
        currentWeekendEvent.EventID = 1;
        currentWeekendEvent.EventName = "WeekendEvent";
        currentWeekendEvent.StartEventAfterLevelID = System.Convert.ToInt32(parameters["startSpecialEventAfterLevel"]);
        // Integer division of seconds: 5400 gives 1 hour and 3599 gives 0.
        currentWeekendEvent.CooldownDurationInHour = System.Convert.ToInt32(parameters["cooldownDuration"]) / 3600;
        currentWeekendEvent.SetupEndDate(this.parameters["specialEventEndDate"].ToString());
        if (this.parameters.ContainsKey("ignoreLevelList"))
        {
            currentWeekendEvent.SetupIgnoreLevelList(this.parameters["ignoreLevelList"].ToString());
        }
        currentWeekendEvent.SetRewardData(this.parameters["rewardSettings"].ToString());

        WeekendEventManager.GetInstance().CurrentWeekendEvent = currentWeekendEvent;

       
    }
}

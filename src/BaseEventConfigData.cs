/*
 * Holds an event's id, name, date window and unlock level, and answers date questions about a
 * moment the caller passes in. Start and end dates come from "dd-MM-yyyy" strings through the two
 * setup methods. Every expiry helper computes EndDate minus the given moment, so the results turn
 * negative once the event has ended.
 */
using UnityEngine;
using System;
using System.Globalization;

public abstract class BaseEventConfigData 
{
    public BaseEventConfigData(){
    }

    public int EventID{ get; set;}
    public string EventName{ get; set;}
    public DateTime StartDate{ get; set; }
    public DateTime EndDate{get; set;}
    public int StartEventAfterLevelID {get; set; }


    /// <summary>
    /// Both bounds are inclusive. An EndDate parsed from a date-only string sits at midnight, so on
    /// the last day only the moment 00:00 still counts as active.
    /// </summary>
    public bool IsEventIsActivateAtDate(DateTime dateTime){
        if(StartDate  <= dateTime && dateTime <= EndDate){
            return true;
        }else{
            return false;
        }
    }

    public bool IsExpireDatePeriodLogerThanDay(DateTime dateTime){
        TimeSpan diff = EndDate.Subtract(dateTime);
        
        // TimeSpan.Days truncates toward zero: 1 day 23 hours left gives 1 and returns true, while
        // 23 hours left gives 0 and returns false.
        if(diff.Days >= 1){
            return true;
        }else{
            return false;
        }
    }

	public int GetTotalDateUntilExpire(DateTime dateTime){
		TimeSpan diff = EndDate.Subtract(dateTime);
		return diff.Days;
	}

	/// <summary>
	/// TotalDays keeps the fraction, so 36 hours left gives 1.5 where GetTotalDateUntilExpire gives
	/// 1.
	/// </summary>
	public double GetTotalDateUntilExpireFloat(DateTime dateTime){
		TimeSpan diff = EndDate.Subtract (dateTime);

		return diff.TotalDays;
	}

	public TimeSpan GetTimeSpanUntilSeasonExpire(DateTime dateTime){
		TimeSpan diff = EndDate.Subtract(dateTime);
		
		return diff;
	}

    public void SetupEndDate(string dateString){
        EndDate = convertStringDateTime(dateString);
    }
    
    public void SetupStartDate(string dateString){
        StartDate = convertStringDateTime(dateString);
    }

    DateTime convertStringDateTime(string dateTime){
        DateTime fromDateValue =new DateTime();
        // When parsing fails, fromDateValue holds DateTime.MinValue and is returned as is. Strings
        // with slashes or a two-digit year do not match the pattern.
        DateTime.TryParseExact(dateTime, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out fromDateValue);
        return fromDateValue;
    }
    
}

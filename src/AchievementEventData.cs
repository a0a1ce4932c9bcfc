/*
 * Tracks one achievement goal: a point counter against a goal, a set of accepted item names and a
 * set of ignored names, all stored lowercased. CheckEventIsMath decides whether an incoming name
 * counts and can add the point itself, while the ignore list can grow at match time so repeated
 * names stop counting.
 */
using System.Collections.Generic;
using System.Linq;

public class AchievementEventData
{
    private string _originalIgnoreString;

    public AchievementEventData()
    {
        EventValue = new List<string>();
        IgnoreValue = new List<string>();
        EventDataType = AchievementEventDefinition.EventDataType.CreateCubes;
        IsSaveToGoogle = false;
        IsRejectDuplicateData = false;
        _originalIgnoreString = string.Empty;
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public AchievementEventDefinition.EventDataType EventDataType { get; set; }
    public List<string> EventValue { get; private set; }
    public List<string> IgnoreValue { get; private set; }
    public bool IsRejectDuplicateData { get; set; }
    public int GoalPoint { get; set; }
    public int CurrentPoint { get; set; }
    public bool IsSaveToGoogle { get; set; } // == true , this achievement will auto save to google play service when complete

    public void SetEventValue(string rawData)
    {
        // Lowercasing here and in CheckEventIsMath makes matching case-insensitive; "Red|Blue"
        // becomes ["red", "blue"].
        string val = rawData.ToLowerInvariant();
        EventValue = (val.Split('|').ToList());
    }

    public void SetIgnoreValue(string rawData)
    {
        // An empty input keeps the current ignore list instead of replacing it with a list holding
        // one empty entry.
        if (rawData == string.Empty)
        {
            return;
        }

        string val = rawData.ToLowerInvariant();
        IgnoreValue = (val.Split('|').ToList());
    }
    
    public void SetOriginalIgnoreString(string originalStr)
    {
        _originalIgnoreString = originalStr;
    }

    public void ClearIgnoreValue()
    {
        IgnoreValue = new List<string>();
    }

    public string GetIgnoreValueString()
    {
        string result = string.Empty;

        // Joins entries with '|' and no trailing separator, so ["a", "b"] gives "a|b" and an empty
        // list gives an empty string.
        for(int i=0; i<IgnoreValue.Count; i++)
        {
            if (i != (IgnoreValue.Count - 1))
            {
                result += IgnoreValue[i] + "|";
            }
            else
            {
                result += IgnoreValue[i];
            }
        }

        return result;
    }

    public bool CheckEventIsMath(string itemName, bool isAutoIncreaseCurrentPoint = true)
    {
        // With no accepted names, any name not yet ignored matches.
        if (EventValue.Count == 0 && !IgnoreValue.Contains(itemName.ToLowerInvariant())) //check for destroy cube
        {
            if (isAutoIncreaseCurrentPoint)
            {
                CurrentPoint += 1;
            }

            // Rejecting duplicates adds the matched name to the ignore list, so the same name
            // counts once until ClearIgnoreValue runs.
            if (IsRejectDuplicateData)
            {
                IgnoreValue.Add(itemName.ToLowerInvariant());
            }

            return true;
        }

        foreach (var value in EventValue)
        {
            if (itemName.ToLowerInvariant() == value && !IgnoreValue.Contains(itemName.ToLowerInvariant()))
            {
                if (isAutoIncreaseCurrentPoint)
                {
                    CurrentPoint += 1;
                }

                if (IsRejectDuplicateData)
                {
                    IgnoreValue.Add(itemName.ToLowerInvariant());
                }

                return true;
            }
        }

        return false;
    }

    public bool IsEventComplete()
    {
        // A goal of zero or less, including the default 0, is complete from the start.
        return (CurrentPoint >= GoalPoint);
    }
}

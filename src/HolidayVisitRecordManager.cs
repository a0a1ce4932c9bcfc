/*
 * Keeps a list of holiday event names already visited, loaded from and saved to a user XML file.
 * Init must run before the other calls. SaveRecord changes only the in-memory list, and
 * SaveAllStatusToFile writes that list out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HolidayVisitRecordManager
{
    static List<string> eventRecord;

    public HolidayVisitRecordManager()
    {

    }

    public static void Init()
    {
        eventRecord = new List<string>();

        var data = FileManager.LoadUserFile("HolidayEventRecord.xml");
        // An empty file leaves the fresh empty list in place.
        if (data != string.Empty)
        {
            eventRecord = XML.DeserializeObject<List<string>>(data);
        }
    }

    public static void SaveRecord(string eventName)
    {
        // Names are stored lower-cased and compared without case, so two spellings that differ
        // only in case count as one record.
        if (!eventRecord.Exists(x => x.ToLowerInvariant() == eventName.ToLowerInvariant()))
        {
            Debug.LogWarning("HolidayVisitRecordManager:SaveRecord : " + eventName);
            eventRecord.Add(eventName.ToLowerInvariant());
        }
    }

    public static bool IsEventAlreadyVisit(string eventName)
    {
        return eventRecord.Exists(x => x.ToLowerInvariant() == eventName.ToLowerInvariant());
    }

    #region Internal Implement

    /// <summary> save user data </summary>
    public static void SaveAllStatusToFile()
    {
        // Skips writing when Init has never run, since the list is still null.
        if(eventRecord == null)
        {
            return;
        }
        Debug.LogWarning("HolidayVisitRecordManager:SaveAllStatusToFile ");
        var output = XML.SerializeObject(eventRecord);
        FileManager.SaveUserFile("HolidayEventRecord.xml", output, false);
    }
    #endregion
}

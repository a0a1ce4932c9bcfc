/*
 * Decides whether a popup counts as already shown. Init loads popup definitions from an app XML
 * file, then marks as shown the names saved in a user XML file. UpdateShowStatus flags a popup in
 * memory, and SaveData writes every flagged name back to the user file.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopupDisplayRecordManager
{
    static List<PopupDisplayRecordData> popupRecord;

    public static void Init()
    {
        popupRecord = new List<PopupDisplayRecordData>();

        var data = FileManager.LoadAppFile("PopupDisplayRecordData.xml");
        if (data != string.Empty)
        {
             popupRecord = XML.DeserializeObject<List<PopupDisplayRecordData>>(data);
        }

        var userData = FileManager.LoadUserFile("PopupSaveRecord.xml");
        if (userData != string.Empty)
        {
            var nameList = XML.DeserializeObject<List<string>>(userData);

            setupData(nameList);
        }
    }

    public static void SaveData()
    {
        var nameList = popupRecord.Where(x => x.IsAlreadyShow).Select(n => n.PopupName).ToList();

        var output = XML.SerializeObject(nameList);
        FileManager.SaveUserFile("PopupSaveRecord.xml", output, false);
    }

    public static bool IsPopupIsAlreadyShow(string popupClassName, int level)
    {
        // Takes the first definition with that name whose CountFromLevel is at or below the level.
        // With CountFromLevel 10 and level 5 nothing matches, so the popup counts as already
        // shown, as does any name with no definition.
        var p = popupRecord.FirstOrDefault(x => x.PopupName == popupClassName
                                                && x.CountFromLevel <= level);
        return p == null || p.IsAlreadyShow;
    }

    public static bool UpdateShowStatus(string popupClassName, int level)
    {
        var p = popupRecord.FirstOrDefault(x => x.PopupName == popupClassName
                                                && x.CountFromLevel <= level);
        // The assignment sets the flag and evaluates to true, so the result is true only when a
        // matching definition exists and has just been flagged.
        return p != null && (p.IsAlreadyShow = true);
    }

    static void setupData(List<string> nameList)
    {
        foreach (var name in nameList)
        {
            // Matching here ignores CountFromLevel, so a saved name marks only the first
            // definition with that name.
            var p = popupRecord.FirstOrDefault(x => x.PopupName == name);
            if (p != null)
                p.IsAlreadyShow = true;
        }
    }
}

public class PopupDisplayRecordData
{
    public string PopupName = string.Empty;
    /// <summary>
    /// Default of -1 makes a definition without a level match every level passed to the lookups.
    /// </summary>
    public int CountFromLevel = -1;
    public bool IsAlreadyShow = false;
}

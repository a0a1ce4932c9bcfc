/*
 * Versioned container of special event configs. The constructor gives an empty list, so ConfigList
 * is not null unless it is set to null.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialEventConfigList
{
    public SpecialEventConfigList(){
        ConfigList = new List<SpecialEventConfigData>();

    }

    public int VersionID{get;set;}
    public List<SpecialEventConfigData> ConfigList{ get; set;}
    
}

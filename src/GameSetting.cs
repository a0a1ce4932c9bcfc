/*
 * Holds sound, music and language preferences in one shared static instance, stored as
 * GameSetting.xml in the user file area. SetSwitch changes a switch, passes it to AudioManager and
 * saves, while GetSwtich loads the settings on first use.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

/*
 * This is game setting data
 */
public class GameSetting
{
    public bool ReturnHeart;
    public string languageCode = "default";
    public bool  soundOn = true;
    public bool  musicOn = true;
    [XmlIgnore]
    public static GameSetting inst ;

    public GameSetting ()
    {
    }
    /// <summary>
    /// An empty file means nothing has been saved yet, so defaults are created and written at once
    /// and later loads take the deserialize branch.
    /// </summary>
    public static void LoadGameSetting(){
        string xml  = FileManager.LoadUserFile ("GameSetting.xml");
        if (xml != System.String.Empty) {
            inst  = XML.DeserializeObject <GameSetting>(xml);
        } else {
            inst = new GameSetting();
            Save();
        }
    }
    public static void Save(){
        string xml  = XML.SerializeObject (inst);
        FileManager.SaveUserFile("GameSetting.xml", xml);
    }

    /// <summary>
    /// Uses inst without loading it, so LoadGameSetting or GetSwtich must have run first; a kind
    /// other than Music or Sound changes nothing but still saves.
    /// </summary>
    public static void SetSwitch(GameSettingSwtichType kind, bool val)
    {
        if(kind == GameSettingSwtichType.Music)
        {
            inst.musicOn = val;
            AudioManager.inst.SwicthBGM(val);

        }
        else if(kind == GameSettingSwtichType.Sound)
        {
            inst.soundOn = val;
            AudioManager.inst.SwitchSFX(val);
        }
        Save();
    }

    public static bool GetSwtich(GameSettingSwtichType kind)
    {
        if (GameSetting.inst == null)
        {
            LoadGameSetting();
        }

        if(kind == GameSettingSwtichType.Music)
        {
            return inst.musicOn;
        }
        else if (kind == GameSettingSwtichType.Sound)
        {
            return inst.soundOn;
        }

        Debug.LogError("Game Setting Kind is not found for " + kind);
        return false;

    }
}

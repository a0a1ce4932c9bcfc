using System.Collections.Generic;

/// <summary>
///     This class showing are event type name that are supported in game.
///     and have method for help other class acess event type definition variable. 
/// </summary>
public class AchievementEventDefinition
{
    public enum EventDataType
    {
        CreateCubes,
        DestroyCubes,
        SliceCubes,
        Attain3Stars,
        UnlockLevel,
        SendHeart,
        SelectLanguage,
        CreateCombingPerMove,
        TimeBombTrigger
    }

    /// <summary>
    /// Maps lower-cased enum names to their values so that lookup ignores case.
    /// </summary>
    private static Dictionary<string, EventDataType> _eventTypeName;
    private static bool _isInit = false;

    /// <summary>
    /// Must run before GetEventDataTypeByName; without it every lookup falls back to CreateCubes.
    /// The _isInit flag keeps a second call from adding duplicate keys, which would throw.
    /// </summary>
    public static void Init()
    {
        if (!_isInit)
        {
            _eventTypeName = new Dictionary<string, EventDataType>();

            foreach (EventDataType ev in System.Enum.GetValues(typeof(EventDataType)))
            {
                string keyName = ev.ToString().ToLowerInvariant();

                _eventTypeName.Add(keyName, ev);
            }
            _isInit = true;
        }
    }

    /// <summary>
    /// Unknown names, and any call made before Init, give CreateCubes, so a misspelt type quietly
    /// becomes CreateCubes.
    /// </summary>
    public static EventDataType GetEventDataTypeByName(string name)
    {
        string key = name.ToLowerInvariant();
        
        if (_isInit && _eventTypeName.ContainsKey(key))
        {
            return _eventTypeName[key];
        }

        return EventDataType.CreateCubes;
    }
}

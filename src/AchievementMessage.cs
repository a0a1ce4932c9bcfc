/// <summary>
/// One queued gameplay event, made of its type and a string value.
/// </summary>
public class AchievementMessage
{
    public AchievementEventDefinition.EventDataType EventDataType
    {
        get;
        set;
    }
    public string ValueData
    {
        get;
        set;
    }
}

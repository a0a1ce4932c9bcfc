/*
 * Pairs a provider name with a dictionary of user property values.
 */
using System.Collections.Generic;
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsUserPropertesData
    {
        string GetUserDataProvider();
        Dictionary<string, object> GetUserPropertiesData();
    }
}

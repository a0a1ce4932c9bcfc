/*
 * Bridge to an analytics backend: session start and end, plain or parameterised events, and timed
 * events closed by EndTimedEvent.
 */
using System.Collections.Generic;

namespace NorneRel.Analytics
{
    public interface IAnalyticsBridge
    {
        void StartSession();

        void EndSession();

        void LogEvent(string eventName, bool isTimed);

        /// <summary>
        /// isDynamic defaults to false, but isTimed has no default and must always be passed.
        /// </summary>
        void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed, bool isDynamic = false);

        void EndTimedEvent(string eventName);
        /// <summary>
        /// This overload also sends parameters when the timed event ends.
        /// </summary>
        void EndTimedEvent(string eventName, Dictionary<string, string> parameters);
    }




}

/*
 * Collects ad-event trackers, each registered through AddTracker.
 */
using UnityEngine;

namespace NorneRel.AdEvents
{
    public interface IAdEventsManager
    {
        void AddTracker(IAdEventsTracker tracker);
    }
}

/*
 * Contract for posting an action with string parameters to a social feed, with success and failure
 * events.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneRel.Social.Feed
{
    public interface ISocialFeed
    {
        event System.Action PostFailed;
        event System.Action PostSuccess;
        void Post(string actionString, Dictionary<string, string> parameters);
    }
}

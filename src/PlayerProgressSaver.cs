/*
 * Turns a PlayerProgress into a list of level events, POSTs it to the game-progress URL for the
 * current user, and reports success or failure through a bool callback. SaveToServer builds the
 * events and stores the callback; backendCallback answers that callback once the backend replies.
 * LevelEvents is the request body and serializes itself to JSON through IJsonSerializable.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;

public class PlayerProgressSaver
{
    /// <summary>
    /// Leaves the backend handler and ServerCallURL unset.
    /// </summary>
    public PlayerProgressSaver()
    {
    }

    /// <summary>
    /// A call with no arguments binds to the parameterless constructor above, since C# prefers the
    /// overload without optional parameters.
    /// </summary>
    public PlayerProgressSaver(IBackendHandler backendHandler = null)
    {
        this.backendHandler = backendHandler;
        this.ServerCallURL = string.Format(BackendURL.GameProgress, backendHandler.GetUserID());
    }

    public string ServerCallURL { get; private set; }

    private IBackendHandler backendHandler;
    /// <summary>
    /// Only the latest callback is kept, so overlapping saves report to the most recent caller.
    /// </summary>
    private Action<bool> requestCallback;

    public void SaveToServer(PlayerProgress playerProgress, Action<bool> requestCallback)
    {
        this.requestCallback = requestCallback;

        var eventList = new LevelEvents();

        // A null progress still sends a request, with an empty events list.
        if (playerProgress != null)
        {
            // Only the highest unlocked level is sent, as one unlockLevel event; a value of 0
            // sends nothing.
            if (playerProgress.LastLevelUnlocked > 0)
            {
                string[] attr = { playerProgress.LastLevelUnlocked.ToString() };
                eventList.events.Add(new LevelAction(ActionType.unlockLevel, attr));
            }

            if (playerProgress.AllLevelsData != null && playerProgress.AllLevelsData.Count > 0)
            {
                foreach (KeyValuePair<int, LevelProgressData> levelDataPair in playerProgress.AllLevelsData)
                {
                    // Each level becomes one finishLevel event with the attributes [levelID,
                    // score].
                    string[] attr = { levelDataPair.Value.LevelID.ToString(), levelDataPair.Value.Score.ToString() };
                    eventList.events.Add(new LevelAction(ActionType.finishLevel, attr));
                }
            }

            
            if (playerProgress.AllGateData != null && playerProgress.AllGateData.Count > 0)
            {
                foreach (GateProgressData gateProgressData in playerProgress.AllGateData)
                {
                    // A gate with no bought pieces and no friends is sent as a plain unlock;
                    // otherwise only its pieces are sent. Example: gate 3 with 2 bought pieces and
                    // friend list ["x"] gives buyMapPiece ["3"] twice and addFriendMapPiece ["3",
                    // "x"] once, and no unlockGate.
                    if (gateProgressData.BoughtMapPieces == 0 && gateProgressData.FriendList.Count == 0)
                    {
                        eventList.events.Add(new LevelAction(ActionType.unlockGate, new string[] { gateProgressData.GateId.ToString() }));
                    }
                    else
                    {
                        for (int i = 0; i < gateProgressData.BoughtMapPieces; i++)
                        {
                            eventList.events.Add(new LevelAction(ActionType.buyMapPiece, new string[] { gateProgressData.GateId.ToString() }));
                        }

                        foreach (string friendId in gateProgressData.FriendList)
                        {
                            eventList.events.Add(new LevelAction(ActionType.addFriendMapPiece, new string[] { gateProgressData.GateId.ToString(), friendId }));
                        }
                    }
                }
            }
        }

        this.backendHandler.MakeBackendRequest(ServerCallURL, backendCallback, eventList, IWWW2_HttpMethod.POST);
    }

    private void backendCallback(BackendResult backendResult)
    {
        try
        {
            // Success needs both the backend's Success flag and HTTP 200; any other 2xx status
            // counts as failure.
            if (backendResult.Success && (int)backendResult.StatusCode == 200)
            {
                requestCallback(true);
                return;
            }
        }
        catch (Exception e)
        {
            // An exception here, including one thrown by the callback itself, is logged and then
            // reported as false.
            UnityEngine.Debug.Log(e.ToString());
        }
        requestCallback(false);
    }

    public enum ActionType
    {
        finishLevel,
        unlockLevel,
        unlockChapter,
        buyCharm,
        unlockGate,
        addFriendMapPiece,
        buyMapPiece,
    }

    public class LevelAction
    {
        public ActionType eventType;
        public string[] attr;

        public LevelAction()
        { }

        public LevelAction(ActionType eventType, string[] attributes)
        {
            this.eventType = eventType;
            this.attr = attributes;
        }
    }

    /// <summary>
    /// Request body; ToJson writes this object's public events list, each entry with its eventType
    /// and attr.
    /// </summary>
    public class LevelEvents : IJsonSerializable
    {
        public List<LevelAction> events = new List<LevelAction>();

        public string ToJson()
        {
            return JsonWriter.Serialize(this);
        }

        public object CreateFromJson(string data)
        {
            return null;
        }
    }
}

/*
 * Fetches the player's saved progress from the game backend with a GET and turns the JSON reply
 * into a PlayerProgress. The constructor fixes the request URL from the user id. loadFromServer
 * keeps the caller's callback and starts the request. backendCallback deserializes the reply into
 * the nested JSON classes, converts them, and ends by calling that callback with the result or
 * with null.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerProgressLoader
{
    public string ServerCallURL { get; private set; }

    private IBackendHandler backendHandler;
    private Action<PlayerProgress> callback;

    public PlayerProgressLoader(IBackendHandler backendHandler)
    {
        this.backendHandler = backendHandler;
        this.ServerCallURL = string.Format(BackendURL.GameProgress, backendHandler.GetUserID());
    }

    public void loadFromServer(Action<PlayerProgress> callback)
    {
        // Only the latest callback is kept, so a second call made before the first reply arrives
        // sends both replies to the second callback.
        this.callback = callback;
        this.backendHandler.MakeBackendRequest(this.ServerCallURL, backendCallback, (string)null, IWWW2_HttpMethod.GET);
    }

    private void backendCallback(BackendResult backendResult)
    {
        try
        {
            if (backendResult.Success)
            {
                GameProgressJSON receivedData = JsonReader.Deserialize<GameProgressJSON>(backendResult.Body);

                
                PlayerProgress playerProgress = new PlayerProgress();

                // Ends as the highest levelID in the reply, or 0 when levelData is empty.
                int lastLevelUnlocked = 0;

                foreach (LevelDataJSON levelData in receivedData.levelData)
                {
                    // Play counts are not in the reply, so each level starts at 0 plays.
                    LevelProgressData levelProgressData = new LevelProgressData(levelData.levelID, levelData.score, 0/*playCount*/);
                    playerProgress.AddLevelProgressData(levelProgressData);
                    if (levelData.levelID > lastLevelUnlocked)
                    {
                        lastLevelUnlocked = levelData.levelID;
                    }
                }

                foreach (ChapterDataJSON chapterData in receivedData.chapterData)
                {
                    GateProgressData gateProgressData = new GateProgressData();
                    gateProgressData.GateId = chapterData.levelID;
                    gateProgressData.BoughtMapPieces = chapterData.boughtMapPieces;
                    gateProgressData.FriendList = chapterData.friends.ToList();

                    playerProgress.AllGateData.Add(gateProgressData);
                }

                playerProgress.PermanentBoosterList = new List<string>();

                foreach (string charm in receivedData.charms)
                {
                    // Strips every "_124" substring and keeps one copy of each resulting name; for
                    // example, "a_124" and "a" both become a single "a".
                    string cleanedCharmString = charm.Replace("_124", string.Empty);
                    if (!playerProgress.PermanentBoosterList.Contains(cleanedCharmString))
                    {
                        playerProgress.PermanentBoosterList.Add(cleanedCharmString);
                    }
                }

                playerProgress.LastLevelUnlocked = lastLevelUnlocked;

                // This call is inside the try, so an exception it throws is logged below and the
                // callback then runs again with null.
                callback(playerProgress);
                return;
            }
        }
        catch (Exception e)
        {
            // Any failure lands here and is reported as null, including a missing levelData,
            // chapterData or charms array in the reply.
            Debug.LogWarning("[PlayerProgress]Bad player progress data! Deserialization failed : " + e.ToString() + " trace " + e.StackTrace);
        }

        callback(null);
    }

    /// <summary>
    /// Field names must match the keys in the reply, since JsonFx maps them by name.
    /// </summary>
    internal class LevelDataJSON
    {
        public int levelID;
        public int score;
    }

    internal class ChapterDataJSON
    {
        public int levelID;
        public string status;
        public string[] friends;
        public int boughtMapPieces;
    }

    internal class GameProgressJSON
    {
        public string[] charms;
        public LevelDataJSON[] levelData;
        public ChapterDataJSON[] chapterData;
    }
}

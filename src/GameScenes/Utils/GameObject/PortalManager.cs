/*
 * Tracks paired entry and exit portals on the board by pair id and turns a warp request into an
 * outgoing spawn message for the board. InitPortalManager must run first, because every collection
 * starts null and the Add methods would throw on it. AddPortalIn and AddPortalOut fill the
 * dictionaries. WarpCubeOut then uses the exit position to check the destination tile and queues a
 * message in OutputMessageList, which ClearMessageData empties.
 */
using System;
using System.Collections.Generic;
using GameScenes.Data.GameObject.Portal;

namespace GameScenes.Utils.GameObject
{
    public static class PortalManager
    {
        public static Dictionary<int, GenericPortal> PortalInDictionary { get; private set; }

        public static Dictionary<int, GenericPortal> PortalOutDictionary { get; private set; }

        /// <summary>
        /// Maps a column, taken from an exit portal's x position, to the pair id of the first exit
        /// registered in that column; later exits in the same column are not recorded.
        /// </summary>
        public static Dictionary<int, int> PortalPairIdAtColumn { get; private set; } // <column, pairId>
        public static List<MessageData> OutputMessageList { get; private set; }

        public static void ClearMessageData()
        {
            OutputMessageList = new List<MessageData>();
        }

        public static void InitPortalManager()
        {
            PortalInDictionary = new Dictionary<int, GenericPortal>();
            PortalOutDictionary = new Dictionary<int, GenericPortal>();
            OutputMessageList = new List<MessageData>();
            PortalPairIdAtColumn = new Dictionary<int, int>();
        }
        /// <summary>
        /// Keeps the first portal for each pair id; a second entry portal with the same id is
        /// ignored without error.
        /// </summary>
        public static void AddPortalIn(GenericPortal portalData)
        {
            if (!PortalInDictionary.ContainsKey(portalData.PortalPairId))
            {
                PortalInDictionary.Add(portalData.PortalPairId, portalData);
            }
        }

        /// <summary>
        /// Returns early on a duplicate pair id, so a repeated exit neither replaces the stored one
        /// nor claims a column.
        /// </summary>
        public static void AddPortalOut(GenericPortal portalData)
        {
            if (PortalOutDictionary.ContainsKey(portalData.PortalPairId)) return;
            PortalOutDictionary.Add(portalData.PortalPairId, portalData);
            // Convert.ToInt32 rounds the float x to the nearest integer rather than truncating, so
            // an x of 2.0 gives column 2.
            int id = Convert.ToInt32(portalData.PositionInBoard.x);
            if (!PortalPairIdAtColumn.ContainsKey(id))
            {
                PortalPairIdAtColumn.Add(id, portalData.PortalPairId);
            }
        }

        public static UnityEngine.Vector2? GetPortalOutPosition(int portalPairId)
        {
            return PortalOutDictionary.ContainsKey(portalPairId) ? PortalOutDictionary[portalPairId].PositionInBoard : (UnityEngine.Vector2?) null;
        }

        public static UnityEngine.Vector2? GetPortalInPosition(int portalPairId)
        {
            return PortalInDictionary.ContainsKey(portalPairId) ? PortalInDictionary[portalPairId].PositionInBoard : (UnityEngine.Vector2?)null;
        }
        /// <summary>
        /// Returns false and queues nothing when the pair has no exit, the exit tile is not a
        /// NormalBoardTile, or its Mid layer already holds a cube. Otherwise it copies the cube
        /// type and status from indices 3 and 4 of the incoming message data.
        /// </summary>
        public static bool WarpCubeOut(List<List<GameScenes.Data.Board.GenericBoardTileData>> tileList, int portalPairId, MessageData messageData)
        {
            if (GetPortalOutPosition(portalPairId) == null) return false;
            var portalOutPos = GetPortalOutPosition(portalPairId).Value;
            // Tiles are indexed row first, so the exit's y picks the row and x the column.
            if (!(tileList[(int)portalOutPos.y][(int)portalOutPos.x] is GameScenes.Data.Board.NormalBoardTile)) return false;
            var normalBoardTileOut = tileList[(int)portalOutPos.y][(int)portalOutPos.x] as GameScenes.Data.Board.NormalBoardTile; 
            if (normalBoardTileOut.GetCubeData(TileLayer.Mid) != null) return false;

            var msg = new MessageData();
            msg.From = (int)Module.PortalManager;
            msg.To = (int)Module.Board;
            msg.EventType = (int)BoardEvents.SpawnCubeToPosition;
            CubeType cubeType = (CubeType)messageData.Data[3];
            GameScenes.Data.GameObject.Cubes.GenericCube.CubeStatus cubeStatus = (GameScenes.Data.GameObject.Cubes.GenericCube.CubeStatus)messageData.Data[4];
            // Payload order is exit position, cube type, pair id, status, and for time bombs a
            // fifth entry with the count read from index 5 of the incoming data.
            var dataList = new List<object>();
            dataList.Add(normalBoardTileOut.PositionInBoard);
            dataList.Add(cubeType);
            dataList.Add(portalPairId);
            dataList.Add(cubeStatus);

            // Time bomb condition
            if (CubeManager.IsTimeBomb(cubeType))
            {
                var timeBombCount = (int)messageData.Data[5];
                dataList.Add(timeBombCount);
            }

            msg.Data = dataList;
            OutputMessageList.Add(msg);
            return true;
        }
    }
}

/*
 * Builds board tile data from comma-separated level symbols, looking each symbol up in
 * BoardSymbolUtil.BoardSymbolDictionary. InitBoardTileFromSymbol picks the tile class from the
 * first symbol that maps to a Tile object and passes the whole symbol list to the matching
 * generator. The normal and objective generators place cubes through CubeManager, register
 * regrowth cages with RegrowCageManager and portals with PortalManager, and the normal generator
 * also spawns walls through WallManager. These placements register with those managers while the
 * tile is being built, so building a tile changes shared game state as well as returning data.
 * Random cubes are weighted by the level's CubeChance list, with each chance point adding one
 * entry to a pick list.
 */
using System;
using System.Collections.Generic;
using GameScenes.Data;
using GameScenes.Data.Board;
using GameScenes.Data.GameObject.Portal;
using GameScenes.Utils.GameObject;
using UnityEngine;

namespace GameScenes.Utils.Board
{
    public static class BoardTileFactory
    {
        /// <summary>
        /// Items are scanned left to right and only the first one that maps to a Tile decides the
        /// result; the full list, including that tile symbol and any cube, portal or wall symbols
        /// before or after it, goes to the generator. For example, "A,B" where A is a cube and B a
        /// tile skips A, chooses by B, and passes both. Returns null when no item names a tile.
        /// </summary>
        public static GenericBoardTileData InitBoardTileFromSymbol(string symbol, int positionX, int positionY, List<BoardData.CubeChance> cubeChanceList)
        {
            var symbolList = new List<string>(symbol.Split(',')) ;
            foreach(string symbolItem in symbolList)
            {
                if (BoardSymbolUtil.BoardSymbolDictionary.ContainsKey(symbolItem))
                {
                    BoardObjectType objectNameItem = BoardSymbolUtil.BoardSymbolDictionary[symbolItem];
                    if (objectNameItem != null)
                    {
                        if (objectNameItem.DataType == BoardObjectType.ObjectType.Tile)
                        {
                            // Tile names are compared in lower case, and a tile name outside these
                            // four cases falls back to a normal tile.
                            switch (objectNameItem.Name.ToLowerInvariant())
                            {
                                case "normalboardtile":
                                    GenericBoardTileData normalBoardTile = new NormalBoardTile();
                                    normalBoardTile = GenerateNormalBoardTileComponent(symbolList.ToArray(), positionX,
                                        positionY, cubeChanceList);
                                    return normalBoardTile;
                                case "emptyboardtile":
                                    GenericBoardTileData emptyBoardTile = new EmptyBoardTile();
                                    emptyBoardTile = GenerateEmptyBoardTileComponent(symbolList.ToArray(), positionX,
                                        positionY);
                                    return emptyBoardTile;
                                case "emptyblockboardtile":
                                    GenericBoardTileData emptyBlockBoardTile = new EmptyBlockBoardTile();
                                    emptyBlockBoardTile = GenerateEmptyBlockBoardTileComponent(symbolList.ToArray(),
                                        positionX, positionY);
                                    return emptyBlockBoardTile;
                                case "objectiveboardtile":
                                    GenericBoardTileData objectiveBoardTile = new ObjectiveBoardTile();
                                    objectiveBoardTile = GenerateObjecttiveTileComponent(symbolList.ToArray(), positionX, positionY, cubeChanceList);
                                    return objectiveBoardTile;
                                default:
                                    GenericBoardTileData _NormalBoardTile = new NormalBoardTile();
                                    _NormalBoardTile = GenerateNormalBoardTileComponent(symbolList.ToArray(), positionX,
                                        positionY, cubeChanceList);
                                    return _NormalBoardTile;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Weighted pick: each CubeChance adds its type GenerateChance times, so chances A:2 and
        /// B:1 give [A, A, B] and A comes back two times in three. Zero or negative chances add
        /// nothing.
        /// </summary>
        public static CubeType GenerateRandomCubeType(List<BoardData.CubeChance> cubeChanceList)
        {
            List<CubeType> generateChanceList = new List<CubeType>();
            foreach (BoardData.CubeChance cubeChance in cubeChanceList)
            {
                for(int i = 0; i < cubeChance.GenerateChance; i++)
                    generateChanceList.Add((CubeType) cubeChance.Type);
            }
            int generateChanceListCount = generateChanceList.Count;
            // The integer Range excludes its upper bound, so the index normally stays below the
            // count. With an empty list the index ends at -1 or 0 and the list access throws.
            int randInd = UnityEngine.Random.Range(0, generateChanceListCount);
            if (randInd >= generateChanceListCount)
                randInd = generateChanceListCount - 1;
            return generateChanceList[randInd];
        }

        /// <summary>
        /// Builds a NormalBoardTile at the given position and applies every component symbol in
        /// order, spawning its cubes, portal and walls. Symbols whose type is not Cube, Portal or
        /// Wall, such as the tile symbol itself, fall through every branch and are ignored.
        /// </summary>
        private static NormalBoardTile GenerateNormalBoardTileComponent(string[] componentSymbol, int positionX, int positionY, List<BoardData.CubeChance> cubeChanceList)
        {
            NormalBoardTile _NormalBoardTile = new NormalBoardTile();
            _NormalBoardTile.PositionInBoard = new Vector2(positionX, positionY);
            // The same weighted pick list as GenerateRandomCubeType, built once per tile so every
            // randomcube symbol on this tile draws from it.
            List<CubeType> generateChanceList = new List<CubeType>();
            foreach (BoardData.CubeChance cubeChance in cubeChanceList)
            {
                for(int i = 0; i < cubeChance.GenerateChance; i++)
                    generateChanceList.Add((CubeType) cubeChance.Type);
            }
		
            foreach (string _ComponentName in componentSymbol)
            {
                string tmpName = "";
                // For a symbol with a dash, the lookup key is everything up to and including the
                // first dash, so "X-12" looks up "X-" while the full "X-12" still reaches the
                // portal factory.
                if (_ComponentName.Contains("-"))
                {
                    tmpName = _ComponentName.Substring(0, _ComponentName.IndexOf('-') + 1);
                }
                else
                {
                    tmpName = _ComponentName;
                }
			
                // There is no ContainsKey check here, so every symbol passed in, after the dash
                // trim, must be a dictionary key.
                BoardObjectType boardObjectTypeItem = BoardSymbolUtil.BoardSymbolDictionary[tmpName];
			
                if (boardObjectTypeItem != null)
                {
                    if (boardObjectTypeItem.DataType == BoardObjectType.ObjectType.Cube)
                    {
                        try
                        {
                            CubeType generateCubeType;
                            // randomcube draws from the weighted list; any other cube name must
                            // match a CubeType member exactly, case included.
                            if (boardObjectTypeItem.Name.ToLowerInvariant() == "randomcube")
                            {
                                int generateChanceListCount = generateChanceList.Count;
                                int randInd = UnityEngine.Random.Range(0, generateChanceListCount);
                                if (randInd >= generateChanceListCount)
                                    randInd = generateChanceListCount - 1;
                                generateCubeType = generateChanceList[randInd];
                            }
                            else
                            {
                                generateCubeType = (CubeType) Enum.Parse(typeof (CubeType), boardObjectTypeItem.Name);
                            }
                            // Cubes from several symbols go to the same tile in symbol order.
                            CubeManager.inst.SpawnCubeInTile(generateCubeType, _NormalBoardTile);
                            if (generateCubeType == CubeType.RegrowthCage)
                            {
                                // A regrowth cage is read back from the tile's Top layer after
                                // spawning and handed to RegrowCageManager.
                                RegrowCageManager.GetInstance().AddCage(_NormalBoardTile.GetCubeData(TileLayer.Top));
                            }
                        }
                        catch (ArgumentException)
                        {
                            Debug.LogError(boardObjectTypeItem.Name + " is not a member of the enumeration.");
                        }
                    }
                    else if (boardObjectTypeItem.DataType == BoardObjectType.ObjectType.Portal)
                    {
                        // The factory receives both the looked-up object name and the full symbol
                        // text, including any part after the dash.
                        GenericPortal genericPortal =
                            GameObjectFactory.CreatePortalObjectFromName(boardObjectTypeItem.Name, _ComponentName);
                        genericPortal.PositionInBoard = _NormalBoardTile.PositionInBoard;
                        _NormalBoardTile.PortalData = genericPortal;
                        // Only PortalIn instances register as entries; every other portal type
                        // registers as an exit.
                        if (genericPortal is PortalIn)
                        {
                            PortalManager.AddPortalIn(genericPortal);
                        }
                        else
                        {
                            PortalManager.AddPortalOut(genericPortal);
                        }
                    }
                    else if ((boardObjectTypeItem.DataType == BoardObjectType.ObjectType.Wall))
                    {
                        // Left and Right of each wall kind share one number, and Top and Buttom
                        // share another. Trap walls pass an extra 1, and the "close" variants also
                        // pass true. A wall name not listed here spawns nothing.
                        switch (boardObjectTypeItem.Name.ToLowerInvariant())
                        {
                            case "wallleft1":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Left, 41);
                                break;
                            case "wallright1":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Right, 41);
                                break;
                            case "wallupper1":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Top, 40);
                                break;
                            case "walldown1":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Buttom, 40);
                                break;
                            case "wallleft2":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Left, 43);
                                break;
                            case "wallright2":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Right, 43);
                                break;
                            case "wallupper2":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Top, 42);
                                break;
                            case "walldown2":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Buttom, 42);
                                break;
                            case "indeswallleft":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Left, 46);
                                break;
                            case "indeswallright":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Right, 46);
                                break;
                            case "indeswallupper":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Top, 45);
                                break;
                            case "indeswalldown":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Buttom, 45);
                                break;
                            
                            case "trapwallleftopen":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Left, 48, 1);
                                break;
                            case "trapwallrightopen":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Right, 48, 1);
                                break;
                            case "trapwallupperopen":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Top, 47, 1);
                                break;
                            case "trapwalldownopen":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Buttom, 47, 1);
                                break;
                            
                            case "trapwallleftclose":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Left, 48, 1, true);
                                break;
                            case "trapwallrightclose":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Right, 48, 1, true);
                                break;
                            case "trapwallupperclose":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Top, 47, 1, true);
                                break;
                            case "trapwalldownclose":
                                WallManager.SpawnWallInGrid(CubeManager.inst.SpawnWall, _NormalBoardTile.PositionInBoard, WallManager.WallSide.Buttom, 47, 1, true);
                                break;
                        }
                    }
                }
            }
            return _NormalBoardTile;
        }
        
        /// <summary>
        /// Same steps as GenerateNormalBoardTileComponent but on an ObjectiveBoardTile, returned as
        /// a NormalBoardTile, so ObjectiveBoardTile derives from it. There is no Wall branch, so
        /// wall symbols on an objective tile are ignored.
        /// </summary>
        private static NormalBoardTile GenerateObjecttiveTileComponent(string[] componentSymbol, int positionX, int positionY, List<BoardData.CubeChance> cubeChanceList)
        {
            ObjectiveBoardTile _NormalBoardTile = new ObjectiveBoardTile();
            _NormalBoardTile.PositionInBoard = new Vector2(positionX, positionY);
            List<CubeType> generateChanceList = new List<CubeType>();
            foreach (BoardData.CubeChance cubeChance in cubeChanceList)
            {
                for(int i = 0; i < cubeChance.GenerateChance; i++)
                    generateChanceList.Add((CubeType) cubeChance.Type);
            }
		
            foreach (string _ComponentName in componentSymbol)
            {
                string tmpName = "";
                if (_ComponentName.Contains("-"))
                {
                    tmpName = _ComponentName.Substring(0, _ComponentName.IndexOf('-') + 1);
                }
                else
                {
                    tmpName = _ComponentName;
                }
			
                // As in the normal generator, each trimmed symbol must already be a key of the
                // dictionary.
                BoardObjectType boardObjectTypeItem = BoardSymbolUtil.BoardSymbolDictionary[tmpName];
			
                if (boardObjectTypeItem != null)
                {
                    if (boardObjectTypeItem.DataType == BoardObjectType.ObjectType.Cube)
                    {
                        try
                        {
                            CubeType generateCubeType;
                            if (boardObjectTypeItem.Name.ToLowerInvariant() == "randomcube")
                            {
                                int generateChanceListCount = generateChanceList.Count;
                                int randInd = UnityEngine.Random.Range(0, generateChanceListCount);
                                if (randInd >= generateChanceListCount)
                                    randInd = generateChanceListCount - 1;
                                generateCubeType = generateChanceList[randInd];
                            }
                            else
                            {
                                generateCubeType = (CubeType) Enum.Parse(typeof (CubeType), boardObjectTypeItem.Name);
                            }
                            // Cubes are spawned into the objective tile itself, so objective tiles
                            // can start with cubes like normal ones.
                            CubeManager.inst.SpawnCubeInTile(generateCubeType, _NormalBoardTile);
                            if (generateCubeType == CubeType.RegrowthCage)
                            {
                                RegrowCageManager.GetInstance().AddCage(_NormalBoardTile.GetCubeData(TileLayer.Top));
                            }
                        }
                        catch (ArgumentException)
                        {
                            Debug.LogError(boardObjectTypeItem.Name + " is not a member of the enumeration.");
                        }
                    }
                    else if (boardObjectTypeItem.DataType == BoardObjectType.ObjectType.Portal)
                    {
                        GenericPortal genericPortal =
                            GameObjectFactory.CreatePortalObjectFromName(boardObjectTypeItem.Name, _ComponentName);
                        genericPortal.PositionInBoard = _NormalBoardTile.PositionInBoard;
                        // A later portal symbol on the same tile replaces PortalData, but the
                        // earlier portal stays registered with PortalManager.
                        _NormalBoardTile.PortalData = genericPortal;
                        if (genericPortal is PortalIn)
                        {
                            PortalManager.AddPortalIn(genericPortal);
                        }
                        else
                        {
                            PortalManager.AddPortalOut(genericPortal);
                        }
                    }
                }
            }
            return _NormalBoardTile;
        }

        /// <summary>
        /// Empty tiles take only a position; the component symbols are accepted but ignored, so no
        /// cube, portal or wall is placed.
        /// </summary>
        private static EmptyBoardTile GenerateEmptyBoardTileComponent(string[] componentSymbol, int positionX, int positionY)
        {
            EmptyBoardTile _EmptyBoardTile = new EmptyBoardTile();
            _EmptyBoardTile.PositionInBoard = new Vector2(positionX, positionY);
            return _EmptyBoardTile;
        }
        
        /// <summary>
        /// Like GenerateEmptyBoardTileComponent but producing an EmptyBlockBoardTile, again
        /// ignoring every component symbol.
        /// </summary>
        private static EmptyBlockBoardTile GenerateEmptyBlockBoardTileComponent(string[] componentSymbol, int positionX, int positionY)
        {
            EmptyBlockBoardTile _EmptyBoardTile = new EmptyBlockBoardTile();
            _EmptyBoardTile.PositionInBoard = new Vector2(positionX, positionY);
            return _EmptyBoardTile;
        }
        
        
    }
}

/*
 * Works out which tiles a board tile's piece may move to and which tiles block movement.
 * GetTrimMoveRange returns the available-tile list from a precomputed MoveRangeData. For a
 * NormalBoardTile it also walks up to range steps north, south, west and east through the
 * unavailable tiles, using IsObstacle to pick out the blocking ones. IsObstacle and
 * IsObstacleOrEmptyNormalTile each judge a single tile from its Mid and Top cube layers and the
 * movable flag in CubeManager's cube config. The second also treats an empty Mid layer, and input
 * the tutorial rejects, as blocking.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using GameScenes.Data.Board;
public class MoveRangeCalculationUtil 
{
    /// <summary>
    /// Returns the path's available tile list. For example, if originalMoveRangePath lists three
    /// available tiles, those same three tiles come back.
    /// </summary>
    public static List<GenericBoardTileData> GetTrimMoveRange(GenericBoardTileData originalTile, int range, MoveRangeData originalMoveRangePath)
    {
        List<GenericBoardTileData> result = new List<GenericBoardTileData>();
        // Assigning the reference makes the returned list the path's own list, so a caller that
        // edits it also edits originalMoveRangePath.
        result = originalMoveRangePath.AvaliableMoveTileList;

        #region range for not leaf maggot
        if (originalTile is NormalBoardTile) 
        {
            // PositionInBoard.x is used as the column and y as the row. Both are truncated to int
            // and then rebuilt into the Vector2 positions compared below.
            int column = (int)originalTile.PositionInBoard.x;
            int row = (int)originalTile.PositionInBoard.y;
            List<GenericBoardTileData> moveRangeNorth = new List<GenericBoardTileData>();
            List<GenericBoardTileData> moveRangeSouth = new List<GenericBoardTileData>();

            GenericBoardTileData nearestObstacleNorth = null;
            GenericBoardTileData nearestObstacleSouth = null;
            GenericBoardTileData nearestObstacleWest = null;
            GenericBoardTileData nearestObstacleEast = null;

            // Steps i = 1..range toward lower rows and skips rows below 0. Only tiles in
            // UnavaliableMoveTileList are checked, and a later match overwrites an earlier one:
            // with range 3 and obstacles at row-1 and row-3, the variable ends on the row-3 tile.
            for (int i = 1; i <= range; i++)
            {
                if (row - i >= 0) 
                {
                    Vector2 checkPos = new Vector2(column, row - i);
                    GenericBoardTileData checkTile = originalMoveRangePath.UnavaliableMoveTileList.FirstOrDefault(t => t.PositionInBoard == checkPos);
                    if (checkTile != null)
                    {
                        if (IsObstacle(checkTile))
                        {
                            nearestObstacleNorth = checkTile;
                        }
                    }
                }
            }
            for (int i = 1; i <= range; i++) 
            {
                // Rows are bounded at 6 inclusive, so with row 5 and range 3 only row 6 is
                // checked.
                if (row + i <= 6) 
                {
                    Vector2 checkPos = new Vector2(column, row + i);
                    GenericBoardTileData checkTile = originalMoveRangePath.UnavaliableMoveTileList.FirstOrDefault(t => t.PositionInBoard == checkPos);
                    if (checkTile != null)
                    {
                        if (IsObstacle(checkTile))
                        {
                            nearestObstacleSouth = checkTile;
                        }
                    }
                }
            }

            for (int i = 1; i <= range; i++) 
            {
                if (column - i >= 0) 
                {
                    Vector2 checkPos = new Vector2(column - i, row);
                    GenericBoardTileData checkTile = originalMoveRangePath.UnavaliableMoveTileList.FirstOrDefault(t => t.PositionInBoard == checkPos);
                    if (checkTile != null)
                    {
                        if (IsObstacle(checkTile))
                        {
                            nearestObstacleWest = checkTile;
                        }
                    }
                }
            }
            for (int i = 1; i <= range; i++) 
            {
                // Columns are bounded at 5 inclusive here, and at 0 in the west scan above.
                if (column + i <= 5) 
                {
                    Vector2 checkPos = new Vector2(column + i, row);
                    GenericBoardTileData checkTile = originalMoveRangePath.UnavaliableMoveTileList.FirstOrDefault(t => t.PositionInBoard == checkPos);
                    if (checkTile != null)
                    {
                        if (IsObstacle(checkTile))
                        {
                            nearestObstacleEast = checkTile;
                        }
                    }
                }
            }
        }
        #endregion
        return result;
    }
    /// <summary>
    /// A tile that is neither NormalBoardTile nor ObjectiveBoardTile always blocks. Otherwise an
    /// empty Mid layer is open and a Mid cube whose config is not movable blocks. A movable Mid
    /// cube blocks only when the Top layer holds a cube.
    /// </summary>
    public static bool IsObstacle(GenericBoardTileData tile)
    {
        if (tile is NormalBoardTile || tile is ObjectiveBoardTile) 
        {
            NormalBoardTile nbt = (NormalBoardTile)tile;
            if (nbt.GetCubeData(TileLayer.Mid) != null) 
            {
                // The Mid cube's type selects its entry in CubeManager's config list, which
                // supplies IsMovable.
                CubeConfig config = CubeManager.inst.cubeConfigList[nbt.GetCubeData(TileLayer.Mid).Type];
                if (config.IsMovable)
                {
                    if (tile.GetCubeData(TileLayer.Top) != null)
                        return true;
                    else
                        return false;
                }
                else
                    return true;
            }
            else
                return false;
        }
        else
            return true;
    }

    /// <summary>
    /// Follows the same rules as IsObstacle, except that an empty Mid layer counts as blocking and
    /// a filled tile blocks whenever the tutorial rejects input on it.
    /// </summary>
    public static bool IsObstacleOrEmptyNormalTile(GenericBoardTileData tile)
    {
        if (tile is NormalBoardTile || tile is ObjectiveBoardTile) 
        {
            NormalBoardTile nbt = (NormalBoardTile)tile;
            if (nbt.GetCubeData(TileLayer.Mid) != null)
            {
                // The tutorial key is "Level" plus the selected level id plus "GamePlay", so level
                // 4 gives "Level4GamePlay". This check runs before the movable test, so a rejected
                // tile blocks whatever cube it holds.
                if (!TutorialManager.inst.IsInputValid("Level" + LevelDataManager.GetSelectedLevelData().id + "GamePlay", tile.TileName))
                {
                    return true;
                }
                CubeConfig config = CubeManager.inst.cubeConfigList[nbt.GetCubeData(TileLayer.Mid).Type];
                if (config.IsMovable)
                {
                    if (tile.GetCubeData(TileLayer.Top) != null)
                        return true;
                    else
                        return false;
                }
                else
                    return true;
            }
            else
                return true;
        }
        else
            return true;
    }
}

/*
 * Stores board walls in two grids of edge slots: horizontal walls in rows keyed 0–7 with six slots
 * each, and vertical walls in rows keyed 0–6 with seven slots each. Each slot is null or holds one
 * GenericWall. Cells map to slots through ConvertBoardPositionInToGridPosition, which shifts
 * bottom and right sides by one, so the wall between two neighbouring cells has a single slot.
 * GetWallsTowardToDirection rebuilds a shared scratch list on every call. GetWallsFromDirection
 * keeps a per-cell, per-direction copy in wallCached until ClearCachData; adding or removing walls
 * does not touch that cache.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GridData
{
    /// <summary>
    /// Sizes of the preallocated grids: init creates exactly this many rows and slots, and the
    /// existence checks treat positions outside them as having no wall.
    /// </summary>
    public const  int                          HORIZON_MAX_WIDTH  = 6;
    public const  int                          HORIZON_MAX_HEIGHT = 8;
    public const  int                          VERTICAL_MAX_WIDTH = 7;
    public const  int                          VERTICAL_MAX_HEIGHT = 7;

    /// <summary>
    /// Keyed by row index, each value is a fixed-length row. Horizontal slot (x, y) is both the top
    /// edge of cell (x, y) and the bottom edge of cell (x, y-1).
    /// </summary>
    public        Dictionary<int, List<GenericWall>> HorizontalWall;
    /// <summary>
    /// Vertical slot (x, y) is both the left edge of cell (x, y) and the right edge of cell (x-1,
    /// y).
    /// </summary>
    public        Dictionary<int, List<GenericWall>> VerticalWall;
    
    /// <summary>
    /// Cache for GetWallsFromDirection, indexed [x, y*10 + direction value]. Nine columns and 90
    /// entries leave room for y up to 8 with direction values 0–9.
    /// </summary>
    List<GenericWall>[,]     wallCached;
    /// <summary>
    /// Scratch buffers shared by both wall queries. Each query clears them first, so a list
    /// returned by GetWallsTowardToDirection is overwritten by the next query of either kind.
    /// </summary>
    List<GenericWall> wallList = new List<GenericWall>();
    List<Vector2> gridPositionForHorizonWall = new List<Vector2>();
    List<Vector2> gridPositionForVerticalWall = new List<Vector2>();

    public GridData()
    {
        init();
    }

    /// <summary>
    /// Takes slot coordinates, not cell coordinates, so convert first; the side only picks which
    /// grid is written. An occupied slot is left unchanged, so the first wall stored there wins.
    /// Coordinates must lie inside the grid, because outside it the existence check answers false
    /// and the indexed write is still reached.
    /// </summary>
    public void AddWallDataToPosition(int gridPositionX, int gridPositionY, WallManager.WallSide direction, GenericWall wallData)
    {
        if (direction == WallManager.WallSide.Buttom || direction == WallManager.WallSide.Top)
        {
            if (!IsHorizontalWallExistAtGridPosition(gridPositionX, gridPositionY))
            {
                HorizontalWall[gridPositionY][gridPositionX] = wallData;
            }
        }
        else if (direction == WallManager.WallSide.Left || direction == WallManager.WallSide.Right)
        {
            if (!IsVerticalWallExistAtGridPosition(gridPositionX, gridPositionY))
            {
                VerticalWall[gridPositionY][gridPositionX] = wallData;
            }
        }
    }

    /// <summary>
    /// Answers for the slot rather than the side: Top and Buttom read the same horizontal grid, so
    /// for slot (2,4) both report the same wall.
    /// </summary>
    public bool CheckIsThisWallAlreadyExist(int gridPositionX, int gridPositionY, WallManager.WallSide direction)
    {
        if (direction == WallManager.WallSide.Buttom || direction == WallManager.WallSide.Top)
        {
            if (IsHorizontalWallExistAtGridPosition(gridPositionX, gridPositionY))
                return true;
        }
        else if (direction == WallManager.WallSide.Left || direction == WallManager.WallSide.Right)
        {
            if (IsVerticalWallExistAtGridPosition(gridPositionX, gridPositionY))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Example: cell (2,3) with Buttom gives slot (2,4), the same slot that Top of cell (2,4)
    /// gives, and Right gives (3,3). Top and Left return the cell position unchanged.
    /// </summary>
    public Vector2 ConvertBoardPositionInToGridPosition(Vector2 boardPosition, WallManager.WallSide direction)
    {
        float x = boardPosition.x;
        float y = boardPosition.y;

        if (direction == WallManager.WallSide.Buttom)
        {
            ++y;
        }
        else if (direction == WallManager.WallSide.Right)
        {
            ++x;
        }

        Vector2 gridPosition = new Vector2(x, y);

        return gridPosition;
    }

    /// <summary>
    /// A missing row key, or an x at or beyond the row length, gives false instead of an exception.
    /// </summary>
    public bool IsHorizontalWallExistAtGridPosition(int gridPosX, int gridPosY)
    {
        if (HorizontalWall.ContainsKey(gridPosY))
        {
            if (HorizontalWall[gridPosY].Count > gridPosX)
            {
                if (HorizontalWall[gridPosY][gridPosX] != null)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same bounds checks on the vertical grid.
    /// </summary>
    public bool IsVerticalWallExistAtGridPosition(int gridPosX, int gridPosY)
    {
        if (VerticalWall.ContainsKey(gridPosY))
        {
            if (VerticalWall[gridPosY].Count > gridPosX)
            {
                if (VerticalWall[gridPosY][gridPosX] != null)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// For a straight direction, collects the wall on that side plus both walls across it: Left or
    /// Right also checks top and bottom, and Top or Buttom also checks left and right. For a
    /// diagonal, it checks the two sides that form it. Horizontal hits come first. Example: cell
    /// (1,1) toward Left checks horizontal slots (1,1) and (1,2) and vertical slot (1,1). The
    /// result is the shared wallList and is not cached.
    /// </summary>
    public List<GenericWall> GetWallsTowardToDirection(Vector2 positionInBoard, WallManager.DirectionFromBoardPosition direction)
    {
        wallList.Clear();

        gridPositionForHorizonWall.Clear();
        gridPositionForVerticalWall.Clear();

        if (direction == WallManager.DirectionFromBoardPosition.Left || direction == WallManager.DirectionFromBoardPosition.Right)
        {
            if (direction == WallManager.DirectionFromBoardPosition.Left)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Left));
            }
            else
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Right));
            }

            gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Top));
            gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Buttom));
        }
        else if (direction == WallManager.DirectionFromBoardPosition.Top || direction == WallManager.DirectionFromBoardPosition.Buttom)
        {
            if (direction == WallManager.DirectionFromBoardPosition.Top)
            {
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Top));
            }
            else
            {
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Buttom));
            }


            gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Left));
            gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Right));
        }
        else
        {
            if (direction == WallManager.DirectionFromBoardPosition.TopLeft)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Left));
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Top));
            }
            else if (direction == WallManager.DirectionFromBoardPosition.TopRight)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Right));
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Top));
            }
            else if (direction == WallManager.DirectionFromBoardPosition.ButtomLeft)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Left));
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Buttom));
            }
            else if (direction == WallManager.DirectionFromBoardPosition.ButtomRight)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Right));
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Buttom));
            }
        }

        // Slots are cast back to int; the conversion only adds whole steps, so whole-number cells
        // stay exact.
        foreach (Vector2 gridHorizontalPosition in gridPositionForHorizonWall)
        {
            if (IsHorizontalWallExistAtGridPosition((int) gridHorizontalPosition.x, (int) gridHorizontalPosition.y))
            {
                wallList.Add(getHorizonwallAtPosition((int)gridHorizontalPosition.x, (int)gridHorizontalPosition.y));
            }
        }

        foreach (Vector2 gridVerticalPosition in gridPositionForVerticalWall)
        {
            if (IsVerticalWallExistAtGridPosition((int)gridVerticalPosition.x, (int)gridVerticalPosition.y))
            {
                wallList.Add(getVerticalwallAtPosition((int)gridVerticalPosition.x, (int)gridVerticalPosition.y));
            }
        }

        return wallList;
    }

    /// <summary>
    /// Unlike GetWallsTowardToDirection, a straight direction here checks only the wall on that
    /// side. A cached list, even an empty one, is returned as it is, so walls added or removed
    /// later show up only after ClearCachData.
    /// </summary>
    public List<GenericWall> GetWallsFromDirection(Vector2 positionInBoard, WallManager.DirectionFromBoardPosition direction)
    {
        // Example: cell (3,2) with a direction of value 4 uses entry [3, 24]. x must stay below 9
        // and y*10 + direction below 90 to land inside the array.
        List<GenericWall> cachedWall = wallCached[(int)positionInBoard.x,(int)(positionInBoard.y*10) + (int)direction];

        if(cachedWall != null)
        {
            return cachedWall;
        }

        wallList.Clear();

        gridPositionForHorizonWall.Clear();
        gridPositionForVerticalWall.Clear();

        if (direction == WallManager.DirectionFromBoardPosition.Left || direction == WallManager.DirectionFromBoardPosition.Right)
        {
            if (direction == WallManager.DirectionFromBoardPosition.Left)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Left));
            }
            else
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Right));
            }
        }
        else if (direction == WallManager.DirectionFromBoardPosition.Top || direction == WallManager.DirectionFromBoardPosition.Buttom)
        {
            if (direction == WallManager.DirectionFromBoardPosition.Top)
            {
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Top));
            }
            else
            {
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Buttom));
            }

        }
        else
        {
            if (direction == WallManager.DirectionFromBoardPosition.TopLeft)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Left));
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Top));
            }
            else if (direction == WallManager.DirectionFromBoardPosition.TopRight)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Right));
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Top));
            }
            else if (direction == WallManager.DirectionFromBoardPosition.ButtomLeft)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Left));
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Buttom));
            }
            else if (direction == WallManager.DirectionFromBoardPosition.ButtomRight)
            {
                gridPositionForVerticalWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Right));
                gridPositionForHorizonWall.Add(ConvertBoardPositionInToGridPosition(positionInBoard, WallManager.WallSide.Buttom));
            }
        }

        foreach (Vector2 gridHorizontalPosition in gridPositionForHorizonWall)
        {
            if (IsHorizontalWallExistAtGridPosition((int)gridHorizontalPosition.x, (int)gridHorizontalPosition.y))
            {
                wallList.Add(getHorizonwallAtPosition((int)gridHorizontalPosition.x, (int)gridHorizontalPosition.y));
            }
        }

        foreach (Vector2 gridVerticalPosition in gridPositionForVerticalWall)
        {
            if (IsVerticalWallExistAtGridPosition((int)gridVerticalPosition.x, (int)gridVerticalPosition.y))
            {
                wallList.Add(getVerticalwallAtPosition((int)gridVerticalPosition.x, (int)gridVerticalPosition.y));
            }
        }

        // A copy is cached because wallList is reused on every call. The cached copy is returned
        // on both a cache miss and a hit.
        List<GenericWall> cached;
        if (wallCached[(int)positionInBoard.x, (int)(positionInBoard.y * 10) + (int)direction] == null)
        {
            cached = new List<GenericWall>();
            cached.AddRange(wallList);

            wallCached[(int)positionInBoard.x, (int)(positionInBoard.y * 10) + (int)direction] = cached;
        }

        // Every caller gets the same list instance for this cell and direction, so changing the
        // returned list changes the cache.
        return wallCached[(int)positionInBoard.x, (int)(positionInBoard.y * 10) + (int)direction];
    }

    /// <summary>
    /// Lazy iterator: walls are yielded as enumeration advances, the horizontal grid first and then
    /// the vertical one, and empty slots are skipped.
    /// </summary>
    public IEnumerable<GenericWall> GetAllWalls()
    {
        foreach (int gridPosY in HorizontalWall.Keys)
        {
            foreach (GenericWall wallObj in HorizontalWall[gridPosY])
            {
                if (wallObj != null)
                {
                    yield return wallObj;
                }
            }
        }

        foreach (int gridPosY in VerticalWall.Keys)
        {
            foreach (GenericWall wallObj in VerticalWall[gridPosY])
            {
                if (wallObj != null)
                {
                    yield return wallObj;
                }
            }
        }
    }

    /// <summary>
    /// Finds the slot holding this wall by == and empties it, stopping at the first match;
    /// horizontal rows are searched first. A null argument, or a wall that is not stored, does
    /// nothing. wallCached is left untouched.
    /// </summary>
    public void DeleteWallDataFromWallObject(GenericWall wallData)
    {
        if (wallData != null)
        {
            foreach (int gridPosY in HorizontalWall.Keys)
            {
                for (int i = 0; i < HorizontalWall[gridPosY].Count; i++)
                {
                    if (HorizontalWall[gridPosY][i] != null)
                    {
                        if (HorizontalWall[gridPosY][i] == wallData)
                        {
                            HorizontalWall[gridPosY][i] = null;
                            return;
                        }
                    }
                }
            }

            foreach (int gridPosY in VerticalWall.Keys)
            {
                for (int i = 0; i < VerticalWall[gridPosY].Count; i++)
                {
                    if (VerticalWall[gridPosY][i] != null)
                    {
                        if (VerticalWall[gridPosY][i] == wallData)
                        {
                            VerticalWall[gridPosY][i] = null;
                            return;
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Matches by WallDirection and PositionInGrid rather than by identity, so a separate object
    /// describing a wall resolves to the instance held in the grid. Horizontal rows are searched
    /// first, and null is returned for null input or when nothing matches.
    /// </summary>
    public GenericWall GetUpdateWallDataBaseFromParameter(GenericWall wallData)
    {
        if (wallData != null)
        {
            foreach (int gridPosY in HorizontalWall.Keys)
            {
                GenericWall wallObj = HorizontalWall[gridPosY].FirstOrDefault(wall => wall != null && wall.WallDirection == wallData.WallDirection && wall.PositionInGrid == wallData.PositionInGrid);
                if (wallObj != null)
                {
                    return wallObj;
                }
            }

            foreach (int gridPosY in VerticalWall.Keys)
            {
                GenericWall wallObj = VerticalWall[gridPosY].FirstOrDefault(wall => wall != null && wall.WallDirection == wallData.WallDirection && wall.PositionInGrid == wallData.PositionInGrid);
                if (wallObj != null)
                {
                    return wallObj;
                }
            }
        }

        return null;
    }

    #region Private Function

    /// <summary>
    /// Replaces the whole cache with an empty array of the same 9 by 90 shape, so the next
    /// GetWallsFromDirection calls rebuild from the current grids.
    /// </summary>
    public void ClearCachData()
    {
        wallCached = new List<GenericWall>[9, 90];
    }

    /// <summary>
    /// Fills every row with nulls up front so AddWallDataToPosition can write by index; rows are
    /// keyed 0 to HORIZON_MAX_HEIGHT-1 and 0 to VERTICAL_MAX_HEIGHT-1.
    /// </summary>
    void init()
    {
        HorizontalWall = new Dictionary<int, List<GenericWall>>();
        VerticalWall = new Dictionary<int, List<GenericWall>>();
        wallCached = new List<GenericWall>[9, 90];

        for (int horizonY = 0; horizonY < HORIZON_MAX_HEIGHT; ++horizonY)
        {
            List<GenericWall> horizonalWallList = new List<GenericWall>();
            for (int horizonX = 0; horizonX < HORIZON_MAX_WIDTH; ++horizonX)
            {
                horizonalWallList.Add(null);
            }

            HorizontalWall.Add(horizonY, horizonalWallList);
        }

        for (int verticalY = 0; verticalY < VERTICAL_MAX_HEIGHT; ++verticalY)
        {
            List<GenericWall> verticalWallList = new List<GenericWall>();
            for (int verticalX = 0; verticalX < VERTICAL_MAX_WIDTH; ++verticalX)
            {
                verticalWallList.Add(null);
            }

            VerticalWall.Add(verticalY, verticalWallList);
        }
    }

    /// <summary>
    /// Same bounds checks as IsHorizontalWallExistAtGridPosition; returns the slot's content, which
    /// may be null, or null outside the grid.
    /// </summary>
    GenericWall getHorizonwallAtPosition(int gridPosX, int gridPosY)
    {
        if (HorizontalWall.ContainsKey(gridPosY))
        {
            if (HorizontalWall[gridPosY].Count > gridPosX)
            {
                return HorizontalWall[gridPosY][gridPosX];
            }
        }

        return null;
    }

    GenericWall getVerticalwallAtPosition(int gridPosX, int gridPosY)
    {
        if (VerticalWall.ContainsKey(gridPosY))
        {
            if (VerticalWall[gridPosY].Count > gridPosX)
            {
                return VerticalWall[gridPosY][gridPosX];
            }
        }

        return null;
    }


    #endregion
}

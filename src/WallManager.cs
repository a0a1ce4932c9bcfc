/*
 * Holds the board's walls in a GridData instance and answers which walls lie on a side of a board
 * cell or between two cells. Init must run first, since the grid, the destroy list and the scratch
 * list start null. Walls are created through a caller-supplied SpawnWallDelegate and then
 * registered in the grid. Bombs queue walls with AddWallDataToDestroyList, and
 * DestroyAllWallInDestroyList later removes them from the grid and passes each one to a
 * caller-supplied despawn callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class WallManager
{
    /// <summary>
    /// Callback used by DestroyAllWallInDestroyList to remove the wall object after its grid entry
    /// is deleted.
    /// </summary>
    public delegate void DespawnWallData(GenericWall wallData);
    /// <summary>
    /// Walls queued for removal, grouped by the board position of the bomb that hit them.
    /// </summary>
    static Dictionary<Vector2, List<GenericWall>> destroyWallList;

    public static GridData BoardGridData { get; private set; }

    /// <summary>
    /// Scratch list reused by GetWallAtDirection so each call avoids allocating a new list; its
    /// contents are meaningful only during that call.
    /// </summary>
    static List<GenericWall> wallListForGetWallAtDirection;

    /// <summary>
    /// The diagonal values and None are produced by GetDirecionFromPosition; the surrounding-wall
    /// queries use only Left, Right, Top and Buttom.
    /// </summary>
    public enum DirectionFromBoardPosition
    {
        Left,
        Right,
        Top,
        Buttom,
        TopLeft,
        TopRight,
        ButtomLeft,
        ButtomRight,
        None
    }

    public enum WallSide
    {
        Left,
        Right,
        Top,
        Buttom
    }

    /// <summary>
    /// Creates and returns a wall object for a grid position and side; the manager then records the
    /// returned wall in the grid.
    /// </summary>
    public delegate GenericWall SpawnWallDelegate(int cubeType, Vector2 positionInGrid, WallSide direction, int trapToggleFrequency, bool startWithTrapOn);

    public static void Init()
    {
        BoardGridData = new GridData();
        destroyWallList = new Dictionary<Vector2, List<GenericWall>>();
        wallListForGetWallAtDirection = new List<GenericWall>();
    }

    /// <summary>
    /// Converts a board cell and side into grid coordinates and returns without spawning when a
    /// wall already sits there on that side. For trap walls it starts the trap animation so their
    /// initial state is visible.
    /// </summary>
    public static void SpawnWallInGrid(SpawnWallDelegate spawnWall,
        Vector2 positionInBoard, WallSide direction, int cubeType, int trapToggleFrequency = 0, bool startWithTrapOn = false)
    {
        var newPosition = BoardGridData.ConvertBoardPositionInToGridPosition(positionInBoard, direction);
        if (BoardGridData.CheckIsThisWallAlreadyExist((int)newPosition.x, (int)newPosition.y, direction)) return;
        var wall = spawnWall(cubeType, newPosition, direction, trapToggleFrequency, startWithTrapOn);
        if (CubeManager.IsTrapWall(wall.Type)) wall.PlayTrapAnimation(startWithTrapOn);
        BoardGridData.AddWallDataToPosition((int)newPosition.x, (int)newPosition.y, direction, wall);
    }

    /// <summary>
    /// Takes grid coordinates directly, so no conversion happens. Unlike SpawnWallInGrid, it plays
    /// no trap animation, and it returns null when the spot is already taken.
    /// </summary>
    public static GenericWall SpawnWallInGridPosition(SpawnWallDelegate spawnWall,
        Vector2 gridPosition, WallSide direction, int cubeType, int trapToggleFrequency, bool startWithTrapOn)
    {
        if (BoardGridData.CheckIsThisWallAlreadyExist((int)gridPosition.x, (int)gridPosition.y, direction)) return null;
        var wall = spawnWall(cubeType, gridPosition, direction, trapToggleFrequency, startWithTrapOn);
        BoardGridData.AddWallDataToPosition((int)gridPosition.x, (int)gridPosition.y, direction, wall);
        return wall;
    }

    /// <summary>
    /// Lazy iterator that reads the grid only when the caller enumerates it, in the order left,
    /// right, top, bottom.
    /// </summary>
    public static IEnumerable<GenericWall> GetSurroundWallsAtBoardPosition(Vector2 positionInBoard)
    {
        // Left
        foreach (
            var wall in
                BoardGridData.GetWallsFromDirection(positionInBoard, DirectionFromBoardPosition.Left))
        {
            yield return wall;
        }
        // Right
        foreach (
            var wall in
                BoardGridData.GetWallsFromDirection(positionInBoard, DirectionFromBoardPosition.Right))
        {
            yield return wall;
        }
        // Top
        foreach (
            var wall in
                BoardGridData.GetWallsFromDirection(positionInBoard, DirectionFromBoardPosition.Top))
        {
            yield return wall;
        }

        // Buttom
        foreach (
            var wall in
                BoardGridData.GetWallsFromDirection(positionInBoard, DirectionFromBoardPosition.Buttom))
        {
            yield return wall;
        }
    }

    /// <summary>
    /// Totals the same four sides as GetSurroundWallsAtBoardPosition, without building an
    /// enumeration.
    /// </summary>
    public static int CountSurroundWallsAtBoardPosition(Vector2 positionInBoard)
    {
        // Left
        var counter = BoardGridData.GetWallsFromDirection(positionInBoard, DirectionFromBoardPosition.Left).Count;
        // Right
        counter += BoardGridData.GetWallsFromDirection(positionInBoard, DirectionFromBoardPosition.Right).Count;
        // Top
        counter += BoardGridData.GetWallsFromDirection(positionInBoard, DirectionFromBoardPosition.Top).Count;
        // Buttom
        counter += BoardGridData.GetWallsFromDirection(positionInBoard, DirectionFromBoardPosition.Buttom).Count;
        return counter;
    }

    public static IEnumerable<GenericWall> GetAllWallDataInGrid()
    {
        return BoardGridData.GetAllWalls();
    }

    /// <summary>
    /// Gets the wall data at specific position and direction.
    /// </summary>
    /// <returns>The wall data at direction.</returns>
    /// <param name="positionInBoard">Position in board.</param>
    /// <param name="direction">Direction.</param>
    public static GenericWall GetWallAtDirection(Vector2 positionInBoard,
        DirectionFromBoardPosition direction)
    {
        // Cleared first so walls from an earlier call never appear in this result.
        wallListForGetWallAtDirection.Clear();
        wallListForGetWallAtDirection.AddRange(BoardGridData.GetWallsFromDirection(positionInBoard, direction));
        // Only the first wall found on that side is considered.
        if (wallListForGetWallAtDirection.Count > 0)
        {
            var w = wallListForGetWallAtDirection[0];
            // A trap wall whose trap is off is reported as no wall, so it does not block.
            if (w.HasTrap && !w.IsTrapOn) return null;
            return w;
        }
        return null;
    }

    /// <summary>
    /// Gets the wall data at specific position and direction.
    /// </summary>
    /// <returns>The wall data at direction.</returns>
    /// <param name="positionInBoard">Position in board.</param>
    /// <param name="direction">Direction.</param>
    public static IEnumerable<GenericWall> GetWallsAtDirection(Vector2 positionInBoard,
        DirectionFromBoardPosition direction)
    {
        foreach (
            var wall in
                BoardGridData.GetWallsFromDirection(positionInBoard, direction))
        {
            yield return wall;
        }
    }

    public static IEnumerable<GenericWall> GetWallsTowardDirection(Vector2 positionInBoard,
        DirectionFromBoardPosition direction)
    {
        foreach (
            var wall in
                BoardGridData.GetWallsTowardToDirection(positionInBoard, direction))
        {
            yield return wall;
        }
    }

    /// <summary>
    /// A smaller y counts as Top, so y grows downward. For origin (2,3) and end (1,2), x and y both
    /// fall, giving TopLeft; identical positions give None.
    /// </summary>
    public static DirectionFromBoardPosition GetDirecionFromPosition(Vector2 originPosition,
        Vector2 endPosition)
    {
        if (originPosition.x > endPosition.x)
        {
            if (originPosition.y > endPosition.y)
            {
                return DirectionFromBoardPosition.TopLeft;
            }
            if (originPosition.y < endPosition.y)
            {
                return DirectionFromBoardPosition.ButtomLeft;
            }

            return DirectionFromBoardPosition.Left;
        }
        if (originPosition.x < endPosition.x)
        {
            if (originPosition.y > endPosition.y)
            {
                return DirectionFromBoardPosition.TopRight;
            }
            if (originPosition.y < endPosition.y)
            {
                return DirectionFromBoardPosition.ButtomRight;
            }

            return DirectionFromBoardPosition.Right;
        }
        if (originPosition.y > endPosition.y)
        {
            return DirectionFromBoardPosition.Top;
        }
        if (originPosition.y < endPosition.y)
        {
            return DirectionFromBoardPosition.Buttom;
        }
        return DirectionFromBoardPosition.None;
    }

    /// <summary>
    /// Looks only at the start cell's side facing the end cell and applies the same trap rule as
    /// GetWallAtDirection.
    /// </summary>
    public static GenericWall GetWallInBetweenPosition(Vector2 startPosition,
        Vector2 endPosition)
    {
        GenericWall foundWall = null;
        var direction = GetDirecionFromPosition(startPosition, endPosition);
        foundWall = GetWallAtDirection(startPosition, direction);
        return foundWall;
    }

    /// <summary>
    /// Unlike GetWallInBetweenPosition, this yields every wall on that side and does not hide trap
    /// walls whose trap is off.
    /// </summary>
    public static IEnumerable<GenericWall> GetWallsInBetweenPosition(Vector2 startPosition,
        Vector2 endPosition)
    {
        var direction = GetDirecionFromPosition(startPosition, endPosition);
        foreach (
            var wall in
                GetWallsAtDirection(startPosition, direction))
        {
            yield return wall;
        }
    }

    /// <summary>
    /// Differs from GetWallsInBetweenPosition only in asking the grid for walls toward the
    /// direction rather than at it.
    /// </summary>
    public static IEnumerable<GenericWall>GetWallFromStartPositionTowardEndPosition(Vector2 startPosition, Vector2 endPosition)
    {
        var direction = GetDirecionFromPosition(startPosition, endPosition);
        foreach (
           var wall in
               GetWallsTowardDirection(startPosition, direction))
        {
            yield return wall;
        }
    }

    /// <summary>
    /// Returns false when the same bomb position has already queued a wall of that type at that
    /// grid position. The same wall queued under two different bomb positions is stored twice.
    /// </summary>
    public static bool AddWallDataToDestroyList(GenericWall wallData, Vector2 originateBombPos)
    {
        if (destroyWallList.ContainsKey(originateBombPos))
        {
            if (destroyWallList[originateBombPos].Exists(d => d.Type == wallData.Type && d.PositionInGrid == wallData.PositionInGrid)) return false;
            destroyWallList[originateBombPos].Add(wallData);
            return true;
        }
        destroyWallList.Add(originateBombPos, new List<GenericWall>() { wallData });
        return true;
    }

    /// <summary>
    /// Replaces the grid with an empty one without despawning any wall objects or touching the
    /// destroy list.
    /// </summary>
    public static void DestroyAllWallInGridData()
    {
        BoardGridData = new GridData();
    }

    /// <summary>
    /// Each queued wall is resolved again against the grid, and entries the grid resolves to null
    /// are skipped before deletion and despawn.
    /// </summary>
    public static void DestroyAllWallInDestroyList(DespawnWallData despawnWall)
    {
        bool hasDespawn = false;
        foreach (var bombPos in destroyWallList.Keys)
        {
            foreach (var destroyWall in destroyWallList[bombPos])
            {
                var wall = BoardGridData.GetUpdateWallDataBaseFromParameter(destroyWall);
                if (wall == null) continue;

                BoardGridData.DeleteWallDataFromWallObject(wall);
                despawnWall(wall);
                hasDespawn = true;
            }
        }

        // The grid cache is cleared only when at least one wall was actually removed.
        if (hasDespawn)
        {
            BoardGridData.ClearCachData();
        }

        // Lists are emptied but the bomb-position keys stay, so later queueing for the same
        // position reuses the existing list.
        foreach (var data in destroyWallList)
            data.Value.Clear();
    }

    public static void UpdateToggleTraps()
    {
        foreach (var wall in GetAllWallDataInGrid())
        {
            wall.UpdateToggleTrap();
        }
    }
}

/*
 * Extends a tile path on a board of 6 columns and 7 rows by up to two straight legs toward a
 * target tile, given either directly or as a touch position in scene space. Both entry points take
 * the path's last tile, record which of its four neighbours are blocked by the board edge, an
 * obstacle or empty tile, or a wall, and find the horizontal and vertical directions to the
 * target. GeneratePathFromCurrentData walks the first unblocked direction until it lines up with
 * the target, then walks the remaining one. Board y grows downward, so Up lowers the row index,
 * while scene y grows upward.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class PathFindingUtil
{
	/// <summary>
	/// Marks a blocked neighbour of a checked tile and the direction it lies in; only blocked
	/// neighbours get one of these.
	/// </summary>
	public class SurroundTileWithDirection
	{
        /// <summary>
        /// Null when the neighbour would be off the board; otherwise the blocked neighbouring tile.
        /// </summary>
        public GameScenes.Data.Board.GenericBoardTileData Tile;
        public MoveDirection Direction;
    }

    /// <summary>
    /// Returns only the new tiles to append after the last tile of originPathLine, not the whole
    /// path, and an empty list when no route is found. originPathLine must hold at least one tile,
    /// or reading its last element throws.
    /// </summary>
    public static List<GameScenes.Data.Board.GenericBoardTileData> GetCalculateNewPath(List<GameScenes.Data.Board.GenericBoardTileData> originPathLine, GameScenes.Data.Board.GenericBoardTileData targetTile, GameScenes.Data.Board.BoardData boardData)
    {
        List<GameScenes.Data.Board.GenericBoardTileData> result = new List<GameScenes.Data.Board.GenericBoardTileData>();

        // Only a target holding a cube in the mid layer gets a path; any other target yields the
        // empty list.
        if (targetTile.HasCubeData() && targetTile.GetCubeData(TileLayer.Mid) != null)
        {
            // The walk starts from the path's current end, not from its first tile.
            GameScenes.Data.Board.GenericBoardTileData checkTile = originPathLine[originPathLine.Count - 1];
            List<SurroundTileWithDirection> surroundObstacles = GetSurroundObstaclesFromTile (checkTile, boardData);
            // Directions come horizontal first, then vertical, so with no blocking the path turns
            // the corner after the horizontal leg.
            List<MoveDirection>  directionCompares = GetDirectionCompareFromCheckTileToTargetTile (checkTile, targetTile);
            result = GeneratePathFromCurrentData (checkTile, targetTile, surroundObstacles, directionCompares, boardData);
        }

        return result;
    }

    /// <summary>
    /// Like GetCalculateNewPath, but the target is the tile under a touch point, and a path is
    /// built only when the touch lies off both axes of the last tile's scene position.
    /// </summary>
    public static List<GameScenes.Data.Board.GenericBoardTileData> GetCalculateNewPathFromInput(List<GameScenes.Data.Board.GenericBoardTileData> originPathLine, Vector2 positionOfInputTouch, GameScenes.Data.Board.BoardData boardData)
    {
        List<GameScenes.Data.Board.GenericBoardTileData> result = new List<GameScenes.Data.Board.GenericBoardTileData>();

        // Null when the touch maps to no row or no column.
        GameScenes.Data.Board.GenericBoardTileData targetTile = ConvertInputPositionInToTileInBoardArea (positionOfInputTouch, boardData);

        GameScenes.Data.Board.GenericBoardTileData checkTile = originPathLine[originPathLine.Count - 1];

        // No path when the touch is still on the last tile or outside the board.
        if (checkTile != targetTile && targetTile != null)
        {
            List<SurroundTileWithDirection> surroundObstacles = GetSurroundObstaclesFromTile (checkTile, boardData);
            // Directions are taken toward the raw touch point rather than the target tile's
            // centre, in scene coordinates where y grows upward.
            List<MoveDirection>  directionCompares = GetDirectionCompareFromCheckTileToInputPosition (checkTile, positionOfInputTouch);
            // A count of 0 or 1 means the touch is level with the last tile on at least one axis;
            // such touches return the empty list, so only diagonal touches extend the path here.
            if (directionCompares.Count > 1)
            {
                result = GeneratePathFromCurrentData (checkTile, targetTile, surroundObstacles, directionCompares, boardData);
            }
        }

        return result;
    }

    /// <summary>
    /// Collects the blocked neighbours of checkTile in the order Up, Down, Left, Right; open
    /// neighbours get no entry, so the list holds zero to four items. Rows run 0 to 6 and columns 0
    /// to 5, indexed as TileList[y][x].
    /// </summary>
    private static List<SurroundTileWithDirection> GetSurroundObstaclesFromTile(GameScenes.Data.Board.GenericBoardTileData checkTile, GameScenes.Data.Board.BoardData boardData)
    {
        List<SurroundTileWithDirection> surroundObstacles = new List<SurroundTileWithDirection>();
        // Up is y - 1 because row 0 is the top of the board.
        Vector2 upTilePositionInBoard = new Vector2(checkTile.PositionInBoard.x, checkTile.PositionInBoard.y - 1);
        Vector2 downTilePositionInBoard = new Vector2(checkTile.PositionInBoard.x, checkTile.PositionInBoard.y + 1);
        Vector2 leftTilePositionInBoard = new Vector2(checkTile.PositionInBoard.x - 1, checkTile.PositionInBoard.y);
        Vector2 rightTilePositionInBoard = new Vector2(checkTile.PositionInBoard.x + 1, checkTile.PositionInBoard.y);

        SurroundTileWithDirection upSurroundTile = new SurroundTileWithDirection ();
        upSurroundTile.Direction = MoveDirection.Up;

        SurroundTileWithDirection downSurroundTile = new SurroundTileWithDirection ();
        downSurroundTile.Direction = MoveDirection.Down;

        SurroundTileWithDirection leftSurroundTile = new SurroundTileWithDirection ();
        leftSurroundTile.Direction = MoveDirection.Left;

        SurroundTileWithDirection rightSurroundTile = new SurroundTileWithDirection ();
        rightSurroundTile.Direction = MoveDirection.Right;


        // Off-board neighbours are recorded with a null Tile so that
        // GetAvaliableDirectionFromSurroundObstacle treats that direction as blocked.
        if (upTilePositionInBoard.y < 0)
        {
            upSurroundTile.Tile = null;
            surroundObstacles.Add (upSurroundTile);
        }
        else
        {
            GameScenes.Data.Board.GenericBoardTileData upTileDataInBoard = boardData.TileList[(int)upTilePositionInBoard.y][(int)upTilePositionInBoard.x];

            // A neighbour counts as blocked if it is an obstacle or empty tile or, failing that,
            // if a wall stands between it and checkTile.
            if (MoveRangeCalculationUtil.IsObstacleOrEmptyNormalTile(upTileDataInBoard) )
            {
                upSurroundTile.Tile = upTileDataInBoard;
                surroundObstacles.Add (upSurroundTile);
            }
            else if (WallManager.GetWallInBetweenPosition (checkTile.PositionInBoard, upTileDataInBoard.PositionInBoard) != null) {
                upSurroundTile.Tile = upTileDataInBoard;
                surroundObstacles.Add (upSurroundTile);
            }
        }

        // Row 6 is the last row, so a down neighbour beyond it is off the board.
        if (downTilePositionInBoard.y > 6)
        {
            downSurroundTile.Tile = null;
            surroundObstacles.Add (downSurroundTile);
        }
        else
        {
            GameScenes.Data.Board.GenericBoardTileData downTileDataInBoard = boardData.TileList[(int)downTilePositionInBoard.y][(int)downTilePositionInBoard.x];

            if (MoveRangeCalculationUtil.IsObstacleOrEmptyNormalTile(downTileDataInBoard))
            {
                downSurroundTile.Tile = downTileDataInBoard;
                surroundObstacles.Add (downSurroundTile);
            }
            else if (WallManager.GetWallInBetweenPosition (checkTile.PositionInBoard, downTileDataInBoard.PositionInBoard) != null) {
                downSurroundTile.Tile = downTileDataInBoard;
                surroundObstacles.Add (downSurroundTile);
            }
        }

        // Column 0 is the first column, so a left neighbour at x - 1 below it is off the board.
        if (leftTilePositionInBoard.x < 0)
        {
            leftSurroundTile.Tile = null;
            surroundObstacles.Add (leftSurroundTile);
        }
        else
        {
            GameScenes.Data.Board.GenericBoardTileData leftTileDataInBoard = boardData.TileList[(int)leftTilePositionInBoard.y][(int)leftTilePositionInBoard.x];

            if (MoveRangeCalculationUtil.IsObstacleOrEmptyNormalTile(leftTileDataInBoard))
            {
                leftSurroundTile.Tile = leftTileDataInBoard;
                surroundObstacles.Add (leftSurroundTile);
            }
            else if (WallManager.GetWallInBetweenPosition (checkTile.PositionInBoard, leftTileDataInBoard.PositionInBoard) != null) {
                leftSurroundTile.Tile = leftTileDataInBoard;
                surroundObstacles.Add (leftSurroundTile);
            }
        }

        // Column 5 is the last column, so a right neighbour beyond it is off the board.
        if (rightTilePositionInBoard.x > 5)
        {
            rightSurroundTile.Tile = null;
            surroundObstacles.Add (rightSurroundTile);
        }
        else
        {
            GameScenes.Data.Board.GenericBoardTileData rightTileDataInBoard = boardData.TileList[(int)rightTilePositionInBoard.y][(int)rightTilePositionInBoard.x];

            if (MoveRangeCalculationUtil.IsObstacleOrEmptyNormalTile(rightTileDataInBoard))
            {
                rightSurroundTile.Tile = rightTileDataInBoard;
                surroundObstacles.Add (rightSurroundTile);
            }
            else if (WallManager.GetWallInBetweenPosition (checkTile.PositionInBoard, rightTileDataInBoard.PositionInBoard) != null) {
                rightSurroundTile.Tile = rightTileDataInBoard;
                surroundObstacles.Add (rightSurroundTile);
            }
        }
        return surroundObstacles;
    }

    /// <summary>
    /// Returns the horizontal direction toward targetTile when there is one, else the vertical one,
    /// and Down when both tiles share a position. Example: from (3,4) to (3,1) gives Up; from (3,4)
    /// to (1,1) gives Left.
    /// </summary>
    public static MoveDirection GetSingleDirectionFromCheckTileToTargetTile(GameScenes.Data.Board.GenericBoardTileData checkTile, GameScenes.Data.Board.GenericBoardTileData targetTile)
    {
        MoveDirection directionCompare = MoveDirection.Down;
        List<MoveDirection>  directionCompareList= GetDirectionCompareFromCheckTileToTargetTile (checkTile, targetTile);
        if (directionCompareList.Count > 0) {
            directionCompare = directionCompareList [0];
        }
        return directionCompare;
    }

    /// <summary>
    /// Same rule as GetSingleDirectionFromCheckTileToTargetTile, applied to board-style positions
    /// where a smaller y is Up; equal positions give Down.
    /// </summary>
    public static MoveDirection GetDirectionFromPosition(Vector2 basePosition, Vector2 targetPosition)
    {
        MoveDirection directionCompare = MoveDirection.Down;
        List<MoveDirection>  directionCompareList= GetDirectionCompareFromBasePostionToTargetPosition (basePosition, targetPosition);
        if (directionCompareList.Count > 0) {
            directionCompare = directionCompareList [0];
        }
        return directionCompare;
    }

    /// <summary>
    /// Returns zero, one or two directions, horizontal first; empty when the positions are equal.
    /// </summary>
    public static List<MoveDirection> GetDirectionsFromPosition(Vector2 basePosition, Vector2 targetPosition)
    {
        return GetDirectionCompareFromBasePostionToTargetPosition (basePosition, targetPosition);
    }

    /// <summary>
    /// Board coordinates, where a smaller target y is Up. Example: check (3,4) and target (1,2)
    /// give [Left, Up]; check (2,2) and target (2,5) give [Down].
    /// </summary>
    private static List<MoveDirection> GetDirectionCompareFromCheckTileToTargetTile(GameScenes.Data.Board.GenericBoardTileData checkTile, GameScenes.Data.Board.GenericBoardTileData targetTile)
    {
        List<MoveDirection> compareDirection = new List<MoveDirection> ();
        if (checkTile.PositionInBoard.x > targetTile.PositionInBoard.x)
        {
            compareDirection.Add(MoveDirection.Left);
        }
        else if (checkTile.PositionInBoard.x < targetTile.PositionInBoard.x)
        {
            compareDirection.Add(MoveDirection.Right);
        }

        if (checkTile.PositionInBoard.y > targetTile.PositionInBoard.y)
        {
            compareDirection.Add(MoveDirection.Up);
        }
        else if (checkTile.PositionInBoard.y < targetTile.PositionInBoard.y)
        {
            compareDirection.Add(MoveDirection.Down);
        }
        return compareDirection;
    }

    private static List<MoveDirection> GetDirectionCompareFromBasePostionToTargetPosition(Vector2 basePos, Vector2 targetPos)
    {
        List<MoveDirection> compareDirection = new List<MoveDirection> ();
        if (basePos.x > targetPos.x)
        {
            compareDirection.Add(MoveDirection.Left);
        }
        else if (basePos.x < targetPos.x)
        {
            compareDirection.Add(MoveDirection.Right);
        }

        if (basePos.y > targetPos.y)
        {
            compareDirection.Add(MoveDirection.Up);
        }
        else if (basePos.y < targetPos.y)
        {
            compareDirection.Add(MoveDirection.Down);
        }
        return compareDirection;
    }

    /// <summary>
    /// Compares in scene space, so the vertical test is inverted relative to the board versions: a
    /// touch with a larger y than the tile centre is Up.
    /// </summary>
    private static List<MoveDirection> GetDirectionCompareFromCheckTileToInputPosition(GameScenes.Data.Board.GenericBoardTileData checkTile, Vector2 inputData)
    {
        List<MoveDirection> compareDirection = new List<MoveDirection> ();
        if (checkTile.GlobalPositionInScene.x > inputData.x)
        {
            compareDirection.Add(MoveDirection.Left);
        }
        else if (checkTile.GlobalPositionInScene.x < inputData.x)
        {
            compareDirection.Add(MoveDirection.Right);
        }

        if (checkTile.GlobalPositionInScene.y > inputData.y)
        {
            compareDirection.Add(MoveDirection.Down);
        }
        else if (checkTile.GlobalPositionInScene.y < inputData.y)
        {
            compareDirection.Add(MoveDirection.Up);
        }
        return compareDirection;
    }

    /// <summary>
    /// Builds the path in up to two legs. The first leg uses the first direction to the target
    /// whose neighbour of lastTile is open. The second starts from the end of the first leg and
    /// uses the remaining direction without a neighbour check, relying on the walker to stop at
    /// obstacles. Example: lastTile (3,4), target (1,2), directions [Left, Up]. If (2,4) is open,
    /// the legs give (2,4),(1,4) then (1,3),(1,2). If only Left is blocked, they give (3,3),(3,2)
    /// then (2,2),(1,2).
    /// </summary>
    private static List<GameScenes.Data.Board.GenericBoardTileData> GeneratePathFromCurrentData(GameScenes.Data.Board.GenericBoardTileData lastTile, GameScenes.Data.Board.GenericBoardTileData targetTile, List<SurroundTileWithDirection> surroundObstaclesInLastTile, List<MoveDirection> directionToTargetTile, GameScenes.Data.Board.BoardData boardData)
    {
        List<GameScenes.Data.Board.GenericBoardTileData> recalulatePath = new List<GameScenes.Data.Board.GenericBoardTileData> ();
        List<MoveDirection>  avaliableDirectionFromSurroundObstacle = GetAvaliableDirectionFromSurroundObstacle (surroundObstaclesInLastTile, directionToTargetTile);
        if (avaliableDirectionFromSurroundObstacle.Count >= 1)
        {
            MoveDirection pathDirection = avaliableDirectionFromSurroundObstacle[0];
            List<GameScenes.Data.Board.GenericBoardTileData> resultPath = GenerateTilePathFromCurrentTileToTargetTileBaseWithDirection (lastTile, targetTile, pathDirection, boardData);
            // An empty first leg ends the search, so no second leg is tried.
            if (resultPath.Count > 0)
            {
                recalulatePath.AddRange (resultPath);
                // This removes from directionToTargetTile itself; both callers in this class build
                // that list fresh for each call.
                directionToTargetTile.Remove (pathDirection);
                if (directionToTargetTile.Count > 0)
                {
                    // The remaining direction is used even if it was blocked at lastTile, since
                    // the walk now starts from the corner tile.
                    MoveDirection secondDirection = directionToTargetTile[0];
                    GameScenes.Data.Board.GenericBoardTileData lastTileOfResult = resultPath.Last ();
                    List<GameScenes.Data.Board.GenericBoardTileData> resultPath2 = GenerateTilePathFromCurrentTileToTargetTileBaseWithDirection (lastTileOfResult, targetTile, secondDirection, boardData);
                    recalulatePath.AddRange (resultPath2);
                }
            }
        }

        return recalulatePath;
    }

    /// <summary>
    /// Keeps, in their original order, the directions that have no entry in the blocked-neighbour
    /// list; an off-board neighbour has an entry, so its direction is dropped.
    /// </summary>
    private static List<MoveDirection> GetAvaliableDirectionFromSurroundObstacle(List<SurroundTileWithDirection> surroundObstaclesInLastTile, List<MoveDirection> directionToTargetTile)
    {
        List<MoveDirection> avaliableDirection = new List<MoveDirection> ();
        foreach (var direction in directionToTargetTile)
        {
            SurroundTileWithDirection obstacle = surroundObstaclesInLastTile.FirstOrDefault(s => s.Direction == direction);
            if(obstacle == null)
            {
                avaliableDirection.Add(direction);
            }
        }
        return avaliableDirection;
    }

    /// <summary>
    /// Walks from originTile in one direction until it reaches the target's row or column, leaving
    /// originTile itself out. It stops early, without error, at the first obstacle or empty tile, at
    /// a wall between two steps, or at the board edge. The result can be empty.
    /// </summary>
    private static List<GameScenes.Data.Board.GenericBoardTileData> GenerateTilePathFromCurrentTileToTargetTileBaseWithDirection(GameScenes.Data.Board.GenericBoardTileData originTile, GameScenes.Data.Board.GenericBoardTileData targetTile, MoveDirection direction, GameScenes.Data.Board.BoardData boardData)
    {
        List<GameScenes.Data.Board.GenericBoardTileData> recalulatePath = new List<GameScenes.Data.Board.GenericBoardTileData> ();
        int originTilePosX = (int)originTile.PositionInBoard.x;
        int originTilePosY = (int)originTile.PositionInBoard.y;
        if (originTile != null)
        {
            switch (direction)
            {
            case MoveDirection.Up:
                // The loop starts on originTile's own row, so that tile is checked too. A target
                // row below the origin means no iterations and an empty result. Example: origin
                // (2,5) with target row 3 yields (2,4), (2,3).
                for (int posY = originTilePosY; posY >= targetTile.PositionInBoard.y; posY--)
                {
                    if(posY >= 0)
                    {
                        GameScenes.Data.Board.GenericBoardTileData pathTile = boardData.TileList[posY][originTilePosX];
                        // An obstacle or empty tile ends the walk; if originTile itself is one,
                        // the result is an empty list.
                        if (!MoveRangeCalculationUtil.IsObstacleOrEmptyNormalTile(pathTile))
                        {
                            if (pathTile != originTile)
                            {
                                // The wall check looks between the tile just stepped from (posY +
                                // 1, one row down) and this tile.
                                if (WallManager.GetWallInBetweenPosition (boardData.TileList[posY + 1][originTilePosX].PositionInBoard, pathTile.PositionInBoard) != null)
                                {
                                    return recalulatePath;
                                }
                                recalulatePath.Add (pathTile); 
                            }
                        }
                        else
                        {
                            return recalulatePath;
                        }
                    }
                    else
                    {
                        return recalulatePath;
                    }
                }
                break;
            case MoveDirection.Down:
                // Mirrors the Up case, stepping to higher rows up to the target's row and at most
                // row 6; the wall check looks back at posY - 1.
                for (int posY = originTilePosY; posY <= targetTile.PositionInBoard.y; posY++)
                {
                    if (posY <= 6)
                    {
                        GameScenes.Data.Board.GenericBoardTileData pathTile = boardData.TileList[posY][originTilePosX];
                        if (!MoveRangeCalculationUtil.IsObstacleOrEmptyNormalTile(pathTile))
                        {
                            if (pathTile != originTile)
                            {
                                if (WallManager.GetWallInBetweenPosition (boardData.TileList[posY - 1][originTilePosX].PositionInBoard, pathTile.PositionInBoard) != null)
                                {
                                    return recalulatePath;
                                }
                                recalulatePath.Add (pathTile); 
                            }
                        }
                        else
                        {
                            return recalulatePath;
                        }
                    }
                    else
                    {
                        return recalulatePath;
                    }
                }
                break;
            case MoveDirection.Left:
                // Steps left to the target's column; the wall check looks back at posX + 1.
                for (int posX = originTilePosX; posX >= targetTile.PositionInBoard.x; posX--)
                {
                    if (posX >= 0)
                    {
                        GameScenes.Data.Board.GenericBoardTileData pathTile = boardData.TileList[originTilePosY][posX];
                        if (!MoveRangeCalculationUtil.IsObstacleOrEmptyNormalTile(pathTile))
                        {
                            if (pathTile != originTile)
                            {
                                if (WallManager.GetWallInBetweenPosition (boardData.TileList[originTilePosY][posX + 1].PositionInBoard, pathTile.PositionInBoard) != null)
                                {
                                    return recalulatePath;
                                }
                                recalulatePath.Add (pathTile);
                            }
                        }
                        else
                        {
                            return recalulatePath;
                        }
                    }
                    else
                    {
                        return recalulatePath;
                    }
                }
                break;
            case MoveDirection.Right:
                // Steps right to the target's column and at most column 5; the wall check looks
                // back at posX - 1.
                for (int posX = originTilePosX; posX <= targetTile.PositionInBoard.x; posX++)
                {
                    if (posX <= 5)
                    {
                        GameScenes.Data.Board.GenericBoardTileData pathTile = boardData.TileList[originTilePosY][posX];
                        if (!MoveRangeCalculationUtil.IsObstacleOrEmptyNormalTile(pathTile))
                        {
                            if (pathTile != originTile)
                            {
                                if (WallManager.GetWallInBetweenPosition (boardData.TileList[originTilePosY][posX - 1].PositionInBoard, pathTile.PositionInBoard) != null)
                                {
                                    return recalulatePath;
                                }
                                recalulatePath.Add (pathTile);
                            }
                        }
                        else
                        {
                            return recalulatePath;
                        }
                    }
                    else
                    {
                        return recalulatePath;
                    }
                }
                break;
            }
        }
        return recalulatePath;
    }

    /// <summary>
    /// Maps a scene-space touch position to a board tile by finding its row and column separately,
    /// and returns null when either axis can't be resolved. It needs a board of at least 7 rows and
    /// 6 columns, since TileList[6][5] is read.
    /// </summary>
    public static GameScenes.Data.Board.GenericBoardTileData ConvertInputPositionInToTileInBoardArea(Vector2  positionOfInputTouch, GameScenes.Data.Board.BoardData  boardData)
    {
        GameScenes.Data.Board.GenericBoardTileData resultTile = null;
        int lastTileIndexInRow = 5;
        int lastTileIndexInCol = 6;

        // These are the outer edges used for clamping. Top and left extend half a tile from the
        // top-left tile's centre, right extends half a tile from the bottom-right tile's centre,
        // and the bottom uses that tile's centre y directly.
        float topMostYPositionInBoard = boardData.TileList [0] [0].GlobalPositionInScene.y + GameScenes.Data.Board.GenericBoardTileData.TILE_HEIGHT / 2;
        float leftMostXPositionInBoard = boardData.TileList [0] [0].GlobalPositionInScene.x - GameScenes.Data.Board.GenericBoardTileData.TILE_WIDTH / 2;
        float buttomMostYPositionInBoard = boardData.TileList [lastTileIndexInCol] [lastTileIndexInRow].GlobalPositionInScene.y;
        float rightMostXPositionInBoard = boardData.TileList [lastTileIndexInCol] [lastTileIndexInRow].GlobalPositionInScene.x + GameScenes.Data.Board.GenericBoardTileData.TILE_WIDTH / 2;

        int posX = -1;
        int posY = -1;
        posY = ConvertInputYPositionToBoardPosition(positionOfInputTouch.y, topMostYPositionInBoard, buttomMostYPositionInBoard, boardData);
        posX = ConvertInputXPositionToBoardPosition (positionOfInputTouch.x, leftMostXPositionInBoard, rightMostXPositionInBoard, boardData);
        if(posX != -1 && posY != -1)
        {
            resultTile = boardData.TileList[posY][posX];
        }

        return resultTile;
    }

    /// <summary>
    /// Scans the first tile of each row and returns the row whose vertical span strictly contains
    /// yPosition. With no match, a point above the board gives row 0 and one below
    /// buttomMostYPositionInBoard gives row 6. Anything else, such as a point exactly on a tile
    /// edge, gives -1.
    /// </summary>
    private static int ConvertInputYPositionToBoardPosition(float yPosition, float topMostYPositionInBoard, float buttomMostYPositionInBoard, GameScenes.Data.Board.BoardData boardData)
    {
        int result = -1;
        for (int rowIndex = 0; rowIndex < boardData.TileList.Count; rowIndex++)
        {
            GameScenes.Data.Board.GenericBoardTileData tile = boardData.TileList [rowIndex] [0];
            float topPosYofTile = tile.GlobalPositionInScene.y + GameScenes.Data.Board.GenericBoardTileData.TILE_GLOBAL_HEIGHT / 2;
            float buttomPosYofTile = tile.GlobalPositionInScene.y - GameScenes.Data.Board.GenericBoardTileData.TILE_GLOBAL_HEIGHT / 2;

            if (yPosition < topPosYofTile && yPosition > buttomPosYofTile)
            {
                // Returns the tile's own PositionInBoard.y rather than rowIndex.
                result =(int) tile.PositionInBoard.y;

                return result;
            }
        }

        if(result == -1)
        {
            if(yPosition > topMostYPositionInBoard)
            {
                result = 0;
            }
            else if(yPosition < buttomMostYPositionInBoard)
            {
                result = 6;
            }
        }

        return result;
    }

    /// <summary>
    /// Finds the column from the tiles of row 0, testing whether xPosition lies strictly inside
    /// each tile's horizontal span. Unlike the row search, it doesn't return on a match, and the
    /// edge clamp to column 0 or 5 sits inside the loop. Once result is set the clamp is skipped,
    /// but a later column whose span contains xPosition still overwrites result. Positions that
    /// match nothing and lie within the edges give -1.
    /// </summary>
    private static int ConvertInputXPositionToBoardPosition(float xPosition, float leftMostXPositionInBoard, float rightMostXPositionInBoard, GameScenes.Data.Board.BoardData boardData)
    {
        int result = -1;
        for (int colIndex = 0; colIndex < boardData.TileList [0].Count; colIndex++)
        {
            GameScenes.Data.Board.GenericBoardTileData tile = boardData.TileList [0] [colIndex];
            float rightPosXofTile = tile.GlobalPositionInScene.x + GameScenes.Data.Board.GenericBoardTileData.TILE_GLOBAL_WIDTH / 2;
            float leftPosXofTile = tile.GlobalPositionInScene.x - GameScenes.Data.Board.GenericBoardTileData.TILE_GLOBAL_WIDTH / 2;

            if (xPosition < rightPosXofTile && xPosition > leftPosXofTile)
            {
                result =(int) tile.PositionInBoard.x;
            }

            if(result == -1)
            {
                if(xPosition < leftMostXPositionInBoard)
                {
                    result = 0;
                }
                else if(xPosition > rightMostXPositionInBoard)
                {
                    result = 5;
                }
            }
        }

        return result;
    }
}

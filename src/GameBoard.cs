/*
 * Keeps a grid of GameTile<T> cells for a tile-matching game and runs the board rules on it:
 * neighbour lookups and traversals, column refills, gravity falls and diagonal slides, line and
 * 2x2 match detection, move hints, shuffles and merging cubes into rectangles. The grid is a
 * jagged array indexed [y][x] with row 0 at the top, so falling means growing y. What a cube is,
 * and what happens to it, is left to the caller: the rule methods take delegates that answer
 * questions about a tile (empty, blocked, type, features) and act on the results (move, spawn,
 * merge, report a match). Falls, slides and shuffles are planned by setting each tile's target
 * rather than by rearranging the array, and a step runs CalculateCubesFall before
 * CalculateCubesSlide because the slide reads the targets the fall has just set. CreateSquareBoard
 * must run first, since every other member reads the array it builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class GameBoard<T> : IGameBoard
{
    /// <summary>
    /// Minimum run length for a line match. CountCombinationForTile needs this value minus one
    /// matching neighbours on an axis for that axis to count, and FindAllPossibleMoves only reports
    /// swaps whose score reaches this value. CalculateVerticalMatches and
    /// CalculateHorizontalMatches do not read it and leave the length decision to their callback.
    /// </summary>
    public static readonly int S_MIN_TILE_COMBINATION_COUNT = 3;

    // Internal board data
    //-----------------------------
    GameTile<T>[][] tiles;
    /// <summary>
    /// Last slide direction chosen, -1 for left and 1 for right. slideLeft and slideRight overwrite
    /// it and slideAny flips it, so when no side is preferred, consecutive slides alternate:
    /// starting from 1, two slideAny calls return -1 and then 1. It persists across calls, so the
    /// order in which CalculateCubesSlide visits tiles affects which way a tie goes.
    /// </summary>
    int slideDir = 1;

    //Constructor
    //-----------------------------
    public GameBoard()
    {

    }

    // Basic Operators
    //-----------------------------
    public GameTile<T> this[int x, int y]
    {
        // The arguments are (x, y) but storage is row-major, so this reads tiles[y][x]. No bounds
        // check is made, and out-of-range coordinates throw IndexOutOfRangeException; use
        // IsPositionValid first when a coordinate may lie off the board.
        get { return tiles[y][x]; }
        set { tiles[y][x] = value; }
    }

    public int Width
    {
        // Width comes from row 0 alone. The traversals and rule methods that use tiles[0].Length
        // assume every row has this length, which CreateSquareBoard guarantees. A board with no
        // rows throws here.
        get { return tiles[0].Length; }
    }

    public int Height
    {
        get { return tiles.Length; }
    }

    //Board Initialization
    //-----------------------------
    public void CreateSquareBoard( uint width , uint height )
    {
        // Builds height rows of width cells each, so the board is rectangular for any arguments;
        // width and height need not be equal. Calling it again replaces the whole grid, and the
        // old tiles are dropped.
        tiles = new GameTile<T>[height][];
        for (uint i = 0; i < height; ++i )
        {
            tiles[i] = new GameTile<T>[width];
        }

        for (uint y = 0; y < height; ++y)
        {
            for( uint x = 0; x < width; ++x )
            {
                GameTile<T> newTile = new GameTile<T>();
                tiles[y][x] = newTile;
                // Each tile records its own cell as both its position and its target. The
                // neighbour getters read X and Y from the tile rather than from its array slot, so
                // these must match the slot for lookups to be correct.
                newTile.SetPosition(x, y);
                newTile.SetTarget(x, y);
            }
        }
    }

    public bool IsPositionValid(int x, int y)
    {
        // Checks each row's own length rather than Width, so it stays correct even for rows of
        // different lengths. Every neighbour getter relies on this check to turn an off-board
        // lookup into null.
        if (y < 0 || y >= tiles.Length) { return false; }
        if (x < 0 || x >= tiles[y].Length) { return false; }
        return true;
    }

    public bool IsSquareBoard()
    {
        // Returns true when every row has the same length as row 0, meaning the grid is
        // rectangular; it does not compare width with height. A board from CreateSquareBoard
        // passes for any arguments.
        int width = tiles[0].Length;
        for (int y = 1; y < tiles.Length; ++y)
        {
            if (tiles[y].Length != width) { return false; }
        }
        return true;
    }

    //Data Fill
    //-----------------------------
    public void SetTilesUserData(GetTileUserDataDelegate getTileData)
    {
        // Visits cells row by row from the top and stores whatever getTileData returns for (x, y)
        // as that tile's UserData, replacing any earlier value. Coordinates are passed as uint to
        // match GetTileUserDataDelegate.
        int height = tiles.Length;
        int width = tiles[0].Length;
        for (uint y = 0; y < height; ++y)
        {
            for (uint x = 0; x < width; ++x)
            {
                tiles[y][x].UserData = getTileData(x, y);
            }
        }
    }

    public void LogBoardData(PrintTileDataDelegate printTileData)
    {
        int height = tiles.Length;
        int width = tiles[0].Length;

        // Collects the whole grid into one string so that it reaches the Unity console as a single
        // Debug.Log entry. The string holds a header with the size, then one line per row with the
        // top row first, and each tile's text from printTileData wrapped in brackets.
        StringBuilder outputLine = new StringBuilder();

        outputLine.Append("Board Data: ");
        outputLine.Append("W = " + width + " H = " + height);
        outputLine.AppendLine();

        for (uint y = 0; y < height; ++y)
        {
            for (uint x = 0; x < width; ++x)
            {
                outputLine.Append("[" + printTileData(tiles[y][x]) + "] ");
            }
            outputLine.AppendLine();
        }
        Debug.Log(outputLine.ToString());
    }

    //Tile accessors
    //-----------------------------
    public GameTile<T> GetLeftTile(GameTile<T> tile, int offset = 1)
    {
        // Each directional getter offsets the tile's own X and Y, not an array slot, and returns
        // null when the result falls off the board. Left subtracts offset from X, and Top
        // subtracts from Y because row 0 is the top. Example: from (2,5) with offset 3,
        // GetLeftTile looks at (-1,5) and returns null.
        int x = (int)tile.X - offset;
        int y = (int)tile.Y;
        if (!IsPositionValid(x, y)) { return null; }
        return tiles[y][x];
    }

    public GameTile<T> GetRightTile(GameTile<T> tile, int offset = 1)
    {
        int x = (int)tile.X + offset;
        int y = (int)tile.Y;
        if (!IsPositionValid(x, y)) { return null; }
        return tiles[y][x];
    }

    public GameTile<T> GetTopTile(GameTile<T> tile, int offset = 1)
    {
        int x = (int)tile.X;
        int y = (int)tile.Y - offset;
        if (!IsPositionValid(x, y)) { return null; }
        return tiles[y][x];
    }

    public GameTile<T> GetBottomTile(GameTile<T> tile, int offset = 1)
    {
        int x = (int)tile.X;
        int y = (int)tile.Y + offset;
        if (!IsPositionValid(x, y)) { return null; }
        return tiles[y][x];
    }

    public GameTile<T> GetTopLeftTile(GameTile<T> tile, int offset = 1)
    {
        // The diagonal getters move the same offset on both axes, so offset 2 from (3,3) reaches
        // (1,1) for top-left and (5,5) for bottom-right.
        int x = (int)tile.X - offset;
        int y = (int)tile.Y - offset;
        if (!IsPositionValid(x, y)) { return null; }
        return tiles[y][x];
    }

    public GameTile<T> GetTopRightTile(GameTile<T> tile, int offset = 1)
    {
        int x = (int)tile.X + offset;
        int y = (int)tile.Y - offset;
        if (!IsPositionValid(x, y)) { return null; }
        return tiles[y][x];
    }

    public GameTile<T> GetBottomLeftTile(GameTile<T> tile, int offset = 1)
    {
        int x = (int)tile.X - offset;
        int y = (int)tile.Y + offset;
        if (!IsPositionValid(x, y)) { return null; }
        return tiles[y][x];
    }

    public GameTile<T> GetBottomRightTile(GameTile<T> tile, int offset = 1)
    {
        int x = (int)tile.X + offset;
        int y = (int)tile.Y + offset;
        if (!IsPositionValid(x, y)) { return null; }
        return tiles[y][x];
    }

    public override IEnumerable<GameTile<T>> AdjacentTiles(int x, int y)
    {
        GameTile<T> tile;

        // Yields only neighbours that exist, clockwise from the top: top, right, bottom, left. A
        // corner tile yields two and an edge tile three. The lookups run lazily during enumeration
        // and use the stored X and Y of tiles[y][x], so a tile whose coordinates differ from its
        // slot yields the neighbours of its stored cell.
        tile = GetTopTile(tiles[y][x], 1);
        if (tile != null) yield return tile;

        tile = GetRightTile(tiles[y][x], 1);
        if (tile != null) yield return tile;

        tile = GetBottomTile(tiles[y][x], 1);
        if (tile != null) yield return tile;

        tile = GetLeftTile(tiles[y][x], 1);
        if (tile != null) yield return tile;
    }

    public IEnumerable<GameTile<T>> CornerTiles(int x, int y)
    {
        GameTile<T> tile;

        // Diagonal neighbours clockwise from top-left; a corner tile such as (0,0) yields only
        // one, its bottom-right.
        tile = GetTopLeftTile(tiles[y][x], 1);
        if (tile != null) yield return tile;

        tile = GetTopRightTile(tiles[y][x], 1);
        if (tile != null) yield return tile;

        tile = GetBottomRightTile(tiles[y][x], 1);
        if (tile != null) yield return tile;

        tile = GetBottomLeftTile(tiles[y][x], 1);
        if (tile != null) yield return tile;
    }

    public IEnumerable<GameTile<T>> SurroundingTiles(int x, int y)
    {
        GameTile<T> tile;
        
        // All eight neighbours clockwise from the top, each one step away.
        // Count2x2CombinationForTile relies on this reading the stored X and Y of tiles[y][x],
        // which is why it overwrites that tile's position while enumerating.
        tile = GetTopTile(tiles[y][x]);
        if (tile != null) yield return tile;

        tile = GetTopRightTile(tiles[y][x]);
        if (tile != null) yield return tile;

        tile = GetRightTile(tiles[y][x]);
        if (tile != null) yield return tile;

        tile = GetBottomRightTile(tiles[y][x]);
        if (tile != null) yield return tile;

        tile = GetBottomTile(tiles[y][x]);
        if (tile != null) yield return tile;

        tile = GetBottomLeftTile(tiles[y][x]);
        if (tile != null) yield return tile;

        tile = GetLeftTile(tiles[y][x]);
        if (tile != null) yield return tile;

        tile = GetTopLeftTile(tiles[y][x]);
        if (tile != null) yield return tile;
    }

    public IEnumerable<GameTile<T>> AllTilesByRow()
    {
        // Top row to bottom row, left to right within a row. Each row's own length is used, unlike
        // AllTilesByColumn, which takes the width from row 0.
        int height = tiles.Length;
        for( int y=0; y<height; ++y )
        {
            int width = tiles[y].Length;
            for( int x=0; x<width; ++x )
            {
                yield return tiles[y][x];
            }
        }
    }

    public IEnumerable<GameTile<T>> AllTilesByColumn()
    {
        int height = tiles.Length;
        int width = tiles[0].Length;
        // Column by column from the left, top to bottom within each column.
        for( int x=0; x<width; ++x )
        {
            for( int y=0; y<height; ++y )
            {
                yield return tiles[y][x];
            }
        }
    }

    public IEnumerable<GameTile<T>> AllTilesByRowFromBottom()
    {
        int height = tiles.Length;
        // Rows from the bottom up, each still read left to right.
        for (int y = height - 1; y >= 0; --y)
        {
            int width = tiles[y].Length;
            for (int x = 0; x < width; ++x)
            {
                yield return tiles[y][x];
            }
        }
    }

    public IEnumerable<GameTile<T>> AllTilesByColumnFromBottom()
    {
        int height = tiles.Length;
        int width = tiles[0].Length;
        // Columns from the left, bottom to top within each column.
        for (int x = 0; x < width; ++x)
        {
            for (int y = height - 1; y >= 0; --y)
            {
                yield return tiles[y][x];
            }
        }
    }

    public IEnumerable<GameTile<T>> TilesInRow(int row)
    {
        // Yields the given row from left to right. The index is not checked, and because this is
        // an iterator, an invalid row throws only once enumeration starts.
        int width = tiles[row].Length;
        for (int x = 0; x < width; ++x)
        {
            yield return tiles[row][x];
        }
    }

    public IEnumerable<GameTile<T>> TilesInColumn(int column)
    {
        // Yields the given column from top to bottom, read from each row in turn.
        int height = tiles.Length;
        for (int y = 0; y < height; ++y)
        {
            yield return tiles[y][column];
        }
    }

    public IEnumerable<GameTile<T>> TilesToLeft(int x, int y)
    {
        // Yields from the nearest tile outward up to the edge and excludes (x, y) itself.
        // CountCombinationForTile stops at the first mismatch, which gives a contiguous run only
        // because of this nearest-first order. These four walkers index the array directly, so
        // they follow array slots and not stored tile coordinates.
        for (int i = x - 1; i >= 0; --i)
        {
            yield return tiles[y][i];
        }
    }

    public IEnumerable<GameTile<T>> TilesToRight(int x, int y)
    {
        // Nearest first, moving right to the last column of row y.
        int width = tiles[y].Length;
        for (int i = x + 1; i < width; ++i)
        {
            yield return tiles[y][i];
        }
    }

    public IEnumerable<GameTile<T>> TilesAbove(int x, int y)
    {
        // Nearest first, moving up to row 0.
        for (int i = y - 1; i >= 0; --i)
        {
            yield return tiles[i][x];
        }
    }

    public IEnumerable<GameTile<T>> TilesBelow(int x, int y)
    {
        // Nearest first, moving down to the bottom row.
        int height = tiles.Length;
        for (int i = y + 1; i < height; ++i)
        {
            yield return tiles[i][x];
        }
    }

    /// <summary>
    /// Result of CheckForValidSwap. tile1 to tile3 are the three tiles that line up after the swap,
    /// and tile4 and tile5 are further matching tiles found next to that line. arm1 and arm2 are
    /// matching tiles on a crossing line, and swap1 and swap2 are the two cells to exchange. A
    /// default value has every field null and is not valid.
    /// </summary>
    public struct ValidSwap
    {
        public GameTile<T> tile1;
        public GameTile<T> tile2;
        public GameTile<T> tile3;
        public GameTile<T> tile4;
        public GameTile<T> tile5;

        public GameTile<T> arm1;
        public GameTile<T> arm2;

        public GameTile<T> swap1;
        public GameTile<T> swap2;

        public IEnumerable<GameTile<T>> Tiles()
        {
            if (!IsValid)
            {
                yield break;
            }

            // tile1 to tile3 are yielded without a null check because IsValid has just confirmed
            // them; the optional four follow in field order. FindValidMoveBySwap copies exactly
            // this sequence into its result list.
            yield return tile1;
            yield return tile2;
            yield return tile3;
            if (tile4 != null) yield return tile4;
            if (tile5 != null) yield return tile5;
            if (arm1 != null) yield return arm1;
            if (arm2 != null) yield return arm2;
        }

        public bool IsValid
        {
            get { return tile1 != null && tile2 != null && tile3 != null; }
        }

        public int MatchCount
        {
            get
            {
                // Counts only the straight part of the match: 3 when tile4 is unset, 4 when tile4
                // is set and tile5 unset, and 5 when both are set. The arms are not counted.
                // CheckForValidSwap assigns tile5 only after tile4, so it never produces a tile5
                // without a tile4.
                if (!IsValid) { return 0; }
                if (tile4 == null) { return 3; }
                if (tile5 == null) { return 4; }
                return 5;
            }
        }

        public bool IsMatch4
        {
            get { return IsValid && tile4 != null; }
        }

        public bool IsMatch5
        {
            get { return IsMatch4 && tile5 != null; }
        }
    }

    // Slide Left or Right
    //-----------------------------
    private int slideLeft()
    {
        // slideLeft and slideRight return a fixed direction and also record it, so a later
        // slideAny flips away from that direction; for example, after slideLeft, slideAny returns
        // 1.
        slideDir = -1;
        return slideDir;
    }

    private int slideRight()
    {
        slideDir = 1;
        return slideDir;
    }

    private int slideAny()
    {
        // Flips the stored direction and returns the new value, so the tiles for which shouldSlide
        // finds no preferred side go alternate ways.
        slideDir *= -1;
        return slideDir;
    }

    //Fill Board With New Cubes
    //-----------------------------
    public void FillBoardWithNewCubes(SpawnNewCubesDelegate spawnCubes,
                                      CanHoldCubeInTileDelegate canHoldCube,
                                      IsEmptyTileDelegate isEmpty,
                                      IsBlockedTileDelegate isBlocked,
                                      IsPassThroughTileDelegate isPassThrough,
                                      GetTileFeatureDelegate getTileFeature)
    {
        // Refills each column from the top. Leading tiles that cannot hold a cube are skipped, and
        // the column is abandoned if one of them is blocked. From the first holdable tile,
        // consecutive empty, holdable, unblocked tiles are gathered until a tile is filled,
        // unholdable, blocked, a PortalOut or walled on top; a PortalIn tile is gathered and then
        // ends the column. Example: row 0 unholdable, rows 1 and 2 empty and row 3 filled gathers
        // rows 1 and 2.
        int height = tiles.Length;
        int width = tiles[0].Length;

        // One list is reused for every column and cleared as soon as spawnCubes returns, so the
        // delegate must copy the tiles if it keeps them. The delegate is also called, with an
        // empty list, for columns that gathered nothing.
        List<GameTile<T>> newCubeTiles = new List<GameTile<T>>();

        for (int x = 0; x < width; ++x )
        {
            for (int y = 0; y < height; ++y )
            {
                GameTile<T> tile = tiles[y][x];
                // Computed once per tile and used by both the skip test and the stop test.
                // isTileBlocked also treats a filled tile with WallBottom or Cage as blocked.
                bool tileIsBlock = isTileBlocked(tile, isBlocked, isEmpty, getTileFeature);
                
                //If this tile can't hold a cube, skip it. (i.e., Beyond spawn line)
                if (!canHoldCube(tile) && newCubeTiles.Count == 0)
                {
                    //If this tile is blocked, we can just bail out (there should be nothing above us)
                    if (tileIsBlock)
                    {
                        break;
                    }

                    continue;
                }

                // Cubes can't spawn in wall / blocked tiles, thus there must be a waiting cube
                TileFeature features = getTileFeature(tile);
                bool tileHasWallTop = hasTileFeature(features, TileFeature.WallTop);
                // The canHoldCube test here matters once gathering has begun. The skip above
                // applies only while the list is empty, so an unholdable tile after the first
                // gathered one ends the column instead of being skipped.
                if (!isEmpty(tile) || !canHoldCube(tile) || tileIsBlock || hasTileFeature(features, TileFeature.PortalOut) || tileHasWallTop)
                {
                    break;
                }
                newCubeTiles.Add(tile);
                // Cage tiles must contain a new cube
                if (hasTileFeature(features, TileFeature.PortalIn))
                {
                    break;
                }
            }
            spawnCubes(newCubeTiles);
            newCubeTiles.Clear();
        }
    }

    // Gravity Fall Calculation
    //-----------------------------
    public int CalculateCubesFall(IsBlockedTileDelegate isBlocked,
                                  HasDropableCubeDelegate hasDropable,
                                  IsEmptyTileDelegate isEmpty,
                                  IsPassThroughTileDelegate isPassThrough,
                                  MoveTileDelegate moveTile,
                                  GetTileFeatureDelegate getTileFeature)
    {
        // Calls resetTileMovement before planning, so the targets that canTileDropFromAbove later
        // reads during CalculateCubesSlide are the ones set by this pass.
        resetTileMovement();

        int height = tiles.Length;
        int width = tiles[0].Length;
        // Counts the moveTile calls that returned true, and this count is the method's result.
        int refreshCount = 0;

        for (int x = 0; x < width; ++x)
        {
            //Start at bottom, navigate up
            int consecutiveEmptyCount = 0;  //for given column, how many consecutive empty tiles are there
            // The gap count is not reset after a tile falls, because the cell it leaves is empty
            // for the next tile up. Example with rows 3 and 4 empty: the cube at row 2 sees a
            // count of 2 and targets row 4, then the cube at row 1 still sees 2 and targets row 3,
            // just above it.
            for (int y = height - 1; y >= 0; --y)
            {
                GameTile<T> tile = tiles[y][x];
                TileFeature features = getTileFeature(tile);
                bool isEmptyTile = isEmpty(tile);
                // A tile with only side walls (left or right, with no top or bottom wall) does not
                // obstruct vertical movement, so it is tallied like a featureless tile.
                bool isTileWallVertical = (hasTileFeature(features, TileFeature.WallLeft) || 
                                           hasTileFeature(features, TileFeature.WallRight)) &&
                                          !hasTileFeature(features, TileFeature.WallTop) &&
                                          !hasTileFeature(features, TileFeature.WallBottom);

                // If this is empty, tally it
                if ((features == 0 || isTileWallVertical) && (isEmptyTile || (isPassThrough(tile) && consecutiveEmptyCount > 0)))
                {
                    // A pass-through tile counts as gap only when there is already a gap below it.
                    ++consecutiveEmptyCount;
                    continue;
                }

                // Handle Cages and portals that are empty
                if (isEmptyTile)
                {
                    // Cage blocks falling, so drop
                    if (hasTileFeature(features, TileFeature.Cage) ||
                        hasTileFeature(features, TileFeature.PortalIn) ||
                        hasTileFeature(features, TileFeature.WallBottom))
                    {
                        // An empty Cage, PortalIn or bottom-walled tile can receive a cube but
                        // lets nothing through, so the count restarts at 1: the cube above may
                        // drop into this cell but no further.
                        consecutiveEmptyCount = 1;
                        continue;
                    }
                }

                // If tile is blocked, no fall from top
                if (isTileBlocked(tile, isBlocked, isEmpty, getTileFeature))
                {
                    // A blocked tile neither falls nor lets tiles above it use the gap beneath it.
                    consecutiveEmptyCount = 0;
                    continue;
                }

                // Handle filled portal in tile
                if (!isEmptyTile && hasTileFeature(features, TileFeature.PortalIn))
                {
                    consecutiveEmptyCount = 0;
                    // A filled PortalIn tile is not dropped by distance. moveTile is called with
                    // portalWarp true and no new target set here, and the count restarts so that
                    // tiles above treat this cell as solid.
                    if (moveTile(tile, true))
                    {
                        ++refreshCount;
                    }
                    continue;
                }

                // Can tile fall, and not bottom of board
                if (consecutiveEmptyCount > 0 && hasDropable(tile) && !hasTileFeature(features, TileFeature.WallBottom))
                {
                    // The target row is the bottom of the gap under this tile; for example, y = 1
                    // with a count of 3 gives nextY = 4.
                    int nextY = y + consecutiveEmptyCount;
                    // Cannot fall through Cage tiles or Portal Tiles
                    if (hasTileFeature(features, TileFeature.PortalOut))
                    {
                        // The count is cleared after nextY has been computed, so this PortalOut
                        // tile still falls but tiles above it start a fresh count.
                        consecutiveEmptyCount = 0;
                    }

                    // check if we are blocked or set to not empty
                    GameTile<T> checkTile = tiles[nextY][x];
                    // Backs the target up past cells that are not empty, such as a filled
                    // pass-through cell that was counted in the gap, so the tile lands on the
                    // lowest empty cell at or above the computed row. Reaching y itself means
                    // there is no room to fall.
                    while (nextY > y && !isEmpty(checkTile))
                    {
                        --nextY;
                        checkTile = tiles[nextY][x];
                    }

                    // If next tile is filled, don't fall
                    if (nextY == y)
                    {
                        continue;
                    }

                    tile.SetTarget((uint)x, (uint)nextY);
                    if (moveTile(tile, false))
                    {
                        ++refreshCount;
                    }
                }
            }
        }
        return refreshCount;
    }

    // Slide Tiles After Gravity Fall
    //-----------------------------
    public int CalculateCubesSlide(IsBlockedTileDelegate isBlocked,
                                   HasSlidableCubeDelegate hasSlidable,
                                   IsEmptyTileDelegate isEmpty,
                                   IsPassThroughTileDelegate isPassThrough,
                                   MoveTileDelegate moveTile,
                                   GetTileFeatureDelegate getTileFeature)
    {
        int height = tiles.Length;
        int width = tiles[0].Length;
        int refreshCount = 0;

        // Does not reset targets, so the targets planned by CalculateCubesFall stay visible to
        // shouldSlide through canTileDropFromAbove. Columns run left to right, each from the
        // bottom up, and a sliding tile gets the target (x + direction, y + 1), one cell
        // diagonally down.
        for (int x = 0; x < width; ++x)
        {
            // Start at bottom, navigate up
            for (int y = height - 1; y >= 0; --y)
            {
                GameTile<T> tile = tiles[y][x];
                // If tile is blocked or cage or portal, no slide
                if (isTileBlocked(tile, isBlocked, isEmpty, getTileFeature) ||
                    !hasSlidable(tile) ||
                    isEmpty(tile) ||
                    isPassThrough(tile))
                {
                    continue;
                }

                // determine if tiles on left/right slide down
                int slideDirection = shouldSlide(tile, isBlocked, isEmpty, getTileFeature);
                // shouldSlide returns -1, 0 or 1, and a nonzero result may also have changed
                // slideDir. A result of 0 leaves the tile where it is.
                if( slideDirection == 0 )
                {
                    continue;
                }

                // Sliding: target = current position + direction
                tile.SetTarget((uint)(x + slideDirection), (uint)(y+1));
                if (moveTile(tile, false))
                {
                    ++refreshCount;
                }
            }
        }

        return refreshCount;
    }

    // Match Processing
    //-----------------------------
    public void CalculateVerticalMatches(GetCubeTypeDelegate getType,
                                        CanHoldCubeInTileDelegate canHoldCube,
                                        IsEmptyTileDelegate isEmpty,
                                        IsCubeCombinableDelegate isCombinable,
                                        ProcessMatchDelegate processCombination)
    {
        int height = tiles.Length;
        int width = tiles[0].Length;

        // Find Matches By (x,y) in (0,0) -> (w,h)
        // Column first search
        for (int x = 0; x < width; ++x)
        {
            // Find first cube in column, since empty tiles are valid in a combination
            int y = 0;
            GameTile<T> tile;
            for (; y < height; y++)
            {
                tile = tiles[y][x];
                if (!isEmpty(tile) && canHoldCube(tile) && isCombinable(tile))
                {
                    break;
                }
            }
            if (y >= height)
            {
                continue;
            }

            // The run starts at the first eligible tile from the top, and its type is what later
            // tiles are compared with. Each report passes the topmost tile of a run, its length
            // and the direction (0, 1), meaning the run extends downward from that tile.
            int matchType = getType(tiles[y][x]);
            int matchStreak = 1;
            ++y; // start at next tile down

            for (; y < height; ++y)
            {
                GameTile<T> nextTile = tiles[y][x];
                if (isEmpty(nextTile) || !canHoldCube(nextTile) || !isCombinable(nextTile))
                {
                    //only combine if over the marked limit
                    if (matchStreak > 1)
                    {
                        // y has already stepped past the run here, so y - matchStreak is the run's
                        // first tile. Example: a run of 3 that ends before an empty tile at y = 5
                        // is reported from y = 2.
                        processCombination(tiles[y - matchStreak][x], matchStreak, 0, 1);
                    }
                    matchStreak = 0;
                    continue;
                }

                int type = getType(nextTile);
                if (type == matchType)
                {
                    ++matchStreak;
                }
                else
                {
                    // On a type change, a run of one is dropped silently and counting starts for
                    // the new type. A longer run is reported first, then counting restarts at 1
                    // with the tile just read. Example: A, A, B down a column reports the two A
                    // tiles from the top and counts B as 1.
                    matchType = type;
                    if (matchStreak == 1)
                    {
                        continue;
                    }

                    // Check current streak first, then new match (ends up doing one if count is 1
                    processCombination(tiles[y - matchStreak][x], matchStreak, 0, 1);
                    matchStreak = 1;
                }
            }
            // finalize last match
            if (matchStreak > 1)
            {
                // After the loop y equals height, so a run that reaches the bottom edge is
                // reported from height - matchStreak. A final run of one is not reported.
                processCombination(tiles[y - matchStreak][x], matchStreak, 0, 1);
            }
        }
    }

    public void CalculateHorizontalMatches(GetCubeTypeDelegate getType,
                                            CanHoldCubeInTileDelegate canHoldCube,
                                            IsEmptyTileDelegate isEmpty,
                                            IsCubeCombinableDelegate isCombinable,
                                            ProcessMatchDelegate processCombination)
    {
        int height = tiles.Length;
        int width = tiles[0].Length;

        // Find Matches By (x,y) in (0,0) -> (w,h)
        // Row first search
        for (int y = 0; y < height; ++y)
        {
            // Find first cube in row, since empty tiles are valid in a combination
            int x = 0;
            GameTile<T> tile;
            for (; x < width; ++x)
            {
                tile = tiles[y][x];
                if (!isEmpty(tile) && canHoldCube(tile) && isCombinable(tile))
                {
                    break;
                }
            }
            if (x >= width)
            {
                continue;
            }

            // The same scan as CalculateVerticalMatches turned on its side: each row runs left to
            // right, and each report passes the leftmost tile of a run with the direction (1, 0).
            int matchType = getType(tiles[y][x]);
            int matchStreak = 1;
            ++x; //start at next tile

            for (; x < width; ++x)
            {
                GameTile<T> nextTile = tiles[y][x];
                if (isEmpty(nextTile) || !canHoldCube(nextTile) || !isCombinable(nextTile))
                {
                    //only combine if over the marked limit
                    if (matchStreak > 1)
                    {
                        // x is one past the run here, so x - matchStreak is the leftmost tile of
                        // the run.
                        processCombination(tiles[y][x - matchStreak], matchStreak, 1, 0);
                    }
                    matchStreak = 0;
                    continue;
                }

                int type = getType(nextTile);
                if (type == matchType)
                {
                    ++matchStreak;
                }
                else
                {
                    matchType = type;
                    if (matchStreak == 1)
                    {
                        continue;
                    }

                    // Check current streak first, then new match (ends up doing one if count is 1
                    processCombination(tiles[y][x - matchStreak], matchStreak, 1, 0);
                    matchStreak = 1;
                }
            }
            // finalize last match
            if (matchStreak > 1)
            {
                // A run that reaches the right edge is reported here, with x equal to width.
                processCombination(tiles[y][x - matchStreak], matchStreak, 1, 0);
            }
        }
    }

    public void Calculate2x2Matches(GetCubeTypeDelegate getType,
                                    CanHoldCubeInTileDelegate canHoldCube, 
                                    IsEmptyTileDelegate isEmpty,
                                    IsCubeCombinableDelegate isCombinable,
                                    IsTileProcessedDelegate isProcessed,
                                    ProcessMatchDelegate processCombination)
    {
        // Bounds are one less than the board so that x + 1 and y + 1 stay in range, and every 2x2
        // window is tested with its top-left at (x, y). A board that is one tile wide or one tile
        // high has no windows.
        int height = tiles.Length-1;
        int width = tiles[0].Length-1;


        // Find Matches By (x,y) in (0,0) -> (w-1,h-1)
        for (int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x )
            {
                GameTile<T> tile1 = tiles[y][x];
                GameTile<T> tile2 = tiles[y][x + 1];
                GameTile<T> tile3 = tiles[y+1][x];
                GameTile<T> tile4 = tiles[y+1][x+1];

                // Each of the four tiles must be filled, holdable, combinable and not yet
                // processed. Windows overlap, so if processCombination marks tiles in a way that
                // isProcessed sees, any later square sharing those tiles is skipped.
                if( isEmpty(tile1) || !canHoldCube(tile1) || !isCombinable(tile1) || isProcessed(tile1) ||
                    isEmpty(tile2) || !canHoldCube(tile2) || !isCombinable(tile2) || isProcessed(tile2) ||
                    isEmpty(tile3) || !canHoldCube(tile3) || !isCombinable(tile3) || isProcessed(tile3) ||
                    isEmpty(tile4) || !canHoldCube(tile4) || !isCombinable(tile4) || isProcessed(tile4) )
                {
                    continue;
                }

                int type1 = getType(tile1);
                int type2 = getType(tile2);
                int type3 = getType(tile3);
                int type4 = getType(tile4);

                // All four types must equal the first. A square is reported from its top-left tile
                // with length 2 and direction (1, 1), unlike line runs, which use a single axis.
                if( type1 != type2 || type1 != type3 || type1 != type4 )
                {
                    continue;
                }

                // 2x2 match found
                processCombination(tile1, 2, 1, 1);
            }
        }
    }

    public void ShuffleBoard( HasShufflableCubeDelegate hasShufflable, ShuffleTileDelegate shuffleTile )
    {
        // Gathers every tile that hasShufflable accepts, column by column, and shuffles the list.
        // Each tile then gets the position of the next tile in the shuffled order, with the last
        // wrapping to the first. Example: the shuffled order A, B, C sends A to B's cell, B to C's
        // and C to A's. The tiles array itself is not changed, and shuffleTile is called for each
        // tile to act on its new target.
        List<GameTile<T>> movableTiles = new List<GameTile<T>>();

        int height = tiles.Length;
        int width = tiles[0].Length;

        // Find all movable tiles
        for (int x = 0; x < width; x = x + 1)
        {
            for (int y = 0; y < height; y = y + 1)
            {
                GameTile<T> tile = tiles[y][x];
                if (hasShufflable(tile))
                {
                    movableTiles.Add(tile);
                }
            }
        }

        // Randomize new order
        shuffle(movableTiles);

        // Move all movable tiles to new positions
        int movableTileCount = movableTiles.Count;
        for (int i = 0; i < movableTileCount; i = i + 1)
        {
            GameTile<T> tile = movableTiles[i];
            // The wrap-around makes the result a single cycle, so with two or more tiles every
            // tile targets a cell other than its own and no two tiles share a target. A lone
            // shufflable tile targets itself.
            GameTile<T> nextTile = i == movableTileCount - 1 ? movableTiles[0] : movableTiles[i + 1];

            tile.SetTarget(nextTile.X, nextTile.Y);

            shuffleTile(tile);
        }
    }

    public bool FindValidMoveBySwap( GetCubeTypeDelegate getType,
                                     HasMovableCubeDelegate hasMovableCube,
                                     CanHoldCubeInTileDelegate canHoldCube,
                                     IsEmptyTileDelegate isEmpty,
                                     IsCubeCombinableDelegate isCombinable,
                                     GetTileFeatureDelegate getTileFeature,
                                     List<GameTile<T>> foundMatch,
                                     List<GameTile<T>> swapTiles = null)
    {
        // foundMatch is cleared even when nothing is found, so a false result leaves it empty.
        // swapTiles is touched only on success.
        foundMatch.Clear();
        // Scans row by row from the top-left and stops at the first tile for which
        // CheckForValidSwap succeeds and every tile of the candidate is combinable. The hint
        // returned therefore depends on scan order, not on match size.
        foreach (GameTile<T> gameTile in AllTilesByRow())
        {

            ValidSwap validSwap;
            if (!CheckForValidSwap(gameTile, getType, hasMovableCube, canHoldCube, isEmpty, isCombinable, getTileFeature, out validSwap))
            {
                continue;
            }

            if (validSwap.Tiles().Any(x => !isCombinable(x)))
            {
                continue;
            }

            foreach (var x in validSwap.Tiles())
            {
                foundMatch.Add(x);
            }

            // When given, swapTiles receives exactly two entries: the two cells that
            // CheckForValidSwap chose to exchange, with swap1 first.
            if (swapTiles != null)
            {
                swapTiles.Clear();
                swapTiles.Add(validSwap.swap1);
                swapTiles.Add(validSwap.swap2);
            }
            return true;
        }
        return false;
    }

    private bool IsMatchedWithSourceTile(GameTile<T> source, 
                                         GameTile<T> target, 
                                         IsEmptyTileDelegate isEmpty, 
                                         CanHoldCubeInTileDelegate canHoldCube, 
                                         GetCubeTypeDelegate getType,
                                         IsCubeCombinableDelegate isCombinable )
    {
        // target is checked for null before it is used, so callers can pass possibly off-board
        // neighbours straight in and get false. Both tiles must be combinable and share a type,
        // and the target must also be filled and holdable.
        return (isCombinable(source) && target != null && //has target tile provided
                !isEmpty(target) && canHoldCube(target) && //has tile with type that can be combined
                getType(source) == getType(target) &&      // types are the same
                isCombinable(target));                     // tile is combinable
    }

    //This function is written in a super ugly way for speed optimizations
    private bool CheckForValidSwap(GameTile<T> gameTile,
                                    GetCubeTypeDelegate getType,
                                    HasMovableCubeDelegate hasMovableCube,
                                    CanHoldCubeInTileDelegate canHoldCube,
                                    IsEmptyTileDelegate isEmpty,
                                    IsCubeCombinableDelegate isCombinable,
                                    GetTileFeatureDelegate getTileFeature,
                                    out ValidSwap validSwap)
    {
        // Starts from an invalid result, so every false return leaves all fields null. Two
        // strategies are tried. The first treats gameTile and a same-type neighbour as a pair that
        // a third cube completes by moving into the cell beyond gameTile. If that fails,
        // gameTile's own cell is treated as the gap that a neighbour moves into to finish a line
        // through it.
        validSwap = new ValidSwap();

        // Check if Fixed and set conditionals
        if (isEmpty(gameTile) || !canHoldCube(gameTile))
        {
            return false;
        }

        // swap2Tile is a filled, combinable neighbour of gameTile's type, so the two already form
        // a pair along one axis.
        foreach (var tile in AdjacentTiles((int)gameTile.X, (int)gameTile.Y))
        {
            GameTile<T> swap2Tile = (GameTile<T>)tile;

            // 2nd Tile must be a valid moveable type
            if (isEmpty(swap2Tile) || !canHoldCube(swap2Tile) || !isCombinable(swap2Tile) || getType(swap2Tile) != getType(gameTile))
            {
                continue;
            }

            // 3rd Tile should be continue line from first
            GameTile<T> matchTile = null;
            GameTile<T> arm1 = null;       // tile 1 to the left or right or above or below
            GameTile<T> arm2 = null;       // tile 1 to the left or right or above or below

            // matchTile is the cell just past gameTile on the side away from swap2Tile, continuing
            // the pair's line, and arm1 and arm2 are two and three steps past gameTile in that
            // direction. Example: gameTile (3,0) with swap2Tile (4,0) gives matchTile (2,0), arm1
            // (1,0) and arm2 (0,0).
            if (swap2Tile.X > gameTile.X)
            {
                matchTile = GetLeftTile(gameTile, 1);
                arm1 = GetLeftTile(gameTile, 2);
                arm2 = GetLeftTile(gameTile, 3);
            }
            else if( swap2Tile.X < gameTile.X )
            {
                matchTile = GetRightTile(gameTile, 1);
                arm1 = GetRightTile(gameTile, 2);
                arm2 = GetRightTile(gameTile, 3);
            }
            else if (swap2Tile.Y > gameTile.Y)
            {
                matchTile = GetTopTile(gameTile, 1);
                arm1 = GetTopTile(gameTile, 2);
                arm2 = GetTopTile(gameTile, 3);
            }
            else
            {
                matchTile = GetBottomTile(gameTile, 1);
                arm1 = GetBottomTile(gameTile, 2);
                arm2 = GetBottomTile(gameTile, 3);
            }

            // Tile can't continue the line, this tile is not a valid candidate, next please
            if (matchTile == null || !hasMovableCube(matchTile) || !canHoldCube(matchTile))
            {
                continue;
            }

            // 4,5th Tiles should always either match the 2nd Tile or be empty
            //      In the case of empty, we should be able to swap with a filled tile and get a combination
            // Line match tile final can be found when checking the surrounding tiles of the 2nd tile to see if they are valid

            foreach (var tile2 in AdjacentTiles((int)matchTile.X, (int)matchTile.Y))
            {
                // matchFinal is a neighbour of matchTile that could move into it: not gameTile,
                // not behind a wall on matchTile's side, movable, combinable and of the pair's
                // type. matchTile's own type is not compared, because its cube is the one swapped
                // out. In the example, a matching cube at (2,1) or at (1,0) qualifies.
                GameTile<T> matchFinal = (GameTile<T>)tile2;

                // Skip if tile2 is swap1, wall is in the way, or not a valid cube type
                if (matchFinal.IsSameTile(gameTile) || hasWallInBetween(matchTile, matchFinal, getTileFeature) ||
                    !hasMovableCube(matchFinal) || !isCombinable(matchFinal) || getType(matchFinal) != getType(swap2Tile))
                {
                    continue;
                }

                // The first qualifying matchFinal is accepted; everything from here on only
                // decides how far the match extends before returning.
                validSwap.tile1 = gameTile;     //Lowest tile, valid swap location
                validSwap.tile2 = swap2Tile;    //This tile is also of the same type, swap this one in to get 5 in a row
                validSwap.tile3 = matchFinal;

                // if the tile we are checking is on the end, our 5th could be a combination,
                //      if the 4th exists to our (up/down), and it matches our type of matchTile,
                //      and it fits into the line
                if (IsMatchedWithSourceTile(gameTile, arm1, isEmpty, canHoldCube, getType, isCombinable) &&
                    !matchFinal.IsSameTile(arm1))
                {
                    // arm1 extends the line past matchTile only when it is not the cube being
                    // moved, and arm2 is tried as tile5 only after arm1 has matched.
                    validSwap.tile4 = arm1;
                    if (IsMatchedWithSourceTile(gameTile, arm2, isEmpty, canHoldCube, getType, isCombinable))
                    {
                        validSwap.tile5 = arm2;
                    }
                }
                else if (arm1 != null && matchFinal.IsSameTile(arm1))
                {
                    // only happens when matchTile is on the edge, 
                    // grab the tile next to matchTile (on the open side) and check that tile
                    GameTile<T> endArmCheck1 = null;
                    GameTile<T> endArmCheck2 = null;
                    // Here matchFinal is arm1, so arm1's cell is vacated by the swap and cannot
                    // extend the line. Instead, the two cells beside matchTile across the line are
                    // tried, the left or top one first, each needing no wall on matchTile's side.
                    // In the example, matchFinal (1,0) leads to trying (2,-1), which is off the
                    // board, and then (2,1).
                    if (matchFinal.X == matchTile.X)
                    {
                        endArmCheck1 = GetLeftTile(matchTile);
                        endArmCheck2 = GetRightTile(matchTile);
                    }
                    else if (matchFinal.Y == matchTile.Y)
                    {
                        endArmCheck1 = GetTopTile(matchTile);
                        endArmCheck2 = GetBottomTile(matchTile);
                    }

                    if (IsMatchedWithSourceTile(gameTile, endArmCheck1, isEmpty, canHoldCube, getType, isCombinable) && 
                        !hasWallInBetween(matchTile, endArmCheck1, getTileFeature))
                    {
                        validSwap.tile4 = endArmCheck1;
                    }
                    else if (IsMatchedWithSourceTile(gameTile, endArmCheck2, isEmpty, canHoldCube, getType, isCombinable) && 
                             !hasWallInBetween(matchTile, endArmCheck2, getTileFeature))
                    {
                        validSwap.tile4 = endArmCheck2;
                    }

                    //Final Arm can only be added in the case of tile4, this is the case where the 2nd Tile is against matchTile
                    if (validSwap.tile4 != null && IsMatchedWithSourceTile(gameTile, arm2, isEmpty, canHoldCube, getType, isCombinable))
                    {
                        validSwap.tile5 = arm2;
                    }
                }

                // If the tiles adjacent to the source tile contain a type that can be swapped,
                //      and they are not the swap target, we should add them for a 6 or 7 tile combination
                GameTile<T> Adj1, Adj2, Adj3, Adj4;
                // The candidates for a crossing line through matchTile's cell start as null, so
                // any that the branches below do not set simply fail IsMatchedWithSourceTile.
                Adj1 = Adj2 = Adj3 = Adj4 = null;
                // If matchFinal is off both of gameTile's axes, it sits beside matchTile across
                // the line. The cells one and two steps from matchTile on the opposite side would
                // then form a crossing line with the moved cube.
                if (matchFinal.X != gameTile.X && matchFinal.Y != gameTile.Y)
                {
                    //if tile2 is diagonal to target, add 2nd diagonal tile as Extended Arms
                    if (matchFinal.IsLeftOf(matchTile))
                    {
                        Adj1 = GetRightTile(matchTile);
                        Adj2 = GetRightTile(matchTile, 2);
                    }
                    else if (matchFinal.IsRightOf(matchTile))
                    {
                        Adj1 = GetLeftTile(matchTile);
                        Adj2 = GetLeftTile(matchTile, 2);
                    }
                    else if (matchFinal.IsTopOf(matchTile))
                    {
                        Adj1 = GetBottomTile(matchTile);
                        Adj2 = GetBottomTile(matchTile, 2);
                    }
                    else
                    {
                        Adj1 = GetTopTile(matchTile);
                        Adj2 = GetTopTile(matchTile, 2);
                    }
                }
                else if (arm1 != null && matchFinal.IsSameTile(arm1))
                {
                    //extend check to 7 wide cube, need to check both sides (if not same as 5)
                    if (validSwap.tile4 != null)
                    {
                        //if tile2 (same type tile) was moved to 4th, check other direction for same type
                        if (validSwap.tile4.IsLeftOf(matchTile))
                        {
                            // When tile4 was taken from one side across matchTile, only the
                            // opposite side is left as crossing candidates.
                            Adj1 = GetRightTile(matchTile);
                            Adj2 = GetRightTile(matchTile, 2);
                        }
                        else if (validSwap.tile4.IsRightOf(matchTile))
                        {
                            Adj1 = GetLeftTile(matchTile);
                            Adj2 = GetLeftTile(matchTile, 2);
                        }
                        else if (validSwap.tile4.IsTopOf(matchTile))
                        {
                            Adj1 = GetBottomTile(matchTile);
                            Adj2 = GetBottomTile(matchTile, 2);
                        }
                        else //only option left is below
                        {
                            Adj1 = GetTopTile(matchTile);
                            Adj2 = GetTopTile(matchTile, 2);
                        }
                    }
                    else if (matchFinal.X == matchTile.X)
                    {
                        // With no tile4, both sides across matchTile are collected: Adj1 and Adj2
                        // on one side and Adj3 and Adj4 on the other.
                        Adj1 = GetLeftTile(matchTile);
                        Adj2 = GetLeftTile(matchTile, 2);
                        Adj3 = GetRightTile(matchTile);
                        Adj4 = GetRightTile(matchTile, 2);
                    }
                    else if (matchFinal.Y == matchTile.Y)
                    {
                        Adj1 = GetTopTile(matchTile);
                        Adj2 = GetTopTile(matchTile, 2);
                        Adj3 = GetBottomTile(matchTile);
                        Adj4 = GetBottomTile(matchTile, 2);
                    }
                }

                // if either set of 2 are valid, use them as extended arms (get priority)
                if (IsMatchedWithSourceTile(gameTile, Adj1, isEmpty, canHoldCube, getType, isCombinable))
                {
                    // Arm priority: if Adj1 matches it becomes arm1, followed by Adj2, or failing
                    // that Adj3. Only when Adj1 fails is Adj3 tried as arm1, with Adj4 after it.
                    // Arms are reported with the match but do not change MatchCount.
                    validSwap.arm1 = Adj1;
                    if (IsMatchedWithSourceTile(gameTile, Adj2, isEmpty, canHoldCube, getType, isCombinable))
                    {
                        validSwap.arm2 = Adj2;
                    }
                    else if (IsMatchedWithSourceTile(gameTile, Adj3, isEmpty, canHoldCube, getType, isCombinable))
                    {
                        validSwap.arm2 = Adj3;
                    }
                }
                else if (IsMatchedWithSourceTile(gameTile, Adj3, isEmpty, canHoldCube, getType, isCombinable))
                {
                    validSwap.arm1 = Adj3;
                    if (IsMatchedWithSourceTile(gameTile, Adj4, isEmpty, canHoldCube, getType, isCombinable))
                    {
                        validSwap.arm2 = Adj4;
                    }
                }

                // swap1 is the cube that moves and swap2 the cell it fills. The method returns
                // here on the first matchFinal found for the first qualifying neighbour.
                validSwap.swap1 = matchFinal;
                validSwap.swap2 = matchTile;

                return true;
            }
        }

        // no matches, so we should check only for t and l shape if all 3 tiles are moveable
        //  If tile is empty or not useable, reset
        if (!hasMovableCube(gameTile))
        {
            return false;
        }

        // Second strategy: gameTile's cell is the gap. A pair of one type on one axis (left and
        // right, or top and bottom) can be completed by moving a third cube of that type in from
        // the other axis. Example: with top (2,1) and bottom (2,3) both A and left (1,2) also A,
        // swapping (1,2) with (2,2) lines up A in column 2, rows 1 to 3.
        GameTile<T> left = GetLeftTile(gameTile, 1);
        GameTile<T> right = GetRightTile(gameTile, 1);

        GameTile<T> top = GetTopTile(gameTile, 1);
        GameTile<T> bottom = GetBottomTile(gameTile, 1);

        // A neighbour counts here when it exists and is filled and combinable.
        bool leftValid = left != null && !isEmpty(left) && isCombinable(left);
        bool rightValid = right != null && !isEmpty(right) && isCombinable(right);
        bool topValid = top != null && !isEmpty(top) && isCombinable(top);
        bool bottomValid = bottom != null && !isEmpty(bottom) && isCombinable(bottom);

        bool xAxisValid = leftValid && rightValid && getType(left) == getType(right);
        bool yAxisValid = topValid && bottomValid && getType(top) == getType(bottom);

        // Walls are read from gameTile's features only, on the side facing each neighbour; a wall
        // there stops that neighbour from being the cube that moves in.
        bool leftWallCheck = leftValid && hasWallInBetween(gameTile, left, getTileFeature);
        bool rightWallCheck = rightValid && hasWallInBetween(gameTile, right, getTileFeature);
        bool topWallCheck = topValid && hasWallInBetween(gameTile, top, getTileFeature);
        bool bottomWallCheck = bottomValid && hasWallInBetween(gameTile, bottom, getTileFeature);

        // applyLeft needs the vertical pair, plus a movable left neighbour of the pair's type with
        // no wall between it and gameTile; the other three mirror this with the roles turned. When
        // several hold, left wins, then right, then top, then bottom.
        bool applyLeft = yAxisValid && leftValid && !leftWallCheck &&
                            getType(left) == getType(top) && hasMovableCube(left);
        bool applyRight = yAxisValid && rightValid && !rightWallCheck &&
                            getType(right) == getType(top) && hasMovableCube(right);
        bool applyTop = xAxisValid && topValid && !topWallCheck &&
                            getType(top) == getType(left) && hasMovableCube(top);
        bool applyBottom = xAxisValid && bottomValid && !bottomWallCheck &&
                            getType(bottom) == getType(left) && hasMovableCube(bottom);

        if (!applyLeft && !applyRight && !applyTop && !applyBottom)
        {
            return false;
        }

        GameTile<T> sourceTile;
        GameTile<T> armEnd1;
        GameTile<T> armEnd2;
        GameTile<T> tail = null;
        GameTile<T> tailEnd = null;

        // tile1 is the cube that moves in, tile2 and tile3 are the pair it completes, and armEnd1
        // and armEnd2 are the cells just past the pair. When the other axis also holds a pair, the
        // neighbour on the far side of gameTile from the mover has the same type, so it becomes a
        // crossing tail, with the cell beyond it as tailEnd.
        if (applyLeft)
        {
            validSwap.tile1 = left;
            validSwap.tile2 = top;
            validSwap.tile3 = bottom;

            armEnd1 = GetTopTile(top, 1);
            armEnd2 = GetBottomTile(bottom, 1);

            sourceTile = left;
            if (xAxisValid)
            {
                tail = right;
                tailEnd = GetRightTile(right);
            }
        }
        else if (applyRight)
        {
            validSwap.tile1 = right;
            validSwap.tile2 = top;
            validSwap.tile3 = bottom;

            armEnd1 = GetTopTile(top, 1);
            armEnd2 = GetBottomTile(bottom, 1);

            sourceTile = right;
            if (xAxisValid)
            {
                tail = left;
                tailEnd = GetLeftTile(left);
            }
        }
        else if (applyTop)
        {
            validSwap.tile1 = top;
            validSwap.tile2 = left;
            validSwap.tile3 = right;

            armEnd1 = GetLeftTile(left);
            armEnd2 = GetRightTile(right);

            sourceTile = top;
            if (yAxisValid)
            {
                tail = bottom;
                tailEnd = GetBottomTile(bottom);
            }
        }
        else // apply bottom
        {
            validSwap.tile1 = bottom;
            validSwap.tile2 = left;
            validSwap.tile3 = right;

            armEnd1 = GetLeftTile(left);
            armEnd2 = GetRightTile(right);

            sourceTile = bottom;
            if (yAxisValid)
            {
                tail = top;
                tailEnd = GetTopTile(top);
            }
        }

        // Extend the line with matching tiles beyond the arms and along the tail
        if (IsMatchedWithSourceTile(sourceTile, armEnd1, isEmpty, canHoldCube, getType, isCombinable))
        {
            validSwap.tile4 = armEnd1;
        }
        // armEnd2 fills tile4 when armEnd1 did not match and tile5 otherwise, so MatchCount is 4
        // with one extension and 5 with both.
        if (IsMatchedWithSourceTile(sourceTile, armEnd2, isEmpty, canHoldCube, getType, isCombinable))
        {
            if (validSwap.tile4 == null)
            {
                validSwap.tile4 = armEnd2;
            }
            else
            {
                validSwap.tile5 = armEnd2;
            }
        }
        // The tail counts as an arm only when its type matches, and tailEnd only after the tail
        // has matched.
        if( IsMatchedWithSourceTile(sourceTile, tail, isEmpty, canHoldCube, getType, isCombinable) )
        {
            validSwap.arm1 = tail;
            if (IsMatchedWithSourceTile(sourceTile, tailEnd, isEmpty, canHoldCube, getType, isCombinable))
            {
                validSwap.arm2 = tailEnd;
            }
        }

        // In this strategy gameTile is the cell being filled and tile1 is the cube that moves into
        // it.
        validSwap.swap1 = gameTile;
        validSwap.swap2 = validSwap.tile1;
        return true;
    }

    public void GetCubeCountsAndRatios(GetCubeTypeDelegate getType,
                                       CanHoldCubeInTileDelegate canHoldCube,
                                       IsEmptyTileDelegate isEmpty,
                                       IsCubeCombinableDelegate isCubeCombinable,
                                       int numOfTypes,
                                       ref int[] counts,
                                       ref float[] ratios)
    {
        //Set defaults
        int i;
        // Zeroes counts using ratios.Length as the bound, while the ratio loop below uses
        // counts.Length, so the two arrays need the same length.
        for (i = 0; i < ratios.Length; ++i)
        {
            counts[i] = 0;
        }

        //Count active tiles
        int totalCount = 0;;

        foreach( var Tile in AllTilesByRow() )
        {
            GameTile<T> gameTile = (GameTile<T>)Tile;
            if (!canHoldCube(gameTile))
            {
                continue;
            }

            // The total counts every holdable tile, including empty and non-combinable ones, while
            // counts only grows for filled, combinable tiles. getType must return an index below
            // counts.Length.
            ++totalCount;
            if (isEmpty(gameTile) || !isCubeCombinable(gameTile))
            {
                continue;
            }

            int type = getType(gameTile);
            ++counts[type];
        }

        // Ratios compare each type with an even share of the holdable tiles. Example: 20 holdable
        // tiles and 4 types give an average of 5, so a type with 7 cubes gets 1.4. With no
        // holdable tiles the average is 0, and each ratio becomes 0/0, which is NaN in float
        // arithmetic.
        float averageCount = ((float)totalCount / (float)numOfTypes);

        //Calculate ratios
        for (i = 0; i < counts.Length; ++i)
        {
            ratios[i] = (float)counts[i] / averageCount;
        }
    }

    public void GetCubesCombineChances(GetCubeTypeDelegate getType,
                                        CanHoldCubeInTileDelegate canHoldCube,
                                        IsEmptyTileDelegate isEmpty,
                                        IsCubeCombinableDelegate isCubeCombinable,
                                        ref float[] combineChances)
    {
        //Set defaults
        for (int i = 0; i<combineChances.Length; ++i)
        {
            combineChances[i] = 0.0f;
        }

        //For every tile, calculate the chance it will be combined (0.0f->1.0f)
        foreach (var Tile in AllTilesByRow())
        {
            // Sums, per type, the GetCubeCombineChance value of every filled, holdable, combinable
            // tile of that type. The totals are not normalised, so a type with more tiles can
            // build a larger total.
            GameTile<T> gameTile = (GameTile<T>)Tile;
            if (!canHoldCube(gameTile) || isEmpty(gameTile) || !isCubeCombinable(gameTile))
            {
                continue;
            }

            int type = getType(gameTile);
            combineChances[type] += GetCubeCombineChance(gameTile, getType, canHoldCube, isEmpty, isCubeCombinable);
        }
    }

    /// <summary>
    /// Find a max chance that the board (not tile) will be combined
    /// </summary>
    private float GetCubeCombineChance(GameTile<T> gameTile,
                                        GetCubeTypeDelegate getType,
                                        CanHoldCubeInTileDelegate canHoldCube,
                                        IsEmptyTileDelegate isEmpty,
                                        IsCubeCombinableDelegate isCubeCombinable)
    {
        int height = tiles.Length;
        int width = tiles[0].Length;

        int type = getType(gameTile);
        // Looks only to the right along the row and down along the column. Each search skips
        // non-matching tiles and stops at the first eligible tile of the same type, scoring size
        // minus distance, so a nearer match scores higher.
        int matchStreakHor = 0;
        int matchStreakVer = 0;

        // Left to Right search
        int x = (int)gameTile.X + 1;
        int y = (int)gameTile.Y;
        for (; x < width; x = x + 1)
        {
            GameTile<T> tile = tiles[y][x];
            if (!canHoldCube(tile) || isEmpty(tile) || !isCubeCombinable(tile) || getType(tile) != type)
                continue;
            // Example: width 8, the tile at x = 2 and the first same-type tile at x = 3 give 8 - 1
            // = 7, which contributes 7/8 = 0.875 to the result.
            matchStreakHor = width - (x - (int)gameTile.X);
            break;
        }

        // Top to Bottom search
        x = (int)gameTile.X;
        for (y = (int)gameTile.Y + 1; y < height; ++y)
        {
            GameTile<T> tile = tiles[y][x];
            if (!canHoldCube(tile) || isEmpty(tile) || !isCubeCombinable(tile) || getType(tile) != type)
                continue;
            matchStreakVer = height - (y - (int)gameTile.Y);
            break;
        }

        // Each term ranges from 0 up to (size - 1)/size, so the sum is below 2. It is 0 when no
        // same-type tile lies to the right or below.
        return matchStreakHor / (float)width + matchStreakVer / (float)height;
    }

    //Private Helpers
    //-----------------------------
    private static void shuffle<E>(IList<E> list)
    {
        // A Fisher–Yates shuffle: n walks down from the end, and each slot swaps with a random
        // index in [0, n], giving every ordering an equal chance. Lists of zero or one element are
        // left as they are. A new System.Random is created on each call.
        System.Random rng = new System.Random();
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            E value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    private bool hasWallInBetween(GameTile<T> tileA, GameTile<T> tileB, GetTileFeatureDelegate getTileFeature)
    {
        // Only tileA's features are read, using the edge of tileA that faces tileB. Example: A at
        // (2,2) and B at (2,3) below it checks A's WallBottom. Tiles that share neither a row nor
        // a column give false, and adjacency is not checked.
        TileFeature features = getTileFeature(tileA);

        //if on same column, check top and bottom walls (tileA is on top of tileB)
        if (tileA.X == tileB.X)
        {
            return hasTileFeature(features, (tileA.Y <= tileB.Y ? TileFeature.WallBottom : TileFeature.WallTop));
        }

        //if on same row, check left and right walls (tileA is to the left of tileB)
        if (tileA.Y == tileB.Y)
        {
            return hasTileFeature(features, (tileA.X <= tileB.X ? TileFeature.WallRight : TileFeature.WallLeft));
        }
        // Tiles are not on the same line
        return false;
    }

    // Look through all tiles, if target value for the tile is set, reset it
    private void resetTileMovement()
    {
        // CalculateCubesFall and CalculateMergedCubesFall run this first, before planning any move
        // in their pass.
        foreach( var row in tiles )
        {
            foreach( var tile in row )
            {
                tile.ClearTarget();
            }
        }
    }

    private int shouldSlide(GameTile<T> tile,
                            IsBlockedTileDelegate isBlocked,
                            IsEmptyTileDelegate isEmpty,
                            GetTileFeatureDelegate getTileFeature)
    {
        // Returns -1 to slide down-left, 1 to slide down-right and 0 to stay. The diagonal cell
        // below on a side must exist, be empty, not be claimed by a falling cube
        // (canTileDropFromAbove) and not be walled off. Then side obstructions, the column above
        // and the tile's own walls choose the direction.
        GameTile<T> BLTile = GetBottomLeftTile(tile, 1);
        GameTile<T> BRTile = GetBottomRightTile(tile, 1);

        bool blocksLeftBL = false;
        bool blocksLeftBR = false;

        if (BLTile != null)
        {
            TileFeature features = getTileFeature(BLTile);
            // A bottom-left cell walled on its top and right edges cannot be entered diagonally
            // from this tile; the bottom-right check mirrors this with the top and left edges.
            blocksLeftBL = hasTileFeature(features, TileFeature.WallTop) && hasTileFeature(features, TileFeature.WallRight);
        }

        if (BRTile != null)
        {
            TileFeature features = getTileFeature(BRTile);
            blocksLeftBR = hasTileFeature(features, TileFeature.WallTop) && hasTileFeature(features, TileFeature.WallLeft);
        }

        GameTile<T> LTile = GetLeftTile(tile, 1);
        GameTile<T> RTile = GetRightTile(tile, 1);
        GameTile<T> TLTile = GetTopLeftTile(tile, 1);
        GameTile<T> TRTile = GetTopRightTile(tile, 1);

        TileFeature featureSelf = getTileFeature(tile);
        bool blocksLeft = false;
        bool blocksRight = false;
        bool blocksTopLeft = false;
        bool blocksTopRight = false;

        bool blocksTopSelfLeft = false;
        bool blocksTopSelfRight = false;
        bool blocksBottomLeft = false;
        bool blocksBottomRight = false;

        TileFeature featureL = TileFeature.None;
        TileFeature featureR = TileFeature.None;
        if (LTile != null)
        {
            featureL = getTileFeature(LTile);
            // These flags tell whether the left column is kept from refilling by itself: a top
            // wall on the left cell, a bottom wall under it but not under this tile, or a top wall
            // shared with this tile. blocksBottomLeft, a bottom wall shared by both tiles, instead
            // rules out the slide left entirely.
            blocksLeft = hasTileFeature(featureL, TileFeature.WallBottom) && !hasTileFeature(featureSelf, TileFeature.WallBottom);
            blocksTopLeft = hasTileFeature(featureL, TileFeature.WallTop);

            blocksTopSelfLeft = hasTileFeature(featureL, TileFeature.WallTop) && hasTileFeature(featureSelf, TileFeature.WallTop);
            blocksBottomLeft = hasTileFeature(featureL, TileFeature.WallBottom) && hasTileFeature(featureSelf, TileFeature.WallBottom);
        }

        if (RTile != null)
        {
            featureR = getTileFeature(RTile);
            blocksRight = hasTileFeature(featureR, TileFeature.WallBottom) && !hasTileFeature(featureSelf, TileFeature.WallBottom);
            blocksTopRight = hasTileFeature(featureR, TileFeature.WallTop);

            blocksTopSelfRight = hasTileFeature(featureR, TileFeature.WallTop) && hasTileFeature(featureSelf, TileFeature.WallTop);
            blocksBottomRight = hasTileFeature(featureR, TileFeature.WallBottom) && hasTileFeature(featureSelf, TileFeature.WallBottom);
        }

        // canTileDropFromAbove rejects a cell that a falling cube is already headed for or will
        // pass through. That check depends on the targets that CalculateCubesFall set in this
        // step.
        bool canFallLeft = BLTile != null && isEmpty(BLTile) && !canTileDropFromAbove(BLTile, getTileFeature, isBlocked) && !blocksLeftBL && !blocksBottomLeft;  //can slide left
        bool canFallRight = BRTile != null && isEmpty(BRTile) && !canTileDropFromAbove(BRTile, getTileFeature, isBlocked) && !blocksLeftBR && !blocksBottomRight; // can slide right

        // can't slide down
        if (!canFallLeft && !canFallRight)
        {
            return 0;
        }

        // should slide left
        bool tileWallLeft = hasTileFeature(featureSelf, TileFeature.WallLeft);
        bool tileWallRight = hasTileFeature(featureSelf, TileFeature.WallRight);

        // True when the left side cannot refill the bottom-left cell by a straight fall: the left
        // cell is blocked or a PortalIn, the top-left cell is blocked, or one of the wall flags
        // holds. The && terms bind before the || terms.
        bool blocksLeftOfLeft = LTile != null && 
                                (isTileBlocked(LTile, isBlocked, isEmpty, getTileFeature) || 
                                 hasTileFeature(featureL, TileFeature.PortalIn)) ||
                                TLTile != null && isTileBlocked(TLTile, isBlocked, isEmpty, getTileFeature) ||
                                blocksTopLeft ||
                                blocksLeft ||
                                blocksTopSelfLeft;

        // should slide right
        bool blocksRightOfRight = RTile != null && 
                                  (isTileBlocked(RTile, isBlocked, isEmpty, getTileFeature) || 
                                   hasTileFeature(featureR, TileFeature.PortalIn)) ||
                                  TRTile != null && isTileBlocked(TRTile, isBlocked, isEmpty, getTileFeature) ||
                                  blocksTopRight ||
                                  blocksRight ||
                                  blocksTopSelfRight;

        // A slide goes toward the side that cannot refill itself. If only the left is obstructed,
        // the tile slides left when it can and has no left wall; the right case below mirrors
        // this.
        if (blocksLeftOfLeft && !blocksRightOfRight)
        {
            // if can fall left and other tile isn't going to block issue, slide left
            if (canFallLeft && !tileWallLeft)
            {
                return slideLeft();
            }
        }

        if (blocksRightOfRight && !blocksLeftOfLeft)
        {
            // if can fall right and other tile isn't going to block issue, slide right
            if (canFallRight && !tileWallRight)
            {
                return slideRight();
            }
        }

        // need to decide direction to slide, a tile is blocking on each side
        if (blocksLeftOfLeft && blocksRightOfRight)
        {
            // if we can fall to either side, alternate the direction
            if (canFallLeft && canFallRight)
            {
                // With both sides obstructed and both open, slideAny alternates the direction
                // between calls rather than favouring one side.
                return slideAny();
            } 
            else if (canFallLeft && !tileWallLeft)
            {
                return slideLeft();
            }
            else if (canFallRight && !tileWallRight)
            {
                return slideRight();
            }
        }

        // Determine if column is suitable for sliding
        bool blocksPassThrough = false;
        // Start at tile, go up to the top of the column
        int x = (int)tile.X;
        // With no side preferred, the column above decides. Walking up from the row just above, a
        // PortalOut ends the walk with nothing found, while a blocked cell, a caged cell (when
        // this tile is filled), a PortalIn or a horizontal wall marks the column as cut off from
        // the top. An open column returns 0 below and is left to refill by straight falls.
        for (int y = (int)tile.Y - 1; y >= 0; --y)
        {
            GameTile<T> checkTile = tiles[y][x];
            TileFeature checkTileFeatures = getTileFeature(checkTile);

            // if we make it to a portal out tile, no sliding
            if (hasTileFeature(checkTileFeatures, TileFeature.PortalOut))
            {
                break;
            }

            bool hasCage = !isEmpty(tile) && hasTileFeature(checkTileFeatures, TileFeature.Cage);
            bool hasHorizontalWall = hasTileFeature(checkTileFeatures, TileFeature.WallTop) ||
                                     hasTileFeature(checkTileFeatures, TileFeature.WallBottom);

            // Found a block, time to check more for sliding
            if (isTileBlocked(checkTile, isBlocked, isEmpty, getTileFeature) ||
                hasCage || hasTileFeature(checkTileFeatures, TileFeature.PortalIn) || hasHorizontalWall)
            {
                blocksPassThrough = true;
                break;
            }
        }

        // if we can pass through, we should slide before we give up
        if (blocksPassThrough && hasTileFeature(getTileFeature(tile), TileFeature.PortalOut))
        {
            blocksPassThrough = false;
        }

        if (!blocksPassThrough)
        {
            return 0;
        }

        // if left would be empty, but there is a wall on that side, cancel
        if ((LTile == null && tileWallRight) || (RTile == null && tileWallLeft))
        {
            return 0;
        }

        // if one side can fall, and the other side can't, slide to valid side
        if (canFallLeft && !canFallRight && !tileWallLeft)
        {
            return slideLeft();
        }
        else if (canFallRight && !canFallLeft && !tileWallRight)
        {
            return slideRight();
        }

        // if either tile on either side would be empty under wall, prevent sliding that way
        if ((LTile != null && tileWallRight) || 
            (blocksLeftOfLeft && tileWallRight) ||
            (RTile != null && tileWallLeft) ||
            (blocksRightOfRight && tileWallLeft))
        {
            return 0;
        }

        // last resort try sliding either way
        return slideAny();
    }

    private bool isTileBlocked(GameTile<T> tile, 
                               IsBlockedTileDelegate isBlocked,
                               IsEmptyTileDelegate isEmpty,
                               GetTileFeatureDelegate getTileFeature)
    {
        // Blocked means the isBlocked delegate says so, or the tile holds a cube and has
        // WallBottom or Cage. An empty caged or bottom-walled tile is not blocked here, so
        // CalculateCubesFall can still drop a cube into it.
        TileFeature features = getTileFeature(tile);
        return isBlocked(tile) ||
               (!isEmpty(tile) &&
               (hasTileFeature(features, TileFeature.WallBottom) || hasTileFeature(features, TileFeature.Cage)));
    }

    private bool canTileDropFromAbove(GameTile<T> tileToCheck, 
                                      GetTileFeatureDelegate getTileFeature,
                                      IsBlockedTileDelegate isBlocked )
    {
        // If there is a passthrough portal, walk backward until you find a block, a cage, or a portalout
        if (canPortalDropTileFromAbove(tileToCheck, getTileFeature, isBlocked))
        {
            return true;
        }

        //if ground isn't empty, do nothing
        foreach (var row in tiles)
        {
            // Scans the whole board for tiles that report IsDropping, so each call costs a full
            // pass over the grid. A tile counts when its target is tileToCheck, or when it stays
            // in tileToCheck's column and its path from PrevY down to TargetY covers tileToCheck's
            // row. Example: a tile moving in column 3 from PrevY 1 to TargetY 5 claims (3,4).
            foreach (var tile in row)
            {
                if (!tile.IsDropping())
                {
                    continue;
                }

                //cube is dropping to this block, or is scheduled to drop on this block
                if (tile.TargetX == tileToCheck.X && tile.TargetY == tileToCheck.Y)
                {
                    return true;
                }

                // dropping tile is somewhere between starting position and prev target, and would pass over this tiles location
                if (tile.TargetX == tile.PrevX && 
                    tile.TargetX == tileToCheck.X && 
                    tile.PrevY <= tileToCheck.Y &&
                    tile.TargetY >= tileToCheck.Y)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool canPortalDropTileFromAbove(GameTile<T> tileToCheck,
                                            GetTileFeatureDelegate getTileFeature,
                                            IsBlockedTileDelegate isBlocked)
    {
        // if we can pass through a one way portal from above, we should wait
        for (int y = (int)tileToCheck.Y; y >= 0; y--)
        {
            // Walks up the column from tileToCheck itself to row 0. The first blocked, caged or
            // bottom-walled cell gives false, a cell with PortalOut but not PortalIn gives true,
            // and reaching the top gives false. Because tileToCheck is included, a bottom-walled
            // or caged tileToCheck gives false at once.
            GameTile<T> tile = tiles[y][(int)tileToCheck.X];
            TileFeature features = getTileFeature(tile);

            // if we should not count this possible cube, break
            if (isBlocked(tile) ||
                hasTileFeature(features, TileFeature.Cage) ||
                hasTileFeature(features, TileFeature.WallBottom))
            {
                return false;
            }

            if (hasTileFeature(features, TileFeature.PortalOut) &&
                !hasTileFeature(features, TileFeature.PortalIn))
            {
                return true;
            }
        }
        return false;
    }

    private static bool hasTileFeature(TileFeature toCheck, TileFeature checkFor)
    {
        // All bits of checkFor must be present, so a combined value such as WallTop | WallLeft
        // requires both walls; TileFeature is used as a flags enum throughout.
        return ((toCheck & checkFor) == checkFor);
    }


    // Merged Cubes Functions
    //-----------------------------

    public int CalculateMergedCubesFall(IsBlockedTileDelegate isBlocked,
                                        IsMergedCubeDelegate isMerged,
                                        GetMergedCubeSize getMergedCubeSize,
                                        IsEmptyTileDelegate isEmpty,
                                        IsPassThroughTileDelegate isPassThrough,
                                        MoveMergedCubeDelegate moveMergedCube,
                                        GetTileFeatureDelegate getTileFeature)
    {
        resetTileMovement();

        int height = tiles.Length;
        int width = tiles[0].Length;
        int refreshCount = 0;

        for (int x = 0; x < width; ++x)
        {
            for (int y = height - 1; y >= 0; --y)
            {
                GameTile<T> tile = tiles[y][x];
                // Cells that report IsMoving are passed over, and setMergedCubeTarget gives every
                // cell of a handled block a new target. Because columns run left to right and each
                // from the bottom up, a block is first met at the bottom cell of its leftmost
                // column.
                if (tile.IsMoving() || !isMerged(tile))
                {
                    continue;
                }

                int top, left, tileWidth, tileHeight;
                // The rectangle returned here, in cells, drives both the drop search and the
                // retargeting.
                getMergedCubeSize(tile, out top, out left, out tileWidth, out tileHeight);

                int dropHeight = findDropHeightForMergedCube(top, left, tileWidth, tileHeight,
                                                             isBlocked, isEmpty, isPassThrough, getTileFeature);

                // A drop height of 0 means at least one column of the block has no gap directly
                // under it.
                if (dropHeight == 0)
                {
                    continue;
                }

                setMergedCubeTarget(top, left, tileWidth, tileHeight, dropHeight);

                // moveMergedCube receives the cell that was reached first, which is not
                // necessarily the block's top-left cell.
                if (moveMergedCube(tile))
                {
                    ++refreshCount;
                }
            }
        }
        return refreshCount;
    }

    private void setMergedCubeTarget(int top, int left, int width, int height, int dropHeight)
    {
        // Every cell of the rectangle gets the same downward shift, so the block keeps its shape.
        // Example: top 2, left 1, width 2, height 2 and a drop of 3 send rows 2 and 3 of columns 1
        // and 2 to rows 5 and 6.
        int bottom = (top + height - 1);
        int right = (left + width - 1);

        for (int x = left; x <= right; ++x)
        {
            for (int y = top; y <= bottom; ++y)
            {
                GameTile<T> tile = tiles[y][x];
                tile.SetTarget((uint)x, (uint)(y + dropHeight));
            }
        }
    }

    private int findDropHeightForMergedCube(int top, int left, int width, int height,
                                            IsBlockedTileDelegate isBlocked, 
                                            IsEmptyTileDelegate isEmpty,
                                            IsPassThroughTileDelegate isPassThrough,
                                            GetTileFeatureDelegate getTileFeature)
    {
        int bottomTileStartY = tiles.Length;
        int bottom = (top + height - 1);
        int right = (left + width - 1);
        // Starts at the board height and keeps the smallest gap found under any column, so the
        // whole block falls only as far as its most obstructed column allows.
        int dropHeight = bottomTileStartY;

        // For each X column, track consecutive empty counts
        for (int x = left; x <= right; ++x)
        {
            // Each column is scanned from the board bottom up to the row just below the block, and
            // any non-gap cell resets the count, so what remains is the gap directly under the
            // block. Example: block bottom at row 2, board height 8, rows 6 and 7 empty, row 5
            // filled, rows 3 and 4 empty: the count reaches 2, resets to 0 at row 5, and ends at
            // 2.
            int consecutiveEmpty = 0;
            // Start at bottom, work up
            for (int y = bottomTileStartY - 1; y > bottom; --y)
            {
                GameTile<T> tile = tiles[y][x];
                TileFeature features = getTileFeature(tile);
                bool isEmptyTile = isEmpty(tile);
                bool isTileWallBottom = !hasTileFeature(features, TileFeature.WallLeft) &&
                                        !hasTileFeature(features, TileFeature.WallRight) &&
                                        !hasTileFeature(features, TileFeature.WallTop) &&
                                         hasTileFeature(features, TileFeature.WallBottom);

                // Only featureless cells count as gap here; a cell with only side walls, which the
                // single-cube fall treats as open, stops a merged block.
                if (features == 0 && (isEmptyTile || (isPassThrough(tile) && consecutiveEmpty > 0)))
                {
                    ++consecutiveEmpty;
                    continue;
                }

                if (isEmptyTile)
                {
                    if (hasTileFeature(features, TileFeature.Cage) || 
                        hasTileFeature(features, TileFeature.PortalIn) ||
                        isTileWallBottom)
                    {
                        // An empty Cage, an empty PortalIn or an empty cell whose only wall is on
                        // its bottom can take the block's lowest row but nothing below it, so the
                        // count restarts at 1.
                        consecutiveEmpty = 1;
                        continue;
                    }
                }

                // No space to fall here, reset the count
                consecutiveEmpty = 0;
            }
            // if we have a narrower open space, set that as our drop height
            if (consecutiveEmpty < dropHeight)
            {
                dropHeight = consecutiveEmpty;
            }
        }
        return dropHeight;
    }

    // consider tiles as 3D objects, if object left < right, object up < down, and connected in a square shape, merge
    //          if any of the tiles are scheduled to move, don't merge (but account for merged shape)
    public void MergeCubes( CanMergeDelegate canMerge,
                            IsMergedCubeDelegate isMerged,
                            MergeCubesDelegate mergeCubes,
                            int maxMergeWidth,
                            int maxMergeHeight)
    {
        int height = tiles.Length;
        int width = tiles[0].Length;

        for (int y=0; y<height; ++y)
        {
            for (int x=0; x<width; ++x)
            {
                // Cells already merged are skipped. If mergeCubes leaves its covered tiles
                // reporting isMerged, the rest of a rectangle just formed is skipped as the scan
                // moves on.
                if (isMerged(tiles[y][x]))
                {
                    continue;
                }

                int widthByWidth, heightByWidth;
                // Two candidate rectangles share the top-left cell (x, y): one grows the first
                // row's run and then adds rows, the other grows the first column's run and then
                // adds columns. Each dimension is clamped to 1..max. The larger area wins, ties go
                // to the width-first shape, and mergeCubes is called even when the result is 1 by
                // 1.
                findMergeSizeByWidth(x, y, canMerge, out widthByWidth, out heightByWidth);
                widthByWidth = Mathf.Clamp(widthByWidth, 1, maxMergeWidth);
                heightByWidth = Mathf.Clamp(heightByWidth, 1, maxMergeHeight);

                int widthByHeight, heightByHeight;
                findMergeSizeByHeight(x, y, canMerge, out widthByHeight, out heightByHeight);
                widthByHeight = Mathf.Clamp(widthByHeight, 1, maxMergeWidth);
                heightByHeight = Mathf.Clamp(heightByHeight, 1, maxMergeHeight);

                if (widthByWidth * heightByWidth >= widthByHeight * heightByHeight)
                {
                    mergeCubes(tiles[y][x], widthByWidth, heightByWidth);
                }
                else
                {
                    mergeCubes(tiles[y][x], widthByHeight, heightByHeight);
                }
            }
        }
    }

    private void findMergeSizeByWidth(int x, int y, CanMergeDelegate canMerge, out int mergeWidth, out int mergeHeight)
    {
        mergeHeight = 1;
        // A first row of one cell ends the search at 1 by 1. Each further row joins while the
        // origin can merge with the cell below it in column x and that row's own run is longer
        // than one, and the width shrinks to the narrowest row. Example: runs of 3, 2 and 1 in
        // rows y, y+1 and y+2 give width 2 and height 2.
        mergeWidth = findConnectedWidth(x, y, canMerge);

        if (mergeWidth == 1)
        {
            return;
        }

        int height = tiles.Length;

        for (int ny = (y + 1); ny < height; ++ny)
        {
            if (!canMerge(tiles[y][x], tiles[ny][x]))
            {
                break;
            }

            // A later row's run is measured by comparing each cell with that row's first cell, not
            // with the origin; only column x is checked against the origin.
            int newWidth = findConnectedWidth(x, ny, canMerge);
            if (newWidth == 1)
            {
                break;
            }

            ++mergeHeight;
            if (newWidth < mergeWidth)
            {
                mergeWidth = newWidth;
            }
        }
    }

    private void findMergeSizeByHeight(int x, int y, CanMergeDelegate canMerge, out int mergeWidth, out int mergeHeight)
    {
        mergeWidth = 1;
        // The transpose of findMergeSizeByWidth: the first column's run sets the height, each
        // further column joins while its top cell can merge with the origin and its run is longer
        // than one, and the height shrinks to the shortest column.
        mergeHeight = findConnectedHeight(x, y, canMerge);

        if (mergeHeight == 1)
        {
            return;
        }

        int width = tiles[0].Length;

        for (int nx = (x + 1); nx < width; ++nx)
        {
            if (!canMerge(tiles[y][x], tiles[y][nx]))
            {
                break;
            }

            int newHeight = findConnectedHeight(nx, y, canMerge);
            if (newHeight == 1)
            {
                break;
            }

            ++mergeWidth;
            if (newHeight < mergeHeight)
            {
                mergeHeight = newHeight;
            }
        }
    }


    private int findConnectedWidth(int x, int y, CanMergeDelegate canMerge)
    {
        int width = tiles[0].Length;

        int mergeWidth = 1;

        // Counts the tiles to the right of x that canMerge accepts; the first refusal ends the
        // loop.
        for (int nx = (x + 1); nx < width; ++nx)
        {
            if (!IsPositionValid(nx, y))
            {
                break;
            }

            if (canMerge(tiles[y][x], tiles[y][nx]))
            {
                ++mergeWidth;
            }
            else
            {
                break;
            }
        }
        return mergeWidth;
    }

    private int findConnectedHeight(int x, int y, CanMergeDelegate canMerge)
    {
        int height = tiles.Length;

        int mergeHeight = 1;

        // Counts downward from (x, y), itself included, until the first cell that canMerge refuses
        // against (x, y).
        for (int ny = (y + 1); ny < height; ++ny)
        {
            if (!IsPositionValid(x, ny))
            {
                break;
            }

            if (canMerge(tiles[y][x], tiles[ny][x]))
            {
                ++mergeHeight;
            }
            else
            {
                break;
            }
        }

        return mergeHeight;
    }

    // 2x2 Functions
    //-----------------------------
    public virtual uint CountCombinationForTile(int x,
                                                int y,
                                                GetCubeTypeDelegate getType,
                                                CanHoldCubeInTileDelegate canHoldCube,
                                                IsEmptyTileDelegate isEmpty,
                                                IsCubeCombinableDelegate isCombinable,
                                                out List<IGameTile> Tiles)
    {
        // Tallies matching tiles in straight lines from (x, y) by array slot, so it gives the
        // right answer on the temporarily swapped array that FindAllPossibleMoves builds. The
        // centre is only tested for being combinable, while neighbours must also be filled,
        // holdable and of its type.
        GameTile<T> tile = tiles[y][x];
        if (!isCombinable(tile))
        {
            Tiles = null;
            return 0;
        }

        List<IGameTile> matchTilesHor = new List<IGameTile>();
        List<IGameTile> matchTilesVer = new List<IGameTile>();

        int matchType = getType(tile);

        int offsetX = x;
        int offsetY = y;

        uint matchCountHor = 0;
        uint matchCountVer = 0;

        foreach (var passedTile in TilesToRight(offsetX, offsetY))
        {
            GameTile<T> nextTile = (GameTile<T>)passedTile;
            if (!isEmpty(nextTile) && canHoldCube(nextTile) && isCombinable(nextTile) && getType(nextTile) == matchType)
            {
                ++matchCountHor;
                matchTilesHor.Add(nextTile);
            }
            else
            {
                break;
            }
        }

        // The right and left runs add into one horizontal total, so a tile in the middle of a line
        // counts both sides.
        foreach (var passedTile in TilesToLeft(offsetX, offsetY))
        {
            GameTile<T> nextTile = (GameTile<T>)passedTile;
            if (!isEmpty(nextTile) && canHoldCube(nextTile) && isCombinable(nextTile) && getType(nextTile) == matchType)
            {
                ++matchCountHor;
                matchTilesHor.Add(nextTile);
            }
            else
            {
                break;
            }
        }

        foreach( var passedTile in TilesBelow(offsetX, offsetY))
        {
            GameTile<T> nextTile = (GameTile<T>)passedTile;
            if (!isEmpty(nextTile) && canHoldCube(nextTile) && isCombinable(nextTile) && getType(nextTile) == matchType)
            {
                ++matchCountVer;
                matchTilesVer.Add(nextTile);
            }
            else
            {
                break;
            }
        }

        foreach (var passedTile in TilesAbove(offsetX, offsetY))
        {
            GameTile<T> nextTile = (GameTile<T>)passedTile;
            if (!isEmpty(nextTile) && canHoldCube(nextTile) && isCombinable(nextTile) && getType(nextTile) == matchType)
            {
                ++matchCountVer;
                matchTilesVer.Add(nextTile);
            }
            else
            {
                break;
            }
        }

        // An axis counts only with at least S_MIN_TILE_COMBINATION_COUNT - 1 matching neighbours;
        // otherwise its tiles are dropped. Example: one match to the left, two to the right and
        // one above: horizontal 3 qualifies and vertical 1 does not, so the result is 4 and Tiles
        // holds the centre, the two right tiles and the left one.
        uint matchCount = 1;
        if (matchCountHor >= GameBoard<T>.S_MIN_TILE_COMBINATION_COUNT - 1)
        {
            matchCount += matchCountHor;
        }
        else
        {
            matchTilesHor.Clear();
        }

        if(matchCountVer >= GameBoard<T>.S_MIN_TILE_COMBINATION_COUNT - 1)
        {
            matchCount += matchCountVer;
        }
        else
        {
            matchTilesVer.Clear();
        }

        Tiles = new List<IGameTile>();
        Tiles.Add(tile);
        Tiles.AddRange(matchTilesHor);
        Tiles.AddRange(matchTilesVer);
        return matchCount;
    }

    public virtual uint Count2x2CombinationForTile(int x,
                                            int y,
                                            GetCubeTypeDelegate getType,
                                            CanHoldCubeInTileDelegate canHoldCube,
                                            IsEmptyTileDelegate isEmpty,
                                            IsCubeCombinableDelegate isCombinable,
                                            out List<IGameTile> Tiles)
    {
        GameTile<T> tile = tiles[y][x];
        if (!isCombinable(tile))
        {
            Tiles = null;
            return 0;
        }

        Tiles = new List<IGameTile>();

        int matchType = getType(tile);

        // The tile's stored position is replaced with (x, y) while SurroundingTiles is enumerated,
        // because the neighbour getters read the tile's X and Y. On the swapped array from
        // FindAllPossibleMoves, those still name the old cell. The foreach consumes the lazy
        // enumeration completely before the position is restored.
        uint tileX = tile.X;
        uint tileY = tile.Y;
        List<GameTile<T>> matchedTiles = new List<GameTile<T>>();
        tile.SetPosition((uint)x, (uint)y);
        foreach (var passedTile in SurroundingTiles(x, y))
        {
            GameTile<T> nextTile = (GameTile<T>)passedTile;
            if (!isEmpty(nextTile) && canHoldCube(nextTile) && isCombinable(nextTile) && getType(nextTile) == matchType)
            {
                matchedTiles.Add(nextTile);
            }
        }

        tile.SetPosition(tileX, tileY);

        // if there are more than 2 matches, make sure the one diaglonal to the tile is last in alpha
        // 1,1 +  0, 1: 2
        // 1,1 +  1, 2: 3
        // 1,1 +  2, 1: 3
        if (matchedTiles.Count > 2)
        {
            // Diagonal matches are those at Manhattan distance 2. They are taken out so that only
            // orthogonal matches remain, and then a diagonal is kept only if both orthogonal
            // matches beside it are present, which closes a 2x2 square with the centre.
            var diagTiles = matchedTiles.Where(t => Math.Abs(x - (int)t.X) + Math.Abs(y - (int)t.Y) == 2).ToList();
            foreach(var tileToRemove in diagTiles)
            {
                matchedTiles.Remove(tileToRemove);
            }
            foreach (var cornerTile in diagTiles)
            {
                var validCorners = matchedTiles.Where(t => Math.Abs((int)(cornerTile.X - t.X)) + Math.Abs((int)(cornerTile.Y - t.Y)) == 1).ToList();
                if (validCorners.Count == 2)
                {
                    Tiles.Add(cornerTile);
                    Tiles.Add(validCorners[0]);
                    Tiles.Add(validCorners[1]);
                    break;
                }
            }
        }

        // The centre is added last, so a combinable tile scores 4 when a square is found and 1
        // otherwise; FindAllPossibleMoves compares this score with S_MIN_TILE_COMBINATION_COUNT.
        Tiles.Add(tile);
        return (uint)Tiles.Count;
    }

    public virtual void FindAllPossibleMoves(GetCubeTypeDelegate getType,
                                             HasMovableCubeDelegate hasMovableCube,
                                             CanHoldCubeInTileDelegate canHoldCube,
                                             IsEmptyTileDelegate isEmpty,
                                             IsCubeCombinableDelegate isCombinable,
                                             GetTileFeatureDelegate getTileFeature,
                                             IGameBoard.OnNewMoveFoundDelegate newFound,
                                             bool Count2x2 = false)
    {
        int height = tiles.Length;
        int width = tiles[0].Length;
        // Each tile is paired only with its right and lower neighbours, so every adjacent pair is
        // tried once. A pair is tried only when both tiles are filled, holdable and movable, their
        // types differ, and no wall lies on the first tile's side.
        for (int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x)
            {
                GameTile<T> tile = tiles[y][x];
                //Fixed Tiles don't matter
                if (isEmpty(tile) || !canHoldCube(tile) || !hasMovableCube(tile))
                {
                    continue;
                }
                //Swap with right
                if (x + 1 < width)
                {
                    GameTile<T> checkTile = tiles[y][x + 1];
                    if (!isEmpty(checkTile) && canHoldCube(checkTile) && hasMovableCube(checkTile) &&
                        !hasWallInBetween(tile, checkTile, getTileFeature) && getType(tile) != getType(checkTile))
                    {
                        // The swap happens in the array only, and the tiles keep their X and Y.
                        // Both cells are scored as if the move had been made, and the array is
                        // restored before the loop moves on, because later pairs read it.
                        tiles[y][x] = checkTile;
                        tiles[y][x + 1] = tile;

                        List<IGameTile> combination;
                        IGameBoard.Move newMove = null;

                        uint mergeCount = 0;
                        if (Count2x2)
                        {
                            mergeCount = Count2x2CombinationForTile(x+1, y, getType, canHoldCube, isEmpty, isCombinable, out combination);
                        }
                        else
                        {
                            mergeCount = CountCombinationForTile(x + 1, y, getType, canHoldCube, isEmpty, isCombinable, out combination);
                        }

                        // Each cell whose score reaches S_MIN_TILE_COMBINATION_COUNT contributes
                        // its tiles and score. The Move is created by whichever cell qualifies
                        // first, the second adds to it, and uiCount ends as the sum.
                        if (mergeCount >= S_MIN_TILE_COMBINATION_COUNT)
                        {
                            newMove = new IGameBoard.Move();
                            newMove.From = tile;
                            newMove.To = checkTile;
                            newMove.Tiles = new List<IGameTile>(combination);
                            newMove.uiCount = mergeCount;
                        }

                        if (Count2x2)
                        {
                            mergeCount = Count2x2CombinationForTile(x, y, getType, canHoldCube, isEmpty, isCombinable, out combination);
                        }
                        else
                        {
                            mergeCount = CountCombinationForTile(x , y, getType, canHoldCube, isEmpty, isCombinable, out combination);
                        }

                        if (mergeCount >= S_MIN_TILE_COMBINATION_COUNT)
                        {
                            if (newMove == null)
                            {
                                newMove = new IGameBoard.Move();
                                newMove.From = tile;
                                newMove.To = checkTile;
                                newMove.Tiles = new List<IGameTile>();
                            }
                            newMove.Tiles.AddRange(combination);
                            newMove.uiCount += mergeCount;
                        }

                        if (newMove != null)
                        {
                            // newFound is called once per qualifying pair, with From as the tile
                            // originally at (x, y) and To as its neighbour.
                            newFound(newMove);
                        }

                        tiles[y][x + 1] = checkTile;
                        tiles[y][x] = tile;
                    }
                }
                //Swap with bottom
                if (y + 1 < height)
                {
                    // The same procedure, using the neighbour below.
                    GameTile<T> checkTile = tiles[y + 1][x];
                    if (!isEmpty(checkTile) && canHoldCube(checkTile) && hasMovableCube(checkTile) &&
                        !hasWallInBetween(tile, checkTile, getTileFeature) && getType(tile) != getType(checkTile))
                    {
                        tiles[y][x] = checkTile;
                        tiles[y + 1][x] = tile;

                        List<IGameTile> combination;
                        IGameBoard.Move newMove = null;
                        uint mergeCount = 0;
                        if (Count2x2)
                        {
                            mergeCount = Count2x2CombinationForTile(x, y + 1, getType, canHoldCube, isEmpty, isCombinable, out combination);
                        }
                        else
                        {
                            mergeCount = CountCombinationForTile(x, y + 1, getType, canHoldCube, isEmpty, isCombinable, out combination);
                        }

                        if (mergeCount >= S_MIN_TILE_COMBINATION_COUNT)
                        {
                            newMove = new IGameBoard.Move();
                            newMove.From = tile;
                            newMove.To = checkTile;
                            newMove.Tiles = new List<IGameTile>(combination);
                            newMove.uiCount = mergeCount;
                        }

                        if (Count2x2)
                        {
                            mergeCount = Count2x2CombinationForTile(x, y, getType, canHoldCube, isEmpty, isCombinable, out combination);
                        }
                        else
                        {
                            mergeCount = CountCombinationForTile(x, y, getType, canHoldCube, isEmpty, isCombinable, out combination);
                        }

                        if (mergeCount >= S_MIN_TILE_COMBINATION_COUNT)
                        {
                            if (newMove == null)
                            {
                                newMove = new IGameBoard.Move();
                                newMove.From = tile;
                                newMove.To = checkTile;
                                newMove.Tiles = new List<IGameTile>();
                            }
                            newMove.Tiles.AddRange(combination);
                            newMove.uiCount += mergeCount;
                        }

                        if (newMove != null)
                        {
                            newFound(newMove);
                        }
                        
                        tiles[y + 1][x] = checkTile;
                        tiles[y][x] = tile;
                    }
                }
            }
        }
    }

    // Debug Functions
    //-----------------------------
    private void printDebugValidSwap( ValidSwap validSwap )
    {
        // Logs only the swap pair and the arms, not tile1 to tile5. swap1 and swap2 are
        // dereferenced without a check, so this needs a valid result.
        Debug.Log("Swap1:" + validSwap.swap1.X + "," + validSwap.swap1.Y);
        Debug.Log("Swap2:" + validSwap.swap2.X + "," + validSwap.swap2.Y);

        if (validSwap.arm1 != null)
        {
            Debug.Log("Arm1:" + validSwap.arm1.X + "," + validSwap.arm1.Y);
        }

        if (validSwap.arm2 != null)
        {
            Debug.Log("Arm2:" + validSwap.arm2.X + "," + validSwap.arm2.Y);
        }
    }

    #region Delegates
    //-----------------------------
    public delegate bool CanHoldCubeInTileDelegate(GameTile<T> tile);
    /// <summary>
    /// The first argument is the reference cell: the origin of the run in findConnectedWidth and
    /// findConnectedHeight, and the merge origin for the column or row checks in the findMergeSize
    /// methods.
    /// </summary>
    public delegate bool CanMergeDelegate(GameTile<T> sourceTile, GameTile<T> mergeTile);
    public delegate int GetCubeTypeDelegate( GameTile<T> tile );
    /// <summary>
    /// CalculateMergedCubesFall reads a block's rectangle through this, in cells: top row, left
    /// column, width and height.
    /// </summary>
    public delegate void GetMergedCubeSize(GameTile<T> tile, out int top, out int left, out int width, out int height);
    public delegate TileFeature GetTileFeatureDelegate(GameTile<T> tile);
    public delegate T GetTileUserDataDelegate(uint x, uint y);
    public delegate bool HasDropableCubeDelegate( GameTile<T> tile );
    public delegate bool HasMovableCubeDelegate( GameTile<T> tile );
    public delegate bool HasShufflableCubeDelegate( GameTile<T> tile );
    public delegate bool HasSlidableCubeDelegate( GameTile<T> tile );
    public delegate bool IsBlockedTileDelegate( GameTile<T> tile );
    public delegate bool IsCubeCombinableDelegate( GameTile<T> tile );
    public delegate bool IsEmptyTileDelegate( GameTile<T> tile );
    public delegate bool IsMergedCubeDelegate(GameTile<T> gameTile);
    public delegate bool IsPassThroughTileDelegate(GameTile<T> tile);
    public delegate bool IsTileProcessedDelegate(GameTile<T> tile);
    /// <summary>
    /// MergeCubes passes the top-left tile of the chosen rectangle and its size, which may be 1 by
    /// 1.
    /// </summary>
    public delegate void MergeCubesDelegate(GameTile<T> topLeft, int width, int height);
    public delegate bool MoveMergedCubeDelegate(GameTile<T> tile);
    /// <summary>
    /// portalWarp is true only for a filled PortalIn tile in CalculateCubesFall. Every other caller
    /// sets the tile's target first, and the returned value decides whether the move adds to the
    /// caller's count.
    /// </summary>
    public delegate bool MoveTileDelegate(GameTile<T> tile, bool portalWarp);
    public delegate string PrintTileDataDelegate(GameTile<T> tile);
    /// <summary>
    /// Receives the first tile of a match, a length and a direction: (0, 1) from the vertical scan,
    /// (1, 0) from the horizontal scan, and (1, 1) with length 2 for a 2x2 square.
    /// </summary>
    public delegate void ProcessMatchDelegate(GameTile<T> startTile, int matchCount, int xDir, int yDir);
    public delegate void ShuffleTileDelegate(GameTile<T> tile);
    public delegate void SpawnNewCubesDelegate(List<GameTile<T>> tiles);
    #endregion
}

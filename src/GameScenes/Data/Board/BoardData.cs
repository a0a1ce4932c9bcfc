/*
 * Holds one board's tile grid and drop settings, and answers the game's questions about the grid:
 * which tiles hold which cubes, which can move, block or take a spawn, and where tile bombs sit.
 * TileList is read row first as TileList[y][x] by every grid query and GameTile callback, and the
 * spawn checks bound it to 6 columns by 7 rows. A weighted bag built from DropCubeChanceList feeds
 * a pool of nine-entry lists; GenerateCubePool must run before PopCubesFromCubePool, which hands
 * out cubes from one list and then redraws it. Bonus values are drawn from per-type lists
 * registered through SetupBonusDropChance. MoveTile and ReplaceCubeInTile move a cube into another
 * tile's Mid layer and start its sprite sliding to that tile's scene position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameScenes.Data.GameObject.Cubes;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GameScenes.Data.Board
{
    public class BoardData
    {
        /// <summary>
        /// Width and height of the play grid: IsTileEmpthyForSpawn and GetSurroundPositionAtRadius
        /// reject x outside 0..5 and y outside 0..6, and GetAllTileBombInBoard walks rows 0..6.
        /// </summary>
        public const int MAX_WIDTH = 6;
        public const int MAX_HEIGHT = 7;
        /// <summary>
        /// Sizes the cube pool rather than the grid: GenerateCubePool builds lists of nine entries,
        /// and PopCubesFromCubePool reads backward from index 8.
        /// </summary>
        public const int MAX_BOARD_SIZE = 9;

        public int BoardId { get; set; }
        public string BoardName { get; set; }

        /// <summary>
        /// Outer list is rows and inner list is columns, so a tile is read as TileList[y][x]; some
        /// lookups also rely on a tile's index in its row matching its PositionInBoard.x.
        /// </summary>
        public List<List<GenericBoardTileData>> TileList { get; set; }

        public List<CubeChance> RandomCubeChanceList { get; set; }
        /// <summary>
        /// Read by GenerateCubePool to fill the bag, so changes here take effect only on the next
        /// GenerateCubePool call.
        /// </summary>
        public List<CubeChance> DropCubeChanceList { get; set; }
        public List<BonusCubeChance> DropBonusChanceList { get; set; }

        // time bomb
        public int TimeBombCountDown { get; set; }
        public List<float> TimeBombChange { get; set; }

        // bomb spawn
        public float BombSpawnMultiple { get; set; }

        public int TotalCubeInBoard { get; set; }


        /// <summary>
        /// TileList starts with no rows, because the constructor argument only reserves capacity,
        /// so rows must be filled in before any method here indexes the grid.
        /// </summary>
        public BoardData()
        {
            TileList = new List<List<GenericBoardTileData>>(MAX_BOARD_SIZE);

            for (int i = 0; i < TileList.Count; i++)
            {
                TileList[i] = new List<GenericBoardTileData>(MAX_BOARD_SIZE);
            }

            // The pool and the bonus table start empty; GenerateCubePool and SetupBonusDropChance
            // fill them.
            cubePoolList = new List<List<CubeType>>();
            RandomCubeChanceList = new List<CubeChance>();
            DropCubeChanceList = new List<CubeChance>();

            bonusCubeChancePool = new Dictionary<CubeType, List<int>>();
        }

        /// <summary>
        /// One weighted entry of a drop table: Type is cast to CubeType, and GenerateChance is the
        /// number of copies put into the bag, so each weight is relative to the sum of all entries.
        /// </summary>
        public struct CubeChance
        {
           public string Symbol;
           public int Type;
           public int GenerateChance;
        }

        public struct BonusCubeChance
        {
            public string Symbol;
            public int Type;

            public int Plus5Chance;
            public int Plus10Chance;
        }

        /// <summary>
        /// Weighted bag of cube types: GenerateCubePool adds each type once per point of its
        /// GenerateChance, and every later random pick draws uniformly from it.
        /// </summary>
        private List<CubeType> cubeTypeList = new List<CubeType>();

        /// <summary>
        /// Lists of nine random cube types; PopCubesFromCubePool uses its atColumn argument as the
        /// index into this outer list.
        /// </summary>
        private List<List<CubeType>> cubePoolList;
        /// <summary>
        /// For each cube type, the candidate bonus values that GetBonusValue picks from; a value
        /// repeated in a list is proportionally more likely.
        /// </summary>
        private Dictionary<CubeType, List<int>> bonusCubeChancePool;

        /// <summary>
        /// Rebuilds the bag, then appends nine lists of nine draws to cubePoolList without clearing
        /// it, so a second call adds lists after the first nine while PopCubesFromCubePool keeps
        /// reading by index.
        /// </summary>
        public void GenerateCubePool()
        {
            cubeTypeList = new List<CubeType>();

            foreach (CubeChance item in DropCubeChanceList)
            {
                // Example: entries {A, chance 3} and {B, chance 1} give the bag [A, A, A, B], so
                // each later draw yields A three times in four.
                for (int i = 0; i < item.GenerateChance; i++)
                {
                    cubeTypeList.Add((CubeType)item.Type);
                }
            }

            for (int row = 0; row < MAX_BOARD_SIZE; row++)
            {
                List<CubeType> list = new List<CubeType>();
                for (int col = 0; col < MAX_BOARD_SIZE; col++)
                {
                    // Unity's integer Random.Range excludes its upper bound, so randomIndex stays
                    // inside the bag; with an empty bag (no entries, or all chances zero) the
                    // range returns 0 and indexing the empty list throws.
                    int index = cubeTypeList.Count;
                    int randomIndex = UnityEngine.Random.Range(0, index);
                    CubeType cubeType = cubeTypeList[randomIndex];

                    list.Add(cubeType);
                }

                cubePoolList.Add(list);
            }

            // The pool is logged every time it is generated.
            DebugCubePoolData();
        }

        /// <summary>
        /// Returns the last total entries of one pool list in reverse order, then replaces that
        /// list with nine fresh draws, so the next call on the same column reads from a full list
        /// again. Needs GenerateCubePool first and total from 0 to 9; with total 0 nothing is
        /// returned, but the list is still redrawn.
        /// </summary>
        public List<CubeType> PopCubesFromCubePool(int atColumn, int total)
        {
            List<CubeType> result = new List<CubeType>();

            // Example: total 3 makes the loop run while index > 5, reading indices 8, 7 and 6, so
            // result[0] is the entry at index 8.
            for (int index = MAX_BOARD_SIZE - 1; index > (MAX_BOARD_SIZE - total) - 1; index --)
            {
                result.Add(cubePoolList[atColumn][index]);
            }

            int start = MAX_BOARD_SIZE - total;
            cubePoolList[atColumn].RemoveRange(start, total);
            cubePoolList[atColumn] = new List<CubeType>();

            // Refills the column from the same bag, so the weights set by GenerateCubePool still
            // apply.
            for (int row = 0; row < MAX_BOARD_SIZE; row++)
            {
                int randomIndex = Random.Range(0, cubeTypeList.Count);
                CubeType cubeType = cubeTypeList[randomIndex];

                cubePoolList[atColumn].Add(cubeType);
            }

            return result;
        }

        /// <summary>
        /// For every cube of the given type on any layer of any occupied tile, plays the
        /// goal-reminder animation on normal cubes, target tiles, standard blockers and objective
        /// gems, and returns other kinds to idle.
        /// </summary>
        public void ShowReminderForCubeType(CubeType type)
        {
            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData()).ToList();
                foreach (var tile in tilesWithCube)
                {
                    // Enum.GetValues visits every TileLayer, so a tile holding the type on several
                    // layers is handled once per layer.
                    foreach (TileLayer layer in Enum.GetValues(typeof(TileLayer)))
                    {
                        GenericCube cube = tile.GetCubeData(layer);

                        if (cube == null || cube.Type != type)
                        {
                            continue;
                        }

                        if (cube.IsNormalCube() || cube.IsTargetTile() || cube.IsStandardBlockerTile() || cube.IsObjectiveGem())
                        {
                            cube.TriggerReminderAnimation("idle-remindGoal");
                        }
                        else
                        {
                            cube.ResetGameObjectStateToIdle(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts matching cubes per layer, not per tile, so a tile with the type on two layers
        /// adds 2; GetAllPositionInBoardForCubeType instead yields one entry per tile.
        /// </summary>
        public int CountTotalCubeTypeInboard(CubeType type)
        {
            int totalCube = 0;

            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData()).ToList();
                foreach (var tile in tilesWithCube)
                {
                    foreach (TileLayer layer in Enum.GetValues(typeof(TileLayer)))
                    {
                        GenericCube cube = tile.GetCubeData(layer);
                        if (cube == null || cube.Type != type)
                        {
                            continue;
                        }

                        totalCube += 1;
                    }
                }
            }

            return totalCube;
        }

        /// <summary>
        /// Yields one position per tile that holds the type on any layer; the break stops at the
        /// first matching layer in Enum.GetValues order (ascending underlying value). The position
        /// comes from the cube's own PositionInBoard.
        /// </summary>
        public List<Vector2> GetAllPositionInBoardForCubeType(CubeType type)
        {
            List<Vector2> result = new List<Vector2>();

            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData()).ToList();
                foreach (var tile in tilesWithCube)
                {
                    foreach (TileLayer layer in Enum.GetValues(typeof(TileLayer)))
                    {
                        GenericCube cube = tile.GetCubeData(layer);
                        if (cube == null || cube.Type != type)
                        {
                            continue;
                        }

                        result.Add(cube.PositionInBoard);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects Mid cubes that are free to play: Top layer empty, a normal cube type, and
        /// status Normal. GetTotalMoveableCubeInBoard counts by the same three tests, so a change
        /// to one should be made in both.
        /// </summary>
        public List<GenericCube> GetAllMoveableCubeInBoard()
        {
            List<GenericCube> result = new List<GenericCube>();

            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData()).ToList();
                foreach (var tile in tilesWithCube)
                {
                    var topCubeIsEmpty = tile.GetCubeData(TileLayer.Top) == null;
                    var midCubeExist = tile.GetCubeData(TileLayer.Mid) != null;

                    if (topCubeIsEmpty && midCubeExist)
                    {
                        GenericCube midCube = tile.GetCubeData(TileLayer.Mid);
                        var cubeType = midCube.Type;
                        var isNormalCube = CubeManager.IsNormalCube(cubeType);
                        var isIdleState = midCube.Status == GenericCube.CubeStatus.Normal;

                        if (isNormalCube && isIdleState)
                        {
                            result.Add(tile.GetCubeData(TileLayer.Mid));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds or overwrites the value list for a type; the list object itself is stored, so later
        /// changes the caller makes to it show up in GetBonusValue.
        /// </summary>
        public void SetupBonusDropChance(CubeType type, List<int> chanceList)
        {
            if (bonusCubeChancePool.ContainsKey(type) == false)
            {
                bonusCubeChancePool.Add(type, chanceList);
                return;
            }

            bonusCubeChancePool[type] = chanceList;
        }

        /// <summary>
        /// Picks one entry of the type's list uniformly at random, and types with no list give 0. A
        /// registered but empty list makes Random.Range return 0, and that index throws.
        /// </summary>
        public int GetBonusValue(CubeType type)
        {
            if (bonusCubeChancePool != null && bonusCubeChancePool.ContainsKey(type))
            {
                int randomIndex = Random.Range(0, bonusCubeChancePool[type].Count);
                return bonusCubeChancePool[type][randomIndex];
            }

            return 0;
        }

        /// <summary>
        /// Tiles where a tile bomb may be placed: a normal cube in Mid, nothing in Top and no
        /// existing TileBomb; the tile's own PositionInBoard is returned.
        /// </summary>
        public List<Vector2> GetAllBoardPositionThatCanSpawnTileBomb()
        {
            List<Vector2> result = new List<Vector2>();

            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData()).ToList();
                foreach (var tile in tilesWithCube)
                {
                    var midCubeExist = tile.GetCubeData(TileLayer.Mid) != null;
                    var tileBombEmpthy = tile.GetCubeData(TileLayer.TileBomb) == null;
                    var topCubeIsEmpty = tile.GetCubeData(TileLayer.Top) == null;

                    if (midCubeExist && tileBombEmpthy && topCubeIsEmpty)
                    {
                        CubeType cubeType = tile.GetCubeData(TileLayer.Mid).Type;

                        if (CubeManager.IsNormalCube(cubeType))
                        {
                            result.Add(tile.PositionInBoard);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the empty-for-spawn tiles on the square ring exactly radius steps from the
        /// origin in x or y, ordered top row, bottom row, left side, right side. A radius of 0 or
        /// less returns just the origin, without checking it.
        /// </summary>
        public List<Vector2> GetSurroundPositionAtRadius(Vector2 originBoardPosition, int radius)
        {
            List<Vector2> result = new List<Vector2>();
            if (radius <= 0)
            {
                result.Add(originBoardPosition);
            }
            else
            {
                // Example: origin (2, 3) with radius 1 gives x from 1 to 3 and rows 2 and 4, so
                // the ring is rows 2 and 4 across x 1..3 plus (1, 3) and (3, 3), at most 8
                // positions.
                int leftmost = (int)originBoardPosition.x - radius;   // x-axis
                int rightmost = (int)originBoardPosition.x + radius;  // x-axis

                int top = (int)originBoardPosition.y - radius;        // y- axis
                int buttom = (int)originBoardPosition.y + radius;     // y- axis

                List<Vector2> topList = new List<Vector2>();
                // A top or bottom edge that falls off the grid is skipped as a whole; tiles on an
                // edge that is kept still have to pass the x range and IsTileEmpthyForSpawn.
                if (top >= 0)
                {
                    topList = TileList[top].Where(t => (t.PositionInBoard.x >= leftmost && t.PositionInBoard.x <= rightmost) && IsTileEmpthyForSpawn(t.PositionInBoard)).Select(tt => tt.PositionInBoard).ToList();
                }

                List<Vector2> buttomList = new List<Vector2>();
                if (buttom <= MAX_HEIGHT - 1)
                {
                    buttomList = TileList[buttom].Where(t => (t.PositionInBoard.x >= leftmost && t.PositionInBoard.x <= rightmost) && IsTileEmpthyForSpawn(t.PositionInBoard) ).Select(tt => tt.PositionInBoard).ToList();
                }

                List<Vector2> leftList = new List<Vector2>();
                List<Vector2> rightList = new List<Vector2>();

                // Side columns cover only the rows strictly between top and bottom, because the
                // corners already came from the top and bottom rows; side rows off the grid are
                // skipped one by one.
                for (int i = top + 1; i < buttom; i++)
                {
                    if (i >= 0 && i <= MAX_HEIGHT -1)
                    {
                        // Indexes the column directly, relying on a tile's index in its row being
                        // equal to its x.
                        if (leftmost >= 0 && IsTileEmpthyForSpawn(TileList[i][leftmost].PositionInBoard))
                        {
                            leftList.Add(TileList[i][leftmost].PositionInBoard);
                        }

                        if (rightmost <= MAX_WIDTH - 1 && IsTileEmpthyForSpawn(TileList[i][rightmost].PositionInBoard))
                        {
                            rightList.Add(TileList[i][rightmost].PositionInBoard);
                        }
                    }
                }
                
                result.AddRange(topList);
                result.AddRange(buttomList);
                result.AddRange(leftList);
                result.AddRange(rightList);
            }

            return result;
        }

        /// <summary>
        /// A spawn spot must be on the 6 by 7 grid, be neither EmptyBlockBoardTile nor
        /// EmptyBoardTile, and have nothing in Mid or Top; Bottom and TileBomb contents do not
        /// matter.
        /// </summary>
        public bool IsTileEmpthyForSpawn(Vector2 boardPosition)
        {
            int xAxis = (int)boardPosition.x;
            int yAxis = (int)boardPosition.y;

            if (xAxis < 0 || xAxis > MAX_WIDTH - 1 || yAxis < 0 || yAxis > MAX_HEIGHT - 1)
            {
                return false;
            }

            GenericBoardTileData tile = TileList[yAxis][xAxis];

            if (tile is EmptyBlockBoardTile || tile is EmptyBoardTile)
            {
                return false;
            }

            GenericCube midCube = tile.GetCubeData(TileLayer.Mid);
            if (midCube != null)
            {
                return false;
            }

            GenericCube topCube = tile.GetCubeData(TileLayer.Top);
            if (topCube != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same three tests as GetAllMoveableCubeInBoard but returns the count instead of
        /// the cubes.
        /// </summary>
        public int GetTotalMoveableCubeInBoard()
        {
            int result = 0;

            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData()).ToList();
                foreach (var tile in tilesWithCube)
                {
                    var topCubeIsEmpty = tile.GetCubeData(TileLayer.Top) == null;
                    var midCubeExist = tile.GetCubeData(TileLayer.Mid) != null;

                    if (topCubeIsEmpty && midCubeExist)
                    {
                        GenericCube midCube = tile.GetCubeData(TileLayer.Mid);
                        var cubeType = midCube.Type;
                        var isNormalCube = CubeManager.IsNormalCube(cubeType);
                        var isIdleState = midCube.Status == GenericCube.CubeStatus.Normal;

                        if (isNormalCube && isIdleState)
                        {
                            result += 1;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts tiles whose Bottom layer holds TargetTile1 or TargetTile2; each tile counts at
        /// most once.
        /// </summary>
        public int GetTotalMudAndTarInBoard()
        {
            int total = 0;

            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData() && t.GetCubeData(TileLayer.Bottom) != null).ToList();
                foreach (var tile in tilesWithCube)
                {
                    if (tile.GetCubeData(TileLayer.Bottom).Type == CubeType.TargetTile2 || tile.GetCubeData(TileLayer.Bottom).Type == CubeType.TargetTile1)
                    {
                        total += 1;
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Only tiles with cube data get the flag, and tiles without it keep whatever value they
        /// had; StopRandomActiveIdleSubState touches the same set of tiles.
        /// </summary>
        public void StartPlayRandomActiveIdleSubState()
        {
            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData()).ToList();
                foreach (var tile in tilesWithCube)
                {
                    tile.IsRandomActiveIdleEnabled = true;
                }
            }
        }

        public void StopRandomActiveIdleSubState()
        {
            foreach (var tileRow in TileList)
            {
                List<GenericBoardTileData> tilesWithCube = tileRow.Where(t => t.HasCubeData()).ToList();
                foreach (var tile in tilesWithCube)
                {
                    tile.IsRandomActiveIdleEnabled = false;
                }
            }
        }

        /// <summary>
        /// Walks rows 0 to 6 in order and sorts each row's NormalBoardTile tiles that carry a
        /// TileBomb by x, so the result runs row by row, left to right.
        /// </summary>
        public List<GenericBoardTileData> GetAllTileBombInBoard()
        {
            // Must return sorted from far left

            List<GenericBoardTileData> result = new List<GenericBoardTileData>();

            for (int y = 0; y < MAX_HEIGHT; y++)
            {
                List<GenericBoardTileData> monoRow = TileList[y].Where(t => t is NormalBoardTile && t.GetCubeData(TileLayer.TileBomb) != null).ToList();
                result.AddRange(monoRow.OrderBy(t => t.PositionInBoard.x).ToList());
            }

            return result;
        }

        /// <summary>
        /// Updates every tile, including ones with no cube data, and assigns all three parent
        /// values before calling SetupGlobalPositionBaseFromParent on that tile.
        /// </summary>
        public void SetParentGlobalPositionAndScaleToTileData(float globalPositionX, float globalPositionY, float globalScale)
        {
            foreach (var tileRow in TileList)
            {
                foreach (var tile in tileRow)
                {
                    tile.ParentGlobalPositionX = globalPositionX;
                    tile.ParentGlobalPositionY = globalPositionY;
                    tile.ParentScale = globalScale;

                    tile.SetupGlobalPositionBaseFromParent();
                }
            }
        }

        /// <summary>
        /// The GameTile callbacks cast X and Y to int and read TileList[y][x] with no bounds check,
        /// so positions passed in must lie on the grid. This one answers false for
        /// EmptyBlockBoardTile and EmptyBoardTile, and otherwise reports whether the tile has cube
        /// data.
        /// </summary>
        public bool CanHoldCubeInTileCallback(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];

            if (tileData is EmptyBlockBoardTile)
            {
                return false;
            }

            if (tileData is EmptyBoardTile)
            {
                return false;
            }

            return tileData.HasCubeData();
        }

        /// <summary>
        /// Empty here means the tile has cube data but no Mid cube; a tile without cube data does
        /// not count as empty.
        /// </summary>
        public bool IsEmptyTileCallback(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];
            if (!tileData.HasCubeData())
            {
                return false;
            }

            GenericCube midCube = tileData.GetCubeData(TileLayer.Mid);

            return midCube == null;
        }

        /// <summary>
        /// Combinable only when the Mid cube is a normal cube and its status is not Possessed;
        /// every other status passes.
        /// </summary>
        public bool IsCombinableCallback(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];

            if (!tileData.HasCubeData())
            {
                return false;
            }

            GenericCube midCube = tileData.GetCubeData(TileLayer.Mid);
            if (midCube == null)
            {
                return false;
            }

            return midCube.IsNormalCube() && (midCube.Status != GenericCube.CubeStatus.Possessed);
        }

        /// <summary>
        /// Movable needs a Mid cube, no caging cube in Top, no wall on the tile's Buttom side, and
        /// a config marked IsMovable for the Mid type, looked up in cubeConfigList by that type.
        /// </summary>
        public bool IsMovableTileCallback(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];

            if (!tileData.HasCubeData())
            {
                return false;
            }

            GenericCube midCube = tileData.GetCubeData(TileLayer.Mid);
            if (midCube == null)
            {
                return false;
            }

            GenericCube topCube = tileData.GetCubeData(TileLayer.Top);
            if (topCube != null && CubeManager.IsInCage(topCube.Type))
            {
                return false;
            }

            var wall = WallManager.GetWallAtDirection(tileData.PositionInBoard, WallManager.DirectionFromBoardPosition.Buttom);
            if (wall != null)
            {
                return false;
            }

            CubeConfig cubeConfig = CubeManager.inst.cubeConfigList[midCube.Type];
            return cubeConfig.IsMovable;
        }

        /// <summary>
        /// Same as IsMovableTileCallback except the wall check is left out, so a wall on the Buttom
        /// side does not stop a slide.
        /// </summary>
        public bool IsMovableTileForSlideCallback(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];

            if (tileData.HasCubeData() == false)
            {
                return false;
            }

            GenericCube midCube = tileData.GetCubeData(TileLayer.Mid);
            if (midCube == null)
            {
                return false;
            }

            GenericCube topCube = tileData.GetCubeData(TileLayer.Top);
            if (topCube != null && CubeManager.IsInCage(topCube.Type))
            {
                return false;
            }

            CubeConfig cubeConfig = CubeManager.inst.cubeConfigList[midCube.Type];
            return cubeConfig.IsMovable;
        }

        /// <summary>
        /// EmptyBlockBoardTile always blocks and EmptyBoardTile never does; any other tile blocks
        /// when it is neither empty nor movable. Example: a caged Mid cube is not empty and not
        /// movable, so it blocks; a tile without cube data also fails both tests and blocks.
        /// </summary>
        public bool IsBlockedTileCallback(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];

            if (tileData is EmptyBlockBoardTile)
            {
                return true;
            }

            if (tileData is EmptyBoardTile)
            {
                return false;
            }

            return IsEmptyTileCallback(tile) == false && IsMovableTileCallback(tile) == false;
        }

        /// <summary>
        /// Same rules as IsBlockedTileCallback but with the slide movability test, so a wall on its
        /// own does not make a tile block here.
        /// </summary>
        public bool IsBlockedTileSlideCallback(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];

            if (tileData is EmptyBlockBoardTile)
            {
                return true;
            }

            if (tileData is EmptyBoardTile)
            {
                return false;
            }

            return IsEmptyTileCallback(tile) == false && IsMovableTileForSlideCallback(tile) == false;
        }

        /// <summary>
        /// An EmptyBoardTile is pass-through only when it is not in the first or last row and its
        /// column has a NormalBoardTile somewhere above it and somewhere below it, with any other
        /// tiles in between skipped. Example: rows 0, 1 and 2 of a column holding Normal,
        /// EmptyBoardTile and Normal make row 1 pass-through.
        /// </summary>
        public bool IsPassThroughTileCallback(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];

            if (!(tileData is EmptyBoardTile))
            {
                return false;
            }

            // The row count comes from TileList.Count here, not from MAX_HEIGHT.
            if (y == 0 || y == TileList.Count - 1)
            {
                return false;
            }

            bool foundTopTileEmpthy = false;
            bool foundButtomTileEmpthy = false;

            // The flag is set at the first NormalBoardTile found going up; the next loop does the
            // same going down.
            for (int i = y - 1; i >= 0; i--)
            {
                if (!(TileList[i][x] is NormalBoardTile))
                {
                    continue;
                }

                foundTopTileEmpthy = true;
                break;
            }

            for (int i = y + 1; i < TileList.Count; i++)
            {
                if (!(TileList[i][x] is NormalBoardTile))
                {
                    continue;
                }

                foundButtomTileEmpthy = true;
                break;
            }
            
            return foundTopTileEmpthy && foundButtomTileEmpthy;
        }

        /// <summary>
        /// True only for a Boss in Mid; the other layers are not checked.
        /// </summary>
        public bool IsBossCube(GameTile<GenericBoardTileData> tile)
        {
            int x = (int)tile.X;
            int y = (int)tile.Y;
            GenericBoardTileData tileData = TileList[y][x];
            if (!tileData.HasCubeData())
            {
                return false;
            }

            GenericCube midCube = tileData.GetCubeData(TileLayer.Mid);
            if (midCube == null)
            {
                return false;
            }

            return midCube.Type == CubeType.Boss;
        }

        /// <summary>
        /// Moves the Mid cube of tile into targetTile's Mid layer and starts its sprite toward the
        /// target. It returns false and changes nothing while the cube's transition is still
        /// moving. tile must hold a Mid cube, whatever was in the target's Mid is overwritten, and
        /// the source Mid is cleared last.
        /// </summary>
        public bool MoveTile(GenericBoardTileData tile, GenericBoardTileData targetTile)
        {
            var selectedTileMidCube = tile.GetCubeData(TileLayer.Mid);
            var animTransition = selectedTileMidCube.transition;

            if (AnimationDriver.IsMoving(animTransition))
            {
                return false;
            }

            // animation
            Vector3 targetPosition = targetTile.PositionInScene;

            // Only the vertical scene offset (source y minus target y, signed) sets the duration,
            // so a purely sideways move gives distance 0.
            float distance = tile.PositionInScene.y - targetTile.PositionInScene.y;
    
            moveSprite(animTransition, targetPosition, distance);
            
            var targetTileBoardPositionX = (int)targetTile.PositionInBoard.x;
            var targetTileBoardPositionY = (int)targetTile.PositionInBoard.y;

            // update tile data
            selectedTileMidCube.SetBoardPosition(targetTileBoardPositionX, targetTileBoardPositionY);

            // The target tile now holds the cube object, and clearing the source below leaves it
            // held only there.
            targetTile.SetCubeData(TileLayer.Mid, selectedTileMidCube);
            targetTile.GetCubeData(TileLayer.Mid).SetBoardPosition(targetTileBoardPositionX, targetTileBoardPositionY);

            tile.SetCubeData(TileLayer.Mid, null);

            return true;
        }

        /// <summary>
        /// Puts cube into targetTile's Mid and slides it there, returning the cube that was in that
        /// Mid before, or null if there was none. Unlike MoveTile, it does not check whether the
        /// cube is already moving and does not clear the tile the cube came from, so the caller has
        /// to update that tile.
        /// </summary>
        public GenericCube ReplaceCubeInTile(GenericCube cube, GenericBoardTileData targetTile)
        {
            GenericCube result = targetTile.GetCubeData(TileLayer.Mid);

            Transition animTransition = cube.transition;

            // animation

            Vector3 targetPosition = targetTile.PositionInScene;
            // The straight-line scene distance sets the duration here, unlike MoveTile's vertical
            // difference.
            float distance = Vector3.Distance(cube.PositionInScene, targetTile.PositionInScene);
            
            moveSprite(animTransition, targetPosition, distance);

            // update tile data
            var targetTileBoardPositionX = (int)targetTile.PositionInBoard.x;
            var targetTileBoardPositionY = (int)targetTile.PositionInBoard.y;


            cube.SetBoardPosition(targetTileBoardPositionX, targetTileBoardPositionY);

            targetTile.SetCubeData(TileLayer.Mid, cube);
            targetTile.GetCubeData(TileLayer.Mid).SetBoardPosition(targetTileBoardPositionX, targetTileBoardPositionY);

            return result;
        }


        /// <summary>
        /// Gets the duration from the distance through PhysicsUtil, shifts the target down by half
        /// the scaled object image size and by 100 along z, then starts the move with Mathf.Lerp,
        /// so callers pass the tile's unshifted scene position.
        /// </summary>
        private void moveSprite(Transition objTransition, Vector3 targetPosition, float distance)
        {
            var moveDuration = PhysicsUtil.GetTimeFromDistanceForCubeMove(distance);

            var offset = Main.BOARD_OBJECTIMAGESIZE * 0.5f * Main.BOARD_OBJECTSCALE;
            targetPosition += new Vector3(0, -offset, 100);

            AnimationDriver.SetupMovingSprite(objTransition, targetPosition, moveDuration, Mathf.Lerp);
        }

        /// <summary>
        /// Builds one text line per index 0..8, listing that entry of each of the first nine pool
        /// lists separated by '|', so the printed grid is transposed relative to cubePoolList, and
        /// logs it as a warning.
        /// </summary>
        private void DebugCubePoolData()
        {
            string result = string.Empty;
            for (int col = 0; col < MAX_BOARD_SIZE; col++)
            {
                string extra = string.Empty;
                for (int row = 0; row < MAX_BOARD_SIZE; row++)
                {
                    CubeType type = cubePoolList[row][col];
                    extra += type + "|";
                }

                extra += "\n";

                result += extra;
            }

            Debug.LogWarning("CubePool Name \n" + result);
        }
    }
}

/*
 * Stores walls on a rectangular grid of cells, each keeping a bitmask of blocked sides and one
 * user-data slot per side. A wall between two cells is written to both, with the same object in
 * the facing slots, while a flat list records each AddWall object for enumeration. CreateGrid must
 * run before any other member, since it builds the cells and that list.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class WallGrid<T>
{
    /// <summary>
    /// Jagged array indexed row first: walls[y][x], with y in [0, height) and x in [0, width).
    /// </summary>
    private WallData<T>[][] walls;

    /// <summary>
    /// Every object passed to AddWall, in insertion order; each RemoveWall call takes out one
    /// entry.
    /// </summary>
    private List<T> wallObjects;

    public WallGrid()
    {
    }

    /// <summary>
    /// Takes x before y but reads walls[y][x]; out-of-range coordinates throw, so check
    /// IsPositionValid when they may fall off the grid.
    /// </summary>
    public WallData<T> this[int x, int y] {
        get { return walls[y][x]; }
        private set { walls[y][x] = value; }
    }

    public void CreateGrid(uint width, uint height)
    {
        // Calling this again replaces every cell and starts a new empty object list, discarding
        // all placed walls.
        this.walls = new WallData<T>[height][];

        for (int i = 0; i < height; i++)
        {
            walls[i] = new WallData<T>[width];
            for (int j = 0; j < width; j++)
            {
                walls[i][j] = new WallData<T>();
                walls[i][j].Walls = Wall.Dir.None;
            }
        }

        wallObjects = new List<T>();
    }

    public bool IsPositionValid(int x, int y)
    {
        // Checking y first matters: the short-circuit keeps walls[y] from being read with an
        // invalid row.
        return y >= 0 && y < walls.Length && x >= 0 && x < walls[y].Length;
    }

    public void AddWall(Wall.Dir wall, int x, int y, T userData)
    {
        // Adding the same wall twice appends its object twice, while the bitmask stays the same.
        wallObjects.Add(userData);

        this[x, y].Walls |= wall;
        this[x, y].SetUserData(wall, userData);

        // Expects a single direction; a combined value matches no case and only updates this cell.
        // On the grid edge the neighbour is skipped, e.g. Left at x = 0 checks x = -1 and stops.
        switch (wall)
        {
            case Wall.Dir.Left:
                x -= 1;
                if (IsPositionValid(x, y))
                {
                    this[x, y].Walls |= Wall.Dir.Right;
                    this[x, y].SetUserData(Wall.Dir.Right, userData);
                }
                break;
            case Wall.Dir.Right:
                x += 1;
                if (IsPositionValid(x, y))
                {
                    this[x, y].Walls |= Wall.Dir.Left;
                    this[x, y].SetUserData(Wall.Dir.Left, userData);
                }
                break;
            case Wall.Dir.Top:
                y -= 1;
                if (IsPositionValid(x, y))
                {
                    this[x, y].Walls |= Wall.Dir.Bottom;
                    this[x, y].SetUserData(Wall.Dir.Bottom, userData);
                }
                break;
            case Wall.Dir.Bottom:
                y += 1;
                if (IsPositionValid(x, y))
                {
                    this[x, y].Walls |= Wall.Dir.Top;
                    this[x, y].SetUserData(Wall.Dir.Top, userData);
                }
                break;
        }
    }

    public void RemoveWall(Wall.Dir wall, int x, int y)
    {
        // Reads the object from this cell's slot before clearing it, then removes its first
        // occurrence from the list.
        wallObjects.Remove(this[x, y].UserData[Wall.DirToIndex(wall)]);

        this[x, y].Walls &= ~wall;
        this[x, y].SetUserData(wall, default(T));

        switch (wall)
        {
            case Wall.Dir.Left:
                x -= 1;
                if (IsPositionValid(x, y))
                {
                    this[x, y].Walls &= ~Wall.Dir.Right;
                    this[x, y].SetUserData(Wall.Dir.Right, default(T));
                }
                break;
            case Wall.Dir.Right:
                x += 1;
                if (IsPositionValid(x, y))
                {
                    this[x, y].Walls &= ~Wall.Dir.Left;
                    this[x, y].SetUserData(Wall.Dir.Left, default(T));
                }
                break;
            case Wall.Dir.Top:
                y -= 1;
                if (IsPositionValid(x, y))
                {
                    this[x, y].Walls &= ~Wall.Dir.Bottom;
                    this[x, y].SetUserData(Wall.Dir.Bottom, default(T));
                }
                break;
            case Wall.Dir.Bottom:
                y += 1;
                if (IsPositionValid(x, y))
                {
                    this[x, y].Walls &= ~Wall.Dir.Top;
                    this[x, y].SetUserData(Wall.Dir.Top, default(T));
                }
                break;
        }
    }

    public bool HasWall(Wall.Dir wall, int x, int y)
    {
        // With a combined value, every named side must be set, not just one.
        return (this[x, y].Walls & wall) == wall;
    }

    public T GetUserData(Wall.Dir wall, int x, int y)
    {
        return this[x, y].UserData[Wall.DirToIndex(wall)];
    }

    /// <summary>
    /// Matches by reference. A wall lives in two cells and scanning goes on after a match, so the
    /// last hit in row-then-column order wins: a Right wall added at (2,3) is found at (2,3) slot
    /// 1, then at (3,3) slot 0, giving Left with x1 = 3, y1 = 3, x2 = 2. For an edge wall x2 or y2
    /// can be off the grid; with no match all four stay -1 and the result is None.
    /// </summary>
    public Wall.Dir GetWallCoordinate(T wallObject, out int x1, out int y1, out int x2, out int y2)
    {
        x1 = y1 = x2 = y2 = -1;
        Wall.Dir wall = Wall.Dir.None;

        int colCount = walls.Length;

        for (int i = 0; i < colCount; ++i)
        {
            int rowCount = walls[i].Length;

            for (int j = 0; j < rowCount; ++j)
            {
                WallData<T> tile = walls[i][j];

                for (int k = 0; k < 4; ++k)
                {
                    if (ReferenceEquals(tile.UserData[k], wallObject))
                    {
                        x1 = j;
                        y1 = i;

                        switch (k)
                        {
                            case 0:     // Left
                                x2 = x1 - 1;
                                y2 = y1;
                                wall = Wall.Dir.Left;
                                break;
                            case 1:     // Right
                                x2 = x1 + 1;
                                y2 = y1;
                                wall = Wall.Dir.Right;
                                break;
                            case 2:     // Top
                                x2 = x1;
                                y2 = y1 - 1;
                                wall = Wall.Dir.Top;
                                break;
                            case 3:     // Bottom
                                x2 = x1;
                                y2 = y1 + 1;
                                wall = Wall.Dir.Bottom;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
        }

        return wall;
    }

    public Wall.Dir GetWallInBetween(int x1, int y1, int x2, int y2)
    {
        // Only checks the wall stored on the first cell, and the cells must share a row or column
        // but need not be adjacent: (1,5) to (1,2) tests Top of (1,5). Identical or diagonal cells
        // give None.
        Wall.Dir wall = Wall.Dir.None;

        if (x1 == x2)
        {
            if (y1 > y2)
            {
                if (HasWall(Wall.Dir.Top, x1, y1))
                    wall = Wall.Dir.Top;
            }
            else if (y1 < y2)
            {
                if (HasWall(Wall.Dir.Bottom, x1, y1))
                    wall = Wall.Dir.Bottom;
            }
        }

        if (y1 == y2)
        {
            if (x1 > x2)
            {
                if (HasWall(Wall.Dir.Left, x1, y1))
                    wall = Wall.Dir.Left;
            }
            else if (x1 < x2)
            {
                if (HasWall(Wall.Dir.Right, x1, y1))
                    wall = Wall.Dir.Right;
            }
        }

        return wall;
    }

    public IEnumerable AllWallObjects()
    {
        // Lazy iteration over the live list: calling AddWall or RemoveWall while enumerating makes
        // the List enumerator throw InvalidOperationException.
        foreach (T wall in wallObjects)
        {
            yield return wall;
        }
    }

    public IEnumerable WallsInBetween(List<GameTile<T>> tiles)
    {
        // Walks consecutive pairs of the path, so a list with fewer than two tiles yields nothing.
        for (int i = 0; i < tiles.Count - 1; ++i)
        {
            int x1 = (int)tiles[i].X;
            int y1 = (int)tiles[i].Y;
            int x2 = (int)tiles[i + 1].X;
            int y2 = (int)tiles[i + 1].Y;

            Wall.Dir wall = GetWallInBetween(x1, y1, x2, y2);

            if (wall == Wall.Dir.None)
                continue;

            // Yields the object from the first tile's slot, which AddWall keeps equal to the
            // neighbour's facing slot.
            yield return this[x1, y1].UserData[Wall.DirToIndex(wall)];
        }
    }

	public IEnumerable AllWallObjectsForDelete()
	{
		// Walking by index from the end lets a caller pass each yielded object to RemoveWall
		// during the loop without the enumerator throwing.
		for (int i = wallObjects.Count - 1; i >= 0; --i)
		{
			yield return wallObjects[i];
		}
	}
}

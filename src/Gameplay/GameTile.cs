using System.Collections;
using System.Collections.Generic;

/// <summary>A board cell as the virtual player sees it: its column X and row Y.</summary>
public interface IGameTile
{
	uint X { get; }
	uint Y { get; }
}

/// <summary>
/// A fixed cell of a GameBoard. It keeps its position; a pending move is a target cell (Target = position
/// means none) and PrevX/PrevY hold the target it had before the last SetTarget.
/// </summary>
public class GameTile<T> : IGameTile
{
	public uint X { get; private set; }
	public uint Y { get; private set; }
	public uint TargetX { get; private set; }
	public uint TargetY { get; private set; }
	public uint PrevX { get; private set; }
	public uint PrevY { get; private set; }
	public T UserData { get; set; }

	public void SetPosition(uint x, uint y)
	{
		X = x;
		Y = y;
	}

	public void SetTarget(uint x, uint y)
	{
		PrevX = TargetX;
		PrevY = TargetY;
		TargetX = x;
		TargetY = y;
	}

	public void ClearTarget()
	{
		PrevX = TargetX = X;
		PrevY = TargetY = Y;
	}

	public bool IsMoving() { return TargetX != X || TargetY != Y; }

	public bool IsDropping() { return TargetX == X && TargetY > Y; }

	public bool IsSameTile(GameTile<T> tile) { return tile != null && tile.X == X && tile.Y == Y; }

	public bool IsLeftOf(GameTile<T> tile) { return Y == tile.Y && X < tile.X; }

	public bool IsRightOf(GameTile<T> tile) { return Y == tile.Y && X > tile.X; }

	public bool IsTopOf(GameTile<T> tile) { return X == tile.X && Y < tile.Y; }
}

/// <summary>The board as the virtual player sees it.</summary>
public abstract class IGameBoard
{
	/// <summary>A swap of From with To and the tiles it would match (uiCount of them).</summary>
	public class Move
	{
		public IGameTile From;
		public IGameTile To;
		public List<IGameTile> Tiles;
		public uint uiCount;
	}

	public delegate void OnNewMoveFoundDelegate(IGameBoard.Move move);

	public abstract IEnumerable AdjacentTiles(int x, int y);
}

/*
 * Adds two preference points to each cube move with a breakable obstacle beside one of its tiles.
 * Exec casts every move to CubesMove and asks CheckCube about each tile, flagging only the first
 * for swap substitution; CheckCube reads the board from the bridge and scans neighbours of the
 * resulting position.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prioritizes moves that have a breakable obstacle next to one of their tiles.
/// </summary>
public class FilterDestroyStandardObstacle : VirtualPlayer.MoveFilter
{
    public FilterDestroyStandardObstacle()
    {
        m_PreferencePoints = 2;
        m_sName = "Destroy Standard Obstacle Filter";
        m_Chance = 100;
    }

    public override string Name {
        get { return m_sName; }
        set { m_sName = value; }
    }
    public override float Chance {
        get { return m_Chance; }
        set { m_Chance = value; }
    }

    public bool CheckCube(bool bSwap, IGameTile t, VirtualPlayer.VPlayerBridge bridge, VirtualPlayer.CubesMove Move)
    {
        IGameTile posToCheck =  t;

        // For a flagged tile the position is swapped for the other end of the move: a tile equal
        // to To is checked around From, any other around To, e.g. From (2,3), To (2,4), tile (2,4)
        // checks the neighbours of (2,3).
        if (bSwap)
        {
            if (posToCheck == Move.Move.To)
            {
                posToCheck = Move.Move.From;
            }
            else
            {
                posToCheck = Move.Move.To;
            }
        }

        IGameBoard board = bridge.GetGameBoard();
        foreach (IGameTile ta in board.AdjacentTiles((int)posToCheck.X, (int)posToCheck.Y))
        {
            if (bridge.IsBreakableObstacle(ta))
            {
                return true;
            }
        }
        return false;
    }

    public override bool Exec(List<VirtualPlayer.PossibleMove> Moves, VirtualPlayer.VPlayerBridge bridge)
    {

        List<VirtualPlayer.CubesMove> FormattedMoves = new List<VirtualPlayer.CubesMove>();

        foreach (VirtualPlayer.PossibleMove move in Moves)
        {
            FormattedMoves.Add(move as VirtualPlayer.CubesMove);
        }


        // Only index 0 gets bSwap true; later tiles are checked at their own positions, and Any
        // stops at the first tile that qualifies.
        var BestMoves = FormattedMoves.Where(m => m.Move.Tiles.ToList().Select((t, i) => new { tile = t, index = i }).Any(it => CheckCube(it.index == 0, it.tile, bridge, m ))).ToList();

        foreach (var move in BestMoves)
        {
            move.iImportanceLevel += m_PreferencePoints;
        }

        return true;
    }
}

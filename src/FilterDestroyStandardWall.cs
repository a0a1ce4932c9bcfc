using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Prioritizes moves whose tiles have a wall between adjacent pairs.
/// </summary>
public class FilterDestroyStandardWall : VirtualPlayer.MoveFilter
{
    public FilterDestroyStandardWall()
    {
        m_PreferencePoints = 2;
        m_sName = "Destroy Standard Wall Filter";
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

    public bool CheckMove(VirtualPlayer.VPlayerBridge bridge, VirtualPlayer.PossibleMove Move)
    {
        VirtualPlayer.CubesMove castMove = Move as VirtualPlayer.CubesMove;
        if (castMove == null)
        {
            return false;
        }

        // Copy the move's tiles and replace the first one with its swap counterpart.
        List<IGameTile> Tiles = new List<IGameTile>(castMove.Move.Tiles);

        // The first tile is taken to be one end of the swap and is moved to the other end, giving
        // the board as it stands after the move. An empty tile list throws here.
        if (Tiles[0] == castMove.Move.To)
        {
            Tiles[0] = castMove.Move.From;
        }
        else
        {
            Tiles[0] = castMove.Move.To;
        }

        // Pair each tile with every other tile that is directly adjacent to it,
        // then check whether there is a wall between the tile pair.
        var Results = Tiles
            .SelectMany(i => Tiles, (i, j) => new { i, j })
            .Where(a => a.i != a.j && (
                            (a.i.X == a.j.X && Math.Abs(a.i.Y - a.j.Y) == 1) ||
                            (a.i.Y == a.j.Y && Math.Abs(a.i.X - a.j.X) == 1)
                        ))
            .Select(a => new { Tile1 = a.i, Tile2 = a.j });

        // One wall between any orthogonally adjacent pair is enough to award the points.
        return Results.Any(p => bridge.HaveWallBetween(p.Tile1, p.Tile2));
    }

    public override bool Exec(List<VirtualPlayer.PossibleMove> Moves, VirtualPlayer.VPlayerBridge bridge)
    {
        var FormattedMoves = Moves.Where(m => CheckMove(bridge, m)).ToList();

        foreach (var move in FormattedMoves)
        {
            move.iImportanceLevel += m_PreferencePoints;
        }

        return true;
    }
}

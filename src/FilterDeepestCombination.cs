/*
 * Rewards each cube move that reaches the largest tile Y found across the whole candidate list.
 * Exec casts each move to CubesMove, takes the overall maximum Y, then adds one preference point
 * to every move touching that row, so several moves can share the bonus.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prioritizes moves whose tiles reach the highest row index among all candidate moves.
/// </summary>
public class FilterDeepestCombination : VirtualPlayer.MoveFilter
{
    public FilterDeepestCombination()
    {
        m_PreferencePoints = 1;
        m_sName = "Deepest Combination Filter";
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

    public override bool Exec(List<VirtualPlayer.PossibleMove> Moves, VirtualPlayer.VPlayerBridge bridge)
    {
        List<VirtualPlayer.CubesMove> FormattedMoves = new List<VirtualPlayer.CubesMove>();

        foreach (VirtualPlayer.PossibleMove move in Moves)
        {
            FormattedMoves.Add(move as VirtualPlayer.CubesMove);
        }

        var MaxObject = FormattedMoves.Max(x => x.Move.Tiles.Max(y => y.Y));

        // Example: moves with Y values {2,3} and {5,4} give MaxObject 5, so only the second gains
        // a point; every move with a tile at Y 5 would gain it.
        var BestMoves = FormattedMoves.Where(m => m.Move.Tiles.Any(x => x.Y >= MaxObject)).ToList();

        foreach (var move in BestMoves)
        {
            move.iImportanceLevel += m_PreferencePoints;
        }

        return true;
    }
}

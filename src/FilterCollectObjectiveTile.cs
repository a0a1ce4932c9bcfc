/*
 * Adds preference points to each candidate move that includes an objective tile, as judged by the
 * bridge. Exec filters the list through CheckMove and raises iImportanceLevel on the matches in
 * place, leaving the rest unchanged, and always returns true.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prioritizes moves that involve objective tiles.
/// </summary>
public class FilterCollectObjectiveTile : VirtualPlayer.MoveFilter
{
    public FilterCollectObjectiveTile()
    {
        m_PreferencePoints = 3;
        m_sName = "Collect Objective Tile Filter";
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

    private bool CheckMove(VirtualPlayer.PossibleMove Move, VirtualPlayer.VPlayerBridge bridge)
    {
        // Candidates that are not CubesMove fail the first test, so the tile lookup only runs on
        // cube moves, and a move scores once however many objective tiles it has.
        return Move as VirtualPlayer.CubesMove != null && (Move as VirtualPlayer.CubesMove).Move.Tiles.Any(t => bridge.IsObjectiveTile(t));
    }

    public override bool Exec(List<VirtualPlayer.PossibleMove> Moves, VirtualPlayer.VPlayerBridge bridge)
    {
        var FormattedMoves = Moves.Where(m => CheckMove(m, bridge)).ToList();

        foreach (var move in FormattedMoves)
        {
            move.iImportanceLevel += m_PreferencePoints;
        }

        return true;
    }
}

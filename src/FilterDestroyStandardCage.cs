/*
 * Gives two preference points to each cube move whose tiles include a blocker according to the
 * bridge. Exec selects matching moves with CheckMove and raises their iImportanceLevel in place;
 * it always returns true.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prioritizes moves that involve blocker (cage) tiles.
/// </summary>
public class FilterDestroyStandardCage : VirtualPlayer.MoveFilter
{
    public FilterDestroyStandardCage()
    {
        m_PreferencePoints = 2;
        m_sName = "Destroy Standard Cage Filter";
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

    public bool CheckMove(VirtualPlayer.PossibleMove m, VirtualPlayer.VPlayerBridge bridge)
    {
        // A move is rewarded once however many of its tiles are blockers, since Any stops at the
        // first match; other move types are skipped.
        return m as VirtualPlayer.CubesMove != null && (m as VirtualPlayer.CubesMove).Move.Tiles.Any(t => bridge.IsBlocker(t));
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

/*
 * Adds one preference point to each cube move whose uiCount equals the largest in the candidate
 * list. Exec casts every move to CubesMove, finds the maximum count, then rewards all moves that
 * match it in a second pass.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace VirtualPlayer
{
	/// <summary>
    /// Prioritizes combination moves with the largest tile count.
    /// </summary>
	public class FilterLongestCombination : MoveFilter
	{
		public FilterLongestCombination()
		{
			m_PreferencePoints = 1;
			m_sName = "Longest Combination Filter";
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

		public override bool Exec(List<PossibleMove> Moves, VPlayerBridge bridge)
		{

            List<CubesMove> FormattedMoves = new List<CubesMove>();

            foreach (PossibleMove move in Moves)
            {
                FormattedMoves.Add(move as CubesMove);
            }

            uint MaxObject = FormattedMoves.Max(x => x.Move.uiCount);

            foreach(CubesMove move in FormattedMoves)
            {
                // Since MaxObject is the maximum, >= holds only for equal counts, so tied moves
                // such as two of count 5 each gain a point.
                if(move.Move.uiCount >= MaxObject)
                {
                    move.iImportanceLevel += m_PreferencePoints;
                }
            }

			return true;
		}
	}
}

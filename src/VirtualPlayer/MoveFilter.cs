using System.Collections.Generic;
using System;
using UnityEngine;

namespace VirtualPlayer
{
	/// <summary>
	/// Abstract base for all move filters. Filters modify iImportanceLevel on candidate moves
	/// based on board context (objective tiles, walls, cages, obstacles, combination size).
	/// </summary>
	public abstract class MoveFilter : MonoBehaviour
	{
		/// <summary>
		/// The Range attribute limits only the Inspector slider; assigning in code is not clamped.
		/// </summary>
		[Range(0,100)]
		public float m_Chance;
		/// <summary>
		/// Added once to iImportanceLevel of each move a filter selects.
		/// </summary>
		public int m_PreferencePoints;

		/// <summary>
		/// Apply filter effects on the provided moves.
		/// </summary>
		/// <param name="Moves">Moves to filter and modify.</param>
		/// <param name="gameScene">Game scene adapter used to evaluate board context.</param>
		/// <returns>True if filter was applied.</returns>
		public abstract bool Exec(List<PossibleMove> Moves, VPlayerBridge gameScene);
		/// <summary>
		/// Every shown subclass returns m_Chance here, so the property and the serialized field
		/// hold the same value.
		/// </summary>
		public abstract float Chance {get; set;}
		public abstract string Name {get; set;}

		protected string m_sName;
	}
}

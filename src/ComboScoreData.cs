/*
 * Scales a cube score by how many cubes a combo holds beyond a base count.
 */
using UnityEngine;
using GameScenes.Data.Board;

public class ComboScoreData
{

	public int BaseCubeTotal;
	public int ScoreIncrement;
	public ComboScoreData ()
	{
	}
	
	/// <summary>
	/// Example: BaseCubeTotal 3, ScoreIncrement 10, 5 cubes, base 100 gives 100 + 2 × 10 = 120.
	/// Fewer cubes than BaseCubeTotal lower the score; with both fields left at 0 the base score
	/// comes back unchanged.
	/// </summary>
	public int CalculateNewScore(int totalCubeInCombo, int baseCubeScore)
	{
		return baseCubeScore + ((totalCubeInCombo - BaseCubeTotal) * ScoreIncrement);
	}
}

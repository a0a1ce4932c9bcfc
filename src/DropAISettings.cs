/*
 * Holds one tunable rule for nudging a drop chance. Up to four heuristics, A to D, compare game
 * ratios with configured limits, and the Logic value combines their results.
 * ShouldAdjustDropChance derives moves-left and completion fractions, runs CheckHeuristic once per
 * slot, and reports through its out parameter whether to adjust and by how much.
 */
using UnityEngine;

[System.Serializable]
public class DropAISettings
{
	public enum Heuristic
	{
		CubeRatioOutsideOptimalLimit,
		CubeRatioBelowLimit,
		CubeRatioAboveLimit,
		CombineChanceBelowLimit,
		CombineChanceAboveLimit,
		MovesLeftPercentBelowLimit,
		MovesLeftPercentAboveLimit,
		PercentCompleteBelowLimit,
		PercentCompleteAboveLimit
	}

	public enum Logic
	{
		None,
		A_IsTrue,
		A_And_B,
		A_Or_B,
		A_And_B_And_C,
		A_Or_B_Or_C,
		A_And_B_And_C_And_D,
		A_Or_B_Or_C_Or_D,
		A_And_B_Or_C_And_D,
		A_Or_B_And_C_Or_D
	}

	public string Name;
	public float optimalCubeRatioDeltaLimit;
	public float cubeRatioLimit;
	public float combineChanceLimit;
	public float movesLeftPercentLimit;
	public float percentCompleteLimit;

	public float dropChanceAdjustment;
	public Heuristic heuristicA;
	public Heuristic heuristicB;
	public Heuristic heuristicC;
	public Heuristic heuristicD;
	public Logic logic;

	/// <summary>
	/// Its logic field is the first enum value, None, so this instance never asks for an
	/// adjustment.
	/// </summary>
	public static readonly DropAISettings Default = new DropAISettings();

	public bool ShouldAdjustDropChance(float cubeRatio, float optimalRatio, float combineChance, int movesAvailable, int movesUsed, int numRequired, int numCollected, out float adjustment)
	{
		// Defaults
		adjustment = 0;
		if (logic == Logic.None)
		{
			return false;
		}

		var movesLeft = movesAvailable - movesUsed;
		// movesLeftPercent is a fraction: 20 available and 15 used gives 0.25. With movesAvailable
		// 0, the float division yields infinity or NaN rather than throwing.
		var movesLeftPercent = (float) movesLeft / movesAvailable; 

		// With no required count the level counts as fully complete (1); otherwise 3 of 4
		// collected gives 0.75.
		float percentComplete = numRequired != 0 ? (float) numCollected / numRequired : 1;

		// All four checks run no matter which logic is selected. The value returned comes from
		// the first check, in order A to D, that is true.
		float adjA, adjB, adjC, adjD;
		bool evalA = CheckHeuristic(heuristicA, cubeRatio, optimalRatio, combineChance, movesLeftPercent, percentComplete, out adjA);
		bool evalB = CheckHeuristic(heuristicB, cubeRatio, optimalRatio, combineChance, movesLeftPercent, percentComplete, out adjB);
		bool evalC = CheckHeuristic(heuristicC, cubeRatio, optimalRatio, combineChance, movesLeftPercent, percentComplete, out adjC);
		bool evalD = CheckHeuristic(heuristicD, cubeRatio, optimalRatio, combineChance, movesLeftPercent, percentComplete, out adjD);
		// Example: if A is false and B is true, the adjustment is adjB, even when logic is
		// A_IsTrue and the method returns false.
		adjustment = evalA ? adjA : evalB ? adjB : evalC ? adjC : adjD;

		switch (logic)
		{
			case Logic.None:
				return false;

			case Logic.A_IsTrue:
				return evalA;

			case Logic.A_And_B:
				return evalA && evalB;

			case Logic.A_Or_B:
				return evalA || evalB;

			case Logic.A_And_B_And_C:
				return evalA && evalB && evalC;
			
			case Logic.A_Or_B_Or_C:
				return evalA || evalB || evalC;

			case Logic.A_And_B_And_C_And_D:
				return evalA && evalB && evalC && evalD;

			case Logic.A_Or_B_Or_C_Or_D:
				return evalA || evalB || evalC || evalD;

			case Logic.A_And_B_Or_C_And_D:
				return (evalA && evalB) || (evalC && evalD);

			case Logic.A_Or_B_And_C_Or_D:
				return (evalA || evalB) && (evalC || evalD);

		}

		// Reached only for a Logic value outside the declared members.
		return false;
	}

	bool CheckHeuristic(Heuristic heuristic, float cubeRatio, float optimalRatio, float combineChance, float movesLeftPercent, float percentComplete, out float adjustment)
	{
		// Every heuristic reports +dropChanceAdjustment except the optimal-ratio one, which sets
		// its own sign.
		adjustment = dropChanceAdjustment;

		bool result = false;
		switch(heuristic)
		{
			case Heuristic.CubeRatioOutsideOptimalLimit:
				// The bounds are strict. With optimal 0.5 and delta 0.1, a ratio of 0.7 is outside
				// and yields +adjustment, 0.3 yields -adjustment, and exactly 0.6 is not outside.
				result = (cubeRatio > optimalRatio + optimalCubeRatioDeltaLimit || cubeRatio < optimalRatio - optimalCubeRatioDeltaLimit);
				adjustment = cubeRatio > optimalRatio ? dropChanceAdjustment : -dropChanceAdjustment;
				break;
			case Heuristic.CubeRatioBelowLimit:
				result = cubeRatio < cubeRatioLimit;
				break;
			case Heuristic.CubeRatioAboveLimit:
				result = cubeRatio > cubeRatioLimit;
				break;
			case Heuristic.CombineChanceBelowLimit:
				result = combineChance < combineChanceLimit;
				break;
			case Heuristic.CombineChanceAboveLimit:
				result = combineChance > combineChanceLimit;
				break;
			case Heuristic.MovesLeftPercentBelowLimit:
				result = movesLeftPercent < movesLeftPercentLimit;
				break;
			case Heuristic.MovesLeftPercentAboveLimit:
				result = movesLeftPercent > movesLeftPercentLimit;
				break;
			case Heuristic.PercentCompleteBelowLimit:
				result = percentComplete < percentCompleteLimit;
				break;
			case Heuristic.PercentCompleteAboveLimit:
				result = percentComplete > percentCompleteLimit;
				break;
		}
		return result;
	}
}

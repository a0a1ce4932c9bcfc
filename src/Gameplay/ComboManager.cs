using System.Collections.Generic;
using UnityEngine;
using GameScenes.Data.Board;

/// <summary>A run of matching cubes found on the board: its first tile, direction and length.</summary>
public struct CombinationData
{
	public int x;
	public int y;
	public int xDir;
	public int yDir;
	public int count;
}

/// <summary>
/// The combos of the current resolve pass (one per bomb pattern and one per run outside every pattern),
/// their scoring and the streak of combos since the player's last settled move.
/// </summary>
public static class ComboManager
{
	static List<ComboData> combos = new List<ComboData>();
	static int streakCubeTotal;

	public static ComboScoreData ScoreData { get; private set; }

	public static void Init()
	{
		ScoreData = new ComboScoreData { BaseCubeTotal = 3, ScoreIncrement = 10 };
		combos.Clear();
		ResetStreakCount();
	}

	public static void ResetStreakCount()
	{
		streakCubeTotal = 0;
	}

	public static void InitComboDatas(List<CombinePatternData> patterns, List<CombineCubeData> combines)
	{
		combos.Clear();
		foreach (CombinePatternData pattern in patterns)
		{
			ComboData combo = new ComboData();
			foreach (CombineCubeData combine in pattern.CombineList)
			{
				combo.AddTileListDatas(new List<List<GenericBoardTileData>> { combine.TileList });
			}
			combo.TotalCubeInCombo = combo.TileList.Count;
			addCombo(combo);
		}
		foreach (CombineCubeData combine in combines)
		{
			if (patterns.Exists(p => p.IsCombineIsAlreadyInside(combine)))
			{
				continue;
			}
			ComboData combo = new ComboData();
			combo.AddTileListData(combine.TileList);
			combo.TotalCubeInCombo = combo.TileList.Count;
			addCombo(combo);
		}
	}

	static void addCombo(ComboData combo)
	{
		if (combo.TileList.Count == 0)
		{
			return;
		}
		Vector3 sum = Vector3.zero;
		foreach (GenericBoardTileData tile in combo.TileList)
		{
			sum += tile.TileSceneObject != null ? tile.TileSceneObject.position : tile.PositionInScene;
		}
		combo.TextPosition = sum / combo.TileList.Count;
		combos.Add(combo);
	}

	/// <summary>The combo, not yet scored, that holds all these tiles; null when they are no combo.</summary>
	public static ComboData GetComboDataFromTileList(List<GenericBoardTileData> tiles)
	{
		return combos.Find(c => !c.IsAlreadyShowText && c.IsTileListExistInThisCombo(tiles));
	}

	/// <summary>Adds a combo's cubes to the streak; the streak count is how many base-size combos it holds.</summary>
	public static int GetStreakCountFromTotalCubeInCombo(int totalCubeInCombo)
	{
		streakCubeTotal += totalCubeInCombo;
		return Mathf.Max(1, streakCubeTotal / ScoreData.BaseCubeTotal);
	}
}

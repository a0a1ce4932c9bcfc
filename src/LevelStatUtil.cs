/*
 * Keeps static per-level statistics: a count for each integer type and a list of move values. Init
 * must run first, because the collections are null until then; after StopCount, further adds do
 * nothing until the next Init.
 */
using System;
using System.Collections.Generic;

public class LevelStatUtil
{
	private static Dictionary<int, int> countValueDictionary;

	private static List<int> moveRangeList;

	private static bool stopCpunt;

	public static void Init()
	{
		LevelStatUtil.countValueDictionary = new Dictionary<int, int>();
		LevelStatUtil.moveRangeList = new List<int>();
		LevelStatUtil.stopCpunt = false;
	}

	public static void StopCount()
	{
		LevelStatUtil.stopCpunt = true;
	}

	public static void AddCount(int type)
	{
		if (LevelStatUtil.stopCpunt)
		{
			return;
		}
		if (LevelStatUtil.countValueDictionary.ContainsKey(type))
		{
			LevelStatUtil.countValueDictionary[type] = LevelStatUtil.countValueDictionary[type] + 1;
		}
		else
		{
			LevelStatUtil.countValueDictionary.Add(type, 1);
		}
	}

	public static void AddMoveRangeStat(int value)
	{
		if (LevelStatUtil.stopCpunt)
		{
			return;
		}
		LevelStatUtil.moveRangeList.Add(value);
	}

	public static int GetCountValue(int type)
	{
		// Types that were never counted read as 0.
		if (LevelStatUtil.countValueDictionary.ContainsKey(type))
		{
			return LevelStatUtil.countValueDictionary[type];
		}
		return 0;
	}

	public static float GetMoveMediantValue()
	{
		// Sorts the stored list in place. An empty list gives 0 and an odd count gives the middle
		// value; an even count averages the two middle values with integer division, so [2, 3, 4,
		// 5] gives (3 + 4) / 2 = 3.
		LevelStatUtil.moveRangeList.Sort();
		float result = 0f;
		if (LevelStatUtil.moveRangeList.Count == 0)
		{
			return 0f;
		}
		if (LevelStatUtil.moveRangeList.Count % 2 == 0)
		{
			int lowerMiddle = LevelStatUtil.moveRangeList[LevelStatUtil.moveRangeList.Count / 2 - 1];
			int upperMiddle = LevelStatUtil.moveRangeList[LevelStatUtil.moveRangeList.Count / 2];
			result = (float)((lowerMiddle + upperMiddle) / 2);
		}
		else
		{
			result = (float)LevelStatUtil.moveRangeList[LevelStatUtil.moveRangeList.Count / 2];
		}
		return result;
	}
}

/*
 * Builds a random ordering of 0 to totalMemberCount - 1 by drawing indices and throwing away
 * repeats; zero or less returns an empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomUtil
{
	public static List<int> GenerateRandomIndexList(int totalMemberCount)
	{
		List<int> list = new List<int>();
		int i = 0;
		while (i < totalMemberCount)
		{
			int rndIndex = UnityEngine.Random.Range(0, totalMemberCount);
			if (!list.Exists((int e) => e == rndIndex))
			{
				list.Add(rndIndex);
				i = list.Count;
			}
		}
		return list;
	}
}

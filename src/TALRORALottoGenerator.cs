/*
 * Decides lotto wins for one gate. The chance falls with each use, the use count and loss streak
 * are kept in persistent storage, and three straight losses force a win.
 */
using System;
using UnityEngine;

public class TALRORALottoGenerator : ILottoGenerator
{
	private int gateId;

	public TALRORALottoGenerator(int gateId)
	{
		this.gateId = gateId;
	}

	public bool GetLottoResult()
	{
		// This gate always wins and leaves both counters untouched.
		if (gateId == 10002)
		{
			return true;
		}
		int useCount = PersistentStorage.GetInt("LottoUseCount");
		if (!PersistentStorage.Exists("FailLottoCount"))
		{
			PersistentStorage.SetInt("FailLottoCount", 0);
		}
		int failCount = PersistentStorage.GetInt("FailLottoCount");
		PersistentStorage.SetInt("LottoUseCount", useCount + 1);
		// After three losses in a row the next draw wins and the streak resets.
		if (failCount == 3)
		{
			failCount = 0;
			PersistentStorage.SetInt("FailLottoCount", failCount);
			return true;
		}
		// The fifth use (stored count 4) always loses and leaves the loss streak unchanged.
		if (useCount == 4)
		{
			return false;
		}
		// The chance falls 10 points per earlier use up to count 7 (30), then stays at 20.
		// Range(0, 100) yields 0–99 and the test is <=, so count 2 gives a chance of 80 and wins
		// on 81 of 100 draws.
		int chance = ((useCount <= 7) ? (100 - 10 * useCount) : 20);
		int randomNumber = UnityEngine.Random.Range(0, 100);
		Debug.Log("LottoUseCount :" + useCount + " Chance :" + chance + " RandonNumber :" + randomNumber + " Result :" + (randomNumber <= chance));
		bool result = randomNumber <= chance;
		if (result)
		{
			failCount = 0;
			PersistentStorage.SetInt("FailLottoCount", failCount);
		}
		else
		{
			failCount++;
			PersistentStorage.SetInt("FailLottoCount", failCount);
		}
		return result;
	}

	/// <summary>
	/// Debug builds wait 0.01 hours; other builds wait 8.
	/// </summary>
	public double WaitingTimeInHour()
	{
		if (Debug.isDebugBuild)
		{
			return 0.01;
		}
		return 8.0;
	}
}

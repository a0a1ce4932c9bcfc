/*
 * Picks which goal objective to highlight on the board and shows the reminder for each of its cube
 * types, playing a sound per type. The in-game picker favours the objective with the largest
 * RemainTarget and breaks ties at random. It also skips objectives whose types were shown
 * recently, keeping those types in a static list that is shared across calls until it reaches the
 * limit set by SetMaximumGoalObjectiveType. The pause-menu picker uses the same ranking without
 * that history. GetRelateCubeTypeForGoalReminding widens one cube type into the group of types
 * reminded together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameScenes.Data.Board;

public class GoalRemindingUtil
{
	/// <summary>
	/// Cap on how many remembered types the rotation holds before starting over; while it is 0,
	/// every call clears the history first.
	/// </summary>
	private static int _maxObjectibeCubeType = 0;

	/// <summary>
	/// Cube types already reminded in the current rotation; static, so shared by all callers until
	/// reset.
	/// </summary>
	private static List<CubeType> _currentDisplayCubeTypeList = new List<CubeType>();

	public static void ShowGoalObjectiveInBoardData(List<CubeType> types, BoardData boardData)
	{
		if(!(boardData == null)) 
		{
			foreach(CubeType bType in types)
			{
				// One sound per cube type, so an objective with several types plays it several
				// times.
				AudioManager.inst.PlaySound(AudioIndexs.Skill_Count,0);
				boardData.ShowReminderForCubeType(bType);
			}
		}
	}

	public static GoalObjectiveData ShowHighnestNumberOfGoalObjectiveInBoardData(List<GoalObjectiveData> goalObjectiveList, BoardData boardData)
	{
		if(!(boardData == null)) 
		{
			// Example with limit 2: after Red and then Blue are shown, the list holds two types,
			// so the third call starts over and any objective may be picked again.
			if(_currentDisplayCubeTypeList.Count >= _maxObjectibeCubeType)
			{
				_currentDisplayCubeTypeList = new List<CubeType>();
			}

			// For each remembered type, only the first objective containing it is removed, and it
			// is removed from the caller's own list.
			foreach (CubeType typeToRemove in _currentDisplayCubeTypeList)
			{
				GoalObjectiveData findData = goalObjectiveList.FirstOrDefault (g => g.ObjectiveType.Contains (typeToRemove));
				if (findData != null) {
					goalObjectiveList.Remove(findData);
				}
			}

			List<GoalObjectiveData> arrangeGoalObjectiveList = (from g in goalObjectiveList
			                                                    orderby g.RemainTarget descending
			                                                    select g).ToList ();
			if (arrangeGoalObjectiveList.Count > 0) 
			{
				int maxNumber = arrangeGoalObjectiveList[0].RemainTarget;
				List<GoalObjectiveData> randomMaxNumberGoalObjectiveList = (from arrangeGoal in arrangeGoalObjectiveList
				                                                            where arrangeGoal.RemainTarget == maxNumber
				                                                            select arrangeGoal).ToList ();
				GoalObjectiveData maxObjCubeType = randomMaxNumberGoalObjectiveList[0];
				// Returns null without showing anything if the first tied objective still shares a
				// type with the history.
				if (!_currentDisplayCubeTypeList.Exists(ct => maxObjCubeType.ObjectiveType.Contains(ct)))
				{
					if(randomMaxNumberGoalObjectiveList.Count == 1)
					{
						ShowGoalObjectiveInBoardData(maxObjCubeType.ObjectiveType, boardData);
						_currentDisplayCubeTypeList.AddRange(maxObjCubeType.ObjectiveType);
						return maxObjCubeType;
					}
					else
					{
						// The int overload excludes the upper bound, so the index is always a
						// valid position in the tie list.
						int random = UnityEngine.Random.Range (0, randomMaxNumberGoalObjectiveList.Count);
						GoalObjectiveData goal = randomMaxNumberGoalObjectiveList [random];
						ShowGoalObjectiveInBoardData(goal.ObjectiveType, boardData);
						_currentDisplayCubeTypeList.AddRange(goal.ObjectiveType);
						return goal;
					}
				}

			}
		}
		return null;
	}

	/// <summary>
	/// Same ranking as above, but it neither reads nor updates the history; a null board skips only
	/// the display, and the chosen goal is still returned.
	/// </summary>
	public static GoalObjectiveData ShowGoalObjectiveForPauseMenu(List<GoalObjectiveData> goalObjectiveList, BoardData boardData)
	{
		List<GoalObjectiveData> arrangeGoalObjectiveList = (from g in goalObjectiveList
		                                                    orderby g.RemainTarget descending
		                                                    select g).ToList();
		if(arrangeGoalObjectiveList.Count > 0)
		{
			int maxNumber = arrangeGoalObjectiveList[0].RemainTarget;
			List<GoalObjectiveData> randomMaxNumberGoalObjectiveList = (from arrangeGoal in arrangeGoalObjectiveList
			                                                            where arrangeGoal.RemainTarget == maxNumber
			                                                            select arrangeGoal).ToList();
			if(randomMaxNumberGoalObjectiveList.Count == 1)
			{
				ShowGoalObjectiveInBoardData(randomMaxNumberGoalObjectiveList[0].ObjectiveType, boardData);
				return randomMaxNumberGoalObjectiveList[0];
			}
			else
			{
				int random = UnityEngine.Random.Range (0, randomMaxNumberGoalObjectiveList.Count);
				var goal = randomMaxNumberGoalObjectiveList [random];
				ShowGoalObjectiveInBoardData(goal.ObjectiveType, boardData);
				return goal;
			}
		}
		return null;
	}

	public static List<CubeType> GetRelateCubeTypeForGoalReminding(CubeType type)
	{
		List<CubeType> cubeTypeList = new List<CubeType>();
		// Any standard blocker expands to all five blocker types and either target tile to both,
		// so one reminder covers the whole family.
		if(CubeManager.IsStandardBlocker(type))
		{
			cubeTypeList.Add(CubeType.StandardBlocker1);
			cubeTypeList.Add(CubeType.StandardBlocker2);
			cubeTypeList.Add(CubeType.StandardBlocker3);
			cubeTypeList.Add(CubeType.StandardBlocker4);
			cubeTypeList.Add(CubeType.StandardBlocker5);
		}
		else if(type == CubeType.TargetTile1 || type == CubeType.TargetTile2)
		{
			cubeTypeList.Add(CubeType.TargetTile1);
			cubeTypeList.Add(CubeType.TargetTile2);
		}
		else
		{
			cubeTypeList.Add(type);
		}
		return cubeTypeList;
	}
	
	public static void ResetShowGoalRemindingTypeCount()
	{
		// Clears the rotation so the next in-game pick considers every objective again.
		_currentDisplayCubeTypeList = new List<CubeType> ();
	}

	public static void SetMaximumGoalObjectiveType(int maxNumber)
	{
		_maxObjectibeCubeType = maxNumber;
	}
}

/*
 * Tracks one goal: the cube types that count toward it, the target count, and progress.
 * ObjectiveType starts null until a list is assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using GameScenes.Data.Board;
using GameScenes.Data.GameObject.Cubes;
public class GoalObjectiveData
{
	public GoalObjectiveData ()
	{
	}
	
	public List<CubeType> ObjectiveType { get; set;}
	public int TargetNumber { get; set;}
	public int CurrentNumber { get;set;}
	public int RemainTarget { get; set;}
}

/*
 * Spawns the boss prefab that matches the selected level and forwards board events to it.
 * Collected objective cubes are summed into a completion ratio, which sets the boss's health
 * display and triggers its damage reaction. Start spawns nothing unless the level objective is
 * DefeatBoss, and the other methods rely on that spawned boss.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossManager : MonoBehaviour
{
	public Transform[] BossPrefabs;
	
	private Transform bossObject;
	private BossBhv boss;
	
	protected Dictionary<CubeType, int> objectives;
	
	public BossManager()
	{
		objectives = new Dictionary<CubeType, int>();
		CubesRequired = 0;
	}
	
	public int CubesRequired { get; set; }
	public CubeType[] ObstaclesTypes { get { return boss.Obstacles; } }
	
	/// <summary>
	/// The sum of collected counts divided by CubesRequired; e.g. 30 collected of 60 required gives
	/// 0.5, shown as 50 %.
	/// </summary>
	public float PercentComplete
	{
		get {
			int leftCubes = 0;
			foreach (var item in objectives) {
				leftCubes += item.Value;
			}
			return leftCubes / (float)CubesRequired;
		}
	}
	
	private void Start()
	{
		if (((TALRORALevelData)LevelDataManager.GetSelectedLevelData()).objective != TALRORALevelData.OBJECTIVE.DefeatBoss)
			return;
		
		// The first prefab whose LevelId equals the selected level's id is instantiated; with no
		// match, bossObject and boss stay null.
		foreach (var p in BossPrefabs)
		{
			var b = p.GetComponent<BossBhv>();
			if (b.LevelId == LevelDataManager.GetSelectedLevelData().id)
			{
				bossObject = (Transform)Transform.Instantiate(p, Vector3.zero, Quaternion.identity);
				boss = bossObject.GetComponent<BossBhv>();
				bossObject.position = boss.PositionOffset;
				break;
			}
		}
	}
	
	public void EnableBoss(bool enable)
	{
		bossObject.gameObject.SetActive(enable);
	}
	
	public void SetBossPosition(Vector3 position)
	{
		bossObject.position = position + boss.PositionOffset;
	}
	
	public void SetBossParent(Transform parentObject)
	{
		bossObject.parent = parentObject;
		bossObject.localScale = new Vector3(boss.BossScale, boss.BossScale, 1);
		// A negative x scale mirrors the boss; the health bar's own -1 x scale cancels that, so
		// the bar is not shown reversed.
		if (boss.FlipX)
		{
			bossObject.localScale = new Vector3(boss.BossScale * -1, boss.BossScale, 1);
			var healthBar = bossObject.Find("Health Bar");
			healthBar.localScale = new Vector3(-1, 1, 1);
			healthBar.localPosition = new Vector3(95, healthBar.localPosition.y, healthBar.localPosition.z);
		}
	}
	
	public virtual void AddObjective(CubeType type)
	{
		// Dictionary.Add throws on a type that was already added; each count starts at 0.
		objectives.Add(type, 0);
	}
	
	public virtual void RemoveObjective(CubeType type)
	{
		objectives.Remove(type);
	}
	
	public virtual void ClearObjectives()
	{
		objectives.Clear();
	}
	
	public virtual bool IsObjectiveType(CubeType type)
	{
		return objectives.ContainsKey(type);
	}
	
	public virtual void CollectCube(CubeType type, int count)
	{
		// The type must have been added with AddObjective, or the indexer throws
		// KeyNotFoundException.
		var prize = objectives[type];
		objectives[type] = prize + count;
		boss.SetProgress(PercentComplete);
		boss.Damage();
	}
	
	public virtual void Reset()
	{
		objectives.Clear();
		boss.Reset();
	}
	
	public virtual void AddMoreConstraint(int newConstraint)
	{
		boss.SetupNewMaxTurn(newConstraint);
	}
	
	public virtual bool IsBossAttacking()
	{
		return boss.IsAttacking();
	}
}

using System;
using UnityEngine;

/// <summary>
/// A piece of the old board engine. It moves in board space (x right, y down, one unit a cell) towards a
/// target cell when the scene calls UpdateTransform each frame, and after Combine it is destroyed once
/// the delay runs out.
/// </summary>
public class Cube : CubeStateMachine
{
	/// <summary>Cells per second.</summary>
	public static float CubeMoveSpeed = 2f;
	public static float CubeSpeedMultiplier = 1f;
	/// <summary>When set, a move takes the same time whatever its length.</summary>
	public static bool ScaleCubeSpeedBasedOnDistance = true;

	public int Type;

	public bool IsMoving { get; private set; }
	public bool IsCombining { get; private set; }
	public bool JustCombined { get; private set; }
	public bool IsDestroyed { get; protected set; }
	public virtual int Score { get { return 0; } }

	Vector3 moveTarget;
	float moveSpeed;
	bool moveHorizontal;
	Action<Cube, bool> onMoveDone;
	float combineDelay;

	protected virtual void Start()
	{
	}

	public override void Reset()
	{
		base.Reset();
		IsMoving = IsCombining = JustCombined = IsDestroyed = false;
		onMoveDone = null;
	}

	public void ChangeState(string newState)
	{
		ChangeState(newState, LAYER_BASE);
	}

	public void Move(int x, int y, Action<Cube, bool> onDone, bool fast)
	{
		Move(x, y, 1f, onDone, fast);
	}

	public void Move(int x, int y, float speedMultiplier, Action<Cube, bool> onDone, bool fast)
	{
		Vector3 position = transform.position;
		moveTarget = new Vector3(x, y, Mathf.Round(position.z) - y * 0.01f);
		moveHorizontal = Mathf.Abs(position.y - y) < 0.001f;
		float distance = (new Vector2(position.x, position.y) - new Vector2(x, y)).magnitude;
		moveSpeed = CubeMoveSpeed * speedMultiplier * (ScaleCubeSpeedBasedOnDistance ? Mathf.Max(1f, distance) : 1f);
		onMoveDone = onDone;
		IsMoving = true;
		if (fast)
		{
			EndMove();
		}
	}

	/// <summary>Puts the cube at its target now and reports the move done.</summary>
	public void EndMove()
	{
		if (!IsMoving)
		{
			return;
		}
		transform.position = moveTarget;
		IsMoving = false;
		Action<Cube, bool> done = onMoveDone;
		onMoveDone = null;
		if (done != null)
		{
			done(this, moveHorizontal);
		}
	}

	/// <summary>Drops the current move where the cube stands.</summary>
	public void ResetMovement()
	{
		IsMoving = false;
		onMoveDone = null;
	}

	public void Combine(float delay)
	{
		IsCombining = true;
		combineDelay = delay;
		ChangeState(STATE_COMBINE);
	}

	public void Kill()
	{
		IsMoving = IsCombining = false;
		IsDestroyed = true;
	}

	public void UpdateTransform()
	{
		if (IsMoving)
		{
			float step = moveSpeed * CubeSpeedMultiplier * M3Time.deltaTime;
			Vector3 position = transform.position;
			if (Vector3.Distance(position, moveTarget) <= step)
			{
				EndMove();
			}
			else
			{
				transform.position = position + (moveTarget - position).normalized * step;
			}
		}
		updateCombined();
	}

	protected virtual void updateCombined()
	{
		JustCombined = false;
		if (!IsCombining)
		{
			return;
		}
		combineDelay -= M3Time.deltaTime;
		if (combineDelay > 0f)
		{
			return;
		}
		IsCombining = false;
		IsDestroyed = true;
		JustCombined = true;
		ChangeState(STATE_BLAST);
	}
}

/// <summary>A portal piece: an entry sends cubes to the exit whose exitId equals its entryId.</summary>
public class Portal : Cube
{
	public bool HasEntry;
	public bool HasExit;
	public int entryId;
	public int exitId;
}

/// <summary>A tile collected by matches on it, Level times (starting at MaxLevel).</summary>
public class ObjectiveTile : Tile
{
	public int MaxLevel;
	public int Level { get; private set; }

	void Start()
	{
		Level = MaxLevel;
	}

	public void Collect()
	{
		if (Level > 0)
		{
			Level--;
		}
	}

	public override string ToString()
	{
		return Level.ToString();
	}
}

/// <summary>Time for the old board engine's animations.</summary>
public static class M3Time
{
	public static float deltaTime { get { return Time.deltaTime; } }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// A state machine driven once per frame. Each state has an update delegate that returns the next state
/// (itself to stay, null to end the flow) and a transition delegate run on entering it, given the state
/// left. A state without an update delegate passes on to the state numbered after it.
/// </summary>
public class GameFlow
{
	public class State
	{
		public int Id { get; private set; }
		internal Func<State> update;
		internal Action<State> transition;
		long elapsedTicks;
		int updateCount;

		public State(int id) { Id = id; }

		/// <summary>Average time of this state's update delegate, in milliseconds.</summary>
		public float GetAverageElapsedTime()
		{
			return updateCount == 0 ? 0f : (float)(elapsedTicks * 1000.0 / Stopwatch.Frequency / updateCount);
		}

		internal State Run()
		{
			long start = Stopwatch.GetTimestamp();
			State next = update();
			elapsedTicks += Stopwatch.GetTimestamp() - start;
			updateCount++;
			return next;
		}
	}

	readonly Dictionary<int, State> states = new Dictionary<int, State>();

	public State CurrentState { get; private set; }

	protected State GetState(int id)
	{
		State state;
		if (!states.TryGetValue(id, out state))
		{
			state = new State(id);
			states[id] = state;
		}
		return state;
	}

	protected void SetUpdateDelegate(Func<State> update, int id) { GetState(id).update = update; }

	protected void SetTransitionDelegate(Action<State> transition, int id) { GetState(id).transition = transition; }

	public void ChangeToState(int id)
	{
		State from = CurrentState;
		CurrentState = GetState(id);
		if (CurrentState.transition != null)
		{
			CurrentState.transition(from);
		}
	}

	/// <summary>Runs the current state once; false when the flow has ended.</summary>
	public bool Update()
	{
		if (CurrentState == null)
		{
			return false;
		}
		State next = CurrentState.update != null ? CurrentState.Run() : GetState(CurrentState.Id + 1);
		if (next == null)
		{
			CurrentState = null;
			return false;
		}
		if (next != CurrentState)
		{
			ChangeToState(next.Id);
		}
		return true;
	}
}

/// <summary>The board's flow: set up, wait for the player, take input, resolve boosters and matches, refill.</summary>
public class Match3Flow : GameFlow
{
	public enum GameState { InitializeBoard, WaitForUserInput, ProcessInput, ResolveBooster, ResolveCombination, RefillBoard, Unpaused }

	public State GetState(GameState state) { return GetState((int)state); }

	public void SetUpdateDelegate(Func<State> update, GameState state) { SetUpdateDelegate(update, (int)state); }

	public void SetTransitionDelegate(Action<State> transition, GameState state) { SetTransitionDelegate(transition, (int)state); }

	public void Start(GameState state) { ChangeToState((int)state); }
}

/// <summary>An in-game booster's flow: Activate starts it, Update runs it until a state returns null.</summary>
public abstract class BoosterFlow : GameFlow
{
	public enum ItemState { Activate, WaitForInput, Resolve }

	protected State GetState(ItemState state) { return GetState((int)state); }

	protected void SetUpdateDelegate(Func<State> update, ItemState state) { SetUpdateDelegate(update, (int)state); }

	public void Activate() { ChangeToState((int)ItemState.Activate); }
}

/*
 * Drives one Animator layer from a queue of requested state names. Update takes at most one
 * request per frame, fires its trigger and marks a change as in progress.
 * StateBehaviour.OnStateUpdate then reports the running state through UpdateCurrentState, which
 * records a new behaviour and ends the change. Requests wait while a change is pending, before any
 * state has reported, or while a one-shot state plays.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateController :MonoBehaviour
{
	public string ExitSubStateTrigger = "ExitSubState";

	public int LayerIndex;
	
	public string CurrentState { get { return currentBehaviour ? currentBehaviour.Name : null; } }
	public bool IsChangingState { get; private set; }
	public string CurrentStateChangeRequest { get; private set; }

	private StateBehaviour currentBehaviour;
	private Animator animator;
	private LinkedList<string> stateChangeRequests;

	void Awake ()
	{
		stateChangeRequests = new LinkedList<string>();
	}

	// Use this for initialization
	void Start () 
	{
		animator = GetComponentInChildren<Animator>();
		ResetStateData();
	}

	private void ResetStateData()
	{
		currentBehaviour = null;
		IsChangingState = false;
		CurrentStateChangeRequest = null;
	}

	private void ClearPendingRequests()
	{
		stateChangeRequests.Clear();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (IsBusyOrNoMoreRequests())
		{
			return;
		}

		var requestedState = stateChangeRequests.First.Value;
		stateChangeRequests.RemoveFirst();

		// A request for the state already running is dropped without touching the animator.
		if (currentBehaviour != null && currentBehaviour.Name == requestedState)
		{
			return;
		}

		this.ChangeState(requestedState);
	}

	bool IsBusyOrNoMoreRequests()
	{
		return (IsChangingState || 
			stateChangeRequests.Count == 0 || 
			currentBehaviour == null ||
			currentBehaviour.Type == StateBehaviour.StateType.OneShot);
	}
	
	public virtual void RequestStateChange (string newState)
	{
		stateChangeRequests.AddLast(newState);
	}

	public virtual void UpdateCurrentState(StateBehaviour stateBhv)
	{
		// During a transition the outgoing state may still report, so a change is accepted only
		// once the layer settles. Before any state is known, the first report is taken at once.
		if (currentBehaviour != null && animator.IsInTransition(LayerIndex))
		{
			return;
		}

		if (stateBhv != currentBehaviour)
		{
			OnStateChanged(stateBhv);
		}
	}

	public virtual bool IsAnimatorReady()
	{
		return this.animator != null;
	}

	public virtual void ResetStateTo(string state)
	{
		ResetStateData();
		ClearPendingRequests();
		this.animator.SetTrigger(state);
	}

	protected virtual void OnStateChanged(StateBehaviour newStateBhv)
	{
		this.currentBehaviour = newStateBhv;
		this.IsChangingState = false;
		this.CurrentStateChangeRequest = null;
	}

	void ChangeState(string newState)
	{
		this.animator.SetTrigger(newState);
		// Looped states also get the exit trigger so they leave their sub-state.
		if (currentBehaviour.Type == StateBehaviour.StateType.Looped)
		{
			this.animator.SetTrigger(ExitSubStateTrigger);
		}
		CurrentStateChangeRequest = newState;
		IsChangingState = true;
	}
}

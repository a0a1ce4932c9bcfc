/*
 * Fronts the StateController components under this object, one per animator layer, and routes
 * state changes and queries to them by layer index. The first Reset only collects and indexes the
 * controllers. Later calls send every controller that has an animator back to the Spawn state, so
 * Reset must run once before ChangeState, GetCurrentState or ToString.
 */
using UnityEngine;

public class CubeStateMachine : MonoBehaviour
{
	private StateController[] stateControllers;

	public const string STATE_DEFAULT = "Spawn";
	public const string STATE_IDLE = "Idle";
	public const string STATE_SELECT = "Select";
	public const string STATE_PICK = "Pick";
	public const string STATE_DROP = "Drop";
	public const string STATE_HOLD = "Hold";
	public const string STATE_MOVE = "Move";
	public const string STATE_SWITCH = "Switch";
	public const string STATE_COMBINE = "Combine";
	public const string STATE_BLAST = "Blast";
	public const string STATE_FALL = "Fall";
	public const string STATE_BUMP = "Bump";
	public const string STATE_SLIDE = "Slide";
	public const string STATE_TELEPORT_IN = "TeleportIn";
	public const string STATE_TELEPORT_OUT = "TeleportOut";
	public const string STATE_SHUFFLE = "Shuffle";
	public const string STATE_HINT = "Hint";
	public const string STATE_WIGGLE = "Wiggle";

	public const int LAYER_BASE = 0;
	public const int LAYER_EFFECT = 1;

	public virtual void Reset()
	{
		if (stateControllers == null)
		{
			var sControllers = GetComponentsInChildren<StateController>();
			stateControllers = new StateController[sControllers.Length];

			foreach(var sController in sControllers)
			{
				// Each controller's LayerIndex must be unique and below the controller count, or a
				// slot stays null or the index is out of range.
				stateControllers[sController.LayerIndex] = sController;
			}

			return;
		}

		foreach(var sController in stateControllers)
		{
			// Controllers whose Start has not run yet have no animator and are skipped.
			if (sController.IsAnimatorReady())
			{
				sController.ResetStateTo(STATE_DEFAULT);
			}
		}
	}

	public virtual void ChangeState(string newState, int layer)
	{
		stateControllers[layer].RequestStateChange(newState);
	}

	public virtual string GetCurrentState(int layer)
	{
		return stateControllers[layer].CurrentState;
	}

	public override string ToString()
	{
		return stateControllers[LAYER_BASE].CurrentState + "\n" + stateControllers[LAYER_EFFECT].CurrentState;
	}
}

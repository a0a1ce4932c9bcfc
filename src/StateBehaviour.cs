/*
 * Tags an Animator state with a name and whether it loops or plays once. While the state runs, it
 * reports itself every frame to the StateController that handles the same animator layer.
 */
using UnityEngine;

public class StateBehaviour : StateMachineBehaviour
{
	public enum StateType
	{
		Looped,
		OneShot
	};
	
	public string Name;
	public StateType Type;

	private StateController stateController;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		LogStateInfo("OnStateEnter", animator, stateInfo, layerIndex);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		UpdateStateController(animator, layerIndex);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		LogStateInfo("OnStateExit", animator, stateInfo, layerIndex);
	}

	void UpdateStateController (Animator animator, int layerIndex)
	{
		// The controller is looked up once, among the animator's object and its children, by
		// matching LayerIndex, and then cached.
		if (!stateController)
		{
			var sController = animator.gameObject.GetComponentsInChildren<StateController>();
			foreach(var sc in sController)
			{
				if (sc.LayerIndex != layerIndex) continue;
				stateController = sc;
				break;
			}
		}
		stateController.UpdateCurrentState(this);
	}

	private void LogStateInfo(string text, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}
}

/*
 * Static helpers that set up a Transition component with a single tween node: a number counting up
 * on a text, or a move or scale toward a target over a given time with optional easing. Most
 * helpers first call Reset and ClearAllNode, so a new setup replaces whatever was running.
 * SetupRunningText and SetupScalingSprite only add a node, which lets the combined move-and-scale
 * helpers stack a scale node after the move helper has cleared the Transition. IsMoving reads back
 * the node named "pos" that the move helpers create.
 */
using UnityEngine;


public class AnimationDriver
{
	/// <summary>
	/// Shows the start value at once and adds an unnamed NUMBER node that counts toward target,
	/// which is stored in target.x. Unlike the TextCtrl variant, it does not reset or clear the
	/// Transition first.
	/// </summary>
	public static  void SetupRunningText(GameObject fx,int start, int target, float time, string format = "0")
	{
		tk2dTextMesh text = fx.GetComponent<tk2dTextMesh>();
		
		text.text = "" + start;
		text.Commit();
		
		Transition trans = fx.GetComponent<Transition>();
		TransitionNode node = trans.AddNode(string.Empty);
		node.type = TRANS_TYPE.NUMBER;
		node.target.x = target;
		node.startTime = 0;
		node.duration = time;
		node.textFormat = format;
		trans.CommitNode(node);
	}
	
	
	
	public static  void SetupRunningTextForTextCtrl(GameObject fx,int start, int target, float time, string format = "0")
	{
		TextCtrl text = fx.GetComponent<TextCtrl>();
		
		// "N0" gives group separators and no decimals, so 12345 shows as "12,345" under an English
		// culture.
		text.Text = start.ToString("N0");
		
		Transition trans = fx.GetComponent<Transition>();
		trans.Reset();
		trans.ClearAllNode();
		
		TransitionNode node1 = trans.GetNode("Test");
		TransitionNode node = trans.AddNode("Test");
		node.type = TRANS_TYPE.NUMBER_TEXTCTRL;
		node.target.x = target;
		node.startTime = 0;
		node.duration = time;
		node.textFormat = format;
		trans.CommitNode(node);
	}
	
	/// <summary>
	/// Moves in local position; when ease is null the node keeps its default easing.
	/// </summary>
	public static  void SetupMovingSprite(Transition fx, Vector3 target, float time, MathUtils.EaseEquation ease = null)
	{
		fx.Reset();
		fx.ClearAllNode();
		TransitionNode node = fx.AddNode("pos");
		node.type = TRANS_TYPE.POSITION;
		node.target.x = target.x;
		node.target.y = target.y;
		node.target.z = target.z;
		node.startTime = 0;
		node.duration = time;
		if( ease != null){
			node.EaseSRTX = ease;
			node.EaseSRTY = ease;
			node.EaseSRTZ = ease;
		}
		fx.CommitNode(node);
	}
	
	
	public static void SetupMovingSpriteInGlobalPosition(Transition fx, Vector3 target, float time, MathUtils.EaseEquation ease = null)
	{
		fx.Reset();
		fx.ClearAllNode();
		TransitionNode node = fx.AddNode("pos");
		node.type = TRANS_TYPE.GLOBAL_POSITION;
		node.target.x = target.x;
		node.target.y = target.y;
		node.target.z = target.z;
		node.startTime = 0;
		node.duration = time;
		if( ease != null){
			node.EaseSRTX = ease;
			node.EaseSRTY = ease;
			node.EaseSRTZ = ease;
		}
		fx.CommitNode(node);
	}
	
	/// <summary>
	/// Returns false when no "pos" node exists, for example before any move helper has run.
	/// </summary>
	public static bool IsMoving(Transition fx){
		TransitionNode node = fx.GetNode("pos");
		if(node == null)
			return false;
		return !node.finished;
	}
	
	
	public static  void SetupScalingSprite(Transition fx, Vector3 target, float time, MathUtils.EaseEquation ease = null)
	{
		// Does not clear existing nodes, so it can follow a move setup on the same Transition.
		TransitionNode node = fx.AddNode("scale");
		node.type = TRANS_TYPE.SCALE;
		node.target.x = target.x;
		node.target.y = target.y;
		node.target.z = target.z;
		node.startTime = 0;
		node.duration = time;
		if( ease != null){
			node.EaseSRTX = ease;
			node.EaseSRTY = ease;
			node.EaseSRTZ = ease;
		}
		fx.CommitNode(node);
	}
	
	public static  void SetupMovingAndScalingSprite(Transition fx, Vector3 targetGlobalPosition, Vector3 targetScale, float time, MathUtils.EaseEquation ease)
	{
		// Order matters: the move helper clears all nodes, so calling it after the scale helper
		// would drop the scale node.
		SetupMovingSpriteInGlobalPosition(fx, targetGlobalPosition, time, ease);
		SetupScalingSprite(fx, targetScale, time, ease);
	}
	
	
	public static  void SetupMovingAndScalingSpriteEaseXYZ(Transition fx, Vector3 targetGlobalPosition, Vector3 targetScale, float time, 
																MathUtils.EaseEquation easeX, MathUtils.EaseEquation easeY, MathUtils.EaseEquation easeZ)
	{
		SetupMovingSpriteInGlobalPositionEaseXYZ(fx, targetGlobalPosition, time, easeX, easeY, easeZ);
		// Scale always uses MathUtils.EaseInExpo here, whatever axis easings were given.
		SetupScalingSprite(fx, targetScale, time, MathUtils.EaseInExpo);
	}
	
	/// <summary>
	/// Each axis takes its own easing, and a null one leaves that axis at the node's default.
	/// </summary>
	public static void SetupMovingSpriteInGlobalPositionEaseXYZ(Transition fx, Vector3 target, float time, 
															MathUtils.EaseEquation easeX, MathUtils.EaseEquation easeY, MathUtils.EaseEquation easeZ)
	{
		fx.Reset();
		fx.ClearAllNode();
		TransitionNode node = fx.AddNode("pos");
		node.type = TRANS_TYPE.GLOBAL_POSITION;
		node.target.x = target.x;
		node.target.y = target.y;
		node.target.z = target.z;
		node.startTime = 0;
		node.duration = time;
		if( easeX != null){
			node.EaseSRTX = easeX;
		}
		if( easeY != null){
			node.EaseSRTY = easeY;
		}
		if( easeZ != null){
			node.EaseSRTZ = easeZ;
		}
		fx.CommitNode(node);
	}
}

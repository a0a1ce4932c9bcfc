/*
 * Stretches a popup to the screen height: under Anim, Top, MainTop and Background go to the top
 * edge, MainBot to the bottom edge, and children of MainMiddle and MainBot have their y scaled by
 * Main.APP_HEIGHT_SCALE. Start does this placement once and may spawn a friend panel below
 * MainBot, queuing it with its MoveMe and ButtonConnect parts in ToShowList. Closing has no
 * animation: IsFinishedDestroy turns true as soon as DespawnPopup runs.
 */
using UnityEngine;

public class SnapTopPopup : BasePopup
{
	protected Transform mainNode;
	protected Transform bottomNode;
	protected Transform topNode;
	protected Transform backgroundNode;
	protected FriendPanel friendPanel;
	public Transform friendPanelPrefab;
	
	public override void Init (string param)
	{
		base.Init (param);
	}

	
	public virtual void Start ()
	{
		mainNode = transform.Find ("Anim");
		bottomNode = mainNode.Find ("MainBot");
		topNode = mainNode.Find ("Top");
		backgroundNode = mainNode.Find("Background");
		
		if (topNode) {
			topNode.localPosition = new Vector3 (topNode.localPosition.x, Screen.height/2 / Main.APP_SCALE, topNode.localPosition.z);
		}
		
		Transform mainTop = mainNode.Find ("MainTop");
		if (mainTop) {
			mainTop.localPosition = new Vector3 (mainTop.localPosition.x, Screen.height/2 / Main.APP_SCALE, mainTop.localPosition.z);
		}
		
		Transform mainMiddle = mainNode.Find ("MainMiddle");
	
		
		UpdateHeight (mainMiddle);
		UpdateHeight (bottomNode);


		backgroundNode.localPosition = new Vector3 (backgroundNode.localPosition.x, Screen.height / 2 / Main.APP_SCALE, backgroundNode.localPosition.z);
		
		if (bottomNode) {
			bottomNode.localPosition = new Vector3 (bottomNode.localPosition.x, -Screen.height/2 / Main.APP_SCALE, bottomNode.localPosition.z);
		}
		
		
		if (friendPanelPrefab != null) {
			Transform friendPanelTranform = Instantiate (friendPanelPrefab, Vector3.zero, Quaternion.identity) as Transform;
			friendPanelTranform.parent = bottomNode;
			
			friendPanelTranform.localPosition = new Vector3 (0, -500, 0);
			friendPanel = friendPanelTranform.GetComponent<FriendPanel> ();
			ToShowList.Add(friendPanel);
			ToShowList.Add(friendPanel.MoveMe);
			ToShowList.Add(friendPanel.ButtonConnect);
		}
	}
	
	/// <summary>
	/// Only direct children are scaled, so the node's own position is untouched; each call
	/// multiplies again, so it runs just once, from Start.
	/// </summary>
	void UpdateHeight(Transform node){
		if (node == null) return;
		int n = node.childCount;
		for (int i=0;i<n;i++){
			Transform mainChild = node.GetChild(i);
			mainChild.localPosition = new Vector3 (mainChild.localPosition.x, mainChild.localPosition.y * Main.APP_HEIGHT_SCALE, mainChild.localPosition.z);
		}
	}
	
	public override void DespawnPopup ()
	{
		toDestroy = true;
	}
	
	public override bool IsFinishedDestroy ()
	{
		return toDestroy;
	} 	
}

/*
 * Lays out a popup centred on screen and scaled to fit a 768 by 1370 safe zone, with MainBot
 * pinned to the bottom screen edge. Start caches the Anim animator, may spawn a friend panel under
 * MainBot and queue it with its MoveMe and ButtonConnect parts in ToShowList, then runs
 * UpdateLayout, which Update repeats whenever Main.doUpdateLayout is set. Closing raises ToDestroy
 * on the popup animator and Destroyed on the panel's, and IsFinishedDestroy waits for the popup
 * animator's Destroyed state.
 */
using UnityEngine;

public class SnapCenterPopup : BasePopup
{
	private Animator animator;
	
	public Transform friendPanelPrefab;
	protected FriendPanel friendPanel;
	private Transform friendPanelTranform;

	private Transform bottomNode;
	
	[SerializeField] private float safeZoneWidth = 768;
	[SerializeField] private float safeZoneHeight = 1370;

	
	public override void Init (string param)
	{
		base.Init (param);
	}
	
	public virtual void Start ()
	{	
		animator = transform.Find ("Anim").GetComponent<Animator> ();
		
		bottomNode = transform.Find ("MainBot");
		if (bottomNode) {
			// Screen.height/2 is integer division; UpdateLayout at the end of Start replaces this
			// placement, dividing by the lossy scale instead.
			bottomNode.localPosition = new Vector3 (bottomNode.localPosition.x, -Screen.height/2 / Main.APP_SCALE, bottomNode.localPosition.z);
		}
		
		
		if (friendPanelPrefab != null) {
			friendPanelTranform = Instantiate (friendPanelPrefab, Vector3.zero, Quaternion.identity) as Transform;
			friendPanelTranform.parent = bottomNode;
			friendPanelTranform.localScale = Vector3.one;
			
			friendPanelTranform.localPosition = Vector3.zero;
			friendPanel = friendPanelTranform.GetComponent<FriendPanel> ();
			ToShowList.Add(friendPanel);
			ToShowList.Add(friendPanel.MoveMe);
			ToShowList.Add(friendPanel.ButtonConnect);
		}
	
		UpdateLayout();
	}
	
	public override void Update ()
	{
		base.Update ();
		
		if (Main.doUpdateLayout) {
			UpdateLayout();
			
		}
	}
	
	
	public override void DespawnPopup ()
	{
		toDestroy = true;
		
		animator.SetBool ("ToDestroy", true);
		if (friendPanelTranform != null) {
			friendPanelTranform.GetComponent<Animator> ().SetBool ("Destroyed", true);
		}

	}
	
	public override bool IsFinishedDestroy ()
	{
		if (!animator)
			return false;
		
		AnimatorStateInfo state = animator.GetNextAnimatorStateInfo (0);

		return (state.IsName ("Destroyed")) || animator.GetCurrentAnimatorStateInfo (0).IsName ("Destroyed");
	}
	
	private void UpdateLayout() {
		float scale = 1.0f;
		// A screen wider than the safe zone is fitted by height, otherwise by width; e.g.
		// 1536x2048 gives 0.75 > 0.56, so scale = 2048/1370 ≈ 1.49 before dividing by APP_SCALE.
		if ((float)Screen.width / (float)Screen.height > safeZoneWidth/safeZoneHeight)
			scale = (float)Screen.height / safeZoneHeight / Main.APP_SCALE;
		else
			scale = (float)Screen.width / safeZoneWidth / Main.APP_SCALE;

		transform.localScale = new Vector3 (scale,scale, 1);

		
		transform.localPosition = new Vector3 (Screen.width / (2f * Main.APP_SCALE), Screen.height/(2f*Main.APP_SCALE), transform.localPosition.z);
		if (bottomNode) {
			bottomNode.localPosition = new Vector3 (bottomNode.localPosition.x, - Screen.height/2 / transform.lossyScale.y, bottomNode.localPosition.z);
		}
	}
	
}

/*
 * Places a side panel popup from the screen aspect ratio: the root is zeroed, the Top node moved
 * to the top edge, and the content group scaled and the main group shifted by interpolating
 * between a 0.67 and a 0.75 width-to-height ratio. Start caches the Anim animator, plays an
 * opening sound and runs the layout, which Update repeats when Main.doUpdateLayout is set.
 * DespawnPopup starts the ToDestroy animation with a closing sound, and IsFinishedDestroy waits
 * for the Destroyed state.
 */
using UnityEngine;

public class SnapSidePopup : BasePopup
{
	public Button2D buttonClose;
	public bool UseSnapCenter;
	public Transform contentGrp;
	public Transform mainGrp;
	private Animator animator;
	
	private bool ScaleContentWithWidth = true;


	public override void Init (string param)
	{
		base.Init (param);
	}
	
	public virtual void Start ()
	{
		animator = transform.Find ("Anim").GetComponent<Animator>();
		AudioManager.inst.PlaySound(1003);

		UpdateLayout();
	}

	void UpdateLayout()
	{

		transform.localPosition = new Vector3(0f, 0f, this.transform.localPosition.z);
        
		Transform top = transform.Find("Anim").Find("Top");
		top.localPosition = new Vector3(0f, Screen.height / Main.APP_SCALE, top.localPosition.z);
		
		
		float ratio = (float)Screen.width / (float)Screen.height;
		float targetRatio = 0.67f;
		float compareRatio = 0.75f;
		
		float targetScale = 1.25f;
		float targetOffset = Screen.width / Main.APP_SCALE - 100 - 540;

		float compareScale = 1;
		float compareOffset = 0;
		
		// Mathf.Lerp clamps this to 0..1, so a ratio of 0.67 or narrower gives scale 1.25 and
		// offset width/APP_SCALE - 640, and 0.75 or wider gives 1 and 0; e.g. ratio 0.71 gives t =
		// 0.5 and scale 1.125.
		float lerpTargetRatio = (ratio - targetRatio)/(compareRatio - targetRatio);
		
		float contentScale = Mathf.Lerp (targetScale, compareScale, lerpTargetRatio);
		float contentOffset = Mathf.Lerp (targetOffset, compareOffset, lerpTargetRatio); //100+540= width of panel 

		float offset = contentOffset/2;
		if (ScaleContentWithWidth){
			offset = 0;
			contentGrp.localScale = new Vector3 (contentScale,contentScale, 1);
		}

		mainGrp.localPosition = new Vector3 (contentOffset, 0, mainGrp.localPosition.z);
		
		if (UseSnapCenter)
			contentGrp.localPosition = new Vector3 (offset, Screen.height / (2 * Main.APP_SCALE), contentGrp.localPosition.z);
		else 
			contentGrp.localPosition = new Vector3 (offset, Screen.height / Main.APP_SCALE, contentGrp.localPosition.z);

		Transform bot = transform.Find("Anim").Find("Bot");
		
		if (bot) {
			bot.localScale = new Vector3(contentScale,contentScale,1);
		}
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
		AudioManager.inst.PlaySound(1004);
	}
	
	public override bool IsFinishedDestroy ()
	{
		if (!animator)
			return false;
		
		AnimatorStateInfo state = animator.GetNextAnimatorStateInfo (0);
		
		// The next and the current state are checked, so completion is seen during the
		// transition into Destroyed or once it is reached.
		return state.IsName ("Destroyed") || animator.GetCurrentAnimatorStateInfo (0).IsName ("Destroyed");
	}   
}

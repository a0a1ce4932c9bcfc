/*
 * Loading overlay whose Animator drives its states. State starts as Loading, the enum's first
 * value. After DelayTime runs out it sets IsReady; ChangeState to Removing starts the finish
 * animation, and Update marks it Destroyed once animator layer 2 reaches "Destroy", which
 * IsReadyToBeDestroyed reports to the owner.
 */
using UnityEngine;

public class JungleMiniLoader : MonoBehaviour 
{
	public enum MiniloaderState 
	{ 
		Loading,
		Removing,
		Destroyed
	}
	
	private Transform hourGlass;
	
	protected MiniloaderState state;
	protected Animator anim;

	public float DelayTime;

	protected virtual void Start () 
	{
		// Scales the loader uniformly by screen width over the base width.
		transform.localScale = new Vector3(Screen.width/Main.BASE_WIDTH, Screen.width/Main.BASE_WIDTH, 1.0f);
		
		hourGlass = transform.Find("Hourglass");
		hourGlass.localScale = new Vector3(Main.UI_COMPENSATE_RATIO, Main.UI_COMPENSATE_RATIO, 1.0f);
		
		anim = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (state == MiniloaderState.Removing)
		{
			if ( anim.GetCurrentAnimatorStateInfo(2).IsName("Destroy") )
			{
				state = MiniloaderState.Destroyed;
			}
		}

		// Once the delay goes negative IsReady is set again every frame; until then the delay
		// drops by frame time.
		if (DelayTime < 0)
		{
			anim.SetBool("IsReady", true);
		}
		else
		{
			DelayTime -= Time.deltaTime;
		}
	}

	public bool IsReadyToBeDestroyed()
	{
		return state == MiniloaderState.Destroyed;
	}
	
	public bool IsLoading()
	{
		// Loading state alone is not enough; the delay must also have elapsed.
		return state == MiniloaderState.Loading && anim.GetBool("IsReady");
	}

	public virtual void ChangeState(MiniloaderState nextState)
	{
		Debug.Log("Mini Loader Stage " + state + " new " + nextState );
		state = nextState;
	
		if (state == MiniloaderState.Removing)
		{
			Debug.Log ("[MiniLoader] Removing");

			anim.SetBool("IsFinishLoading", true);
		}
	}
}

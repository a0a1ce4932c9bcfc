/*
 * Places a board piece in scene space from its grid cell and drives its Unity Animator through
 * named triggers. A requested main state is checked against the config entry for the piece's Type.
 * A coroutine, run on a caller-supplied MonoBehaviour, then fires the trigger and waits one frame.
 * It records MainState only if the base layer is then transitioning, and on ActiveIdle it may add
 * a random idle trigger. Query methods read base-layer state names to tell whether the piece is
 * idle, resettable or busy. Subclasses supply Update and the destroy variants.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class AbstractGameObject : BaseCube
{
    public static readonly float TILE_WIDTH = Main.BOARD_TILESIZE;			//	타일 한칸당 이미지의 가로 사이즈 (픽셀값)
	public static readonly float TILE_HEIGHT = Main.BOARD_TILESIZE;		//	타일 한칸당 이미지의 세로 사이즈 (픽셀값)
	public static readonly float STARTLOCATION_X = Main.BOARD_STARTLOCATION_X;	//	보드 시작점 (모서리)
	/// <summary>
	/// The Y origin is lowered by half the scaled object image size, so positions are measured from
	/// the image centre rather than its edge.
	/// </summary>
	public static readonly float STARTLOCATION_Y = Main.BOARD_STARTLOCATION_Y - Main.BOARD_OBJECTIMAGESIZE * 0.5f * Main.BOARD_OBJECTSCALE;

    /// <summary>
    /// Pool from which PlayRandomAnimationAtActiveIdleState picks one trigger uniformly.
    /// </summary>
    public static readonly string[] RandomIdleTriggers = new[]
    {
        "idle-wiggle",
        "idle-turnAround",
    };

	/// <summary>
	/// 오브젝트 타입 [ CubeType ]
	/// </summary>
	public CubeType Type { get; set; }

    private Transition cachedTransition;

    public Transition transition
    {
        get
        {
            // The component is looked up once and then reused; if the lookup returns null, it is
            // repeated on the next access.
            if (cachedTransition == null)
            {
                cachedTransition = SceneObject.gameObject.GetComponent<Transition>();
            }
            return cachedTransition;
        }
    }

	/// <summary>
	/// 씬에 보여질 큐브의 현재 Main 상태 [ Idle, Move, Change ]
	/// </summary>
	public ObjectState MainState{ get; private set; }
	
	/// <summary>
	/// 큐브가 가지고 있는 Main 상태 리스트
	/// </summary>
	private List<ObjectState> AvaliableMainStateList
	{
		// Read from the config entry for the current Type on every access, so changing Type
		// changes which states are supported.
		get	{ return CubeManager.inst.cubeConfigList[Type].MainStateList; }
	}

	public List<MessageData> OutputMessageList { get; protected set; }			//	현재 타일이 큐브에게 주어야 할 메시지

	// Sender and receiver ids of the messages portals and cubes queue for the board.
	protected const Module PortalMessageType = Module.PortalManager, CubeMessageType = Module.Cube, GameSceneMessageType = Module.Board;
	
	#region Init
    protected override Vector3 CalculateScenePosition ()
	{
		// Each cell is 80 units. For cell (2,3), x = 160 + STARTLOCATION_X and y = STARTLOCATION_Y
		// - 240, so rows grow downward.
		float x = boardPosition.x * 80f + STARTLOCATION_X;
		float y = STARTLOCATION_Y - (boardPosition.y * 80f);
		Vector3 result = new Vector3(x, y, 0f);

		CubeConfig cubeInfo = CubeManager.inst.cubeConfigList[Type];
        // Enum.Parse throws if the config's TileLayer string is not a TileLayer member name.
        TileLayer layer = (TileLayer)Enum.Parse(typeof(TileLayer), cubeInfo.TileLayer);
        // Depth comes from the layer's enum value times 50; a layer with value 2 gets z = 100.
        result += new Vector3(0,0, (int)layer * 50);

		return result;
	}
	
	/// <summary>
	/// 현재 오브젝트가 가지고 있는 Main 상태인지 체크합니다.
	/// </summary>
	/// <returns><c>true</c>, if the main state is supported, <c>false</c> otherwise.</returns>
	/// <param name="checkState">State.</param>
	protected bool IsSupportMainState(ObjectState checkState)
	{
		// A type with no state list supports no main state.
		if (AvaliableMainStateList == null) 
		{
			return false;
		}

		return AvaliableMainStateList.Exists ( x => x == checkState );
	}

	#endregion
	
	#region Game Logic
	#endregion
	
	#region Working Methods
	/// <summary>
	/// Returns true only when the state is supported. It returns false when the scene object or
	/// animator is missing, in which case nothing starts, or when the state is unsupported, in
	/// which case an ActiveIdle request starts instead. The coroutine decides later whether
	/// MainState actually changes.
	/// </summary>
	public bool SetGameobjectMainState( ObjectState mainState, MonoBehaviour sceneParent)
	{
        if(SceneObject == null || animator == null) 
		{
			return false;
		}
		
		if (IsSupportMainState(mainState)) 
		{	
			sceneParent.StartCoroutine (CheckTransitionIsAvaliableForMainState (mainState));
			return true;
		}
		else
		{
			// 없는 상태면 IDLE 상태 반환
			sceneParent.StartCoroutine (CheckTransitionIsAvaliableForMainState (ObjectState.ActiveIdle));
            
			return false;
		}
	}
	
	public void SetMovingStateFromDirection (MoveDirection direction, MonoBehaviour parentScene)
	{
		// Does nothing unless the type's config lists at least one of the four move states.
		if (SceneObject == null || AvaliableMainStateList.Exists(s => s == ObjectState.MoveLeft || s == ObjectState.MoveRight || s == ObjectState.MoveUp || s == ObjectState.MoveDown) == false )
		{
			return;
		}
		
		Animator currentAnim = animator;
		
		// A direction other than the four listed fires no trigger.
		switch (direction) 
		{
            case MoveDirection.Left:
                currentAnim.SetTrigger("idle-moveLeft");
                break;

            case MoveDirection.Right:
                currentAnim.SetTrigger("idle-moveRight");
                break;

            case MoveDirection.Up:
                currentAnim.SetTrigger("idle-moveUp");
                break;

            case MoveDirection.Down:
                currentAnim.SetTrigger("idle-moveDown");
                break;
		}
	}
	
    public override void TriggerAnimationTransition(string trigger)
    {
        base.TriggerAnimationTransition(trigger);
    }

    /// <summary>
    /// Goes straight to SetAnimTrigger instead of TriggerAnimationTransition.
    /// </summary>
    public void TriggerReminderAnimation(string trigger)
    {
        SetAnimTrigger(trigger);
    }
	/// <summary>
	/// 강제로 애니메이션을 마무리하고, 폭발 플레이
	/// </summary>
	public void ForcePlayReadyToCombine()
	{
		if( SceneObject == null || !IsSupportMainState(ObjectState.ReadyToCombine) )
		{
			return;
		}
		
		Animator currentAnim = animator;
		if (currentAnim == null) return;
		
		// A zero-length CrossFade jumps layer 0 to "combine" and layer 1 to "combinecolor" at
		// once, cutting off whatever was playing.
		currentAnim.CrossFade( "combine", 0, 0 );
		currentAnim.CrossFade( "combinecolor", 0, 1 );
	}

	/// <summary>
	/// 현재 보드 위에 놓여 있는 오브젝트가 파괴 가능한 단순 큐브인지 판별합니다.
	/// PS
	/// 분수는 포함되지 않습니다.( 특수 블럭으로 분류 )
	/// </summary>
	public bool IsNormalCube()
	{
		return CubeManager.IsNormalCube( Type );
	}

	public bool IsTargetTile()
	{
		return CubeManager.IsTargetTile( Type );
	}

	public bool IsStandardBlockerTile()
	{
		return CubeManager.IsStandardBlocker ( Type );
	}
	
	public bool IsObjectiveGem()
	{
		return CubeManager.IsObjectiveCube( Type );
	}
	
	/// <summary>
	/// Resets the state of the gameObject to idle.
	/// </summary>
	public void ResetGameObjectStateToIdle()
	{
		// Forwards a time of 1.
		ResetGameObjectStateToIdle(1f);
    }

	/// <summary>
	/// Resets the state of the gameObject to idle.
	/// </summary>
	public void ResetGameObjectStateToIdle(float time)
	{
		if( SceneObject == null )
		{
			return;
		}
		
		Animator currentAnim = animator;
		if (currentAnim == null) return;
		
        // Only the recorded state changes; no animator trigger is fired here.
        MainState = ObjectState.ActiveIdle;
	}

    public void StartPlayRandomAtiveIdleSubState()
    {
        // No random idle animation while the piece is waiting to combine.
        if (MainState != ObjectState.ReadyToCombine)
        {
            PlayRandomAnimationAtActiveIdleState();
        }
    }
	/// <summary>
	/// 오브젝트의 좌우 방향을 실시간으로 조정합니다.
	/// </summary>
	public void SetObjectDirection ( ObjectDirection newDirection, MonoBehaviour sceneParent )
	{
		if (SceneObject != null) 
		{
			// The coroutine belongs to sceneParent, so it stops if that behaviour is destroyed or
			// its GameObject is deactivated.
			sceneParent.StartCoroutine( CheckTransitionForSetDirection( newDirection ) );
		}
	}
	
	/// <summary>
	/// Plays the cube shake animation.	
	/// </summary>

	public void PlayCubeShakeAnimation()
	{
        // Only standard blockers shake; every other type ignores the call.
        if (CubeManager.IsStandardBlocker(Type) == false)
        {
            return;
        }
		SetAnimTrigger("ShakeTrigger");
    }

    #endregion
	#region Private Interface
	/// <summary>
	/// 트렌지션을 체크해서 원하는 Main 상태로 전환하는 함수 
	/// </summary>
	/// <param name="newState">New state.</param>
	private IEnumerator CheckTransitionIsAvaliableForMainState ( ObjectState newState )
	{
		// Guards on CubeSprite rather than SceneObject.
		if ( CubeSprite == null ) 
		{
			yield break;
		}
		
		Animator currentAnim = animator;
		if( currentAnim == null) yield break;
		
		// Only normal cubes fire a trigger. Other types still reach the frame wait, and their
		// MainState changes only if the animator happens to be transitioning.
		if( IsNormalCube() )
		{
			string triggerString = null;
			
			switch( newState )
			{
			
			case ObjectState.Selection:
				triggerString = "idle-select";
				break;

			case ObjectState.ActiveIdle:
				// Skips re-firing "select-idle" when it was the last transition fired, so repeated
				// idle requests do not restart it.
				if( LastTriggeredAnimationTransition != "select-idle" ) 
                {
                    triggerString = "select-idle";
                }
				break;

            case ObjectState.Pick:
                triggerString = "select-pickup";
                break;

            case ObjectState.Move:
                triggerString = "move";
                break;

            case ObjectState.Hold:
                triggerString = "hold";
                break;

            case ObjectState.Drop:
                triggerString = "drop";
				break;
			}
			
			if( triggerString != null )
			{
				TriggerAnimationTransition( triggerString );
			}
		}
		
		
		// Waits one frame so the Animator can consume the trigger before IsInTransition is
		// checked.
		yield return 0;
		
		// MainState, the sound and the random idle are applied only if a transition actually
		// began; otherwise the previous MainState stays.
		if( currentAnim.IsInTransition(0) )
		{
			MainState = newState;
			playMainStateSoundEffect( newState );
			
			if( MainState == ObjectState.ActiveIdle)
			{
				PlayRandomAnimationAtActiveIdleState();
			}
		}
	}
	
	
	private IEnumerator CheckTransitionForSetDirection ( ObjectDirection newDirection )
	{
		
		if ( CubeSprite == null ) 
		{
			yield break;
		}

		Animator currentAnim = animator;
		if( currentAnim == null) 
		{
			yield break;
		}

		// Waits a frame before FlipObjectTransform; the later yields do not change its effect.
		yield return 0;
		
		// FlipObjectTransform 은 해당 방향으로 돌려줄 필요가 있으면 TRUE값을 반환한다.
		if (FlipObjectTransform( newDirection) == false)
		{
			yield break;
		}
		yield return 0;
		
	}
	
	/// <summary>
	/// 조건을 체크하여(Active 상태) 랜덤하게 애니메이션(SubState)를 재생
	/// </summary>
	private void PlayRandomAnimationAtActiveIdleState()
	{
		// No random idle while the last transition fired was a portal entry.
		if (SceneObject == null || LastTriggeredAnimationTransition == "idle-portalEntry") return;
		
		Animator currentAnim = animator;
		// Random idles play only for normal cubes or BlastBlocker, never for time bombs, and never
		// while layer 0 is mid-transition.
		if( currentAnim == null || currentAnim.IsInTransition(0) || ((!IsNormalCube() && Type != CubeType.BlastBlocker) || CubeManager.IsTimeBomb( Type ) ) ) return;		//	재생하면 안되는 조건
		
		System.Random rand = new System.Random ();
		// The upper bound is exclusive, so the index is 0 or 1 for the two triggers.
		int triggerIndex = rand.Next(0, RandomIdleTriggers.Length );
		TriggerAnimationTransition( RandomIdleTriggers[triggerIndex] );
	}
	#endregion
	
	
	#region Conditional Animation Info Accessors
	
	/// <summary>
	/// 오브젝트가 Idle 상태인지 반환
	/// </summary>
	public bool IsInIdleState ()
	{
        
		Animator currentAnim = animator;
		// Objective gems always report idle without reading the animator.
		if (IsObjectiveGem())
		{
		    return true;
		}
		
		AnimatorStateInfo stateInfo = currentAnim.GetCurrentAnimatorStateInfo(0);
		// Idle means layer 0 is not transitioning and is in "idle" or one of the states the random
		// idle triggers lead to.
		return (!currentAnim.IsInTransition(0) && 
            (stateInfo.IsName("idle") || stateInfo.IsName("wiggle") || stateInfo.IsName("turnAround")));
	}

    public bool IsInIdleStateForAll()
    {
        Animator currentAnim = animator;

        // Normal cubes and BlastBlocker always count as idle here; every other type is checked
        // against the animator.
        if (IsNormalCube() || Type == CubeType.BlastBlocker)
        {
            return true;
        }

        AnimatorStateInfo stateInfo = currentAnim.GetCurrentAnimatorStateInfo(0);
        return (!currentAnim.IsInTransition(0) && 
            (stateInfo.IsName("idle") || stateInfo.IsName("wiggle") || stateInfo.IsName("turnAround")));
    }

	public bool CanTransitionToIdle()
	{
		Animator currentAnim = animator;

		AnimatorStateInfo stateInfo = currentAnim.GetCurrentAnimatorStateInfo(0);

		// True unless layer 0 is transitioning or in hold, move, pickup or portalEntry.
		return !currentAnim.IsInTransition(0) && stateInfo.IsName("hold") == false && stateInfo.IsName("move") == false && stateInfo.IsName("pickup") == false && stateInfo.IsName("portalEntry") == false;
	}

	/// <summary>
	/// 오브젝트가 Reset 상태인지 반환
	/// </summary>
	public bool IsInResetState ()
	{
		Animator currentAnim = animator;
		AnimatorStateInfo stateInfo = currentAnim.GetCurrentAnimatorStateInfo(0);
		// True only when settled in the "reset" state on layer 0.
		return (!currentAnim.IsInTransition(0) && stateInfo.IsName ("reset"));
	}
	#endregion

	#region Banana
    private void playMainStateSoundEffect(ObjectState state)
    {
        // Switch and Move play the same sound id; all other states are silent.
        switch (state)
        {
            case ObjectState.Selection:
                AudioManager.inst.PlaySound(3004);
                break;

            case ObjectState.Switch:
                AudioManager.inst.PlaySound(3006);
                break;

            case ObjectState.Move:
                AudioManager.inst.PlaySound(3006);
                break;
        }
    }
	#endregion

	/// <summary>
	/// Per-frame logic and the destroy variants are left to each concrete piece type.
	/// </summary>
	public abstract void Update();
	public abstract void Destroy();
	public abstract void DestroyNoScore();
	public abstract void InDirectDestroy();
}

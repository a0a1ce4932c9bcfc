/*
 * Wraps a scene Transform as a board piece with a board position, a facing direction and lazily
 * cached animation components. Setting PositionInBoard always recomputes PositionInScene through
 * the abstract CalculateScenePosition, so each subclass decides how grid cells map to world space.
 * Animation triggers go through TriggerAnimationTransition, which records the trigger, frame and a
 * timer. UpdateAnimationTransitionInfo is meant to run once per frame to clear the "just
 * triggered" flag and advance that timer.
 */
using UnityEngine;

public abstract class BaseCube {
	public enum ObjectDirection {
	    Right,
	    Left,
	    Up,
		Down
	};

	protected Vector2 boardPosition;
	protected Animator cachedAnimator;
	protected Animation cachedAnimation;

	protected BaseCube() {
		CurrentDirection = ObjectDirection.Right;
	}

	public Transform SceneObject { get; set; }
	public Vector3 PositionInScene { get; set; } 
	public SpriteRenderer CubeSprite { get; set; }

    /// <summary>
    /// Board position (2, 3) stores (2, 3) and then asks the subclass for the matching scene
    /// position, so the two never drift apart.
    /// </summary>
    public Vector2 PositionInBoard {
        get {
            return boardPosition;
        }
        set {
            boardPosition = value;
            PositionInScene = CalculateScenePosition();
        }
    }
	
	public void SetBoardPosition (int x, int y) {
		PositionInBoard = new Vector2(x, y);
	}

	/// <summary>
	/// Starts as Right from the constructor and changes only through FlipObjectTransform.
	/// </summary>
	public ObjectDirection CurrentDirection { get; private set; }

	/// <summary>
	/// Looked up once with GetComponentInChildren on SceneObject and reused, so SceneObject must be
	/// assigned before the first read.
	/// </summary>
	public virtual Animator animator {
		get {
			if (cachedAnimator == null) {
				cachedAnimator = SceneObject.GetComponentInChildren<Animator>();
			}
			return cachedAnimator;
		}
	}
	
	public virtual Animation animation {
		get {
			if (cachedAnimation == null) {
				cachedAnimation = SceneObject.GetComponentInChildren<Animation>();
			}
			return cachedAnimation;
		}
	}

	/// <summary>
	/// True from a TriggerAnimationTransition call until the next UpdateAnimationTransitionInfo
	/// call.
	/// </summary>
	public bool JustTriggeredAnimationTransition { get; private set; }
	public string LastTriggeredAnimationTransition { get; private set; }
	public float TimeSinceLastAnimationTransitionTriggered { get; private set; }
	public int FrameNumberWhenAnimationTransitionTriggered { get; private set; }
	
	/// <summary>
	/// The timer accumulates deltaTime here and is reset to zero by each new trigger.
	/// </summary>
	public virtual void UpdateAnimationTransitionInfo () {
		JustTriggeredAnimationTransition = false;
		TimeSinceLastAnimationTransitionTriggered += Time.deltaTime;
	}
	
	public virtual void TriggerAnimationTransition (string trigger) {
		SetAnimTrigger(trigger);
		JustTriggeredAnimationTransition = true;
		LastTriggeredAnimationTransition = trigger;
		TimeSinceLastAnimationTransitionTriggered = 0.0f;
		FrameNumberWhenAnimationTransitionTriggered = Time.frameCount;
	}
	
	public virtual bool IsPlayInStateName (string stateName, int layer) {
        return animator.GetCurrentAnimatorStateInfo(layer).IsName(stateName);
	}
	
	protected void SetAnimTrigger (string trigger) {
		animator.SetTrigger(trigger);
	}

	/// <summary>
	/// Returns false and does nothing when the direction is unchanged. Any change, including Right
	/// to Up, negates the x offset of the "Anim" child, so a local x of 0.2 becomes -0.2.
	/// </summary>
	protected bool FlipObjectTransform (ObjectDirection newDirection) {
		if (CurrentDirection == newDirection) {
			return false;
		}
		
		Vector3 childPosition = SceneObject.Find("Anim").localPosition;
		childPosition.x = childPosition.x * -1;
		SceneObject.Find("Anim").localPosition = childPosition;
		
		CurrentDirection = newDirection;
		return true;
	}
	
	protected abstract Vector3 CalculateScenePosition();
}

/*
 * Board wall that converts grid coordinates to scene coordinates, has passability flags and can
 * have a periodic trap. PositionInGrid places horizontal and vertical walls with different offsets
 * and lifts them in z by their configured tile layer. SetupTrap must run before trap updates,
 * since it caches the animator for trap wall types. UpdateToggleTrap then flips the trap every
 * TrapToggleFrequency calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericWall : AbstractGameObject
{
    private bool canMovePass;
    private bool isForcedropWhenMovePass;
    private Animator wallAnimator;

    public GenericWall()
    {
        CubeSprites = new List<SpriteRenderer>();
    }

    public WallManager.WallSide WallDirection { get; set; }

    public List<SpriteRenderer> CubeSprites { get; set; }
    
    /// <summary>
    /// A frequency of zero means the wall has no trap.
    /// </summary>
    public bool HasTrap {
        get { return TrapToggleFrequency > 0; }
    }

    public bool IsTrapOn { get; protected set; }

    public int TurnsUntilToggleTrap { get; protected set; }

    public int TrapToggleFrequency { get; protected set; }

    /// <summary>
    /// Horizontal walls add STARTLOCATION_X and use posY - 1. The z offset is the TileLayer value
    /// times 50, parsed from the config string; Enum.Parse throws if that string is not a TileLayer
    /// name.
    /// </summary>
    public virtual Vector2 PositionInGrid {
        get { return boardPosition; }
        set {
            boardPosition = value;

            float posInSceneX = ConvertPositionInGridXToPositionInScene(boardPosition.x);
            float posInSceneY = ConvertPositionInGridYToPositionInScene(boardPosition.y);
            PositionInScene = new Vector3(posInSceneX, posInSceneY, 0);

            CubeConfig typeData = CubeManager.inst.cubeConfigList[Type];
            TileLayer tileLayer = (TileLayer)System.Enum.Parse(typeof(TileLayer), typeData.TileLayer);
            PositionInScene += new Vector3(0, 0, (int)tileLayer * 50);
        }
    }

	//====================
	// Functions
	//====================

    public void SetupConfig(bool passable, bool forceDrop)
    {
        canMovePass = passable;
        isForcedropWhenMovePass = forceDrop;
    }

    /// <summary>
    /// The countdown starts at the full frequency, so with frequency 3 the first toggle happens on
    /// the third UpdateToggleTrap call.
    /// </summary>
    public void SetupTrap(int toggleFrequency, bool startWithTrapOn)
    {
        IsTrapOn = startWithTrapOn;
        TurnsUntilToggleTrap = toggleFrequency;
        TrapToggleFrequency = toggleFrequency;

        if (CubeManager.IsTrapWall(Type)) {
            wallAnimator = SceneObject.GetComponentInChildren<Animator>();
        }
    }

    public bool IsWallPassable()
    {
        return canMovePass;
    }

    public bool IsForceDrop()
    {
        return isForcedropWhenMovePass;
    }

    /// <summary>
    /// With frequency 3 starting on, the counter goes 2, 1, then 0. At 0 the trap turns off, "Show"
    /// is set to false and the counter reloads to 3.
    /// </summary>
    public void UpdateToggleTrap()
    {
        if (TrapToggleFrequency == 0) {
            return;
        }

        if (!CubeManager.IsTrapWall(Type)) {
            return;
        }

        TurnsUntilToggleTrap -= 1;
        if(TurnsUntilToggleTrap == 0) {
            IsTrapOn = !IsTrapOn;
            wallAnimator.SetBool("Show", IsTrapOn);
            TurnsUntilToggleTrap = TrapToggleFrequency;
        }
    }

    /// <summary>
    /// wallAnimator is set only by SetupTrap on trap wall types; other walls have none.
    /// </summary>
    public void PlayTrapAnimation(bool isShow)
    {
        wallAnimator.SetBool("Show", isShow);
    }

	/// <summary>
	/// WALL doesn't use Update function.
	/// </summary>
	public override void Update()
    {

    }

    public override void Destroy()
    {

    }
    public override void DestroyNoScore()
    {

    }
    public override void InDirectDestroy()
    {
        
    }

    /// <summary>
    /// Only fires the trigger on the cached animator.
    /// </summary>
    public override void TriggerAnimationTransition(string trigger)
    {
        Animator localAnimator = this.animator;

        localAnimator.SetTrigger(trigger);
    }

    /// <summary>
    /// True only when layer 0 is not mid-transition and is in "FinishState"; false when there is no
    /// animator.
    /// </summary>
    public bool IsWallReadyToDestroy()
    {
        Animator currentAnimator = this.animator;
        if (currentAnimator != null && !currentAnimator.IsInTransition(0))
        {
            if (currentAnimator.GetCurrentAnimatorStateInfo(0).IsName("FinishState"))
            {
                return true;
            }
        }
        return false;
    }

    protected virtual bool IsHorizontalWall()
    {
        return (Type == CubeType.WallHorizontal1
            || Type == CubeType.WallHorizontal2
            || Type == CubeType.IndestructWallHorizontal
            || Type == CubeType.TrapWalllHorizontal);
    }

    /// <summary>
    /// Example: grid x 2 gives 2 * TILE_WIDTH for a vertical wall, plus STARTLOCATION_X for a
    /// horizontal one.
    /// </summary>
    private float ConvertPositionInGridXToPositionInScene(float posX)
    {
        float posInSceneX = 0.0f;

        if (IsHorizontalWall())
        {
            posInSceneX = posX * TILE_WIDTH + STARTLOCATION_X;
        }
        else
        {
            posInSceneX = posX * TILE_WIDTH;
        }
        return posInSceneX;
    }

    /// <summary>
    /// Example: grid y 3 gives STARTLOCATION_Y - 2 * TILE_HEIGHT for a horizontal wall and
    /// STARTLOCATION_Y - 3 * TILE_HEIGHT otherwise.
    /// </summary>
    private float ConvertPositionInGridYToPositionInScene(float posY)
    {
        float posInSceneY = 0.0f;
        if (IsHorizontalWall())
        {
            posY -= 1;
        }

        posInSceneY = STARTLOCATION_Y - posY * TILE_HEIGHT;
        return posInSceneY;
    }
}

/*
 * Models an obstacle cube that takes several hits. Level starts at MaxBlockerLevel on Start and on
 * Reset. Each Break runs the base combine, marks the blocker as breaking, lowers Level by one and
 * returns ScorePerHit.
 */
using UnityEngine;

public class Blocker : Cube
{
	public enum TileLayer
	{ 
		Top,  // Above cubes.
		Cube,  // Same layer with cube
		Lower,  // Below cubes
		Bottom  // Below all other
	}

	public int Level { get; protected set; }
	public int MaxBlockerLevel;
	
	public bool BreakableByBlast;
	public bool BreakableByCombineRadius;
	public bool IsBreaking { get; protected set; }
	public bool IsStationary;
	public bool IsCombinable;
	public int ScorePerHit;
	public override int Score { get { return ScorePerHit; } }
	public Blocker.TileLayer Layer;

	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		IsBreaking = false;
		Level = MaxBlockerLevel;
	}

	public override void Reset() 
	{
		base.Reset();
		IsBreaking = false;
		Level = MaxBlockerLevel;
	}
	
	public virtual int Break(float delay=0)
	{
		Combine(delay);
		IsBreaking = true;
		Level--;
		return Score;
	}

	protected override void updateCombined() 
	{
		base.updateCombined();
		
		if (IsBreaking && IsDestroyed)
		{
			IsBreaking = false;
			// Once the combine finishes, the destruction is undone while hits remain. With
			// MaxBlockerLevel 3, the third Break leaves Level at 0 and the blocker stays
			// destroyed.
			if (Level > 0)
			{
				IsDestroyed = false;
			}

			transform.rotation = Quaternion.identity;
		}
	}

	public override string ToString ()
	{
		return "B:" + Level;
	}
}

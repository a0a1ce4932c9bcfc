/*
 * A board cube that can take several hits before it is destroyed. Break lowers Level and starts
 * the cube's combine animation, and updateCombined brings the wall back if levels remain. Dir
 * values are bit flags that can be combined in WallData.Walls, while DirToIndex and
 * GetOppositeWall accept only a single side.
 */
using System;
using UnityEngine;

public class Wall : Cube {
	[Flags]
	public enum Dir {
		None = 0x0,
		Left = 0x1,
		Right = 0x2,
		Top = 0x4,
		Bottom = 0x8
	}
	public const int INDEX_NONE = -1;
	public const int INDEX_LEFT = 0;
	public const int INDEX_RIGHT = 1;
	public const int INDEX_TOP = 2;
	public const int INDEX_BOTTOM = 3;
	public int Level
	{
		get;
		protected set;
	}
	public bool IsBreaking
	{
		get;
		protected set;
	}
	public bool Unbreakable;
	public int MaxLevel;
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		this.IsBreaking = false;
		this.Level = this.MaxLevel;
	}
	
	public override void Reset ()
	{
		base.Reset ();
		this.IsBreaking = false;
		this.Level = this.MaxLevel;
	}
	
	/// <summary>
	/// Example: with MaxLevel 2, the first Break leaves Level 1 and the wall survives; the second
	/// leaves Level 0 and the wall stays destroyed.
	/// </summary>
	public virtual void Break ()
	{
		if (this.Unbreakable) {
			return;
		}
		
		this.Combine (0.5f);
		this.IsBreaking = true;
		this.Level --;
	}
	
	protected override void updateCombined ()
	{
		base.updateCombined ();
		// Clearing IsDestroyed while Level is above zero keeps the wall on the board after the
		// animation ends.
		if (this.IsBreaking && this.IsDestroyed) {
			this.IsBreaking = false;
			if (this.Level > 0) {
				this.IsDestroyed = false;
			}
			this.transform.rotation = Quaternion.identity;
		}
	}

	public override string ToString ()
	{
		return this.Unbreakable ? "-" : this.Level.ToString ();
	}

	public static int DirToIndex( Dir wall)
	{
		switch (wall) {
			case Wall.Dir.Left: return Wall.INDEX_LEFT;
			case Wall.Dir.Right: return Wall.INDEX_RIGHT;
			case Wall.Dir.Top: return Wall.INDEX_TOP;
			case Wall.Dir.Bottom: return Wall.INDEX_BOTTOM;
			// None, or several flags combined, match no case.
			default: return Wall.INDEX_NONE;
		}
	}
	
	/// <summary>
	/// Finds the same wall as seen from the neighbouring cell. Y grows toward Bottom, so Left at
	/// (3,2) becomes Right at (2,2).
	/// </summary>
	public static void GetOppositeWall (Wall.Dir wall, int x, int y, out Wall.Dir oppositeWall, out int oppositeX, out int oppositeY)
	{
		switch (wall) {
			case Wall.Dir.Left:
				oppositeWall = Wall.Dir.Right;
				oppositeX = x - 1;
				oppositeY = y;
				break;
			case Wall.Dir.Right:
				oppositeWall = Wall.Dir.Left;
				oppositeX = x + 1;
				oppositeY = y;
				break;
			case Wall.Dir.Top:
				oppositeWall = Wall.Dir.Bottom;
				oppositeX = x;
				oppositeY = y - 1;
				break;
			case Wall.Dir.Bottom:
				oppositeWall = Wall.Dir.Top;
				oppositeX = x;
				oppositeY = y + 1;
				break;
			default:
				throw new ArgumentOutOfRangeException ("wall");
		}
	}
}


public class WallData<T> {
	public Wall.Dir Walls;
	public T[] UserData = new T[4];
	
	public void SetUserData (Wall.Dir wall, T userData)
	{
		this.UserData [Wall.DirToIndex (wall)] = userData;
	}
}

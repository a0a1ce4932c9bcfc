using GameScenes.Data.GameObject.Cubes;
using UnityEngine;

namespace GameScenes.Data.Board
{
	/// <summary>
	/// Shares NormalBoardTile's cube layers and differs only by TypeName.
	/// </summary>
	public class ObjectiveBoardTile : NormalBoardTile 
	{
		// Where a collected gem falls to (a row below the board) and how long the fall takes.
		public static float ShutOutYPos = STARTLOCATION_Y - 8 * 80f;
		public static float FallingDuration = 0.5f;


		public ObjectiveBoardTile()
		{
			TypeName = "ObjectiveBoardTile";
			

		}
	}
}

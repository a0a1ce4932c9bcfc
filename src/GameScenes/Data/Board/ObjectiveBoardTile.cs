using GameScenes.Data.GameObject.Cubes;
using UnityEngine;

namespace GameScenes.Data.Board
{
	/// <summary>
	/// Shares NormalBoardTile's cube layers and differs only by TypeName.
	/// </summary>
	public class ObjectiveBoardTile : NormalBoardTile 
	{
		


		public ObjectiveBoardTile()
		{
			TypeName = "ObjectiveBoardTile";
			

		}
	}
}

/*
 * Board tile type named "EmptyBoardTile", which sets only its TypeName.
 */
using GameScenes.Data.GameObject.Cubes;

namespace GameScenes.Data.Board
{
	public class EmptyBoardTile : GenericBoardTileData
	{ 
		public EmptyBoardTile ()
		{
			TypeName = "EmptyBoardTile";
		}
	}
}

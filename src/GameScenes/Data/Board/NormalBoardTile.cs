/*
 * Tile with four cube layers, which hides a regrown cage that is not yet active and updates one
 * cube while idle animation is on.
 */
using GameScenes.Data.GameObject.Cubes;

namespace GameScenes.Data.Board
{
	public class NormalBoardTile : GenericBoardTileData
	{
		public NormalBoardTile(){
			Cubes = new BaseCube[4];
			
			IsRandomActiveIdleEnabled = false;
		}
		/// <summary>
		/// A Top-layer cage that RegrowCageManager reports as regrown but inactive reads as empty.
		/// Any other slot content that is not a GenericCube also gives null.
		/// </summary>
		public override GameScenes.Data.GameObject.Cubes.GenericCube GetCubeData(TileLayer layer)
		{
			
			// If the Top layer is Regrown cage which not be spawn yet, should return null
			if(layer == TileLayer.Top)
			{
				if(RegrowCageManager.GetInstance().IsTopLayerIsRegrownCage(PositionInBoard) 
				   && !RegrowCageManager.GetInstance().IsRegrowCageIsActive(PositionInBoard))
				{
					return null;
				}
			}
			return Cubes[(int)layer] as GameScenes.Data.GameObject.Cubes.GenericCube;
		}
			
		public override void SetCubeData(TileLayer layer, BaseCube cube){
			base.SetCubeData(layer, cube);
		}
		
		/// <summary>
		/// Runs only while random idle is enabled, slot 1 is empty and slot 2 holds a cube. The
		/// cast is a hard cast, so a cube in slot 2 that is not a GenericCube throws.
		/// </summary>
		public override void Update()
		{
			if(Cubes != null)
			{
				if(IsRandomActiveIdleEnabled == true && Cubes[1] == null && Cubes[2] != null)
				{
					GameScenes.Data.GameObject.Cubes.GenericCube gCube = (GameScenes.Data.GameObject.Cubes.GenericCube)Cubes[2];
					gCube.Update();
				}
			}
		}
	}
}

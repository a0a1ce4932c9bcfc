/*
 * Base for board tiles: it turns a board position into a scene position, names the tile from its
 * coordinates and holds its scene objects. Subclasses decide how cubes are read per layer, since
 * the base GetCubeData always returns null. The size and start-location statics are read from Main
 * when the class is first used, so later changes to Main do not reach them.
 */
using UnityEngine;
using GameScenes.Data.GameObject.Portal;

namespace GameScenes.Data.Board
{
	public abstract class GenericBoardTileData : BaseTile
	{
		
		public static float SNAP_COLLISION_SCALE = 0.4f;
		
		public static float TILE_WIDTH = Main.BOARD_TILESIZE;
		public static float TILE_HEIGHT = Main.BOARD_TILESIZE;
		
		public static float TILE_GLOBAL_WIDTH = Main.BOARD_TILESIZE * Main.APP_SCALE * Main.BOARD_SCALE;
		public static float TILE_GLOBAL_HEIGHT = Main.BOARD_TILESIZE * Main.APP_SCALE * Main.BOARD_SCALE;

		public static int STARTLOCATION_X = Main.BOARD_STARTLOCATION_X;
		public static int STARTLOCATION_Y = Main.BOARD_STARTLOCATION_Y;

		public const int GLOBAL_Y_POSITION_OFFSET = -140;
		public const int GLOBAL_Y_POSITIONINBOARD_OFFSET = -10;
		
		public const int GLOBAL_X_POSITION_OFFSET = 25;
		public const int GLOBAL_X_POSITIONINBOARD_OFFSET = 25;
		
	
		/// <summary>
		/// Makes four mask slots; Cubes is not allocated here, so subclasses must create it before
		/// SetCubeData is called.
		/// </summary>
		protected GenericBoardTileData()
		{
			LayerTileMaskData = new Transform[4];
			IsRandomActiveIdleEnabled = false;
		}
		
		public string TypeName {get;protected set;}
		public string TileName {get; protected set;}
		
		public Transform TileMaskSceneObject {get;set;}
		public Transform LineConnectObject {get;set;}
		
		public GenericPortal PortalData { get;set;}
		
		public Transform[] LayerTileMaskData {get;set;}
		
		public bool IsRandomActiveIdleEnabled{get;set;}
		
		public virtual void Update()
		{
		}
		public virtual GameScenes.Data.GameObject.Cubes.GenericCube GetCubeData(TileLayer layer)
		{
			return null;
		}
		/// <summary>
		/// Writes into the Cubes slot indexed by the layer's enum value.
		/// </summary>
		public virtual void SetCubeData(TileLayer layer, BaseCube cube)
		{
			Cubes[(int)layer] = cube;
		}
		
		/// <summary>
		/// Also sets TileName as a side effect. x grows to the right from STARTLOCATION_X, and y
		/// falls from STARTLOCATION_Y as the row grows. Example: position (2, 3) gives x =
		/// 2·TILE_WIDTH + STARTLOCATION_X and y = STARTLOCATION_Y − 3·TILE_HEIGHT, with z = 0.
		/// </summary>
		protected override Vector3 CalculateScenePosition()
		{
			
			TileName = "Tile" + (int)boardPosition.x + (int)boardPosition.y;
			float newPosX = boardPosition.x * TILE_WIDTH + STARTLOCATION_X;
			float newPosY = STARTLOCATION_Y - boardPosition.y * TILE_HEIGHT ;
			return new Vector3(newPosX, newPosY, 0.0f);
		}
		
		/// <summary>
		/// The local flag is false, so the renderer is always toggled; TileMaskSceneObject must be
		/// set first.
		/// </summary>
		public void ShowTileBlackMask(bool isShow)
		{
			bool isDebugShowTileMask = false;
			if(!isDebugShowTileMask)
				TileMaskSceneObject.GetComponent<Renderer>().enabled = isShow;
		}
		
		/// <summary>
		/// Only the Mid-layer object gets the state, and nothing happens when it is empty or not an
		/// AbstractGameObject.
		/// </summary>
		public void SetMainStateToAllObjectInTile(ObjectState mainState, MonoBehaviour parentScene)
		{
			AbstractGameObject cubeObject = Cubes[(int)TileLayer.Mid] as AbstractGameObject;
			if(cubeObject != null)
				cubeObject.SetGameobjectMainState(mainState,parentScene);
			
			
		}
	}
}

/*
 * Builds the blast plan for a tile-layer bomb and follows chains of bombs through it.
 * CheckTileBombSequence picks a blast shape from the bomb's CubeType and collects the hit tiles
 * through ExplodeTile. It records them in parallel per-entry lists (tile, radiance neighbours,
 * walls) on an IBombSequence. checkForTileBombChains then stores that sequence in
 * TempBombSequencePool under the origin position and recurses into any hit tile that holds its own
 * tile bomb. ResetChangingCube restores temporarily changed cube types, clears that shared state
 * and calls ProcessConsequence.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using GameScenes.Data.GameObject.Cubes;
using GameScenes.Data.Board;
using GameScenes.Data.Board.Interface;
using GameScenes.Utils;

namespace GameScenes.Utils.Board
{
	public partial class BoardManager : MonoBehaviour
	{

		/// <summary>
		/// currentCubeType is a CubeType cast to int that SuperTileBomb uses as its colour, with -1
		/// meaning none. currentCombine lists the matched runs whose cells a super bomb must not
		/// blast. Each branch adds the origin to AllBlastListForCheck, fills the sequence's lists
		/// so that each index is one entry in blast order, and hands the result to
		/// checkForTileBombChains. A cube type not handled below builds and registers nothing.
		/// </summary>
		void CheckTileBombSequence(NormalBoardTile tile, int currentCubeType, List<CombinationData> currentCombine)
		{
			GenericCube tileBomb = tile.GetCubeData (TileLayer.TileBomb);
			IBombSequence bombSequence = null;


			// Surround bombs blast every surrounding tile at once, so ExplodeTile's return value
			// is ignored here: there is no ray to stop.
			if (tileBomb.Type == CubeType.SurroundTileBomb || tileBomb.Type ==CubeType.SurroundTileBombChild 
			    ) {
				bombSequence = new BombSequenceData ();
				// BombStep also sets the delay for the child variant below: 9 * 6 gives 54 leading
				// empty entries.
				bombSequence.BombStep=9;
				bombSequence.OriginateTile = tile;
				bombSequence.Type = tileBomb.Type;
				bombSequence.IsDelayForOriginalTile=true;
				AllBlastListForCheck.Add (tile);
				List<GenericBoardTileData> blastedTile = new List<GenericBoardTileData> ();
				foreach (GameTile<GenericBoardTileData> adjacent in gameBoard.SurroundingTiles((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y))
				{
					ExplodeTile ((int)adjacent.X, (int)adjacent.Y, blastedTile);
				}
				foreach (GenericBoardTileData item in blastedTile) {
					bombSequence.TileList.Add (item);
					bombSequence.TileRaduisList.Add(GetRadianceBlast((NormalBoardTile)item));
					// Each entry's walls are the ones between the blasted tile and the origin,
					// which keeps WallList index-aligned with TileList.
					bombSequence.WallList.Add (WallManager.GetWallFromStartPositionTowardEndPosition (item.PositionInBoard, tile.PositionInBoard).ToList ());
				}

				// Walls around the origin that no blasted tile's list already contains get an
				// entry of their own, with a null tile and a null radiance list, so they still
				// appear in the sequence.
				foreach (GenericWall wall in WallManager.GetSurroundWallsAtBoardPosition(tile.PositionInBoard)) {
					bool isExist = false;
					foreach (List<GenericWall> list in bombSequence.WallList) {
						if (list != null)
						{
							if (list.Contains (wall)) {
								isExist = true;
							}
						}
					}
					if (!isExist) {
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (new List<GenericWall>{ wall });
					}
				}

				// A child bomb is created by a super bomb for each tile of its colour. It gets
				// BombStep * 6 = 54 empty entries at the front of all three lists, so its real
				// entries sit later in the sequence than those of an unpadded bomb.
				if (tileBomb.Type == CubeType.SurroundTileBombChild) {
					for (int i = 0; i < bombSequence.BombStep*6; i++) {
						bombSequence.TileList.Insert (0, null);
						bombSequence.TileRaduisList.Insert (0, null);
						bombSequence.WallList.Insert (0, null);
					}
				}
				checkForTileBombChains (tile, bombSequence,currentCombine);


			}else if(tileBomb.Type == CubeType.HorizontalTilebomb){
				bombSequence = new BombSequenceData ();
				bombSequence.BombStep=2;
				bombSequence.OriginateTile = tile;
				// The origin's own side walls are recorded apart from the per-entry walls.
				bombSequence.WallAtOriginalTile.Add (WallManager.GetWallAtDirection (bombSequence.OriginateTile.PositionInBoard , WallManager.DirectionFromBoardPosition.Left));
				bombSequence.WallAtOriginalTile.Add (WallManager.GetWallAtDirection (bombSequence.OriginateTile.PositionInBoard , WallManager.DirectionFromBoardPosition.Right));
				bombSequence.Type = tileBomb.Type;
				List<GenericBoardTileData> tilesToRight = new List<GenericBoardTileData> ();
				List<GenericBoardTileData> tilesToLeft = new List<GenericBoardTileData> ();
				AllBlastListForCheck.Add (tile);
				// Each ray walks outward and stops at the first tile for which ExplodeTile returns
				// false.
				foreach (GameTile<GenericBoardTileData> rightTile in gameBoard.TilesToRight((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
					if(!ExplodeTile ((int)rightTile.X, (int)rightTile.Y, tilesToRight)){
						break;
					}
				}

				foreach (GameTile<GenericBoardTileData> leftTile in gameBoard.TilesToLeft((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
					if(!ExplodeTile ((int)leftTile.X, (int)leftTile.Y, tilesToLeft)){
						break;
					} 
				}

				// The longer side sets the number of steps, and the shorter side is padded.
				int count = 0;
				if (tilesToLeft.Count > tilesToRight.Count) {
					count = tilesToLeft.Count;
				} else {
					count = tilesToRight.Count;
				}

				// Entries interleave left then right at each distance, so both ends advance
				// together. For example, 1 tile to the left and 3 to the right give TileList L0,
				// R0, null, R1, null, R2.
				for (int i = 0; i <count ; i++) {
					if (i < tilesToLeft.Count) {
						bombSequence.TileList.Add (tilesToLeft [i]);
						bombSequence.TileRaduisList.Add (GetRadianceBlast((NormalBoardTile)tilesToLeft [i]));
						Vector2 blastTilePosition = tilesToLeft[i].PositionInBoard ;
						List<GenericWall> wallLists = new List<GenericWall> ();
						// The wall facing back toward the origin is listed first, then the outer
						// one. CheckWallExistenseAndAddWallToList decides what is stored.
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Right));
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Left));
						bombSequence.CheckWallExistenseAndAddWallToList (wallLists);
					} else {
						// Null padding goes into all three lists, so a side that has ended still
						// takes its slot.
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (null);
					}

					if (i < tilesToRight.Count) {
						bombSequence.TileList.Add (tilesToRight [i]);
						bombSequence.TileRaduisList.Add (GetRadianceBlast((NormalBoardTile)tilesToRight [i]));
						Vector2 blastTilePosition = tilesToRight[i].PositionInBoard ;
						List<GenericWall> wallLists = new List<GenericWall> ();
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Left));
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Right));
						bombSequence.CheckWallExistenseAndAddWallToList (wallLists);
					} else {
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (null);
					}
				}
				checkForTileBombChains (tile, bombSequence,currentCombine);
			}else if(tileBomb.Type == CubeType.VerticalTilebomb){
				bombSequence = new BombSequenceData ();
				bombSequence.BombStep=2;
				bombSequence.OriginateTile = tile;
				bombSequence.WallAtOriginalTile.Add (WallManager.GetWallAtDirection (bombSequence.OriginateTile.PositionInBoard , WallManager.DirectionFromBoardPosition.Buttom));
				bombSequence.WallAtOriginalTile.Add (WallManager.GetWallAtDirection (bombSequence.OriginateTile.PositionInBoard , WallManager.DirectionFromBoardPosition.Top));
				bombSequence.Type = tileBomb.Type;
				List<GenericBoardTileData> tilesAbove = new List<GenericBoardTileData> ();
				List<GenericBoardTileData> tilesBelow = new List<GenericBoardTileData> ();
				AllBlastListForCheck.Add (tile);
				foreach (GameTile<GenericBoardTileData> tileBelow in gameBoard.TilesBelow((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
					if(!ExplodeTile ((int)tileBelow.X, (int)tileBelow.Y, tilesBelow)){
						break;
					}
				}

				foreach (GameTile<GenericBoardTileData> tileAbove in gameBoard.TilesAbove((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
					if(!ExplodeTile ((int)tileAbove.X, (int)tileAbove.Y, tilesAbove)){
						break;
					}
				}

				int count = 0;
				if (tilesAbove.Count > tilesBelow.Count) {
					count = tilesAbove.Count;
				} else {
					count = tilesBelow.Count;
				}

				// Entries interleave above then below at each distance, even though the tiles
				// below were collected first.
				for (int i = 0; i <count ; i++) {
					if (i < tilesAbove.Count) {
						bombSequence.TileList.Add (tilesAbove [i]);
						bombSequence.TileRaduisList.Add (GetRadianceBlast((NormalBoardTile)tilesAbove [i]));
						Vector2 blastTilePosition = tilesAbove[i].PositionInBoard ;
						List<GenericWall> wallLists = new List<GenericWall> ();
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Buttom));
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Top));
						bombSequence.CheckWallExistenseAndAddWallToList (wallLists);
					} else {
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (null);
					}

					if (i < tilesBelow.Count) {
						bombSequence.TileList.Add (tilesBelow [i]);
						bombSequence.TileRaduisList.Add (GetRadianceBlast((NormalBoardTile)tilesBelow [i]));
						Vector2 blastTilePosition = tilesBelow[i].PositionInBoard ;
						List<GenericWall> wallLists = new List<GenericWall> ();
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Top));
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Buttom));
						bombSequence.CheckWallExistenseAndAddWallToList (wallLists);
					} else {
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (null);
					}
				}
				checkForTileBombChains (tile, bombSequence,currentCombine);
			} else if(tileBomb.Type == CubeType.SuperTileBomb){
				// The colour comes from the caller when one is passed, otherwise from
				// GetSurroundCubeType. If both give -1 there is no colour, and the sequence is
				// neither filled nor registered in TempBombSequencePool.
				int currentCubeList = currentCubeType != -1 ? currentCubeType : GetSurroundCubeType (tile.PositionInBoard);
				bombSequence = new BombNoneSequenceData ();
				bombSequence.BombStep=8;
				bombSequence.OriginateTile = tile;
				bombSequence.Type = tileBomb.Type;
				bombSequence.IsDelayForOriginalTile = true;
				AllBlastListForCheck.Add (tile);
				List<GenericBoardTileData> blastedTile = new List<GenericBoardTileData> ();
				if (currentCubeList != -1) {
					CubeType type = (CubeType)currentCubeList;
					// Time-bomb variants are reduced to their plain cube type on both sides of the
					// comparison, so a time bomb matches its colour.
					if (CubeManager.IsTimeBomb (type)) {
						type = CubeManager.ConvertTimeBombTypeToNormalCubeType (type);
				}
					// Every board tile whose middle cube matches the colour is exploded, in row
					// order.
					foreach (GameTile<GenericBoardTileData> adjacent in gameBoard.AllTilesByRow()) {
						GenericBoardTileData userData = adjacent.UserData;
						if (userData is NormalBoardTile && userData.GetCubeData (TileLayer.Mid) != null) {
							CubeType tileType = userData.GetCubeData (TileLayer.Mid).Type;
							if (CubeManager.IsTimeBomb (tileType)) {
								tileType = CubeManager.ConvertTimeBombTypeToNormalCubeType (tileType);
							}
							if (tileType == type) {
								ExplodeTile ((int)adjacent.X, (int)adjacent.Y, blastedTile);
							}
						}
					}

					// Each matched run is expanded into its cells. For example, a run at (2,3)
					// with xDir 1, yDir 0 and count 3 yields (2,3), (3,3) and (4,3).
					List<Vector2> removedCombined = new List<Vector2> ();
					if (currentCombine != null) {
						foreach (CombinationData item in currentCombine) {
							int j = 0;
							int xc = item.x;
							int yc = item.y;
							while (j < item.count) {
								Vector2 v = new Vector2 (xc, yc);
								removedCombined.Add (v);
								j++;
								xc += item.xDir;
								yc += item.yDir;
							}
						}
					}
					List<GenericBoardTileData> tempSequenceTileList = new List<GenericBoardTileData> ();
					// Cells of the current match are left out. Every other blasted tile gets one
					// entry with a null wall list.
					foreach (GenericBoardTileData explodingTile in blastedTile) {
						if (!removedCombined.Exists (c => c.x == explodingTile.PositionInBoard.x && c.y == explodingTile.PositionInBoard.y)) {
							bool isTileBomb = explodingTile.GetCubeData (TileLayer.TileBomb) != null;

							bombSequence.TileList.Add (explodingTile);
							tempSequenceTileList.Add (explodingTile);
							bombSequence.TileRaduisList.Add (GetRadianceBlast ((NormalBoardTile)explodingTile));
							bombSequence.WallList.Add (null);
						}
					}
					// The sequence is registered and chained before the child bombs below, so it
					// claims the origin position in TempBombSequencePool first.
					checkForTileBombChains (tile, bombSequence,currentCombine);

					// Each blasted tile becomes the origin of a SurroundTileBombChild. The child
					// sits on a fresh NormalBoardTile that copies the tile's position, scene
					// object and middle cube, so the real tile's TileBomb layer is not set. The
					// recursive call passes null for currentCombine.
					foreach (GenericBoardTileData item in tempSequenceTileList) {
						GenericBoardTileData tempData = new NormalBoardTile ();
						tempData.PositionInBoard = item.PositionInBoard;
						tempData.TileSceneObject = item.TileSceneObject;
						tempData.SetCubeData (TileLayer.Mid, item.GetCubeData (TileLayer.Mid));
						tempData.SetCubeData (TileLayer.TileBomb, new GenericCube () { Type=CubeType.SurroundTileBombChild });
						CheckTileBombSequence ((NormalBoardTile)tempData, currentCubeList/*color type*/, null);
					}
				}
			}else if(tileBomb.Type == CubeType.CrossTilebomb){
				bombSequence = new BombSequenceData ();
				// Each distance yields up to four entries, one per direction.
				bombSequence.BombStep=4;
				bombSequence.OriginateTile = tile;
				// Every wall around the origin is recorded, because the blast leaves in four
				// directions.
				bombSequence.WallAtOriginalTile.AddRange (WallManager.GetSurroundWallsAtBoardPosition(bombSequence.OriginateTile.PositionInBoard));
				bombSequence.Type = tileBomb.Type;
				List<GenericBoardTileData> tilesAbove = new List<GenericBoardTileData> ();
				List<GenericBoardTileData> tilesBelow = new List<GenericBoardTileData> ();
				List<GenericBoardTileData> tilesToRight = new List<GenericBoardTileData> ();
				List<GenericBoardTileData> tilesToLeft = new List<GenericBoardTileData> ();
				AllBlastListForCheck.Add (tile);
				foreach (GameTile<GenericBoardTileData> rightTile in gameBoard.TilesToRight((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
					if(!ExplodeTile ((int)rightTile.X, (int)rightTile.Y, tilesToRight)){
						break;
					}
				}

				foreach (GameTile<GenericBoardTileData> leftTile in gameBoard.TilesToLeft((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
					if(!ExplodeTile ((int)leftTile.X, (int)leftTile.Y, tilesToLeft)){
						break;
					} 
				}

				foreach (GameTile<GenericBoardTileData> tileBelow in gameBoard.TilesBelow((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
					if(!ExplodeTile ((int)tileBelow.X, (int)tileBelow.Y, tilesBelow)){
						break;
					}
				}

				foreach (GameTile<GenericBoardTileData> tileAbove in gameBoard.TilesAbove((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
					if(!ExplodeTile ((int)tileAbove.X, (int)tileAbove.Y, tilesAbove)){
						break;
					}
				}

				// The longest of the four rays sets the step count.
				List<int> countLists = new List<int> ();
				countLists.Add (tilesToRight.Count);
				countLists.Add (tilesToLeft.Count);
				countLists.Add (tilesAbove.Count);
				countLists.Add (tilesBelow.Count);
				int count = countLists.Max ();
				// Each step adds entries in the order left, right, above, below, with null padding
				// for rays that have ended.
				for (int i = 0; i <count ; i++) {
					if (i < tilesToLeft.Count) {
						bombSequence.TileList.Add (tilesToLeft [i]);
						bombSequence.TileRaduisList.Add (GetRadianceBlast((NormalBoardTile)tilesToLeft [i]));
						Vector2 blastTilePosition = tilesToLeft[i].PositionInBoard ;
						List<GenericWall> wallLists = new List<GenericWall> ();
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Right));
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Left));
						bombSequence.CheckWallExistenseAndAddWallToList (wallLists);
					} else {
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (null);
					}

					if (i < tilesToRight.Count) {
						bombSequence.TileList.Add (tilesToRight [i]);
						bombSequence.TileRaduisList.Add (GetRadianceBlast((NormalBoardTile)tilesToRight [i]));
						Vector2 blastTilePosition = tilesToRight[i].PositionInBoard ;
						List<GenericWall> wallLists = new List<GenericWall> ();
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Left));
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Right));
						bombSequence.CheckWallExistenseAndAddWallToList (wallLists);
					} else {
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (null);
					}

					if (i < tilesAbove.Count) {
						bombSequence.TileList.Add (tilesAbove [i]);
						bombSequence.TileRaduisList.Add (GetRadianceBlast((NormalBoardTile)tilesAbove [i]));
						Vector2 blastTilePosition = tilesAbove[i].PositionInBoard ;
						List<GenericWall> wallLists = new List<GenericWall> ();
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Buttom));
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Top));
						bombSequence.CheckWallExistenseAndAddWallToList (wallLists);
					} else {
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (null);
					}

					if (i < tilesBelow.Count) {
						bombSequence.TileList.Add (tilesBelow [i]);
						bombSequence.TileRaduisList.Add (GetRadianceBlast((NormalBoardTile)tilesBelow [i]));
						Vector2 blastTilePosition = tilesBelow[i].PositionInBoard ;
						List<GenericWall> wallLists = new List<GenericWall> ();
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Top));
						wallLists.Add (WallManager.GetWallAtDirection (blastTilePosition, WallManager.DirectionFromBoardPosition.Buttom));
						bombSequence.CheckWallExistenseAndAddWallToList (wallLists);
					} else {
						bombSequence.TileList.Add (null);
						bombSequence.TileRaduisList.Add (null);
						bombSequence.WallList.Add (null);
					}
				}
				checkForTileBombChains (tile, bombSequence,currentCombine);
			}
		}

		/// <summary>
		/// Registers the sequence under the origin position; if a sequence is already stored there,
		/// the first one is kept. It then recurses into each listed tile that holds a tile bomb.
		/// Null padding entries fail the NormalBoardTile test and are skipped, as are tiles already
		/// in PathList. The chained bomb gets the origin's middle cube type as its colour, or -1
		/// when the origin has no middle cube.
		/// </summary>
		void checkForTileBombChains (NormalBoardTile tile,IBombSequence currentBombSequence, List<CombinationData> currentCombine)
		{
			if (currentBombSequence != null) {
				// The pool is created on demand because ResetChangingCube sets it to null.
				if (TempBombSequencePool == null) {
					TempBombSequencePool = new Dictionary<Vector2, IBombSequence> ();
				}
				if (!TempBombSequencePool.ContainsKey (tile.PositionInBoard)) {
					TempBombSequencePool.Add (tile.PositionInBoard, currentBombSequence);
				}
			}

			for (int i = 0; i < currentBombSequence.TileList.Count; i++) {
				GenericBoardTileData tileData = currentBombSequence.TileList [i];
				if (!(tileData is NormalBoardTile)) {
					continue;
				}

				if (PathList.Contains (tileData)) {
					continue;
				}

				if (!CheckIsTileBombInside ((NormalBoardTile)tileData)) {
					continue;
				}

				if (tile.GetCubeData (TileLayer.Mid) != null) {
					CheckTileBombSequence ((NormalBoardTile) tileData , (int)tile.GetCubeData (TileLayer.Mid).Type, currentCombine); //color type
				} else {
					CheckTileBombSequence ((NormalBoardTile) tileData , -1, currentCombine); //color type
				}
			}
		}

		/// <summary>
		/// Undoes temporary cube type changes. Each key is an (x, y) board position, and TileList
		/// is indexed row first, so the tile is TileList[y][x]. It then clears the bomb bookkeeping
		/// built by CheckTileBombSequence and calls ProcessConsequence. When ChangingCubeTypeList
		/// is null it returns before all of this, so that bookkeeping stays in place.
		/// </summary>
		void ResetChangingCube ()
		{
			if (ChangingCubeTypeList == null) {
				return;
			}
			foreach (KeyValuePair<Vector2, CubeType> item in ChangingCubeTypeList) {
				var tile = (NormalBoardTile)boardData.TileList [(int)item.Key.y] [(int)item.Key.x];
				tile.GetCubeData (TileLayer.Mid).Type = item.Value;
			}
			ChangingCubeTypeList.Clear ();
			TempStartTileBlast = null;
			AllBlastListForCheck.Clear ();
			TempBombSequencePool = null;
			ProcessConsequence ();
		}

		/// <summary>
		/// Returns the adjacent tiles whose middle cube config has IsDesBlastRd set, skipping
		/// duplicates. This happens only when this tile's own middle cube config has IsEmitBlastRd
		/// set; otherwise, or with no middle cube, the list is empty.
		/// </summary>
		List<GenericBoardTileData> GetRadianceBlast (NormalBoardTile tile)
		{
			List<GenericBoardTileData> list = new List<GenericBoardTileData> ();
			if (tile.GetCubeData (TileLayer.Mid) == null) {
				return list;
			}

			GenericCube cube = tile.GetCubeData (TileLayer.Mid);
			CubeConfig config = CubeManager.inst.cubeConfigList [cube.Type];
			if (!config.IsEmitBlastRd) {
				return list;
			}
			foreach (GameTile<GenericBoardTileData> adjacent in gameBoard.AdjacentTiles((int)tile.PositionInBoard.x, (int)tile.PositionInBoard.y)) {
				GenericBoardTileData userData = adjacent.UserData;
				if (userData is NormalBoardTile && userData.GetCubeData (TileLayer.Mid) != null) {
					CubeConfig adjacentConfig = CubeManager.inst.cubeConfigList [userData.GetCubeData (TileLayer.Mid).Type];
					if (adjacentConfig.IsDesBlastRd && !list.Contains (userData)) {
						list.Add (userData);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Reports whether the board is still animating. It returns false with no board data and
		/// true while cubeAnimList has entries. Otherwise it returns true if any middle cube that
		/// has a scene object has a transition that AnimationDriver reports as moving.
		/// </summary>
		public bool CheckAllCubeIsMoving ()
		{
			if (boardData == null) {
				return false;
			}
			if (cubeAnimList.Count > 0) {
				return true;
			}
			foreach (GameTile<GenericBoardTileData> tile in gameBoard.AllTilesByRow()) {
				GenericBoardTileData userData = tile.UserData;
				if (userData is NormalBoardTile) {
					GenericCube cubeData = ((NormalBoardTile)userData).GetCubeData (TileLayer.Mid);
					// Cubes without a scene object have nothing to animate, so they are skipped.
					if (cubeData == null || cubeData.SceneObject == null) {
						continue;
					}
					Transition outTransition = cubeData.transition;
					if (AnimationDriver.IsMoving (outTransition)) {
						return true;
					}
				}
			}
			return false;
		}
	}
}

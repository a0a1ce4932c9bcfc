/*
 * Runs bomb blasts on the board and resets the drawn path once a move ends. ProcessBombSequence
 * walks ProcessBombList and sends each BombSequenceData to ProcessSequencedBomb, which blasts up
 * to BombStep tiles per call and drops them from the front of its lists; every other sequence goes
 * to ProcessNonSequencedBomb, which blasts all its tiles in one call and then empties its lists.
 * Both paths call preDestroyTile and then tryDestroyCube for each layer of each tile, then process
 * the matching radius tiles and walls, and add the results to Score. Bombs set off by these tiles
 * come out of BombSequencePool, are appended to ProcessBombList, and run on a later call.
 * _destroyTileList, currentBombSequenceCount and currentDelayCount are shared across calls until
 * no sequence has tiles left.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GameScenes.Data.Board;
using GameScenes.Data.Board.Interface;
using GameScenes.Data.GameObject.Cubes;
using PathologicalGames;

namespace GameScenes.Utils.Board
{
	public partial class BoardManager : MonoBehaviour
	{
		/// <summary>
		/// Despawns the line objects of NormalBoardTile entries in PathList before the list is
		/// cleared, because after Clear those tiles are no longer reachable. It then drops every
		/// blast list and the hold, swap and ghost references.
		/// </summary>
		public void ResetPathTileList ()
		{
			//Revert Cube Connect Color to Original
			foreach (GenericBoardTileData tile in PathList) {
				if(tile is NormalBoardTile)
				{
					if(tile.LineConnectObject != null)
					{
						pathPool.Despawn(tile.LineConnectObject);
						// Nulled so a later reset does not despawn the same line object a second
						// time.
						tile.LineConnectObject = null;
					}
				}
			}
			
			//Clear Path
			PathList.Clear ();
			TileDrawRadiantList.Clear ();
			TileBlastList.Clear();
			TempStartTileBlast = null;
			TempBombSequencePool = null;
			AllBlastListForCheck.Clear ();

			// consequencePool can be null here, so DespawnAll is only called when a pool exists;
			// ConsequenceList is cleared in either case.
			if(consequencePool != null)
			{
				consequencePool.DespawnAll();
			}

			ConsequenceList.Clear ();

			
			ResetChangingCube();
			
			//Remove All references back to Original State
			if(_currentGhostCubeData != null)
			{
				// The "stopghost" trigger is only sent when a ghost cube exists; the cube is then
				// despawned before the field that points to it is cleared.
				var animator = _currentGhostCubeData.animator;
				animator.SetTrigger("stopghost");
			}

			CubeManager.inst.DeSpawnCube (_currentGhostCubeData);
			_previousSwaptileData = null;
			_currentHoldTileData = null;
			_currentHoldCubeData = null;
			_currentGhostCubeData = null;

		}

		/// <summary>
		/// Checks the delay for original tile.
		/// </summary>
		/// <returns><c>true</c>, if delay for original tile was checked, <c>false</c> otherwise.</returns>
		/// <param name="currentSequence">Current sequence.</param>
		private bool checkDelayForOriginalTile(IBombSequence currentSequence)
		{
			// Returns true only when the sequence asks for a delay on its origin tile. Both
			// counters are reset in that case and the caller returns early, so no tiles are
			// blasted on this call. The caller has already set the origin flag, so the next call
			// skips straight to blasting.
			if(!currentSequence.IsDelayForOriginalTile)
			{
				return false;		
			}
			
			currentBombSequenceCount = 0;
			currentDelayCount = 0;
			return true;
		}
		
		/// <summary>
		/// Plays the streak effect.
		/// </summary>
		/// <param name="fxType">Fx type.</param>
		/// <param name="originTile">Origin tile.</param>
		private void playStreakEffect(STREAK_FX_TYPE fxType, GenericBoardTileData originTile)
		{
			var trans = originTile.TileSceneObject.transform;
			SFXManager.inst.PlayStreakFX (fxType,
			                              trans.position.x , trans.position.y);
		}
		
		/// <summary>
		/// Plays the cube beak effect.
		/// </summary>
		/// <param name="tile">Tile.</param>
		private void playCubeBreakEffect(GenericBoardTileData tile)
		{
			// Needs a Mid cube on the tile; both callers check for one first. A time bomb is
			// converted to its normal cube type before the objective lookup, so it counts toward
			// that cube's goal.
			GenericCube cube = tile.GetCubeData(TileLayer.Mid);
			CubeType cubeType = cube.Type;
			
			var trans = tile.TileSceneObject.transform;
			
			var tempType = cubeType;
			
			if(CubeManager.IsTimeBomb(tempType))
			{
				tempType = CubeManager.ConvertTimeBombTypeToNormalCubeType(tempType);
			}

			int indexInLevel = getObjectiveGoalIndexInLevel(tempType);
			
			// When the type is an objective goal, the cube flies to the objective panel and no
			// break effect plays here. Otherwise a time bomb plays the fruit effect of its
			// converted type.
			if(indexInLevel != -1)
			{
				SetupFlyingToObjectivePanel(tile, cube, indexInLevel ,TileLayer.Mid);
			}
			else 
			{
				if(CubeManager.IsTimeBomb(cubeType))
				{
					SFXManager.inst.PlayFruitFX((int)tempType, trans.position.x , trans.position.y);
				}
				else if(CubeManager.IsNormalCube(cubeType))
                {
					SFXManager.inst.PlayFruitFX((int)cubeType, trans.position.x, trans.position.y);
                }
                else if(cubeType == CubeType.BlastBlocker)
                {
                	SFXManager.inst.PlayBlockBlastFX(trans.position.x, trans.position.y);
                }
			}
		}
		
		/// <summary>
		/// Plays the cube break effect with no flying check, for CreepingBlocker or CreepingBlockerSpawn.
		/// </summary>
		/// <param name="tile">Tile.</param>
		private void playCubeBreakEffectWithNoFlyingCheck(GenericBoardTileData tile)
		{
			GenericCube cube = tile.GetCubeData(TileLayer.Mid);
			CubeType cubeType = cube.Type;
			var trans = tile.TileSceneObject.transform;
			
			// Compares the enum's numeric value with LastColorCubeTypeIndex; types at or below it
			// play the fruit effect for that value. Only CreepingBlocker gets the block-blast
			// effect, and sound 3039 plays on every call.
			if((int)cubeType <= LastColorCubeTypeIndex)
			{
				SFXManager.inst.PlayFruitFX((int)cubeType, trans.position.x , trans.position.y);
			}
			else if(cubeType == CubeType.CreepingBlocker)
			{
				SFXManager.inst.PlayBlockBlastFX(trans.position.x, trans.position.y);
			}
			
			AudioManager.inst.PlaySound(3039);
		}
		
		/// <summary>
		/// Plays the bomb effect.
		/// </summary>
		/// <param name="tile">Tile.</param>
		/// <param name="layer">Layer.</param>
		/// <param name="newTileSequence">New tile sequence, check for multiple color</param>
		private void playBombEffect(GenericBoardTileData tile , TileLayer layer ,List<IBombSequence> newTileSequence)
		{
			var trans = tile.TileSceneObject.transform;
			
			// Picks the streak effect from the type of the cube on the given layer. A
			// SuperTileBomb only plays the color streak when newTileSequence is not empty and its
			// last entry has at least one tile with a Mid cube.
			CubeType tileType = tile.GetCubeData (layer).Type;
			
			switch (tileType)
			{
			case CubeType.SurroundTileBomb:
				SFXManager.inst.PlayStreakFX (STREAK_FX_TYPE.SURROUND,
				                              trans.position.x, trans.position.y);
				break;
			case CubeType.HorizontalTilebomb:
				SFXManager.inst.PlayStreakFX (STREAK_FX_TYPE.HORISONTAL,
				                              trans.position.x, trans.position.y);
				break;
			case CubeType.VerticalTilebomb:
				SFXManager.inst.PlayStreakFX (STREAK_FX_TYPE.VERTICAL,
				                              trans.position.x, trans.position.y);
				break;
			case CubeType.SuperTileBomb:
			{
				if(newTileSequence.Count == 0)
				{
					break;				
				}
				IBombSequence newSequence = newTileSequence[newTileSequence.Count - 1];
				
				List<GenericBoardTileData> allTileInSequence = newSequence.TileList;
				
				if(allTileInSequence.FirstOrDefault(t => t.GetCubeData(TileLayer.Mid) != null) != null)
				{
					SFXManager.inst.PlayStreakFX(STREAK_FX_TYPE.COLOR , trans.position.x, trans.position.y, MAXRESET_COUNT);
				}
				break;
			}
			}
		}
		
		/// <summary>
		/// Processes the radius tiles.
		/// </summary>
		/// <param name="tileRadiusList">Tile radius list.</param>
		/// <param name="isCombineSequence">If set to <c>true</c> is combine sequence.</param>
		private void processRadiusTiles(List<GenericBoardTileData> tileRadiusList, bool isCombineSequence)
		{
			// Each entry must be a NormalBoardTile, since the cast throws otherwise.
			for (int j = 0; j < tileRadiusList.Count; j++) {
				NormalBoardTile tileRad = (NormalBoardTile)tileRadiusList [j];
				var trans = tileRad.TileSceneObject.transform;
				
				if(tileRad.GetCubeData(TileLayer.Mid) != null)
				{
					playCubeBreakEffect(tileRad);
				}
				
				// Because of the break at the end of the loop body, only the first layer in
				// allTileLayers order that holds a cube is handled, and Bottom is never handled.
				// Any layers after it on the same tile are left untouched.
				foreach(var layer in allTileLayers)
				{
					if(layer == TileLayer.Bottom)
					{
						continue;
					}
					
					GenericCube cubeData = tileRad.GetCubeData(layer);
					
					if(cubeData == null)
					{
						continue;
					}
					
					// A StandardCage on Top plays the web-break effect, and the cube is then
					// scored like any other.
					if(layer == TileLayer.Top && (tileRad.GetCubeData(layer).Type == CubeType.StandardCage))
					{
						SFXManager.inst.PlayWebBreak(trans.position.x, trans.position.y);
					}
					
					CubeType cubeType = cubeData.Type;
					
					if(CubeManager.IsTimeBomb(cubeType))
					{
						cubeType = CubeManager.ConvertTimeBombTypeToNormalCubeType(cubeType);
					}
					
					int indexInLevel = getObjectiveGoalIndexInLevel(cubeType);
					
					// Objective cubes are scored and sent flying to the panel. Other cubes get
					// InDirectDestroy before scoring. Both branches score by the cube's own type,
					// not the converted time bomb type, and show the score as floating text.
					if(indexInLevel != -1)
					{
						int scoreCount = CubeManager.inst.GetCubeScore(cubeData.Type, isCombineSequence);
						SFXManager.inst.PlayTextFX (TEXT_FX_TYPE.WHAT,
						                            tileRadiusList [j].TileSceneObject.transform.position.x, tileRadiusList [j].TileSceneObject.transform.position.y,
						                            scoreCount.ToString ());
						Score += scoreCount;
						
						SetupFlyingToObjectivePanel(tileRad, cubeData, indexInLevel, layer);
					}
					else
					{
						cubeData.InDirectDestroy();
						int scoreCount = CubeManager.inst.GetCubeScore(cubeData.Type, isCombineSequence);
						SFXManager.inst.PlayTextFX (TEXT_FX_TYPE.WHAT,
						                            tileRadiusList [j].TileSceneObject.transform.position.x, tileRadiusList [j].TileSceneObject.transform.position.y,
						                            scoreCount.ToString ());
						Score += scoreCount;
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Wall Sequence Processing.
		/// </summary>
		/// <param name="wallList">Wall list</param>
		/// <param name="bombOrigin">Bomb origin position</param>
		/// <param name="isCombineSequence">If set to <c>true</c> is combine sequence.</param>
		private void processWallSequence(List<GenericWall> wallList, Vector2 bombOrigin, bool isCombineSequence)
		{
			// Null entries are skipped. A wall is marked for destruction when its config allows
			// it: IsDesCombineRd for combine sequences and IsDesBlast otherwise.
			for(int k = 0 ; k < wallList.Count ; k++)
			{
				GenericWall wall = wallList[k];
				
				if(wall == null)
				{
					continue;
				}
				
				CubeConfig cubeConfig = CubeManager.inst.cubeConfigList[wall.Type];

				bool isDestroy = false;
				
				if(isCombineSequence && cubeConfig.IsDesCombineRd)
				{
					isDestroy = true;
				}
				else if(!isCombineSequence && cubeConfig.IsDesBlast)
				{
					isDestroy = true;
				}
				
				// Only a wall that should be destroyed but that WallManager refuses to add gives
				// no score. A wall whose config does not allow destruction still adds its
				// BlastScore.
				if(isDestroy && !WallManager.AddWallDataToDestroyList(wall, bombOrigin))
				{
					continue;
				}
				
				Score += cubeConfig.BlastScore;
			}
		}

		/// <summary>
		/// Pres the destroy tile.
		/// </summary>
		/// <param name="tile">Tile.</param>
		/// <param name="currentSequence">Current sequence.</param>
		/// <param name="newTileSequence">New tile sequence.</param>
		private void preDestroyTile(GenericBoardTileData tile, IBombSequence currentSequence, List<IBombSequence> newTileSequence)
		{
			// The break effect is skipped for objective gems, and the blast effect plays only when
			// the sequence itself is a tile bomb.
			if(tile.TileSceneObject != null && tile.GetCubeData(TileLayer.Mid) != null)
			{
				if(!tile.GetCubeData(TileLayer.Mid).IsObjectiveGem())
				{
					playCubeBreakEffect(tile);
				}
				
				if(CubeManager.IsTileBomb(currentSequence.Type))
				{
					var trans = tile.TileSceneObject.transform;

					SFXManager.inst.PlayBombBlastFX(currentSequence.Type , trans.position.x , trans.position.y);
				}
			}
			
			// A bomb waiting in BombSequencePool at this tile is moved into newTileSequence and
			// removed from the pool, so it is set off exactly once.
			if (BombSequencePool != null && BombSequencePool.ContainsKey(tile.PositionInBoard))
			{	
				newTileSequence.Add(BombSequencePool[tile.PositionInBoard]);
				BombSequencePool.Remove(tile.PositionInBoard);						
			}
		}
		
		/// <summary>
		/// Trying to destroy cube on the tile
		/// Return Fals mean stop processing Layer above this layer
		/// </summary>
		/// <param name="tile">Tile of the cube</param>
		/// <param name="layer">Layer of the cube , use only mid and top</param>
		/// <param name="currentSequence">Current sequence that active this bomb sequence.</param>
		/// <param name="newTileSequence">New tile sequence, use only on super tilebomb</param>
		private bool tryDestroyCube(GenericBoardTileData tile, TileLayer layer, IBombSequence currentSequence, List<IBombSequence> newTileSequence, ref int blastScore, bool sequenced)
		{
			// Returning false makes the caller stop its layer loop for this tile, so later layers
			// are not hit by the same blast. Returning true lets it go on to the next layer.
			GenericCube cubeData = tile.GetCubeData (layer);
			bool earthSoundActivated = tile.TileSceneObject != null;
			
			// A tile bomb is handled once per blast; a tile already in _destroyTileList is skipped so
			// overlapping sequences do not score or destroy it twice.
			if(layer == TileLayer.TileBomb)
			{
				if(_destroyTileList.Contains(tile))
				{
					return true;
				}

				// A tile bomb stays in place and unscored while a Top cube covers it.
				int tileBombID = (int)tile.GetCubeData(TileLayer.TileBomb).Type;

				if(tile.GetCubeData(TileLayer.Top) != null)
				{
					return true;
				}

				// IDs above 6 play the bomb effect; IDs of 6 or less play the fruit effect with
				// that ID.
				if(tileBombID > 6)
				{
					if(earthSoundActivated)
					{
						playBombEffect(tile , layer , newTileSequence);
					}
					else
					{
						// Without a scene object, only a SuperTileBomb plays its effect, and it
						// plays at the origin tile of the current sequence.
						if(tile.GetCubeData(layer).Type == CubeType.SuperTileBomb)
						{
							playBombEffect(currentSequence.OriginateTile , layer , newTileSequence);
						}
					}
				}
				else if(tileBombID <= 6)
				{
					var tileTrans = tile.TileSceneObject.transform;
					SFXManager.inst.PlayFruitFX(tileBombID, tileTrans.position.x, tileTrans.position.y);
				}
				// Scores the Mid cube and the tile bomb together only when a Mid cube exists,
				// using CombineScore for combine sequences and BlastScore otherwise.
				if(tile.GetCubeData(TileLayer.Mid) != null)
				{
					if(!currentSequence.IsThisCombineSequence)
					{
						blastScore += CubeManager.inst.cubeConfigList[tile.GetCubeData(TileLayer.Mid).Type].BlastScore;
						blastScore += CubeManager.inst.cubeConfigList[tile.GetCubeData(TileLayer.TileBomb).Type].BlastScore;
					}
					else
					{
						blastScore += CubeManager.inst.cubeConfigList[tile.GetCubeData(TileLayer.Mid).Type].CombineScore;
						blastScore += CubeManager.inst.cubeConfigList[tile.GetCubeData(TileLayer.TileBomb).Type].CombineScore;
					}
				}
				
				cubeData.InDirectDestroy();
				cubeData.ResetGameObjectStateToIdle();
	
				// Recorded so the check above skips this tile for the rest of the blast;
				// ProcessBombSequence clears the list once every sequence is finished.
				_destroyTileList.Add(tile);
				return true;
			}

			else if(!sequenced && tile.GetCubeData(TileLayer.Mid) != null && 
				(tile.GetCubeData(TileLayer.Mid).Type >= CubeType.CreepingBlocker && tile.GetCubeData(TileLayer.Mid).Type <= CubeType.CreepingBlockerSpawn))
			{
				return true;
			}
			else if(sequenced && tile.GetCubeData(TileLayer.Mid) != null && tile.GetCubeData(TileLayer.Mid).Type == CubeType.CreepingBlocker)
			{
				return true;
			}
			
			CubeType cubeType = tile.GetCubeData (layer).Type;
			CubeConfig cubeConfig = CubeManager.inst.cubeConfigList [cubeType];
			
			// A cage on Top absorbs the hit: it is scored and destroyed, and false is returned so
			// the layers after it keep their cubes. A cage already marked as destroyed returns
			// true.
			if(layer == TileLayer.Top && CubeManager.IsInCage(cubeType))
			{
				if(!cubeData.IsCubeMarkAsDestroyed())
				{
					if(earthSoundActivated)
					{
						var trans = tile.TileSceneObject.transform;
						
						if(cubeType == CubeType.StandardCage)
						{
							SFXManager.inst.PlayWebBreak(trans.position.x, trans.position.y);
						}
					}
					
					// A regrown cage that is not active takes no hit and gives no score.
					if(RegrowCageManager.GetInstance().IsTopLayerIsRegrownCage(cubeData.PositionInBoard))
					{
						if(!RegrowCageManager.GetInstance().IsRegrowCageIsActive(cubeData.PositionInBoard))
						{
							return true;
						}
					}
					
					if(!currentSequence.IsThisCombineSequence)
					{
						blastScore += cubeConfig.BlastScore;
					}
					else
					{
						blastScore += cubeConfig.CombineScore;
					}
					
					cubeData.InDirectDestroy();
										
					return false;
				}
				return true;
			}
			else if(layer == TileLayer.Mid && CubeManager.IsStandardBlocker(cubeType))
			{
				// A standard blocker in Mid always scores BlastScore, even in combine sequences,
				// and it blocks the layers after it in the same way as a cage.
				if(!cubeData.IsCubeMarkAsDestroyed())
				{
					blastScore += cubeConfig.BlastScore;
					
					cubeData.InDirectDestroy();
										
					return false;
				}
				return true;
			}
			
			// Any other cube is scored by the sequence kind, destroyed and reset to idle, and the
			// caller goes on to the next layer.
			if(!currentSequence.IsThisCombineSequence)
			{
				blastScore += cubeConfig.BlastScore;
			}
			else
			{
				blastScore += cubeConfig.CombineScore;
			}
			
			cubeData.InDirectDestroy();
			cubeData.ResetGameObjectStateToIdle();
			
			return true;
		}
		
		/// <summary>
		/// Processes the sequenced bomb.
		/// </summary>
		/// <param name="currentSequence">Current sequence.</param>
		/// <param name="newTileSequence">New tile sequence.</param>
		private void ProcessSequencedBomb(IBombSequence currentSequence, List<IBombSequence> newTileSequence)
		{
			// The origin work runs once per sequence. Walls at the origin are processed and then
			// cleared so a later call cannot score them again. CrossTilebomb never waits for a
			// delay, while GrandCross, SurroundTileBomb and SuperTileBomb may return here and
			// blast on the next call.
			if(!currentSequence.IsPlayOriginTileEffectDone)
			{
				processWallSequence(currentSequence.WallAtOriginalTile, currentSequence.OriginateTile.PositionInBoard, currentSequence.IsThisCombineSequence);
				currentSequence.WallAtOriginalTile.Clear ();
				
				switch(currentSequence.Type)
				{
				case CubeType.CrossTilebomb:
					playStreakEffect(STREAK_FX_TYPE.HORISONTAL,currentSequence.OriginateTile);
					playStreakEffect(STREAK_FX_TYPE.VERTICAL ,currentSequence.OriginateTile);

					currentSequence.IsPlayOriginTileEffectDone = true;
					break;
				case CubeType.GrandCross:
					playStreakEffect(STREAK_FX_TYPE.GRANDCROSS, currentSequence.OriginateTile);

					currentSequence.IsPlayOriginTileEffectDone = true;
					if(checkDelayForOriginalTile(currentSequence))
					{
						return;
					}
					break;
				case CubeType.SurroundTileBomb:
				case CubeType.SuperTileBomb:
				{
					currentSequence.IsPlayOriginTileEffectDone = true;
					if(checkDelayForOriginalTile(currentSequence))
					{
						return;
					}
					break;
				}
				}
			}
			
			//Trigger effect tile only in first tile
			if(!currentSequence.IsPlayEffectTileDone)
			{
				currentSequence.IsPlayEffectTileDone = true;
				
				// Sound 3028 plays only on the first call for a CrossColor sequence.
				if(currentSequence.Type == CubeType.CrossColor)
				{
					AudioManager.inst.PlaySound(3028);
				}
			}
			
			//Bomb the tile in the list in the one each time
			for(int i = 0 ;i < currentSequence.TileList.Count ; i++)
			{
				int blastScore = 0;
				
				if(currentSequence.TileList[i] is NormalBoardTile)
				{
					GenericBoardTileData tile = currentSequence.TileList[i];
					
					preDestroyTile(tile, currentSequence, newTileSequence);
										
					foreach(var layer in allTileLayers)
					{					
						GenericCube cubeData = tile.GetCubeData(layer);

						if(cubeData == null)
						{
							continue;
						}
						
						//Blast and break
						if(!tryDestroyCube(tile, layer, currentSequence, newTileSequence, ref blastScore, true))
						{
							break;
						}
					}

					if(blastScore != 0)
					{
						// The switch above has no case for SurroundTileBombChild, so its origin
						// flag is still false. The child effect plays on the first tile that
						// scores and then sets the flag.
						if(currentSequence.Type == CubeType.SurroundTileBombChild && !currentSequence.IsPlayOriginTileEffectDone)
						{
							playStreakEffect(STREAK_FX_TYPE.MULTICOLORCHILD, currentSequence.OriginateTile);
							currentSequence.IsPlayOriginTileEffectDone = true;
						}
												
						SFXManager.inst.PlayTextFX(TEXT_FX_TYPE.WHAT, tile.TileSceneObject.transform.position.x, tile.TileSceneObject.transform.position.y, blastScore.ToString());
						Score += blastScore;
					}
				}
				
				// TileRaduisList and WallList run parallel to TileList and share index i; null
				// entries mean there is nothing extra at that step.
				if(currentSequence.TileRaduisList[i] != null)
				{
					processRadiusTiles(currentSequence.TileRaduisList[i], currentSequence.IsThisCombineSequence);
				}
				if(currentSequence.WallList[i] != null)
				{
					processWallSequence(currentSequence.WallList[i], currentSequence.OriginateTile.PositionInBoard, currentSequence.IsThisCombineSequence);
				}

				if(i == currentSequence.BombStep - 1)
				{
					break;
				}
			}

			// Removes BombStep entries from the front of all three lists together, so they stay
			// aligned. The empty check stops removal once the tiles run out; for example, BombStep
			// 3 with 2 tiles left removes both. Every removal resets the counters.
			for(int i = 1 ; i <= currentSequence.BombStep ; i ++)
			{
				if(currentSequence.TileList.Count == 0)
				{
					continue;
				}

				currentBombSequenceCount = 0;
				currentDelayCount = 0;
				
				currentSequence.TileList.RemoveAt (0);
				currentSequence.TileRaduisList.RemoveAt (0);
				currentSequence.WallList.RemoveAt(0);
			}
			
			currentSequence.UpdateModifierStep();
		}

		/// <summary>
		/// Processes the non sequenced bomb.
		/// </summary>
		/// <param name="currentSequence">Current sequence.</param>
		/// <param name="newTileSequence">New tile sequence, check for multicolor.</param>
		private void ProcessNonSequencedBomb(IBombSequence currentSequence, List<IBombSequence> newTileSequence)
		{
			// The flag is set before any early return, so the origin effects and origin walls are
			// handled only once. Types outside the switch go straight to blasting.
			if(!currentSequence.IsPlayOriginTileEffectDone)
			{
				currentSequence.IsPlayOriginTileEffectDone = true;
				
				processWallSequence(currentSequence.WallAtOriginalTile, currentSequence.OriginateTile.PositionInBoard, currentSequence.IsThisCombineSequence);
				currentSequence.WallAtOriginalTile.Clear ();
				
				NormalBoardTile originTile = (NormalBoardTile)currentSequence.OriginateTile;
				var trans = originTile.TileSceneObject.transform;
				
				switch(currentSequence.Type)
				{
				case CubeType.CrossTilebomb:
					SFXManager.inst.PlayStreakFX(STREAK_FX_TYPE.HORISONTAL, trans.position.x , trans.position.y);
					SFXManager.inst.PlayStreakFX(STREAK_FX_TYPE.VERTICAL , trans.position.x , trans.position.y);
					
					if(checkDelayForOriginalTile(currentSequence))
					{
						return;
					}
					break;
				case CubeType.GrandCross:
					SFXManager.inst.PlayStreakFX(STREAK_FX_TYPE.HORISONTAL, trans.position.x , trans.position.y);
					SFXManager.inst.PlayStreakFX(STREAK_FX_TYPE.VERTICAL , trans.position.x , trans.position.y);
					SFXManager.inst.PlayStreakFX(STREAK_FX_TYPE.GRANDCROSS,trans.position.x , trans.position.y);
					
					if(checkDelayForOriginalTile(currentSequence))
					{
						return;
					}
					break;
				case CubeType.SuperTileBomb:
				{
					float originX;
					float originY;
					
					Vector2 origin = currentSequence.OriginateTile.TileSceneObject.position;
					originX = origin.x;
					originY = origin.y;

					Vector2 originPos = currentSequence.OriginateTile.PositionInBoard;
										
					// Draws one thunder effect from the origin to each target tile, passing both
					// world positions and board positions.
					foreach( var tile in currentSequence.TileList)
					{
						float tileX;
						float tileY;
						
						Vector2 dest = tile.TileSceneObject.position;
						tileX = dest.x;
						tileY = dest.y;

						Vector2 destPos = tile.PositionInBoard;
						
						SFXManager.inst.PlayThunderEffect(currentSequence.Type,
						                                  originX,
						                                  originY,
						                                  tileX,
						                                  tileY,
						                                  originPos,
						                                  destPos);
					}

					playStreakEffect(STREAK_FX_TYPE.COLOR, currentSequence.OriginateTile);
					
					// A SuperTileBomb always returns after its effects, with or without a delay,
					// so its tiles are blasted on a later call.
					checkDelayForOriginalTile(currentSequence);
					return;
				}
				}
			}
			
			//Trigger connect to SuperTileBombEffect
			//Don't trigger because we have SFX
			if(!currentSequence.IsPlayEffectTileDone)
			{
				currentSequence.IsPlayEffectTileDone = true;
			}
			
			ComboData comboData = null;
			bool isCombo = currentSequence.IsThisCombineSequence;
			int totalScore = 0;
			int midScore = 0;
			int otherScore = 0;
			
			// A combine sequence is only scored as a combo when ComboManager finds combo data for
			// these tiles. Otherwise it falls back to per-tile scoring.
			if(isCombo)
			{
				comboData = ComboManager.GetComboDataFromTileList(currentSequence.TileList);
				isCombo = comboData != null;							
			}
			
			int count = currentSequence.TileList.Count;
			for(int i = 0 ;i < currentSequence.TileList.Count ; i++)
			{
				int blastScore = 0;
				
				if(currentSequence.TileList[i] is NormalBoardTile)
				{
					GenericBoardTileData tile = currentSequence.TileList[i];
					
					preDestroyTile(tile, currentSequence, newTileSequence);
					
					foreach(var layer in allTileLayers)
					{
						GenericCube cubeData = tile.GetCubeData(layer);
						
						if(cubeData == null)
						{
							continue;
						}
						
						// Scores are read before tryDestroyCube, so the layer that stops the loop
						// is still counted. midScore keeps only the last Mid value it was given,
						// while otherScore adds up across all tiles.
						if(layer == TileLayer.Mid)
						{
							midScore = CubeManager.inst.GetCubeScore(cubeData.Type, currentSequence.IsThisCombineSequence);
						}
						else
						{
							otherScore += CubeManager.inst.GetCubeScore(cubeData.Type, currentSequence.IsThisCombineSequence);
						}
						
						//Blast and break
						if(!tryDestroyCube(tile, layer, currentSequence, newTileSequence, ref blastScore, false))
						{
							break;
						}
					}
					
					// In a combo, per-tile text and score are held back; the combined total is
					// shown once further below.
					if(blastScore != 0 && !isCombo)
					{
						SFXManager.inst.PlayTextFX(TEXT_FX_TYPE.WHAT, tile.TileSceneObject.transform.position.x, tile.TileSceneObject.transform.position.y, blastScore.ToString());
						Score += blastScore;
					}
				}

				if(i < count)
				{
					if(currentSequence.TileRaduisList[i] != null)
					{
						processRadiusTiles(currentSequence.TileRaduisList[i], currentSequence.IsThisCombineSequence);
					}
					
					if(currentSequence.WallList[i] != null)
					{
						processWallSequence(currentSequence.WallList[i], currentSequence.OriginateTile.PositionInBoard, currentSequence.IsThisCombineSequence);
					}
				}
			}
			
			// The total is CalculateNewScore(n, midScore) × n × streak(n) + otherScore, where n is
			// the tile count. For example, if n is 4, CalculateNewScore gives 10 and the streak is
			// 2, that is 10×4×2 = 80, plus an otherScore of 5 = 85.
			if(isCombo)
			{
				totalScore += ComboManager.ScoreData.CalculateNewScore(currentSequence.TileList.Count , midScore);
				totalScore *= currentSequence.TileList.Count;
				totalScore *= ComboManager.GetStreakCountFromTotalCubeInCombo(currentSequence.TileList.Count);
				totalScore += otherScore;
				
				Score += totalScore;
				
				// Setting IsAlreadyShowText marks the combo text as shown once it is placed at the
				// combo's TextPosition.
				SFXManager.inst.PlayTextFX(TEXT_FX_TYPE.WHAT, comboData.TextPosition.x , comboData.TextPosition.y, totalScore.ToString());
				comboData.IsAlreadyShowText = true;
			}
			
			// Emptying the lists marks this sequence as finished for the check in
			// ProcessBombSequence.
			currentSequence.TileList.Clear();
			currentSequence.TileRaduisList.Clear();
			currentSequence.WallList.Clear();
		}
		
		private void ProcessBombSequence()
		{ 
			// Bombs set off during the loop are gathered in a separate list and appended
			// afterward, because adding to ProcessBombList inside the foreach would throw
			// InvalidOperationException. They run on the next call.
			List<IBombSequence> newTileSequence = new List<IBombSequence>();
			
			foreach(var processingSequeuce in ProcessBombList)
			{
				if(processingSequeuce is BombSequenceData)
				{
					ProcessSequencedBomb(processingSequeuce, newTileSequence);
				}						
				else 
				{
					ProcessNonSequencedBomb(processingSequeuce, newTileSequence);
				}
			}			

			if (newTileSequence.Count > 0)
			{
				ProcessBombList.AddRange (newTileSequence);
			}

			// Stays true only when no sequence has tiles left. If any sequence still has tiles,
			// the counters are reset and the list is kept for the next call.
			bool isContainTileInList = true;

			foreach(var processingSequeuce in ProcessBombList)
			{
				if(processingSequeuce.TileList.Count > 0)
				{
					isContainTileInList = false;
				}
			}

			if (!isContainTileInList)
			{
				currentBombSequenceCount = 0;
				currentDelayCount = 0;
				return;
			}

			// With every sequence done, the list and _destroyTileList are cleared, so the next
			// blast starts with nothing recorded.
			currentDelayCount = 0;
			if (ProcessBombList.Count > 0)
			{
				currentDelayCount = 0;
				currentBombSequenceCount = 0;
			}
			ProcessBombList.Clear();
			_destroyTileList.Clear ();
		}
		
		/// <summary>
		/// Destroys four pools by name through PoolManager.Pools.
		/// </summary>
		public void DestroyPool()
		{
			PoolManager.Pools.Destroy("CubePool");
			PoolManager.Pools.Destroy("TilePool");
			PoolManager.Pools.Destroy("LinePath");
			PoolManager.Pools.Destroy("ConsequencePool");
		}
	}
}

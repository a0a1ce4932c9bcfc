/*
 * Finds runs of matching cubes on the board, turns them into combine records, groups them into
 * tile-bomb patterns and queues bomb sequences to play. CheckIsCubeCombineInBoardExist drives the
 * flow. It reads the runs gathered by the two match passes into combinationList, rebuilds each
 * run's tiles, then calls CreateBombTileFromCombineList (which fills _bombPatternList) before
 * addPatternAndCombineToBombProcess turns combines and patterns into ProcessBombList entries.
 * GenerateBombTileData later spawns the pattern bombs and empties _bombPatternList.
 * ProcessConsequence spawns pooled markers for the tiles in TempBombSequencePool. The remaining
 * helpers query tiles for tile bombs, nearby cube types and blast results.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using GameScenes.Data.Board;
using PathologicalGames;
using GameScenes.Data.Board.Interface;
using GameScenes.Data.GameObject.Cubes;

namespace GameScenes.Utils.Board
{
	public partial class BoardManager : MonoBehaviour
	{
		#region combiniation
		/// <summary>
		/// Returns true when at least one run exists. With isIgnoreResult true, matches are
		/// computed even while cubes fall, touch input is left alone and the queued bomb lists are
		/// cleared afterwards, so the check has no lasting effect on play.
		/// </summary>
		public bool CheckIsCubeCombineInBoardExist ( bool isIgnoreResult )
		{
			List<CombineCubeData> tempCombinationList = new List<CombineCubeData>();
			bool hasCombination = false;

			// The list is reused between calls and emptied first, so the loop below only sees runs
			// from this call's match passes.
			if ( combinationList == null )
			{
				combinationList = new List<CombinationData>();
			}else{
				combinationList.Clear();
			}

			// While cubes are still falling and results count, no match pass runs: combinationList
			// stays empty and the method takes the no-combination branch.
			if ( isIgnoreResult || !IsWaitingForCubeFall() )
			{
				gameBoard.CalculateHorizontalMatches(getCubeTypeCallback,
					boardData.CanHoldCubeInTileCallback,
					boardData.IsEmptyTileCallback,
					boardData.IsCombinableCallback,
					processMatchCallback);

				gameBoard.CalculateVerticalMatches(getCubeTypeCallback,
					boardData.CanHoldCubeInTileCallback,
					boardData.IsEmptyTileCallback,
					boardData.IsCombinableCallback,
					processMatchCallback);
			}

			foreach ( CombinationData combinationData in combinationList)
			{
				GenericBoardTileData tileData = boardData.TileList[combinationData.y][combinationData.x];

				List<GenericBoardTileData> combineTileList = new List<GenericBoardTileData>();

				int loopCount = 0;

				/* readd and count tile that are in combine list */
				int checkX = combinationData.x;
				int checkY = combinationData.y;
				// Walks count tiles from the run's start along its direction; TileList is indexed
				// [y][x]. Example: x=2, y=5, count=3, xDir=1, yDir=0 gives tiles (2,5), (3,5) and
				// (4,5).
				while ( loopCount < combinationData.count )
				{
					GenericBoardTileData currentTile = boardData.TileList[checkY][checkX];

					combineTileList.Add(currentTile);

					loopCount++;

					checkX += combinationData.xDir;
					checkY += combinationData.yDir;
				}

				hasCombination = true;

				// Only a positive yDir yields Vertical; a yDir of 0 or below is treated as
				// Horizontal.
				CombineCubeData combine = new CombineCubeData(combineTileList, combinationData.yDir <= 0 ? CombineCubeData.Axis.Horizontal : CombineCubeData.Axis.Vertical);
				combine.SetupCombinationData( combinationData);							

				tempCombinationList.Add(combine);
			}

			if ( hasCombination )
			{
				currentDelayCount = 0;
				// This holds the same list object as tempCombinationList, not a copy.
				_combineListForDestroy = tempCombinationList;

				// A separate copy is passed to the pattern steps so they work apart from the list
				// kept for destruction. CreateBombTileFromCombineList only reassigns its
				// parameter, which leaves this reference unchanged.
				List<CombineCubeData> noPatternCombineList = tempCombinationList.ToList<CombineCubeData>();


				// Must run before the next call, because it adds the patterns to _bombPatternList
				// that addPatternAndCombineToBombProcess reads.
				CreateBombTileFromCombineList( noPatternCombineList );
				addPatternAndCombineToBombProcess( _bombPatternList ,  noPatternCombineList );

				BombSequencePool = TempBombSequencePool;
			}else{
				// A null TempBombSequencePool is what makes ProcessConsequence despawn every
				// consequence marker.
				TempBombSequencePool = null;
				tempCombinationList.Clear();
				_combineListForDestroy.Clear();
			}
				
			if ( !isIgnoreResult )
			{
				EnableRecieveTouchInput = !hasCombination; // Don't let user move tile while cube are combining.
				// The achievement receives the number of runs found, not the number of tiles.
				GenerateCombineRadiusForProcessBombList( tempCombinationList );
				sendCombinationNumberToAchievement(combinationList.Count);
			}else{
				// do not play this combine
				ProcessBombList.Clear();
				_bombPatternList.Clear();
			}

			return hasCombination;
		}


		/// <summary>
		/// Caps the reported value at 3. For example, 5 runs send "3", while zero runs still send
		/// "0".
		/// </summary>
		private void sendCombinationNumberToAchievement(int combinationNum){

			if (combinationNum >= 3) {
				combinationNum = 3;
			}

			AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.CreateCombingPerMove, combinationNum.ToString());
		}


		// use to create bomb sequence and add in to BombSequence Process List
		private void addPatternAndCombineToBombProcess( List<CombinePatternData> bombPattern ,List<CombineCubeData> combineWithNoPattern)
		{

			// Each combine becomes its own sequence holding one run. Each pattern becomes one
			// sequence holding all its runs, so tiles shared by crossing runs are merged there.
			foreach ( CombineCubeData combine in combineWithNoPattern )
			{
				// No Style Sequence
				this.ProcessBombList.Add ( 
					generateBombSequenceFromCombineCubeDatas(
						new List<CombineCubeData>() { combine }
					)
				);
			}

			foreach ( CombinePatternData bombPatternData in bombPattern )
			{			
				// filled tilebomb style sequence
				this.ProcessBombList.Add ( 
					generateBombSequenceFromCombineCubeDatas (
						bombPatternData.CombineList
					)
				);
			}
		}


		// use to generate bombsequence from list of combinedata
		// Combine data must be in combine direction for example Horizontal or Vertical 
		private IBombSequence generateBombSequenceFromCombineCubeDatas ( List<CombineCubeData> combineCubeDatas )
		{
			// Each outer iteration overwrites the origin fields, so for several runs the start
			// tile of the last run wins. The tile, radius and wall lists keep growing across runs.
			IBombSequence tempBombSequence = new BombNoneSequenceData ();

			List<CombinationData> combinationDatas = combineCubeDatas.Select(c => c.CombinationData).ToList<CombinationData>();

			foreach ( CombineCubeData currentCombineCubeData in combineCubeDatas )
			{
				GenericBoardTileData currentTile = boardData.TileList[currentCombineCubeData.CombinationData.y][currentCombineCubeData.CombinationData.x];
				tempBombSequence.BombStep = 8;	
				tempBombSequence.OriginateTile = currentTile;
				tempBombSequence.Type = currentTile.GetCubeData(TileLayer.Mid).Type;
				tempBombSequence.IsDelayForOriginalTile = true;
				tempBombSequence.IsPlayOriginTileEffectDone = false;

				List<GenericBoardTileData> processedTiles = new List<GenericBoardTileData>();
				for ( int i = 0 ; i < currentCombineCubeData.TileList.Count ; i++ )
				{
					GenericBoardTileData tile = currentCombineCubeData.TileList[i];

					processedTiles.Add( tile );

					// Skips tiles already added by position. Example: a row run over (2..4,5) and
					// a column run over (3,3..5) share (3,5), which is added once.
					if ( tempBombSequence.TileList.Exists ( t => { return t.PositionInBoard == tile.PositionInBoard;} ) == false )
					{
						tempBombSequence.TileList.Add ( tile );
						// TileList, TileRaduisList and WallList each get one entry per added tile,
						// so the same index refers to the same tile in all three.
						tempBombSequence.TileRaduisList.Add( null );

						tempBombSequence.IsThisCombineSequence = true;

						// A run's first tile has no earlier neighbour and gets a null wall. Later
						// tiles get the wall between them and the tile before them in the run.
						if ( i != 0 )
						{
							// The previous tile is taken from this run's own tile list.
							Vector2 previousTilePosition = currentCombineCubeData.TileList[i-1].PositionInBoard;
							Vector2 currentTilePosition = tile.PositionInBoard;

							GenericWall tempWall = WallManager.GetWallInBetweenPosition(previousTilePosition, currentTilePosition);

							tempBombSequence.WallList.Add ( new List<GenericWall> () { tempWall });
						} else {
							
							tempBombSequence.WallList.Add ( new List<GenericWall> () { null });
						}

						//check tilebomb for play effect 
						if (tile.GetCubeData(TileLayer.TileBomb) != null) {
							// Receives every run's CombinationData from this sequence, not just
							// the current run's.
							this.CheckTileBombSequence((NormalBoardTile)tile,(int)tile.GetCubeData(TileLayer.Mid).Type, combinationDatas);
						}
					}
						
				}
			}

			return tempBombSequence;
		}
			

		// Convert CombinePatternData into Matrix of GenericBoardTileData for use in bomb type deciding.
		private List<List<GenericBoardTileData>> convertPatternToTileLis ( List<CombinePatternData> bombPattern  )
		{
			// Produces one tile list per pattern, in the same order as bombPattern.
			List<List<GenericBoardTileData>> converted = new List<List<GenericBoardTileData>>();

			foreach ( CombinePatternData patternData in bombPattern)
			{
				converted.Add ( patternData.GetAllTileListInPattern() );
			}

			return converted;
		}


		// Create tile bomb in pattern if 
		private void CreateBombTileFromCombineList ( List<CombineCubeData> combineList )
		{
			// Picks each pattern's bomb origin in priority order. First comes the last held tile
			// if the pattern contains it. Next comes a random joint. Otherwise a random tile of
			// the pattern's first run is used.
			List<CombinePatternData> combinePatternList = new List<CombinePatternData>();

			combinePatternList = TilebombPatternUtil.CreateCombinePatternFromCombineList(combineList );

			combinePatternList = TileBombPatternFactory.DefineBombTypeFromPattern( combinePatternList );

			foreach ( CombinePatternData combinePatternData in combinePatternList )
			{			
				combineList = TilebombPatternUtil.DeleteCombineDataThatAlreadyExistInBombPattern( combinePatternData , combineList );
				
				// _lastHoldTileData is set to null by PlayReadyToCombineAnimation, so a held tile
				// only steers the combine that follows it.
				if ( _lastHoldTileData != null && combinePatternData.IsPositionIsExistinPattern( (int)_lastHoldTileData.PositionInBoard.x , (int)_lastHoldTileData.PositionInBoard.y) )
				{
					combinePatternData.TileBombOrigin = _lastHoldTileData;
					_bombPatternList.Add ( combinePatternData );
					continue;
				}		


				if ( combinePatternData.Joints.Count > 0 )
				{
					// The integer Random.Range excludes its upper bound. For example, 3 joints
					// give an index of 0, 1 or 2.
					int randomJointTileNumber = UnityEngine.Random.Range(0,combinePatternData.Joints.Count);
					combinePatternData.TileBombOrigin = combinePatternData.Joints[randomJointTileNumber];
					_bombPatternList.Add ( combinePatternData );
					continue;
				}

				// This fallback indexes CombineList[0], so it relies on each pattern holding at
				// least one run.
				int randomTileCombineNumber = UnityEngine.Random.Range(0,combinePatternData.CombineList[0].TileList.Count);
				combinePatternData.TileBombOrigin = combinePatternData.CombineList[0].TileList[randomTileCombineNumber];
				_bombPatternList.Add(combinePatternData);
			}
			
		}


		// Play animation that will show cube that get combine together.
		private void PlayReadyToCombineAnimation(  List<CombineCubeData> combineList )
		{
			// An empty list returns early without changing timers, playing sound or clearing the
			// held tile.
			if ( combineList.Count <= 0)
			{
				return;
			}
				
			currentBombSequenceCount = -0.5f;
			currentDelayCount = 0f;

			if (combineList.Count > 0) {
				AudioManager.inst.PlayCubeCombineSound ();
				// Clamps the index to the last sound before playing it. For example, with 4 sounds
				// and combineEscalation at 6, index 3 plays. Repeated combines then keep playing
				// the last sound.
				if (combineEscalation >= cubeCombineEscalationSounds.Length) {
					combineEscalation = cubeCombineEscalationSounds.Length - 1;
				}

				AudioManager.inst.PlaySound ((int)cubeCombineEscalationSounds [combineEscalation]);
				combineEscalation++;
			}

			foreach ( CombineCubeData combine in combineList )
			{
				foreach ( GenericBoardTileData tileData in combine.TileList )
				{	
					if ( tileData.GetCubeData ( TileLayer.Mid ) != null )
					{
						tileData.GetCubeData ( TileLayer.Mid ).ForcePlayReadyToCombine ();
					}

					currentBombSequenceCount = -0.5f;
					currentDelayCount = 0f;
				}
			}
			_lastHoldTileData = null;
		}



		// create tile bomb by secund wave
		private void GenerateBombTileData ()
		{
			// Bombs are only spawned while touch input is off, which
			// CheckIsCubeCombineInBoardExist sets when a combine was found, and while the level
			// allows bomb creation. Otherwise the queued patterns are dropped by assigning a new
			// list.
			if ( _bombPatternList == null || EnableRecieveTouchInput || GameSceneManager.inst.CurrentLevelData.DisableBombCreation == true ) {

				_bombPatternList = new List<CombinePatternData>();
				return;
			}

			// CreateBomb
			foreach ( CombinePatternData bombPatternData in _bombPatternList )
			{
				CubeManager.inst.SpawnCubeInTile ( bombPatternData.BombType , bombPatternData.TileBombOrigin );
				AudioManager.inst.PlaySound ( 3024 );

				// Each spawned bomb is counted under its own type.
				LevelStatUtil.AddCount ( (int)bombPatternData.BombType );

				// Bomb types not listed here are spawned and counted but trigger no analytics or
				// feed post.
				switch ( bombPatternData.BombType )
				{
				case CubeType.VerticalTilebomb:
					AnalyticsHelper.getInstance().GameBoardAction(AnalyticsHelper.BoardActionType.VerBombCreated);
					FacebookFeedHelper.PostCreateBomb(FacebookFeedHelper.BombName.vertical);
					break;
				case CubeType.HorizontalTilebomb:
					AnalyticsHelper.getInstance().GameBoardAction(AnalyticsHelper.BoardActionType.HorBombCreated);
					FacebookFeedHelper.PostCreateBomb(FacebookFeedHelper.BombName.horizontal);
					break;
				case CubeType.SuperTileBomb:
					AnalyticsHelper.getInstance().GameBoardAction(AnalyticsHelper.BoardActionType.SuperBombCreated);
					FacebookFeedHelper.PostCreateBomb(FacebookFeedHelper.BombName.super);
					break;
				case CubeType.CrossTilebomb:
					AnalyticsHelper.getInstance().GameBoardAction(AnalyticsHelper.BoardActionType.CrossBombCreated);
					FacebookFeedHelper.PostCreateBomb(FacebookFeedHelper.BombName.cross);
					break;
				case CubeType.SurroundTileBomb:
					AnalyticsHelper.getInstance().GameBoardAction(AnalyticsHelper.BoardActionType.SurBombCreated);
					FacebookFeedHelper.PostCreateBomb(FacebookFeedHelper.BombName.surround);
					break;
				}
			}

			_bombPatternList.Clear();
		}



		private void ProcessConsequence ()
		{
			// The pool is looked up by name on first use and then cached.
			if ( consequencePool == null ) {
				consequencePool = PoolManager.Pools["ConsequencePool"];
			}

			// destroy all consequence if user input beginning.
			if ( TempBombSequencePool == null ){
				consequencePool.DespawnAll();
				ConsequenceList.Clear();
				return;
			}

			foreach ( KeyValuePair<Vector2 , IBombSequence> bombData in TempBombSequencePool )
			{
				foreach ( GenericBoardTileData tile in bombData.Value.TileList )
				{
					if ( !(tile is NormalBoardTile) )
					{
						continue;
					}
				

					// ConsequenceList is keyed by board position, so tiles that appear in several
					// overlapping sequences get one marker only.
					if ( ConsequenceList.ContainsKey( tile.PositionInBoard) )
					{ // this tile has already generate consequence skip it please.
						continue;
					}

					Transform consequence = consequencePool.Spawn(ConsequencePrefab , tile.PositionInScene ,Quaternion.identity );
					// After spawning, the marker's local position is set again from the tile's
					// scene x and y with z fixed at 20.
					Vector3 spawnPosition = new Vector3 ( tile.PositionInScene.x , tile.PositionInScene.y , 20f );

					consequence.localScale = new Vector3(Main.BOARD_OBJECTSCALE,Main.BOARD_OBJECTSCALE,1f);
					consequence.localPosition = spawnPosition;


					ConsequenceList.Add( tile.PositionInBoard , consequence );
				}
			}

		}
		#endregion


		// Test whether any normal tile on the board still holds a tile bomb.
		public bool HasUnprocessedTileBombs ()
		{
			foreach ( GameTile<GenericBoardTileData> tile in gameBoard.AllTilesByRow() )
			{
				GenericBoardTileData tileData = tile.UserData;
				if ( !( tileData is NormalBoardTile ) )
				{
					continue;
				}

				GenericCube cubeData = tileData.GetCubeData ( TileLayer.TileBomb );
				// A cube on the TileBomb layer counts only if its type passes IsTileBomb. The scan
				// runs in row order and returns at the first hit.
				if ( cubeData == null || CubeManager.IsTileBomb ( cubeData.Type ) == false )
				{
					continue;
				}
			
				return true;
			}

			return false;
		}




		private int GetSurroundCubeType ( Vector2 position )
		{
			// Returns the type of the first adjacent normal tile whose mid cube is a normal cube.
			foreach ( GameTile<GenericBoardTileData> tile in gameBoard.AdjacentTiles ( (int)position.x , (int)position.y ) )
			{
				GenericBoardTileData tileData = tile.UserData;
				if ( !( tileData is NormalBoardTile ) )
				{
					continue;
				}

				GenericCube cubeData = tileData.GetCubeData( TileLayer.Mid );
				if ( cubeData == null || cubeData.IsNormalCube() == false )
				{
					continue;
				}

				return (int)cubeData.Type;
			}

			// With no such neighbour, a random value from 0 to 6 is returned, since the integer
			// upper bound 7 is excluded.
			return UnityEngine.Random.Range(0,7);
		}


		// Find current sequence's first existing cube type for tilebomb explode without target tile order
		private int CheckCubeTypeInPathList ()
		{
			// Scans PathList in order, skipping empty tiles and cubes that are not normal. It
			// returns -1 when none qualify.
			foreach ( GenericBoardTileData data in PathList )
			{
				GenericCube cubeData = data.GetCubeData(TileLayer.Mid);
				if ( cubeData == null )
				{
					continue;
				}
					
				if ( cubeData.IsNormalCube() )
				{
					return (int)cubeData.Type;
				}
			}

			return -1;
		}


		// check tilebomb that are inside tile
		private bool CheckIsTileBombInside ( NormalBoardTile tile  )
		{
			// A missing TileBomb-layer cube gives false; otherwise the result depends on whether
			// that cube's type is a tile bomb.
			if ( tile.GetCubeData(TileLayer.TileBomb) == null )
			{
				return false;
			}

			GenericCube cubeData = tile.GetCubeData(TileLayer.TileBomb);
			return CubeManager.IsTileBomb( cubeData.Type );
		}


		// use to check how many tile will explode
		private bool ExplodeTile ( int x , int y , List<GenericBoardTileData> explodedTiles )
		{
			// Adds the tile at (x,y) to explodedTiles when the blast would hit something there. It
			// returns false only when the mid cube's config has IsBlockBlast, and true in every
			// other case, including tiles that are not normal and tiles already in
			// AllBlastListForCheck.
			GenericBoardTileData currentTile = boardData.TileList[y][x];

			if ( !(currentTile is NormalBoardTile))
			{
				return true;
			}

			if ( AllBlastListForCheck.Contains(currentTile) )
			{
				return true;
			}

			// With no mid cube, the tile is added for a blast-destroyable bottom cube, for a tile
			// bomb, or for any wall around it. These cases are checked in that order.
			if ( currentTile.GetCubeData(TileLayer.Mid) == null )
			{
				if ( currentTile.GetCubeData(TileLayer.Bottom) != null )
				{
					CubeConfig bottomCube = CubeManager.inst.cubeConfigList [ currentTile.GetCubeData(TileLayer.Bottom).Type ];


					if ( bottomCube.IsDesBlast && !AllBlastListForCheck.Contains(currentTile))
					{
						explodedTiles.Add ( currentTile );
					}

				}
				else if ( currentTile.GetCubeData(TileLayer.TileBomb) != null && !AllBlastListForCheck.Contains(currentTile) )
				{
					explodedTiles.Add ( currentTile );
				}
				else if ( WallManager.CountSurroundWallsAtBoardPosition( currentTile.PositionInBoard ) > 0 && ! AllBlastListForCheck.Contains(currentTile) )
				{
					explodedTiles.Add ( currentTile );
				}
			}else{ // mid case

				GenericCube cube = currentTile.GetCubeData(TileLayer.Mid);

				CubeType cubeType = cube.Type;
				CubeConfig config = CubeManager.inst.cubeConfigList[cubeType];

				// Example: a cube whose config has both IsDesBlast and IsBlockBlast is added and
				// returns false; one with IsDesBlast only is added and returns true.
				if ( config.IsDesBlast && !AllBlastListForCheck.Contains(currentTile) )
				{
					explodedTiles.Add ( currentTile );
					return !config.IsBlockBlast;
				}

				// A blocking cube that a blast cannot destroy is still added to explodedTiles, and
				// it returns false.
				if ( config.IsBlockBlast )
				{
					explodedTiles.Add ( currentTile );
					return false;
				}

			}
			// end mid case

			return true;
		}

	}


}

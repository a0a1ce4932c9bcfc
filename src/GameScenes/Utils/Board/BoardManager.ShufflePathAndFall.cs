/*
 * Shuffles the board's movable cubes, draws and trims line sprites along PathList, decides whether
 * a tile may join that path, and runs the per-frame fall, slide, flying-cube, portal and
 * cube-message steps. UpdateCubeFall hands moveTileCallback and getTileFeatureCallback to
 * gameBoard's fall and slide calculations. moveTileCallback queues each moved cube in cubeAnimList
 * so CheckCubeAnimDrop can play a landing sound once its transition stops. UpdateCubeFall also
 * keeps the frame and time counters that IsWaitingForCubeFall reads. ReplaceBeachBall reads the
 * per-column rows that InitialiseCubeDropPoint records, so that method has to run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using PathologicalGames;
using JsonFx.Json;

using GameScenes.Data;
using GameScenes.Data.Board;
using GameScenes.Data.GameObject.Cubes;
using GameScenes.Data.GameObject.Portal;
using GameScenes.Utils.GameObject;

using Random = UnityEngine.Random;

namespace GameScenes.Utils.Board
{


	public partial class BoardManager : MonoBehaviour
	{
		/// <summary>
		/// Highest CubeType value, as an int, that the shuffle moves; any type above it stays where
		/// it is.
		/// </summary>
		private const int LastShuffleCubeTypeIndex = 18;
		/// <summary>
		/// Highest CubeType value whose enum name is played as the path line's animation clip.
		/// </summary>
		private const int LastColorCubeTypeIndex = 6;
		/// <summary>
		/// Played by CheckCubeAnimDrop when more than three cubes finish moving in the same call.
		/// </summary>
		private const int DropCallSoundId = 3007;
		/// <summary>
		/// Played by CheckCubeAnimDrop when one to three cubes finish moving in the same call.
		/// </summary>
		private const int DropSoundId = 3008;
		/// <summary>
		/// Built on first use in UpdateObjectiveGem and then reused; being static, all BoardManager
		/// instances share it.
		/// </summary>
		private static MathUtils.EaseEquation easeInSine;


		/*Shuffle*/
		public IEnumerator ShuffleCubesInBoard(){

			if(boardData == null)
			{
				yield break;
			}

			// Holds the final type for every tile that takes part, whether its cube is covered or
			// not, keyed by board position.
			Dictionary<Vector2,CubeType> reShuffleList = new Dictionary<Vector2, CubeType>();
			List<CubeType> tempCubes = new List<CubeType>();
			List<Vector2> tempPos = new List<Vector2>();
			foreach(GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
			{
				if(!(gameTile.UserData is NormalBoardTile))
				{
					continue;
				}
				NormalBoardTile tile = ((NormalBoardTile)gameTile.UserData);
				GenericCube midLayerCube = tile.GetCubeData(TileLayer.Mid);
				if(midLayerCube == null){
					continue;
				}
				if((int)midLayerCube.Type > LastShuffleCubeTypeIndex || CubeManager.IsTimeBomb(midLayerCube.Type)){
					continue;
				}
				// Only uncovered cubes go into the pool that gets shuffled. Covered cubes are
				// recorded with their current type, so they keep it.
				if(tile.GetCubeData(TileLayer.Top) == null)
				{
					tempPos.Add(tile.PositionInBoard);
					tempCubes.Add(midLayerCube.Type);
				}
				else
				{
					reShuffleList.Add(new Vector2(gameTile.X,gameTile.Y),midLayerCube.Type);
				}
			}
			// Draws without replacement, and tempCubes shrinks by one on each pass. With three
			// uncovered cubes of types A, B, C, the first draw picks from 3, the next from 2, and
			// the last takes the one left, so the multiset of types is kept.
			System.Random rand = new System.Random();
			foreach(Vector2 pos in tempPos)
			{
				int num = rand.Next(tempCubes.Count);
				boardData.TileList[(int)pos.y][(int)pos.x].GetCubeData(TileLayer.Mid).Type = tempCubes[num];
				tempCubes.RemoveAt(num);
			}
			// The types were changed in place above, so this pass copies the already-shuffled type
			// of every eligible tile into reShuffleList. It overwrites the entries the first pass
			// added for covered tiles.
			foreach(GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
			{
				if(!(gameTile.UserData is NormalBoardTile))
				{
					continue;
				}
				NormalBoardTile tile = ((NormalBoardTile)gameTile.UserData);
				GenericCube midLayerCube = tile.GetCubeData(TileLayer.Mid);
				if(midLayerCube == null){
					continue;
				}
				if((int)midLayerCube.Type <= LastShuffleCubeTypeIndex && !CubeManager.IsTimeBomb(midLayerCube.Type)){
					reShuffleList[tile.PositionInBoard] = midLayerCube.Type;
					continue;
				}
			}
			float delayTime = 0;
			/*Remove Cube*/
			foreach(GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByColumn())
			{
				if(!reShuffleList.ContainsKey(gameTile.UserData.PositionInBoard))
				{
					continue;
				}
				NormalBoardTile tile = ((NormalBoardTile)gameTile.UserData);
				GenericCube midLayerCube = tile.GetCubeData(TileLayer.Mid);
				if(tile.GetCubeData(TileLayer.Top) == null){
					CubeManager.inst.DeSpawnCube(midLayerCube);
				}
				// delayTime adds up the frames spent on the removal and respawn animation, so the
				// wait below only covers what is left of two seconds.
				delayTime+= Time.deltaTime;
				yield return 0;
			}
			foreach(GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByColumn())
			{
				if(!reShuffleList.ContainsKey(gameTile.UserData.PositionInBoard))
				{
					continue;
				}
				NormalBoardTile tile = ((NormalBoardTile)gameTile.UserData);
				if(tile.GetCubeData(TileLayer.Top) == null){
					CubeManager.inst.SpawnCubeInTile(reShuffleList[tile.PositionInBoard],tile);
				}
				else{
					tile.GetCubeData(TileLayer.Mid).Type = reShuffleList[tile.PositionInBoard];
				}
				delayTime+= Time.deltaTime;
				yield return 0;
			}
			// Adds 0.1 for each wait, not the real time passed. With 0.48 already counted, 16
			// waits are needed before the loop ends at 2.08.
			while(delayTime < 2f){
				delayTime+=0.1f;
				yield return new WaitForSeconds(0.1f);
			}
			/*Go Back To Game*/
			MessageData msg = new MessageData();
			msg.To = (int)SceneStateManager.SceneStateType.GameManager;
			msg.From = (int)SceneStateManager.SceneStateType.GameManager;
			msg.EventType = (int)GAMESCENEMANAGER_EVENT_TYPE.RESUME;
			SceneManager.inst.PushMessageData(msg);
		}
		private void DrawConnectionLine()
		{
			// pathPool is created on the first call and parented under the shared 05_LinePath
			// object. Later calls reuse it and only reset the parent's scale.
			Transform shareParent = UnityEngine.GameObject.Find("05_LinePath").transform;
			if(pathPool == null)
			{
				pathPool = PoolManager.Pools["LinePath"];
				pathPool.transform.parent = shareParent;
				pathPool.transform.localScale = Vector3.one;
			}
			shareParent.localScale = new Vector3(shareScale,shareScale,1);
			for(int i = 0; i < PathList.Count; i++){
				// The last tile has no next tile to point at. Tiles that already have a segment
				// are skipped, so calling this again after the path grows only adds the new
				// segments.
				if(!(PathList[i] is NormalBoardTile) || PathList[i].LineConnectObject != null || i >= PathList.Count - 1) {
					continue;
				}
				Transform pathObject = pathPool.Spawn(LinePrefab,new Vector3(PathList[i].TileSceneObject.position.x,PathList[i].TileSceneObject.position.y, 6),Quaternion.identity);
				pathObject.parent = shareParent;
				pathObject.position = new Vector3(pathObject.position.x, pathObject.position.y, linePathZPos);
				tk2dAnimatedSprite pathAnimatedSprite = pathObject.GetComponent<tk2dAnimatedSprite>();
				if(pathAnimatedSprite != null)
				{
					// A result of -1 plays "Rainbow". A value from 0 to LastColorCubeTypeIndex
					// plays the clip named after that CubeType. Any other value leaves the
					// sprite's current clip.
					if(CheckCubeTypeInPathList() != -1 && CheckCubeTypeInPathList() <= LastColorCubeTypeIndex)
					{
						pathAnimatedSprite.Play(((CubeType)CheckCubeTypeInPathList()).ToString());
					}else if(CheckCubeTypeInPathList() == -1){
						pathAnimatedSprite.Play("Rainbow");
					}
				}
				float rotationDirection = 0;
				pathObject.localScale = Vector3.one;
				// The angle comes from the step to the next tile: for example x+1 with the same y
				// gives 0, and x-1 gives 180. A higher y on the current tile gives 90 and a lower
				// one gives 270.
				if(PathList[i].PositionInBoard.x < PathList[i+1].PositionInBoard.x)
				{
					if(PathList[i].PositionInBoard.y > PathList[i+1].PositionInBoard.y)
					{
						rotationDirection = 45;
					}else if(PathList[i].PositionInBoard.y < PathList[i+1].PositionInBoard.y)
					{
						rotationDirection = 315;
					}else
					{
						rotationDirection = 0;
					}
				}else if(PathList[i].PositionInBoard.x > PathList[i+1].PositionInBoard.x)
				{
					if(PathList[i].PositionInBoard.y > PathList[i+1].PositionInBoard.y)
					{
						rotationDirection = 135;
					}else if(PathList[i].PositionInBoard.y < PathList[i+1].PositionInBoard.y)
					{
						rotationDirection = 225;
					}else
					{
						rotationDirection = 180;
					}
				}else if(PathList[i].PositionInBoard.x == PathList[i+1].PositionInBoard.x)
				{
					if(PathList[i].PositionInBoard.y > PathList[i+1].PositionInBoard.y)
					{
						rotationDirection = 90;
					}else if(PathList[i].PositionInBoard.y < PathList[i+1].PositionInBoard.y)
					{
						rotationDirection = 270;
					}
				}
				// Only the axis-aligned angles are applied. The diagonal values 45, 135, 225 and
				// 315 leave the segment at its spawn rotation.
				if(rotationDirection == 0 || rotationDirection == 90 || rotationDirection == 180 || rotationDirection == 360 || rotationDirection == 270)
				{
					pathObject.Rotate(new Vector3(0,0,rotationDirection));
				}
				PathList[i].LineConnectObject = pathObject;

			}
		}
		private void TrimTilePathGraphicAt(GenericBoardTileData tile)
		{
			// Acts only when the given tile is second to last in the path, whose segment points at
			// the last tile, and removes just that one segment.
			if(PathList == null || PathList.Count < 2 || tile != PathList[PathList.Count-2])
			{
				return;
			}
			if(PathList[PathList.Count-2].LineConnectObject == null)
			{
				return;
			}
			pathPool.Despawn(PathList[PathList.Count-2].LineConnectObject);
			PathList[PathList.Count-2].LineConnectObject = null;
		}
		private bool CheckAddTileDataToTilePath (GenericBoardTileData tile)
		{
			if(PathList == null)
			{
				return true;
			}
			// The cast throws if the tile is not a NormalBoardTile.
			NormalBoardTile formerTile = (NormalBoardTile)tile;
			if(_currentHoldTileData != null)
			{
				// Distance in grid cells to the held tile, for example 1 for a side neighbour and
				// about 1.41 for a diagonal one. A distance of 2 or more is rejected.
				float areaOfTiles = Mathf.Sqrt(Mathf.Pow(_currentHoldTileData.PositionInBoard.x - formerTile.PositionInBoard.x,2) + Mathf.Pow(_currentHoldTileData.PositionInBoard.y - formerTile.PositionInBoard.y,2));

				if(areaOfTiles >= 2)
				{
					return false;
				}

				// The slope angle in degrees. A diagonal neighbour such as (1,1) gives 45 and is
				// rejected here, because it passed the distance check. The same position gives
				// 0/0, which is NaN, and NaN fails every comparison, so that case is rejected too.
				double atanCal = Math.Atan(((_currentHoldTileData.PositionInBoard.y-formerTile.PositionInBoard.y)/(_currentHoldTileData.PositionInBoard.x-formerTile.PositionInBoard.x)))*(180/Math.PI);
				if(atanCal != 0 && atanCal != 90 && atanCal != -90 && atanCal != 180)
				{
					return false;
				}
				if(_currentHoldTileData != null)
				{
					// A wall between the two tiles blocks the step, unless that wall is passable
					// or force-drop.
					GenericWall blockedWall = WallManager.GetWallInBetweenPosition(_currentHoldTileData.PositionInBoard,formerTile.PositionInBoard);
					if(blockedWall != null && !blockedWall.IsWallPassable()  && !blockedWall.IsForceDrop())
					{
						return false;
					}
				}
			}
			// A cube on the top layer locks the tile. An empty mid layer leaves nothing to link.
			if(tile.GetCubeData(TileLayer.Top) != null)
			{
				return false;
			}
			if(tile.GetCubeData(TileLayer.Mid) == null)
			{
				return false;
			}
			var midCube =tile.GetCubeData(TileLayer.Mid);
			if(midCube.IsNormalCube())
			{
				// A Possessed normal cube may join the path but cannot start it.
				if(PathList.Count == 0 
					&& midCube.Status == GenericCube.CubeStatus.Possessed)
					return false;

				return true;
			}
			else
			{ 
				// Blast blockers and objective cubes cannot start a path. Once the path has
				// started, the cube's config IsMovable decides whether it may join.
				if(PathList.Count == 0){
					if((midCube.Type == CubeType.BlastBlocker || CubeManager.IsObjectiveCube(midCube.Type))){
						return false;
					}
				}	
				CubeConfig cube = CubeManager.inst.cubeConfigList[midCube.Type];
				return cube.IsMovable;
			}
		}

		/// <summary>
		/// Follows the portal's pair id to its exit tile. If PortalManager returns null, .Value
		/// throws, so this must only be called for tiles with a linked portal.
		/// </summary>
		GenericBoardTileData getPortalOutTile(GenericBoardTileData tile) {
		
			GenericPortal portalData = tile.PortalData;
			
			int portalId = portalData.PortalPairId;
			
			Vector2? portalOut = PortalManager.GetPortalOutPosition(portalId);
			
			int x = (int)portalOut.Value.x;
			int y = (int)portalOut.Value.y;
			
			GenericBoardTileData portalOutTile = boardData.TileList[y][x];
			
			return portalOutTile;
		}
		
		/// <summary>
		/// For a warp, true without a move means the cube is waiting at the portal. It refuses
		/// while the cube is still animating or the exit tile's mid layer is taken.
		/// </summary>
		bool moveTileCallback(GameTile<GenericBoardTileData> tile, bool portalWarp)
		{
			if(portalWarp) {
				
				GenericCube cubeData = tile.UserData.GetCubeData(TileLayer.Mid);
				
				var moving = cubeData.transition;
				if(AnimationDriver.IsMoving(moving)){
					return false;
				}
				
				GenericBoardTileData portalOutTile = getPortalOutTile(tile.UserData);

				if(portalOutTile.GetCubeData(TileLayer.Mid) != null) {
					
					return false;
				}
				
				// The entry is already running, because updatePortalMessage set this trigger, so
				// it is not run again.
				if(cubeData.LastTriggeredAnimationTransition == "idle-portalEntry")
				{
					return true;
				}
				Animator anim = cubeData.animator;

				// The warp only runs for a cube with no animator, an idle normal cube, a blast
				// blocker or an objective cube. Other cubes still return true and are tried again
				// on a later call.
				if(anim == null || (cubeData.IsNormalCube() && cubeData.IsInIdleState())
					|| (cubeData.Type == CubeType.BlastBlocker || CubeManager.IsObjectiveCube(cubeData.Type)))
				{
					PortalIn portalIn = (PortalIn)tile.UserData.PortalData;
					portalIn.ExecutePortal(tile.UserData.PositionInBoard, cubeData);
				}			
				return true;
			}
			GenericCube cube = tile.UserData.GetCubeData(TileLayer.Mid);
			
			// Only a cube that boardData actually moved is queued in cubeAnimList, which
			// CheckCubeAnimDrop watches for the landing sound.
			if (boardData.MoveTile(tile.UserData, boardData.TileList[(int)tile.TargetY][(int)tile.TargetX])){
				cubeAnimList.Add(cube);
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Applies the same portal checks as moveTileCallback but changes nothing. Moves that are
		/// not warps are always accepted.
		/// </summary>
		bool countMoveTileCallback(GameTile<GenericBoardTileData> tile, bool portalWarp)
		{
			if(!portalWarp) {
				return true;
			}
			
			GenericCube cubeData = tile.UserData.GetCubeData(TileLayer.Mid);
			
			var moving = cubeData.transition;
			if(AnimationDriver.IsMoving(moving)){
				return false;
			}
			
			GenericBoardTileData portalOutTile = getPortalOutTile(tile.UserData);
			
			if(portalOutTile.GetCubeData(TileLayer.Mid) != null) {
				
				return false;
			}
			
			return true;
		}

		TileFeature getTileFeatureCallback(GameTile<GenericBoardTileData> tile)
		{
			GenericBoardTileData boardTile = tile.UserData;
			TileFeature tileFeature = TileFeature.None;
			// Portal flags are only read from NormalBoardTile. The cage flag and the wall flags
			// are checked on every tile type.
			if(boardTile is NormalBoardTile) {
				if(hasPortalIn((NormalBoardTile)boardTile)) {
					tileFeature = tileFeature | TileFeature.PortalIn;
				}
				if(hasPortalOut((NormalBoardTile)boardTile)) {
					tileFeature = tileFeature | TileFeature.PortalOut;
				}
			}
			if(hasCage(boardTile)) {
				tileFeature = tileFeature | TileFeature.Cage;
			}

			// A wall on any side turns on the matching flag. The flags are ORed, so one tile can
			// carry several.
			for(int i = 0; i < directionFromBoardPositions.Count; i++)
			{
				GenericWall wall = WallManager.GetWallAtDirection(boardTile.PositionInBoard,directionFromBoardPositions[i]);
				if(wall == null)
				{
					continue;
				}
				switch(directionFromBoardPositions[i])
				{
					case WallManager.DirectionFromBoardPosition.Left:
					tileFeature = tileFeature | TileFeature.WallLeft;
					break;
					
					case WallManager.DirectionFromBoardPosition.Right:
					tileFeature = tileFeature | TileFeature.WallRight;
					break;
					
					case WallManager.DirectionFromBoardPosition.Top:
					tileFeature = tileFeature | TileFeature.WallTop;
					break;
					
					case WallManager.DirectionFromBoardPosition.Buttom:
					tileFeature = tileFeature | TileFeature.WallBottom;
					break;
				}
			}
			return tileFeature;
		}

		public bool IsWaitingForCubeFall()
		{
			// Both conditions must be met before waiting ends. For example, at 0.3 seconds but
			// only 2 frames after the last move, this still returns true.
			return timeSinceLastCubeFell < 0.25f || framesSinceLastCubeFell < 3;
		}

		private void UpdateCubeFall()
		{
			var numDroped = gameBoard.CalculateCubesFall(boardData.IsBlockedTileCallback, boardData.IsMovableTileCallback, boardData.IsEmptyTileCallback, boardData.IsPassThroughTileCallback, moveTileCallback, getTileFeatureCallback);
			
			// A slide is tried only in a frame where nothing fell, so falls come first.
			if (numDroped == 0) {
				int numSlided = gameBoard.CalculateCubesSlide(boardData.IsBlockedTileSlideCallback, boardData.IsMovableTileForSlideCallback, boardData.IsEmptyTileCallback, boardData.IsPassThroughTileCallback, moveTileCallback, getTileFeatureCallback);
				
				if(numSlided == 0) {
					timeSinceLastCubeFell += Time.deltaTime;
					framesSinceLastCubeFell++;
					return;
				}
			}

			// Any fall or slide resets both counters, which keeps IsWaitingForCubeFall true.
			timeSinceLastCubeFell = 0;
			framesSinceLastCubeFell = 0;
		}
		private void UpdateFlyingCubeList()
		{
			// Finished items are collected in the toDelete lists and removed afterwards, because
			// removing them inside the foreach would throw.
			foreach(GenericCube cube in flyingCubeList)
			{
				var moving = cube.transition;
				if(!AnimationDriver.IsMoving(moving)){
					toDeleteFlyingCube.Add(cube);
					CubeType cubeType = cube.Type;
					// Time bombs are looked up by their normal cube type when finding the
					// objective goal index.
					if(CubeManager.IsTimeBomb(cubeType))
					{
						cubeType = CubeManager.ConvertTimeBombTypeToNormalCubeType(cubeType);
					}
					int runningTextIndex = getObjectiveGoalIndexInLevel(cubeType);
					GUIManager.inst.PlayTargetCubeRunnintText(runningTextIndex);
					GUIManager.inst.PlayTargetCubeCollectAnim(runningTextIndex);
				}
			}
			
			foreach(GenericCube removeCube in toDeleteFlyingCube)
			{
				CubeManager.inst.DeSpawnCube(removeCube);
				flyingCubeList.Remove(removeCube);
			}
			
			foreach(CubeBonusObject bonusObject in cubeBonusObject)
			{
				var moving = bonusObject.GetTransition();
				if(!AnimationDriver.IsMoving(moving)){
					toDeleteFlyingBonus.Add(bonusObject);
					// Each bonus adds its BonusValue to GameConstraint once, when its flight ends,
					// and is then despawned.
					GameConstraint+= bonusObject.BonusValue;
				}
			}
			
			foreach(CubeBonusObject removeBonus in toDeleteFlyingBonus)
			{
				bonusCubePool.Despawn(removeBonus.SceneObject);
				cubeBonusObject.Remove(removeBonus);
			}
			
			// These lists are fields that persist between calls, so they are emptied at the end of
			// every call.
			toDeleteFlyingCube.Clear();
			toDeleteFlyingBonus.Clear();
		}

		private void CheckCubeAnimDrop()
		{
			List<GenericCube> toDelete = new List<GenericCube>();

			bool anyCubeReached = false;
			int cubeReachCount = 0;

			foreach(GenericCube cube in cubeAnimList) {
				// Cubes that were destroyed or deactivated in mid-flight are dropped without a
				// sound.
				if(cube == null || cube.SceneObject == null || !cube.SceneObject.gameObject.activeInHierarchy || !cube.SceneObject.gameObject.activeSelf) {
					toDelete.Add(cube);
					continue;
				}
				var moving = cube.transition;
				if(AnimationDriver.IsMoving(moving)){
					continue;
				}
				toDelete.Add(cube);
				anyCubeReached = true;
				cubeReachCount++;
			}
			if(anyCubeReached) {
				// One sound per call, however many cubes land. Four landings give DropCallSoundId,
				// and one to three give DropSoundId.
				if(cubeReachCount > 3) {
					AudioManager.inst.PlaySound(DropCallSoundId, 0.0f);
				}
				else {
					AudioManager.inst.PlaySound(DropSoundId, 0.0f);
				}
			}
			
			//then remove it when you're done
			cubeAnimList = cubeAnimList.Except(toDelete).ToList();
		}
		/// <summary>
		/// Records one value per column: the row of the first NormalBoardTile met in AllTilesByRow
		/// order, or -1 if that tile is a PortalOut.
		/// </summary>
		private void InitialiseCubeDropPoint()
		{
			if(boardData == null)
			{
				return;
			}
			foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
			{
				GenericBoardTileData tileData = gameTile.UserData;
				int x = (int)gameTile.X;
				int y = (int)gameTile.Y;

				if(tileData is NormalBoardTile) {
					// Only the first entry for a column counts. Later tiles in that column are
					// skipped.
					if(cubeDropPointDictionary.ContainsKey(x)) {
						continue;
					}
					GenericPortal portalData = tileData.PortalData;
					// A normal tile with a portal that is neither PortalIn nor PortalOut adds
					// nothing, so a later tile in that column can still add its row.
					if(portalData == null || portalData is PortalIn) {
						cubeDropPointDictionary.Add(x,y);
					}
					else if(portalData is PortalOut) {
						cubeDropPointDictionary.Add(x,-1);
					}
				}
				else if(tileData is EmptyBlockBoardTile) {
					if(!cubeDropPointDictionary.ContainsKey(x)) {
						cubeDropPointDictionary.Add(x,-1);
					}
				}
				
			}
		}
		private void ReplaceBeachBall()
		{
			int beachcount = 0;
			foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
			{
				GenericBoardTileData tileData = gameTile.UserData;
				if(!(tileData is NormalBoardTile)){
					continue;
				}
				if(tileData.GetCubeData(TileLayer.Mid) == null)
				{
					continue;
				}
				if(CubeManager.IsObjectiveCube(tileData.GetCubeData(TileLayer.Mid).Type)){
					beachcount++;
				}
			}
			// Spawning happens only on DropToBottom levels.
			if(GameSceneManager.inst.CurrentLevelData.objective != TALRORALevelData.OBJECTIVE.DropToBottom)
			{
				return;
			}
			GenericBoardTileData tile = new EmptyBlockBoardTile();
			bool hasDropTile = false;
			// Only columns 0 to 5 are checked. If none of them has a usable drop row with a free
			// top layer, nothing spawns and the random loop below is never entered.
			for(int i = 0; i < 6; i++)
			{
				if(cubeDropPointDictionary.ContainsKey(i) && cubeDropPointDictionary[i] != -1
					&& boardData.TileList[cubeDropPointDictionary[i]][i].GetCubeData(TileLayer.Top) == null)
				{
					hasDropTile = true;
					break;
				}
			}
			if(!hasDropTile)
			{
				return;
			}
            while (true)
            {
                // Picks a column from 0 to 5 at random. At least one of those columns has a
                // drop point that is not -1 with a free top layer, so the loop ends.
                int key = Random.Range(0, 6);
                if (cubeDropPointDictionary.ContainsKey(key) && cubeDropPointDictionary[key] != -1)
                {
                    int y = cubeDropPointDictionary[key];
                    tile = boardData.TileList[y][key];
                    if (tile.GetCubeData(TileLayer.Top) == null)
                    {
                        break;
                    }
                }
            }
			// Any cube already at the drop point is despawned and replaced with ObjectiveGem1, and
			// the spawn is recorded for that column.
			if(tile.GetCubeData(TileLayer.Mid) != null)
			{
				CubeManager.inst.DeSpawnCube(tile.GetCubeData(TileLayer.Mid));
			}
			CubeManager.inst.SpawnCubeInTile(CubeType.ObjectiveGem1, tile);

			DropControlUtil.AddSpawnControlCube(CubeType.ObjectiveGem1, (int)tile.PositionInBoard.x);
		}
		private void InitialiseCubeButtomPoint()
		{
			if(boardData == null)
			{
				return;
			}
			// Going from the bottom up, the first NormalBoardTile in each column gives that
			// column's lowest usable row.
			foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRowFromBottom())
			{
				GenericBoardTileData tileData = gameTile.UserData;
				if(!(tileData is NormalBoardTile))
				{
					continue;
				}
				if(cubeButtomPointDictionary.ContainsKey((int)gameTile.X))
				{
					continue;
				}
				cubeButtomPointDictionary.Add((int)gameTile.X,(int)gameTile.Y);
			}
		}
		private void UpdateObjectiveGem(GenericBoardTileData tile)
		{
			GenericCube midLayerCube = tile.GetCubeData(TileLayer.Mid);
			// Only an objective cube resting on an ObjectiveBoardTile without a portal is
			// collected.
			if(midLayerCube == null || !CubeManager.IsObjectiveCube(midLayerCube.Type) || tile.PortalData != null || !(tile is ObjectiveBoardTile))
			{
				return;
			}
			
			if( GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss ) {
				ProcessTargetCube(midLayerCube.Type);

			}

			if(boss != null &&  boss.IsObjectiveType(midLayerCube.Type))
				boss.CollectCube(midLayerCube.Type, 1);


			Transition transitionData = midLayerCube.transition;
			// The gem is sent to the fixed ShutOutYPos height and 5 units deeper in z, over
			// FallingDuration, with an ease-in sine curve.
			Vector3 targetPosition = new Vector3(tile.PositionInScene.x, ObjectiveBoardTile.ShutOutYPos, tile.PositionInScene.z+5);
			AnimationDriver.SetupMovingSprite(transitionData, targetPosition , ObjectiveBoardTile.FallingDuration, easeInSine??(easeInSine = new MathUtils.EaseEquation(MathUtils.EaseInSine)));
			StartCoroutine(ReachButtomObject(midLayerCube,midLayerCube.Type.ToString().ToLowerInvariant()));
			// The mid layer is emptied at once, while the gem is still animating, so cubes above
			// can fall into the tile.
			tile.SetCubeData(TileLayer.Mid, null);
			currentBeachballCount = 0;
		}
		private void updateCubeIdleTransition(GenericBoardTileData tile)
		{
			GenericCube cube = tile.GetCubeData(TileLayer.Mid);
			if(cube == null || cube.SceneObject == null)
			{
				return;
			}
			// tile.Update() runs for every tile with a cube object, even when a check below stops
			// the idle change.
			tile.Update();
			var moving = cube.transition;
			if(AnimationDriver.IsMoving(moving)){
				return;
			}
			// The cube being held, a cube entering a portal, and a cube just told to move all keep
			// their current animation.
			if(cube == _currentHoldCubeData){
				return;
			}
			if(cube.LastTriggeredAnimationTransition == "idle-portalEntry")
			{
				return;
			}
			if(cube.LastTriggeredAnimationTransition == "move")
			{
				return;
			}
			if(cube.IsNormalCube() && !cube.CanTransitionToIdle())
			{
				return;
			}
			if(cube.IsInIdleStateForAll())
			{
				return;
			}
			// Reached only when the cube is still, free, and not already idle on every layer.
			cube.SetGameobjectMainState(ObjectState.ActiveIdle,this);
		}
		private void updatePortalMessage(GenericBoardTileData tile)
		{
			// Only WarpOut messages are handled. The whole list is cleared afterwards, so each
			// message is processed once.
			if( tile.PortalData == null)
			{
				return;
			}
			GenericCube cubeData = tile.GetCubeData(TileLayer.Mid);
			List<MessageData> outputMessageList =tile.PortalData.OutputMessageList;
			foreach(MessageData messageData in outputMessageList)
			{
				if(messageData.EventType == (int)GenericPortal.PortalEventType.WarpOut)
				{
					List<object> msg = messageData.Data;
					// Data[1] holds the id of the portal exit.
					int PortalOutId = Convert.ToInt32(msg[1]);
					// Both conditions must hold: the exit has a position, and WarpCubeOut
					// succeeds.
					if(PortalManager.GetPortalOutPosition(PortalOutId) != null)
					if(PortalManager.WarpCubeOut(boardData.TileList,PortalOutId,messageData))
					{
						boardMessageData.AddRange(PortalManager.OutputMessageList);
						
						PortalIn portalIn = (PortalIn)tile.PortalData;
						portalIn.PlayEntryAnimation();
						
						cubeData.ResetGameObjectStateToIdle(0);
						
						if(cubeData.IsNormalCube() || cubeData.Type == CubeType.BlastBlocker)
						{
							// This trigger is the one that moveTileCallback and
							// updateCubeIdleTransition check to avoid running the entry twice.
							cubeData.TriggerAnimationTransition("idle-portalEntry");
						}
					}
					
					// Runs for every WarpOut message, whether or not the warp succeeded.
					PortalManager.ClearMessageData();
				}
			}
			tile.PortalData.OutputMessageList.Clear();
		}
		private void updateCubeMessage(NormalBoardTile tile)
		{
			foreach(TileLayer layer in allTileLayers)
			{ 
				GenericCube cubeData = tile.GetCubeData(layer);
				if(cubeData == null){
					continue;
				}
				List<MessageData> listOutputMessage = cubeData.OutputMessageList;
				
				if(listOutputMessage == null)
				{
					continue;
				}
				bool needResetMessageList = false;
				foreach(MessageData messData in listOutputMessage){
					// The cube is read again for each message, because an earlier
					// DirectDestroyCube may have removed it, which ends the loop.
					cubeData = tile.GetCubeData(layer); 
					if(cubeData == null) {
						break;
					}
					switch(messData.EventType){
						case (int)GenericCube.CubeEventType.DirectDestroyCube:
							// A regrown cage on the top layer is deactivated, not destroyed, and
							// its message list is then reset.
							if(layer == TileLayer.Top && RegrowCageManager.GetInstance().IsTopLayerIsRegrownCage(tile.PositionInBoard))
							{
								RegrowCageManager.GetInstance().DeactivateRegrowCage(tile.PositionInBoard);
								needResetMessageList = true;
							}else
							{
								AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.DestroyCubes, cubeData.Type.ToString());
							
								// A Possessed cube still counts toward the DestroyCubes
								// achievement event but stays on the board.
								if(cubeData.Status != GenericCube.CubeStatus.Possessed)
									destroyCubeInBoardTile(ref cubeData,ref tile,layer);
							}
							break;
					}
				}
				if(needResetMessageList)
				{
					cubeData.ResetOutputMessageList();
				}
			}
		}
	}

}

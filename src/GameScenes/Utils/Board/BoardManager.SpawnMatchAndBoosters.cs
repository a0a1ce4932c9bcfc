/*
 * Refills board columns with falling cubes, collects match runs, keeps time bomb values and starts
 * in-game boosters. Spawned cubes are placed in the tile data at once and tracked in cubeAnimList
 * while they fall, and canCheckForCombination waits until that list is empty and every delay flag
 * is clear. A booster starts in activateBoosterToBoard, which checks the target tile and calls
 * BoosterManager.UseBooster with a purchase callback. On success, that callback builds a booster
 * object from this class's delegates. Those delegates play effects through SFXManager and register
 * the middle-state callback that does the board change once an effect reaches that state.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using GameScenes.Data.Board;
using GameScenes.Data.GameObject.Cubes;
using GameScenes.Data.Board.Interface;

namespace GameScenes.Utils.Board
{
public partial class BoardManager : MonoBehaviour {
	
	#region Functions.
	
	/// <summary>
	/// Fills one column: every tile is placed in the column of tiles[0], and the pool is popped
	/// once for tiles.Count types.
	/// </summary>
	private void spawnNewCubesCallback(List<GameTile<GenericBoardTileData>> tiles)
	{
		int spawningIndex = 0;
		
		// Reverses the caller's list in place, so the first tile processed gets the first popped
		// type and the smallest drop offset.
		tiles.Reverse();
		
		if (tiles.Count == 0)
			return;
		
		int x = (int)tiles[0].X;
		List<CubeType> typeListToSpawn = boardData.PopCubesFromCubePool(x, tiles.Count);
		
		// For DropToBottom and DefeatBoss objectives, DropControlUtil.GetCubeList replaces the
		// popped list for this column.
		if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DropToBottom || GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
		{
			List<CubeType> typeListToSpawnAfterChange = DropControlUtil.GetCubeList(typeListToSpawn, x);
			typeListToSpawn = typeListToSpawnAfterChange;
		}
			
		
		foreach (var tile in tiles)
		{
			var i = (int)tile.X;
			var j = (int)tile.Y;
			
			// The list works as a queue: the head is used here and removed below, so it needs at
			// least one type per tile.
			CubeType cubeType = typeListToSpawn[0];
			
			spawningIndex++;
			// spawningIndex counts from 1, so each later cube starts one tile higher: with j=3 it
			// gives 4 tile sizes for the first cube and, for a second tile at j=2, also 4 tile
			// sizes.
			float dropCubeY = Main.BOARD_TILESIZE * ( j + spawningIndex);
			GenericCube cube = CubeManager.inst.SpawnCubeForDropAtDropPoint(cubeType, new Vector2(i, j), dropCubeY);
			Transition transition = cube.transition;
			// The target keeps the tile's scene x and moves down by exactly the drop offset that
			// was added at spawn.
			Vector3 targetPosition = new Vector3(boardData.TileList[j][i].PositionInScene.x, cube.PositionInScene.y - dropCubeY, cube.PositionInScene.z);
			float distanceY = cube.SceneObject.localPosition.y - targetPosition.y;
			float duration = PhysicsUtil.GetTimeFromDistanceForCubeMove(distanceY);
			AnimationDriver.SetupMovingSprite(transition, targetPosition, duration, Mathf.Lerp);
			// canCheckForCombination refuses to check matches while this list has any entry.
			cubeAnimList.Add(cube);
	
			// The tile data gets the cube at once, before its fall animation ends.
			boardData.TileList[j][i].SetCubeData(TileLayer.Mid, cube);
			typeListToSpawn.RemoveAt(0);
			// Bonus values are set only in TimeAttack levels and not during BonusTime.
			if (GameSceneManager.inst.CurrentLevelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack && GameSceneManager.inst.GameSceneCurrentState != GameSceneState.BonusTime)
			{
				cube.SetBonusValue(boardData.GetBonusValue(cube.Type));
			}
		}	
	}
	
	private void countCubeSpawnCallback(List<GameTile<GenericBoardTileData>> tiles)
	{
		// Adds to cubeSpawnCount and never resets it, so the caller decides where counting starts.
		cubeSpawnCount += tiles.Count;
	}
		
	/// <summary>
	/// Reads the Mid cube without a null check and returns its type as an int. A time bomb is
	/// mapped to its normal cube type, so it gives the same value as that normal cube.
	/// </summary>
	private int getCubeTypeCallback(GameTile<GenericBoardTileData> tile)
	{
		CubeType cubeType = tile.UserData.GetCubeData(TileLayer.Mid).Type;
		
		if (CubeManager.IsTimeBomb(cubeType))
			cubeType = CubeManager.ConvertTimeBombTypeToNormalCubeType(cubeType);
		
		return (((int)cubeType));
	}	
	
	/// <summary>
	/// Validate only when there is a time bomb cube (TimeBomb1, TimeBomb2 or TimeBomb3).
	/// If the value of the time bomb cube reaches zero then return true.
	/// If all the time bomb cubes' value are postive then return false.
	/// </summary>
	/// <returns><c>true</c>, if one of the time bomb cubes' value reach zero, <c>false</c> otherwise.</returns>
	public bool IsTimeBombExploding()
	{
		// When TimeBombCountDown is zero the board is not scanned and no explosion is reported.
		if (CubeManager.inst.TimeBombCountDown == 0)
			return false;
		
		foreach (var tile in gameBoard.AllTilesByRow())
		{
			GenericBoardTileData boardTileData = tile.UserData;
			
			if (!(boardTileData is NormalBoardTile))
				continue;
			GenericCube cube = boardTileData.GetCubeData(TileLayer.Mid);
			
			if (cube == null)
				continue;
			
			if (!CubeManager.IsTimeBomb(cube.Type))
				continue;
			
			// Returns at the first bomb with value zero, so only one achievement event is sent per
			// call even if several bombs reach zero.
			if (cube.BombValue == 0)
			{
				AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.TimeBombTrigger, "1");
				return true;
			}
				
		}
		return false;
	}
	
	/// <summary>
	/// Uses the same filter as the other time bomb loops: NormalBoardTile, a non-null Mid cube and
	/// a time bomb type. updateText is passed through to each cube.
	/// </summary>
	private void DecrementTimeBombValues(bool updateText=true)
	{
		foreach (var tile in gameBoard.AllTilesByRow())
		{
			GenericBoardTileData boardTileData = tile.UserData;
			
			if (!(boardTileData is NormalBoardTile))
				continue;
			
			GenericCube cube = boardTileData.GetCubeData(TileLayer.Mid);
			if (cube == null)
				continue;
			
			if (!CubeManager.IsTimeBomb(cube.Type))
				continue;
			
			cube.DecrementBombValue(updateText);
		}
	}
	
	private void UpdateTimeBombText()
	{
		foreach (var tile in gameBoard.AllTilesByRow())
		{
			GenericBoardTileData boardTileData = tile.UserData;
			
			if (!(boardTileData is NormalBoardTile))
				continue;
			
			GenericCube cube = boardTileData.GetCubeData(TileLayer.Mid);
			if (cube == null)
				continue;
			
			if (!CubeManager.IsTimeBomb(cube.Type))
				continue;
			
			cube.UpdateTimeBombText();
		}
	}
	
	/// <summary>
	/// Adds toAdd to the value of every time bomb on a normal tile.
	/// </summary>
	public void AddTimeBombValues(int toAdd)
	{
		foreach (var tile in gameBoard.AllTilesByRow())
		{
			GenericBoardTileData boardTileData = tile.UserData;
			
			if (!(boardTileData is NormalBoardTile))
				continue;
			GenericCube cube = boardTileData.GetCubeData(TileLayer.Mid);
			
			if (cube == null)
				continue;
			
			if (!CubeManager.IsTimeBomb(cube.Type))
				continue;
			cube.AddBombValue(toAdd);
		}
	}
	
	/// <summary>
	/// Check match only after all data is done and no game board tile has any pending change or animation.
	/// </summary>
	private bool canCheckForCombination()
	{
		// All five must hold: no bomb sequence delay, no falling cubes, both spawn delays clear,
		// no cube moving and an empty revert path line.
		return !isDelayForBombSequence && cubeAnimList.Count == 0 && canSpawnNewCubes() && !CheckAllCubeIsMoving() && (_revertPathLine.Count == 0);
	}
	
	private void processMatchCallback(GameTile<GenericBoardTileData> startTile, int matchCount, int xDir, int yDir)
	{
		
		// Runs shorter than three are dropped, so only runs of 3 or more become combinations.
		if (matchCount < 3)
		{
			return;
		}
		
		// CombinationData is assigned field by field without new, so every field must be set
		// before the Add call. For example, a run of 4 starting at (2,5) with xDir 1 and yDir 0 is
		// stored with those exact values.
		CombinationData combinationData;
		
		combinationData.x = (int)startTile.X;
		combinationData.y = (int)startTile.Y;
		combinationData.xDir = xDir;
		combinationData.yDir = yDir;
		combinationData.count = matchCount;
		
		combinationList.Add(combinationData);
	}
	
	private void countMatchCallback(GameTile<GenericBoardTileData> startTile, int matchCount, int xDir, int yDir)
	{
		// Uses the same threshold as processMatchCallback, but only counts runs instead of storing
		// them.
		if (matchCount < 3)
		{
			return;
		}
		
		combinationCount++;
	}
	
	private void updateAnimationTransitionInfo()
	{
		foreach (var tile in gameBoard.AllTilesByRow())
		{
			GenericBoardTileData boardTileData = tile.UserData;
			
			// Tiles without any cube data are skipped before their layers are looked at.
			if (!boardTileData.HasCubeData())
				continue;
			
			foreach (GenericCube cube in boardTileData.CubesData())
			{
				if (cube == null)
					continue;
				
				// Only normal cubes and BlastBlocker cubes refresh their transition info, and null
				// layer slots are skipped.
				if ( !(cube.IsNormalCube() || cube.Type == CubeType.BlastBlocker ))
					continue;
				
				cube.UpdateAnimationTransitionInfo();
			}
		}
	}
	
	private void updatePortalData()
	{
		foreach (var tile in gameBoard.AllTilesByRow())
		{
			GenericBoardTileData boardTileData = tile.UserData;
			// Tiles without PortalData are skipped, and every portal is updated once per pass.
			if (boardTileData.PortalData == null)
				continue;
			
			boardTileData.PortalData.Update();
		}
	}
	
	private bool canSpawnNewCubes()
	{
		// New cubes may spawn only when both the path line delay and the beach ball delay are
		// clear.
		return !isDelayAfterDestroyPathLine && !isDelayBeachBallDrop;
	}
	
	#endregion
	
	public bool IsBoosterTriggered() {
		return isBoosterTrigger;
	}
	
	private bool activateBoosterToBoard(Vector2 positionInBoard) {
		
		// returnResult is captured by the purchase callbacks, so it is true on return only if a
		// successful callback has already run.
		bool returnResult = false;

		// Boosters are refused while one is triggered or while the no-time-limit booster is
		// active.
		if (BoosterManager.inst.CurrentActiveIngameBooster != null && !isBoosterTrigger && !isNoTimeLimitBoosterUsed) {
			
			// The target is set before the tile checks, so a tap that is then rejected still
			// updates BoosterTargetBoardPosition.
			BoosterManager.inst.SetTargetForInGameBooster(positionInBoard);
			GenericBoardTileData tile = boardData.TileList[(int)positionInBoard.y][(int)positionInBoard.x];
			// A boss cube in Mid rejects every booster type, NoTimeLimitation included.
			if(tile.GetCubeData(TileLayer.Mid)!=null && CubeManager.IsBossCube(tile.GetCubeData(TileLayer.Mid).Type))
				return returnResult;

			switch(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType) {
				case BoosterTypeDef.ShuffleBoard:
					AnalyticsHelper.getInstance().SelectItem(AnalyticsHelper.ItemType.Shuffle);
					// Shuffle needs a Mid cube with an empty Top layer. Immovable, BlastBlocker
					// and objective cubes return false, and any other failed condition just falls
					// through to break.
					if (tile.GetCubeData(TileLayer.Mid) != null && tile.GetCubeData(TileLayer.Top) == null)
					{
						if((tile.GetCubeData(TileLayer.Mid) != null && !CubeManager.inst.cubeConfigList[tile.GetCubeData(TileLayer.Mid).Type].IsMovable) 
							|| tile.GetCubeData(TileLayer.Mid).Type == CubeType.BlastBlocker || CubeManager.IsObjectiveCube(tile.GetCubeData(TileLayer.Mid).Type)){
							return returnResult;
						}	
						BoosterManager.inst.UseBooster(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType, (bool purchaseSuccessful) => {
							if (purchaseSuccessful) {
								AnalyticsHelper.getInstance().GetItem(AnalyticsHelper.ItemType.Shuffle);
								AnalyticsHelper.getInstance().AddPowerUpUsed(AnalyticsHelper.ItemType.Shuffle.ToString());

								// Takes a snapshot of the types of all moveable cubes at purchase
								// time for ShuffleBooster.
								var cubeTypeInBoard =
									from m in boardData.GetAllMoveableCubeInBoard()
									select m.Type;
								List<CubeType> cubeTypeList = cubeTypeInBoard.ToList();	
		
								currentBooster = new ShuffleBooster(
									boardData.GetTotalMoveableCubeInBoard
									, clearAllExternalDataForRemoveColorCubeBoosterCallBack
									, BoosterManager.inst.BoosterTargetBoardPosition
									, playShuffleCubeWarpOutCubeBoosterAnimation
									, cubeTypeList
									, playWarpinSpawnCubeForShuffleBoardBooster
									, bindWarpInSpawnCubeCallBack
									, isBoosterFXStillInPlayList
									, this);
		
								isBoosterTrigger = true;
								AudioManager.inst.PlaySound(AudioManager.Sfx.Board_BoosterShuffle);
								returnResult = true;
								AnalyticsHelper.getInstance().WeeklyBoosterUse(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType.ToString());
							} else {
								// A failed purchase re-enables all boosters and clears the pending
								// auto path line.
								BoosterManager.inst.EnableAllBooster();
								_newAutoPathLine.Clear();
							}
						}, Analytics.ScreenType.GameScreen);
					}
					break;
				case BoosterTypeDef.DestroyObject:
					AnalyticsHelper.getInstance().SelectItem(AnalyticsHelper.ItemType.RemoveObj);
					// Accepts a tile with either a Mid or a Top cube.
					if (tile.GetCubeData(TileLayer.Mid) != null || tile.GetCubeData(TileLayer.Top) != null)
					{
						// A Top-only tile has no Mid type to check, so it is accepted as it is.
						if(tile.GetCubeData(TileLayer.Mid) == null || !CubeManager.IsObjectiveCube(tile.GetCubeData(TileLayer.Mid).Type))
						{
						BoosterManager.inst.UseBooster(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType, (bool purchaseSuccessful) => {
							if (purchaseSuccessful) {
								currentBooster = new DestroyObjectBooster(checkIsBoosterAnimationIsDone, playDestroyObjectBoosterAnimation, BoosterManager.inst.BoosterTargetBoardPosition);
								isBoosterTrigger = true;
								AnalyticsHelper.getInstance().GetItem(AnalyticsHelper.ItemType.RemoveObj);
								AnalyticsHelper.getInstance().AddPowerUpUsed(AnalyticsHelper.ItemType.RemoveObj.ToString());
								AudioManager.inst.PlaySound(AudioManager.Sfx.Board_BoosterRemoveObject);
								returnResult = true;
								AnalyticsHelper.getInstance().WeeklyBoosterUse(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType.ToString());
							} else {
								BoosterManager.inst.EnableAllBooster();
								_newAutoPathLine.Clear();
							}
						}, Analytics.ScreenType.GameScreen);
						}
					}
					
					break;
				case BoosterTypeDef.RemoveColorCube:
					AnalyticsHelper.getInstance().SelectItem(AnalyticsHelper.ItemType.RemoveObjType);
					if (tile.GetCubeData(TileLayer.Mid) != null || tile.GetCubeData(TileLayer.Top) != null)
					{
						
						// Unlike DestroyObject, a tile with no Mid cube is rejected here, and so
						// are immovable, BlastBlocker and objective Mid cubes.
						if((tile.GetCubeData(TileLayer.Mid) == null || !CubeManager.inst.cubeConfigList[tile.GetCubeData(TileLayer.Mid).Type].IsMovable) 
							|| tile.GetCubeData(TileLayer.Mid).Type == CubeType.BlastBlocker || CubeManager.IsObjectiveCube(tile.GetCubeData(TileLayer.Mid).Type)){
							return returnResult;
						}	
						BoosterManager.inst.UseBooster(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType, (bool purchaseSuccessful) => {
							if (purchaseSuccessful) {
								// The colour to remove is read from the tile's Mid layer when the
								// callback runs, not when the tile was checked.
								currentBooster = new RemoveColorCube(clearAllExternalDataForRemoveColorCubeBoosterCallBack, boardData.GetAllPositionInBoardForCubeType
								, playRemoveColorCubeBoosterAnimation, BoosterManager.inst.BoosterTargetBoardPosition, tile.GetCubeData(TileLayer.Mid).Type,this);
								isBoosterTrigger = true;
								AnalyticsHelper.getInstance().GetItem(AnalyticsHelper.ItemType.RemoveObjType);
								AnalyticsHelper.getInstance().AddPowerUpUsed(AnalyticsHelper.ItemType.RemoveObjType.ToString());
								AudioManager.inst.PlaySound(AudioManager.Sfx.Board_BoosterRemoveColor);
								returnResult = true;
								AnalyticsHelper.getInstance().WeeklyBoosterUse(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType.ToString());
							} else {
								BoosterManager.inst.EnableAllBooster();
								_newAutoPathLine.Clear();
							}
						}, Analytics.ScreenType.GameScreen);
					}
					break;
				// No tile check applies past the boss guard, so any tile starts this booster.
				case BoosterTypeDef.NoTimeLimitation:
					AnalyticsHelper.getInstance().SelectItem(AnalyticsHelper.ItemType.TimeStop);
					BoosterManager.inst.UseBooster(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType, (bool purchaseSuccessful) => {
						if (purchaseSuccessful) {
							currentBooster = new NoTimeLimitation();
							isBoosterTrigger = true;
							GUIManager.inst.ShowFreezeTimeBar(true);
							activateNoTimeLimitBooster();
							AnalyticsHelper.getInstance().GetItem(AnalyticsHelper.ItemType.TimeStop);
							AnalyticsHelper.getInstance().AddPowerUpUsed(AnalyticsHelper.ItemType.TimeStop.ToString());
							AudioManager.inst.PlaySound(AudioManager.Sfx.Board_BoosterNoTimeLimit);
							returnResult = true;
							// isBoosterTrigger is set and then cleared in the same callback, so
							// later taps are blocked by isNoTimeLimitBoosterUsed instead.
							isBoosterTrigger = false;
							Input.ResetInputAxes();
							_newAutoPathLine.Clear();
							GUIManager.inst.ForceStopHourGlass();
							AnalyticsHelper.getInstance().WeeklyBoosterUse(BoosterManager.inst.CurrentActiveIngameBooster.BoosterType.ToString());
						} else {
							BoosterManager.inst.EnableAllBooster();
							_newAutoPathLine.Clear();
						}
					}, Analytics.ScreenType.GameScreen);
					break;
				default:
					break;
			}
		}
		
		
		return returnResult;
	}
	
	private void activateNoTimeLimitBooster() {
		// Sets currentMoveLimitation to -1. deActivateNoTimeLimitBooster restores it from
		// defaultLevelMoveLimitation.
		currentMoveLimitation = -1;
		isNoTimeLimitBoosterUsed = true;
		GUIManager.inst.ForceHideBoosterIcon();
	}
	
	private void deActivateNoTimeLimitBooster() {
		
		// The UI and limits are restored only if the booster was active, but the flag is cleared
		// on every call.
		if (isNoTimeLimitBoosterUsed) {
			
			GUIManager.inst.ForceShowBoosterIcon();
			currentMoveLimitation = defaultLevelMoveLimitation;
			GUIManager.inst.ShowFreezeTimeBar(false);
			isBoosterTrigger = false;
			GUIManager.inst.ForceShowBoosterIcon();
			BoosterManager.inst.EnableAllBooster();
		}
		
		isNoTimeLimitBoosterUsed = false;
	}
	
	private bool checkIsBoosterAnimationIsDone(Vector2 positionInScene, BOOSTER_FX_TYPE boosterType) {
		// Asks SFXManager whether a booster effect of this type is playing in its middle state at
		// the given point.
		return SFXManager.inst.IsBoosterEffectIsPlayingInMiddleState(boosterType, positionInScene.x, positionInScene.y);
	}
	
	
	private Vector2 playDestroyObjectBoosterAnimation(BOOSTER_FX_TYPE boosterType, Vector2 positionInBoard) {
		int xpos = (int)positionInBoard.x;
		int ypos = (int)positionInBoard.y;
		GenericBoardTileData tile = boardData.TileList[ypos][xpos];
		// Returns (-1,-1) when both Mid and Top are empty. Otherwise it returns the tile's world
		// position after starting the effect.
		if (tile.GetCubeData(TileLayer.Mid) == null && tile.GetCubeData(TileLayer.Top) == null)
			return new Vector2(-1, -1);
		
		Transform tileTransform = tile.TileSceneObject.transform;
		// The middle-state callback is registered before the effect plays, so it is in place when
		// that state is reached.
		SFXManager.inst.SetupMiddleStateBoosterCallBack(destroyObjBoosterFXCallBack);
		
		SFXManager.inst.PlayBoosterFX(boosterType, tileTransform.position.x, tileTransform.position.y, positionInBoard, 1.0f, CubeType.None);
		return tileTransform.position;
	}
	

	private void destroyObjBoosterFXCallBack(BOOSTER_FX_TYPE boosterType, Vector2 targetPositionInBoard, CubeType cubeType) {
		// All SFX callbacks are unbound before the tile is cleared, so this callback does its work
		// once for one effect.
		SFXManager.inst.UnbindAllCallBack();
		destroyAllObjectInsideTile(targetPositionInBoard);
	}
	
	private System.Collections.IEnumerator playRemoveColorCubeBoosterAnimation(BOOSTER_FX_TYPE boosterType, Vector2 positionInBoard) {
		int xpos = (int)positionInBoard.x;
		int ypos = (int)positionInBoard.y;
		List<Vector2> result = new List<Vector2>();
		GenericBoardTileData tile = boardData.TileList[ypos][xpos];

		// The callback is bound even when the tile is empty and the coroutine ends at once.
		SFXManager.inst.SetupMiddleStateBoosterCallBack(removeColorCubeBoosterFXCallBack);
		
		if (tile.GetCubeData(TileLayer.Mid) == null && tile.GetCubeData(TileLayer.Top) == null)
			yield break;
		result = boardData.GetAllPositionInBoardForCubeType(tile.GetCubeData(TileLayer.Mid).Type);
		// Tiles of the same type are played in random order with 0.1s between them: 5 matching
		// tiles take 0.5s in all. Positions whose Mid cube is already gone are skipped without a
		// wait.
		List<int> randdomIndex = RandomUtil.GenerateRandomIndexList(result.Count);
		foreach (var index in randdomIndex)
		{
			GenericCube cubeLayer = boardData.TileList[(int)result[index].y][(int)result[index].x].GetCubeData(TileLayer.Mid);
			if (cubeLayer != null) {
				SFXManager.inst.PlayBoosterFX(boosterType, cubeLayer.SceneObject.position.x, cubeLayer.SceneObject.position.y, result[index], 1.0f, CubeType.None);
				yield return new WaitForSeconds(0.1f);
			}
			
		}
	}
	
	private System.Collections.IEnumerator playShuffleCubeWarpOutCubeBoosterAnimation(BOOSTER_FX_TYPE boosterType) {
		SFXManager.inst.SetupMiddleStateBoosterCallBack(warpOutCubeBoosterFXCallBack);

		// Orders the cubes by hash code instead of board position, then plays warp-out on each one
		// with a 0.01s gap. Positions with a Top cube are skipped.
		var moveableCube =
			from b in boardData.GetAllMoveableCubeInBoard()
			orderby b.GetHashCode()
			select b;
		var allMovablePos =
			(from m in moveableCube
			select m.PositionInBoard).ToList();

		foreach (Vector2 pos in allMovablePos) {
			GenericCube cubeLayer = boardData.TileList[(int)pos.y][(int)pos.x].GetCubeData(TileLayer.Mid);
			if (cubeLayer != null && boardData.TileList[(int)pos.y][(int)pos.x].GetCubeData(TileLayer.Top) == null) {
				SFXManager.inst.PlayBoosterFX(boosterType, cubeLayer.SceneObject.position.x, cubeLayer.SceneObject.position.y, pos, 1.0f, CubeType.None);
				yield return new WaitForSeconds(0.01f);
			}
		}
	}
	
	private void removeColorCubeBoosterFXCallBack(BOOSTER_FX_TYPE boosterType, Vector2 targetPositionInBoard, CubeType cubeType) {
		int xpos = (int)targetPositionInBoard.x;
		int ypos = (int)targetPositionInBoard.y;
		GenericBoardTileData tile = boardData.TileList[ypos][xpos];
		GenericCube cubeLayerMiddle = tile.GetCubeData(TileLayer.Mid);
		GenericCube cubeLayerTop = tile.GetCubeData(TileLayer.Top);
		GenericCube tileBombdata = tile.GetCubeData(TileLayer.TileBomb);

		// The tile is cast to NormalBoardTile, so this callback expects normal tiles.
		NormalBoardTile boardTile = (NormalBoardTile)tile;
		int textScore = 0;

		bool cubeIsExist = false;
		
		
		// When a tile bomb sits under a Mid cube, its sequence is checked with the Mid type and
		// TempBombSequencePool becomes BombSequencePool. A BombNoneSequenceData with one tile and
		// null radius and wall entries is then queued.
		if(tileBombdata!=null&&cubeLayerMiddle!=null)
		{
				
			CubeConfig tileBombConfig	= CubeManager.inst.cubeConfigList[tileBombdata.Type];
			
			CheckTileBombSequence((NormalBoardTile)tile,(int)tile.GetCubeData(TileLayer.Mid).Type, null);
			BombSequencePool=TempBombSequencePool;
			IBombSequence bombData = new BombNoneSequenceData();
			bombData.OriginateTile = tile;
			bombData.TileList.Add(tile);
			bombData.TileRaduisList.Add(null);
			bombData.WallList.Add(null);
			ProcessBombList.Add(bombData);
		}
		
		if(cubeLayerMiddle!=null)
		{
			
			CubeConfig configMiddle	= CubeManager.inst.cubeConfigList[cubeLayerMiddle.Type];
			
			// A goal index of -1 means the type is not a level objective, so no target text runs.
			int goalIndex = getObjectiveGoalIndexInLevel(cubeLayerMiddle.Type);
			if(goalIndex!=-1)
			{
				GUIManager.inst.PlayTargetCubeRunnintText(goalIndex);
			}
			destroyCubeInBoardTile(ref cubeLayerMiddle, ref boardTile, TileLayer.Mid);
			textScore += configMiddle.BlastScore;
			
			
			cubeIsExist = true;
		}
		
		
		if(cubeLayerTop!=null)
		{
		
			CubeConfig configTop	= CubeManager.inst.cubeConfigList[cubeLayerTop.Type];
			
			
			// A regrown cage in Top is only deactivated and adds no score. It still sets
			// cubeIsExist, so score text can show 0.
			if(RegrowCageManager.GetInstance().IsTopLayerIsRegrownCage(tile.PositionInBoard))
			{	
					RegrowCageManager.GetInstance().DeactivateRegrowCage(tile.PositionInBoard);
			}else{
				
				destroyCubeInBoardTile(ref cubeLayerTop, ref boardTile, TileLayer.Top);	
		
				textScore += configTop.BlastScore;
			}
			cubeIsExist = true;
		}
		
		// Scores add up across layers: a Mid worth 50 and a Top worth 30 show "80" and add 80 to
		// Score.
		if (cubeIsExist) {
			SFXManager.inst.PlayTextFX(TEXT_FX_TYPE.WHAT, tile.TileSceneObject.transform.position.x, tile.TileSceneObject.transform.position.y, textScore.ToString());
			Score += textScore;
		}
	}
	
	
	/// <summary>
	/// Removes only the Mid cube, through destroyCubeInBoardTileWithoutProcessTargetCube, and gives
	/// no score, goal text or bomb handling.
	/// </summary>
	private void warpOutCubeBoosterFXCallBack(BOOSTER_FX_TYPE boosterType, Vector2 targetPositionInBoard, CubeType cubeType) {
		int xpos = (int)targetPositionInBoard.x;
		int ypos = (int)targetPositionInBoard.y;
		GenericBoardTileData tile = boardData.TileList[ypos][xpos];
		GenericCube cubeLayerMiddle = tile.GetCubeData(TileLayer.Mid);

		NormalBoardTile boardTile = (NormalBoardTile)tile;
		
		if(cubeLayerMiddle!=null)
		{
				
			CubeConfig configMiddle	= CubeManager.inst.cubeConfigList[cubeLayerMiddle.Type];
		
			destroyCubeInBoardTileWithoutProcessTargetCube(ref cubeLayerMiddle, ref boardTile, TileLayer.Mid);
			
		}
	}
	
	private void bindWarpInSpawnCubeCallBack() {
		// Switches the middle-state callback from warp-out to warp-in before the shuffle spawns
		// cubes.
		SFXManager.inst.SetupMiddleStateBoosterCallBack(warpInCubeBoosterFXCallBack);
	}
	
	private bool isBoosterFXStillInPlayList(BOOSTER_FX_TYPE boosterType) {
		return SFXManager.inst.IsAnyBoosterFXStillExistInPlayList(boosterType);
	}
	
	private List<CubeType> playWarpinSpawnCubeForShuffleBoardBooster(BOOSTER_FX_TYPE boosterType, Vector2 targetBoardPosition, List<CubeType> cubeTypeList, int radius) {
		List<Vector2> surroundPositionList = boardData.GetSurroundPositionAtRadius(targetBoardPosition, radius);
		// Copies the list so the caller's list is not changed. The copy is used from its head, one
		// type per surrounding position.
		cubeTypeList = cubeTypeList.ToList();
		
		foreach (Vector2 pos in surroundPositionList) {
			int xpos = (int)pos.x;
			int ypos = (int)pos.y;
			GenericBoardTileData tile = boardData.TileList[ypos][xpos];
			
			// Stops when types run out and returns the rest: 8 positions with 5 types play 5
			// effects and return an empty list, while 3 positions with 5 types return 2.
			if (cubeTypeList.Count > 0) {
				SFXManager.inst.PlayBoosterFX(boosterType, tile.TileSceneObject.position.x, tile.TileSceneObject.position.y, pos, 1.0f, cubeTypeList[0]);
				cubeTypeList.RemoveAt(0);
			} else {
				break;
			}
		}
		
		return cubeTypeList;
	}
	
	private void warpInCubeBoosterFXCallBack(BOOSTER_FX_TYPE boosterType, Vector2 targetPositionInBoard, CubeType cubeType) {
		int xpos = (int)targetPositionInBoard.x;
		int ypos = (int)targetPositionInBoard.y;
		GenericBoardTileData tile = boardData.TileList[ypos][xpos];

		// Spawns the cube type carried by the effect into the target tile.
		CubeManager.inst.SpawnCubeInTile(cubeType, tile);
	}

	private void clearAllExternalDataForRemoveColorCubeBoosterCallBack() {
		// Unbinds every SFX callback, not only those bound by the remove-color booster.
		SFXManager.inst.UnbindAllCallBack();
	}
}
}

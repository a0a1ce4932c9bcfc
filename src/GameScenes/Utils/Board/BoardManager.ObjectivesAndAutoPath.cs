/*
 * Moves a held cube along an auto-computed path by swapping it forward tile by tile, and replays a
 * recorded path in reverse as a coroutine. It also handles destroyed cubes: break effects,
 * objective counting, optional replacement cubes, and copies that fly to the objective panel.
 * Further methods build idle-time goal reminders, queue end-of-level bomb sequences, report
 * objective progress and completion, and add moves for permanent boosters. These methods share
 * state held on BoardManager: boardData, PathList, the held and ghost cube fields, GameTarget, and
 * the bomb lists. The path walk calls MoveSwapTileForReverse and MoveSwapTileForGhostCube, and the
 * destroy helpers call getObjectiveGoalIndexInLevel and ProcessObjectiveCubeBeforeDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using GameScenes.Data.Board;
using GameScenes.Data.GameObject.Cubes;
using GameScenes.Data.Board.Interface;

namespace GameScenes.Utils.Board
{
	public partial class BoardManager : MonoBehaviour
    {
        #region Public Methods

        /// <summary>
        /// Starts from _currentHoldTileData and moves the held cube one step per path entry, adding
        /// each reached tile to PathList. The walk stops at the first tile the tutorial rejects,
        /// the first wall between consecutive tiles, or the tile limit. Touch input stays off
        /// during the walk and is turned back on afterwards. The _newAutoPathLine field is cleared
        /// at the end, whichever list was passed in.
        /// </summary>
        void ProcessMovingCubeForAutoPathLine(List<GenericBoardTileData> newAutoPathLine) {
			// An empty path returns before EnableRecieveTouchInput is touched, so the input flag
			// keeps its previous value.
			if (newAutoPathLine.Count <= 0) {
				return;
			}

			GenericBoardTileData currentTile = this._currentHoldTileData;
			for (int ii = 0; ii < newAutoPathLine.Count; ii++) {
				this.EnableRecieveTouchInput = false;
				GenericBoardTileData newTile = newAutoPathLine[ii];

				// The tutorial key is built from the level id. For example, level 5 gives
				// "Level5GamePlay", checked against the tile's name.
				if (!TutorialManager.inst.IsInputValid("Level" + GameSceneManager.inst.CurrentLevelData.id + "GamePlay", newTile.TileName)) {
					break;
				}

				// Walls are checked only between the previous tile and the next one, so each step
				// of the path must be wall-free on its own.
				GenericWall wall = WallManager.GetWallInBetweenPosition(currentTile.PositionInBoard, newTile.PositionInBoard);
	            if (wall == null) {
					// In Move-limited levels the path may hold at most currentMoveLimitation + 1
					// entries. The check runs before the add and the swap, so with a limit of 3 a
					// fourth tile is added and the fifth breaks without being swapped.
					if (GameSceneManager.inst.CurrentLevelData.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.TileLimitation) {
						if (currentMoveLimitation < this.PathList.Count) {
							break;
						} else {
							this.PathList.Add(newTile);
						}
					} else {
						this.PathList.Add(newTile);
					}
					// The cube data is swapped before the hold fields move on, so
					// _previousSwaptileData ends up holding the tile that was just left.
					this.MoveSwapTileForReverse(currentTile, newTile);
					this._previousSwaptileData = this._currentHoldTileData;
					this._currentHoldTileData = newTile;
					// The held cube is written into the new tile's Mid layer even when
					// MoveSwapTileForReverse skipped its swap, for example because the target tile
					// had no cube.
					this._currentHoldTileData.SetCubeData(TileLayer.Mid, this._currentHoldCubeData);
					if (this._currentGhostCubeData != null) {
						this.MoveSwapTileForGhostCube(currentTile, this._currentHoldTileData);
					}

					// Advancing currentTile makes the next wall check and the next swap start from
					// the tile just reached.
					currentTile = newTile;
				} else {
					// Pushing ii to Count ends the loop in the same way a break would. Input is
					// still re-enabled below.
					ii = newAutoPathLine.Count;
				}
			}
			this.EnableRecieveTouchInput = true;
			this._newAutoPathLine.Clear();
		}

		/// <summary>
		/// Coroutine that replays _revertPathLine by swapping the cube from each entry into the
		/// next one, with one frame per step. After the last step it waits 0.3 s and plays
		/// "idle-invalid" on the cube at the final tile, then clears the ghost cube and the list
		/// and re-enables input. With zero or one entry it exits at once, leaving the list and the
		/// input flag untouched.
		/// </summary>
		private IEnumerator ProcessRevertCubeInPathLine() {
			if (this._revertPathLine.Count <= 1) {
				yield break;
			}

			GenericBoardTileData currentTile = this._revertPathLine[0];
			for (int ii = 1; ii < this._revertPathLine.Count; ii++) {
				GenericBoardTileData targetTile = this._revertPathLine[ii];
				this.MoveSwapTileForReverse(currentTile, targetTile);
				currentTile = targetTile;
				// Yielding 0 waits a single frame, so each swap animation is started on its own
				// frame.
				yield return 0;

				if (ii == this._revertPathLine.Count - 1) {
					yield return new WaitForSeconds(0.3f);
					// After the previous line, currentTile and targetTile are the same tile, so
					// both the check and the call refer to the final tile's Mid cube.
					if (targetTile.GetCubeData(TileLayer.Mid) != null) {
						currentTile.GetCubeData(TileLayer.Mid).TriggerAnimationTransition("idle-invalid");
					}
				}
			}

			this._currentGhostCubeData = null;
			this._revertPathLine.Clear ();
			this.EnableRecieveTouchInput = true;
		}

		/// <summary>
		/// Swaps the Mid-layer cubes of two tiles, both in boardData and on screen. The swap
		/// happens only if the target tile has a cube that has a scene object and an empty
		/// OutputMessageList; otherwise nothing changes. newTile must be a NormalBoardTile, or the
		/// cast throws InvalidCastException.
		/// </summary>
		void MoveSwapTileForReverse(GenericBoardTileData currentTile, GenericBoardTileData newTile) {
			Vector3 currentTilePosition = currentTile.PositionInScene;
			Vector3 swapTargetPosition = newTile.PositionInScene;

			GenericCube swapCubeData = currentTile.GetCubeData(TileLayer.Mid);
			int currentIndexX = (int)currentTile.PositionInBoard.x;
			int currentIndexY = (int)currentTile.PositionInBoard.y;
			NormalBoardTile swapTile = (NormalBoardTile)newTile;
			int targetIndexX = (int)swapTile.PositionInBoard.x;
			int targetIndexY = (int)swapTile.PositionInBoard.y;
			// This is the squared board distance. From (2,3) to (3,3) it is 1, so the distance is
			// 1. For diagonal neighbours it is 2, so the distance is about 1.414, and the swap
			// takes longer.
			float sqrRadius = Mathf.Pow(currentTile.PositionInBoard.x - swapTile.PositionInBoard.x, 2) + Mathf.Pow(currentTile.PositionInBoard.y - swapTile.PositionInBoard.y, 2);
			float timeSwap = PhysicsUtil.GetTimeFromDistanceForSwap(Mathf.Sqrt (sqrRadius));

			// setup swap cube animation & moving
			if (swapTile.GetCubeData(TileLayer.Mid) != null && swapTile.GetCubeData(TileLayer.Mid).SceneObject != null && swapTile.GetCubeData(TileLayer.Mid).OutputMessageList.Count == 0) {
				Transition currentCubeBody = swapTile.GetCubeData (TileLayer.Mid).transition;
				Transition swapCubeBody = currentTile.GetCubeData (TileLayer.Mid).transition;
				// The cube being displaced switches state, and the moving cube enters Move unless
				// it is the ghost cube, which drives its own moving state.
				swapTile.SetMainStateToAllObjectInTile(ObjectState.Switch, this);
				if (swapCubeData != this._currentGhostCubeData) {
					swapCubeData.SetGameobjectMainState(ObjectState.Move, this);
				}
				// Both targets are lowered by halfHeightOffset and pushed 100 along z. The two
				// cubes then cross over: each animates toward the other tile's position.
				currentTilePosition += new Vector3(0f, -this.halfHeightOffset, 100);
				swapTargetPosition += new Vector3(0f, -this.halfHeightOffset, 100);
				
                AnimationDriver.SetupMovingSprite(currentCubeBody, currentTilePosition, timeSwap, Mathf.Lerp);
                AnimationDriver.SetupMovingSprite(swapCubeBody, swapTargetPosition, timeSwap, Mathf.Lerp);

				// setup swap board tile data
				this.boardData.TileList[currentIndexY][currentIndexX].SetCubeData(TileLayer.Mid, newTile.GetCubeData(TileLayer.Mid));
				this.boardData.TileList[currentIndexY][currentIndexX].GetCubeData(TileLayer.Mid).SetBoardPosition(currentIndexX, currentIndexY);
				newTile.SetCubeData(TileLayer.Mid, swapCubeData);
				newTile.GetCubeData(TileLayer.Mid).SetBoardPosition(targetIndexX, targetIndexY);

				Vector2 targetIcePosition = new Vector2(swapTargetPosition.x, swapTargetPosition.y);

				// Neighbours are re-aimed from the scene x and y of the target tile and its board
				// position.
				this.SetDirectionForSurroundCube (targetIcePosition, swapTile.PositionInBoard);
			}
		}

		/// <summary>
		/// Moves the ghost cube onto newTile. If the ghost has a scene object, it is animated there
		/// with a moving state that matches the step direction and written into that tile's Mid
		/// slot in boardData. Otherwise, the held cube is placed there only if newTile's Mid layer
		/// is empty.
		/// </summary>
		void MoveSwapTileForGhostCube(GenericBoardTileData currentTile, GenericBoardTileData newTile) {
			Vector3 currentTilePosition = newTile.PositionInScene;

			int currentIndexX = (int)newTile.PositionInBoard.x;
			int currentIndexY = (int)newTile.PositionInBoard.y;
			NormalBoardTile swapTile = (NormalBoardTile)newTile;
			// The duration comes from the same distance formula as MoveSwapTileForReverse, so the
			// ghost moves in step with the real cube.
			float sqrRadius = Mathf.Pow(currentTile.PositionInBoard.x - swapTile.PositionInBoard.x, 2) + Mathf.Pow(currentTile.PositionInBoard.y - swapTile.PositionInBoard.y, 2);
			float timeSwap = PhysicsUtil.GetTimeFromDistanceForSwap(Mathf.Sqrt (sqrRadius));
			if (this._currentGhostCubeData != null && this._currentGhostCubeData.SceneObject != null) {
				Transition currentCubeBody = this._currentGhostCubeData.transition;
				MoveDirection moveDirection = PathFindingUtil.GetSingleDirectionFromCheckTileToTargetTile(currentTile, newTile);
				this._currentGhostCubeData.SetMovingStateFromDirection(moveDirection, this);
				currentTilePosition += new Vector3(0f, -this.halfHeightOffset, 100);
				AnimationDriver.SetupMovingSprite(currentCubeBody, currentTilePosition, timeSwap, Mathf.Lerp);
				this.boardData.TileList[currentIndexY][currentIndexX].SetCubeData(TileLayer.Mid, this._currentGhostCubeData);
				this.boardData.TileList[currentIndexY][currentIndexX].GetCubeData(TileLayer.Mid).SetBoardPosition(
					currentIndexX, 
					currentIndexY
				);
			} else {
				if (swapTile.GetCubeData(TileLayer.Mid) == null) {
					this.boardData.TileList[currentIndexY][currentIndexX].SetCubeData(TileLayer.Mid, swapTile.GetCubeData(TileLayer.Mid));
					swapTile.SetCubeData(TileLayer.Mid, this._currentHoldCubeData);
				}
			}
		}
		#endregion

		public BoardData GetCurrentBoardData()
		{
			return this.boardData;
		}

		/// <summary>
		/// Fed the elapsed idle time. Once it reaches MAXTIME_CALL_TO_ACTION, this builds one goal
		/// entry per unfinished target and, in DestroyGel levels, one more entry for mud and tar,
		/// then may show a reminder. _currentTimeCount is reset even when no reminder is shown.
		/// </summary>
		public void TriggerCallToAction(float time) {
			if (this.boardData == null) {
				return;
			}

			if (time >= BoardManager.MAXTIME_CALL_TO_ACTION) {
				// to trigger call to action
				List<GoalObjectiveData> goalObjectiveDataList = new List<GoalObjectiveData>();
				int totalDataNeedToShow = 0;
				bool isLessThan10Tar = true;

				for (int ii = 0; ii < GameSceneManager.inst.CurrentLevelData.targetType.Count; ii++) {
					// Targets already met are skipped. With a target of 20, collecting 20 skips
					// the entry, while collecting 12 adds one with RemainTarget 8.
					if (GameSceneManager.inst.CurrentLevelData.targetNumber[ii] <= this.GameTarget [ii])
						continue;

					// The target enum is mapped to CubeType by its name. Enum.Parse throws
					// ArgumentException if no CubeType has that name.
					CubeType cubeTargetType = (CubeType)System.Enum.Parse(typeof(CubeType), GameSceneManager.inst.CurrentLevelData.targetType[ii].ToString());

					GoalObjectiveData data = new GoalObjectiveData();
					data.ObjectiveType = GoalRemindingUtil.GetRelateCubeTypeForGoalReminding(cubeTargetType);
					data.CurrentNumber = this.GameTarget [ii];
					data.TargetNumber = GameSceneManager.inst.CurrentLevelData.targetNumber[ii];
					data.RemainTarget = GameSceneManager.inst.CurrentLevelData.targetNumber[ii] - this.GameTarget [ii];

					// The running total counts cube types across all entries, not entries, so an
					// entry covering two types adds 2.
					totalDataNeedToShow += data.ObjectiveType.Count;
					goalObjectiveDataList.Add (data);
				}

				switch (GameSceneManager.inst.CurrentLevelData.objective) {
				case TALRORALevelData.OBJECTIVE.DestroyGel:
					{
						GoalObjectiveData data = new GoalObjectiveData();
						data.ObjectiveType = new List<CubeType>();
						data.CurrentNumber = this.JellyCount;
						data.TargetNumber = this.JellyMaxCount;
						// RemainTarget is the number of mud and tar tiles still on the board, not
						// JellyMaxCount minus JellyCount.
						data.RemainTarget = this.boardData.GetTotalMudAndTarInBoard();
						// add in order that gui reminder highness priority!!!
						data.ObjectiveType.Add(CubeType.TargetTile1);
						data.ObjectiveType.Add(CubeType.TargetTile2);

						totalDataNeedToShow += data.ObjectiveType.Count;
						goalObjectiveDataList.Add (data);

						// With 10 or more mud and tar tiles left, no reminder is shown at all.
						// Only this branch can clear isLessThan10Tar.
						if (data.RemainTarget >= 10) {
							isLessThan10Tar = false;
						}

						break;
					}
				}

				// The type limit is set before the highest-priority entry is picked below.
				GoalRemindingUtil.SetMaximumGoalObjectiveType(totalDataNeedToShow);
				
				if (isLessThan10Tar) {
					GoalObjectiveData data = GoalRemindingUtil.ShowHighnestNumberOfGoalObjectiveInBoardData(goalObjectiveDataList, this.boardData);

					GUIManager.inst.ShowGoalReminder(data);
				} 

				this._currentTimeCount = 0.0f;
			}
		}

		/// <summary>
		/// Both idle-animation wrappers do nothing while boardData is null.
		/// </summary>
		public void StartPlayRandomActiveIdleSubState()
		{
			if (this.boardData != null) {
				this.boardData.StartPlayRandomActiveIdleSubState();
			}
		}

		public void StopRandomActiveIdleSubState()
		{
			if (this.boardData != null) {
				this.boardData.StopRandomActiveIdleSubState();
			}
		}

		/// <summary>
		/// Returns a fresh empty list when there is no board, so callers can iterate without a null
		/// check.
		/// </summary>
		public List<GenericBoardTileData> GetTileBombsInBoard()
		{
			if (this.boardData != null) {
				return this.boardData.GetAllTileBombInBoard();
			}

			return new List<GenericBoardTileData>();
		}

		/// <summary>
		/// Returns true only when no move is in progress and no tile bombs remain. Otherwise it
		/// returns false, queueing bomb sequences as it goes. For each bomb tile, the Mid cube's
		/// type is passed as an int, or -1 if the tile is empty or holds an objective gem. When
		/// hasMoveCompensationStarted is false, only the first bomb is queued before returning.
		/// </summary>
		public bool ProcessBonusSequence()
		{
			if(this.isProcessMoveConsation){
				return false;
			}
			// Path tiles are reset before bombs are collected, so no leftover path remains during
			// the bonus phase.
			this.ResetPathTileList();
			List<GenericBoardTileData> tileBombList = this.GetTileBombsInBoard();
			if(tileBombList.Count <= 0){
				return true;
			}

			foreach(GenericBoardTileData tileData in tileBombList){
				if(tileData.GetCubeData(TileLayer.Mid) == null){
					this.CheckTileBombSequence((NormalBoardTile)tileData,-1,null);
				}else if(!tileData.GetCubeData(TileLayer.Mid).IsObjectiveGem()){
					this.CheckTileBombSequence((NormalBoardTile)tileData,(int)tileData.GetCubeData(TileLayer.Mid).Type,null);
				}else{
					this.CheckTileBombSequence((NormalBoardTile)tileData,-1,null);
				}
				// BombSequencePool is replaced by the pool that CheckTileBombSequence filled for
				// this bomb.
				this.BombSequencePool = this.TempBombSequencePool;

				IBombSequence tempBombSequence = new BombNoneSequenceData();
				tempBombSequence.OriginateTile = tileData;
				tempBombSequence.TileList.Add(tileData);
				// One entry is added to each of the three lists, so index 0 of all of them refers
				// to the bomb tile itself.
				tempBombSequence.TileRaduisList.Add(null);
				tempBombSequence.WallList.Add(null);
				this.ProcessBombList.Add(tempBombSequence);

				if(!this.hasMoveCompensationStarted){
					return false;
				}
			}

			return false;
		}

		public bool IsProcessingBombList()
		{
			// Stays true while sequences are queued or the bomb delay flag is set, even when the
			// list is empty.
			return this.ProcessBombList.Count > 0 || this.isDelayForBombSequence;
		}

		#region Private Utility Method

		/// <summary>
		/// Passes the world x and y and the lossy x scale of the scene object named "1_BoardTile"
		/// to boardData. This lets tiles work out their global scene positions. It does nothing
		/// while boardData is null.
		/// </summary>
		public void SetparentGlobalPositionToBoardData()
		{
			if (this.boardData == null) {
				return;
			}

			Transform transition = UnityEngine.GameObject.Find("1_BoardTile").transform;
			if (transition != null) {
				this.boardData.SetParentGlobalPositionAndScaleToTileData (
					transition.position.x, 
					transition.position.y, 
					transition.transform.lossyScale.x
					);
			}
		}

		/// <summary>
		/// result = (local * scale) + parent.position for X, Y and Z
		/// Z is used to set depth
		/// </summary>
		/// <returns>The local position to global position.</returns>
		/// <param name="position">Position.</param>
		private Vector3 convertLocalPositionToGlobalPosition(Vector3 position) {
			Vector3 resultPosition = position;
			Transform parentTransition = UnityEngine.GameObject.Find ("GUIManager").transform;
			if (parentTransition == null) {
				return resultPosition;
			}

			// The scale comes from this manager's lossy x scale and is applied to all three axes,
			// while the offset comes from GUIManager.
			float scale = this.transform.lossyScale.x;	// in case we have to scale widthly from GUIManager
			float newX = parentTransition.position.x;
			float newY = parentTransition.position.y;
			float newZ = parentTransition.position.z;

			// For example, a local position of (2,3,1) with scale 0.5 and a parent at (10,0,-5)
			// becomes (11,1.5,-4.5).
			resultPosition = new Vector3(
				(position.x * scale) + newX, 
				(position.y * scale) + newY, 
				(position.z * scale) + newZ
				);

			return resultPosition;
		}

		/// <summary>
		/// Spawns a copy of a destroyed cube and flies it from its tile to the objective panel slot
		/// at goalIndex. Time bombs are treated as their normal cube type. If that target is
		/// already met, only the break effect plays and nothing flies. Flying copies are tracked in
		/// flyingCubeList.
		/// </summary>
		private void setupMovingCubeFromBoardToObjectivePanel(GenericBoardTileData currentTile, GenericCube moveCube, int goalIndex) {
            CubeType type = moveCube.Type;
            if(CubeManager.IsTimeBomb(type))
            {
                type = CubeManager.ConvertTimeBombTypeToNormalCubeType(type);
            }
            if (checkIfTargetIsMetRequirement(type))
            {
                this.playCubeBreakEffectWithNoFlyingCheck(currentTile);
                return;
            }
			GenericCube cubeData = CubeManager.inst.SpawnCube(type, moveCube.PositionInBoard); 

			Transition cubeCo = cubeData.transition;
			Vector3? targetPosition = GUIManager.inst.GetObjectCubePositionInPanel (goalIndex);
			if (targetPosition == null) {
				return;
			}

			Vector3 cubeSpawnPosition = new Vector3 (((Vector3)targetPosition).x, ((Vector3)targetPosition).y + 1.0f, ((Vector3)targetPosition).z + 1.0f);
			float scale = (GUIManager.inst.GetScaleForCurrentTranstform ());
			float distance = MathUtils.GetDistanceBetweenPosition (currentTile.GlobalPositionInScene, ((Vector3)targetPosition));
			float t = PhysicsUtil.GetTimeFromDistance(distance);

            // The copy moves to the panel position with z lowered by 50 and scales to the GUI
            // scale. Its x eases out, y eases in and z moves linearly. The duration comes from the
            // distance between the tile's global position and the panel.
            AnimationDriver.SetupMovingAndScalingSpriteEaseXYZ(cubeCo, new Vector3(((Vector3)targetPosition).x, ((Vector3)targetPosition).y, ((Vector3)targetPosition).z - 50), new Vector3(scale, scale, 1), t, MathUtils.EaseOutSine, MathUtils.EaseInSine, MathUtils.Linear);
			this.flyingCubeList.Add (cubeData);

			// No collect sound plays for blockers. StandardBlocker0 is excluded explicitly as well
			// as through IsStandardBlocker.
			if (!CubeManager.IsStandardBlocker(moveCube.Type) &&
                moveCube.Type != CubeType.StandardBlocker0) 
            {
				Transform transition = currentTile.TileSceneObject.transform;
				SFXManager.inst.PlayCollectFX((int)type, transition.position.x, transition.position.y);
			}
		}

		/// <summary>
		/// Returns false for any objective other than DestroyCube and DefeatBoss, and for types
		/// missing from targetCubeIsMetRequirement. For DestroyCube, the type's own flag decides.
		/// For DefeatBoss, the result is true only when the number of met flags equals the number
		/// of targets. For example, 2 of 3 met gives false, whichever type is asked about.
		/// </summary>
		private bool checkIfTargetIsMetRequirement(CubeType type)
		{
			if (GameSceneManager.inst.CurrentLevelData.objective != TALRORALevelData.OBJECTIVE.DestroyCube && 
                GameSceneManager.inst.CurrentLevelData.objective != TALRORALevelData.OBJECTIVE.DefeatBoss) 
            {
				return false;
			}

            //Check Target
            if (!this.targetCubeIsMetRequirement.ContainsKey(type))
            {
                return false;
            }

            if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
            {
                var listTrueTarget = this.targetCubeIsMetRequirement.Where(x => x.Value).ToList().Count;
                if(listTrueTarget == GameSceneManager.inst.CurrentLevelData.targetNumber.Count)
                {
                    return true;
                }
            }
            else
            {
                return this.targetCubeIsMetRequirement[type];
            }

			return false;
		}

        /// <summary>
        /// Handles a gold nugget cube (StandardBlocker1). If some StandardBlocker1 target is still
        /// unmet, a StandardBlocker0 cube is spawned in the tile and flown to the panel, then
        /// retyped and destroyed. In every other case moveCube itself is destroyed indirectly.
        /// </summary>
        private void setupFlyingGoldNuggetToObjectivePanel(GenericBoardTileData currentTile, GenericCube moveCube, int goalIndex, TileLayer layer)
        {
            if (moveCube.Type == CubeType.StandardBlocker1)
            {
                for (int ii = 0; ii < GameSceneManager.inst.CurrentLevelData.targetType.Count; ii++)
                {
                    CubeType cubeTargetType = this.convertTargetTypeToCubeType(GameSceneManager.inst.CurrentLevelData.targetType[ii]);
                    if (
                        cubeTargetType == CubeType.StandardBlocker1 &&
                        GameSceneManager.inst.CurrentLevelData.targetNumber[ii] > this.GameTarget[ii]
                    )
                    {
                        GenericBoardTileData boardTileData = CubeManager.inst.SpawnCubeInTile(CubeType.StandardBlocker0, currentTile);

                        GenericCube cubeData = boardTileData.GetCubeData(layer);
                        // The copy is spawned from the StandardBlocker0 type, and StandardBlocker0
                        // is excluded from the collect sound there.
                        this.setupMovingCubeFromBoardToObjectivePanel(currentTile, cubeData, goalIndex);

                        // The type is set back to StandardBlocker1 before InDirectDestroy, so
                        // destruction sees the nugget type rather than the spawned one.
                        cubeData.Type = CubeType.StandardBlocker1;
                        cubeData.InDirectDestroy();
                        // The first unmet nugget target ends the search, so only one flight
                        // happens per nugget.
                        return;
                    }
                }
            }

            moveCube.InDirectDestroy();
        }

        /// <summary>
        /// A cube under a StandardCage on the Top layer does not fly at all. Gold nuggets take
        /// their own path, and every other cube flies directly.
        /// </summary>
        private void SetupFlyingToObjectivePanel(GenericBoardTileData currentTile, GenericCube moveCube, int goalIndex, TileLayer layer)
        {
            GenericCube cageData = currentTile.GetCubeData(TileLayer.Top);
            if (cageData != null && cageData.Type == CubeType.StandardCage)
            {
                return;
            }
            if (moveCube.Type != CubeType.StandardBlocker1)
            {
                this.setupMovingCubeFromBoardToObjectivePanel(currentTile, moveCube, goalIndex);
            }
            else
            {
                this.setupFlyingGoldNuggetToObjectivePanel(currentTile, moveCube, goalIndex, layer);
            }
        }

		/// <summary>
		/// Destroys a cube in one layer of a tile. It plays a type-specific effect and records the
		/// destruction for drop control. A goal cube that is still animating is left in place. Any
		/// other goal cube is counted, despawned and nulled. A non-goal cube is counted, despawned
		/// and nulled, then replaced if its config names a DestroySwap type. Because targetCube is
		/// passed by ref, the caller's reference becomes null.
		/// </summary>
		private void destroyCubeInBoardTile(ref GenericCube targetCube, ref NormalBoardTile tile, TileLayer layer) {
			CubeConfig cubeConfig = CubeManager.inst.cubeConfigList[targetCube.Type];
			int targetGoalIndex = this.getObjectiveGoalIndexInLevel (targetCube.Type);

			targetCube.ResetGameObjectStateToIdle();

			Vector3 tilePosition = tile.TileSceneObject.transform.position;
			// StandardBlocker1 to StandardBlocker5 map to break effect indices 0 to 4, while mud
			// and tar tiles have their own effects.
			switch (targetCube.Type) {
			case CubeType.StandardBlocker1: {
					SFXManager.inst.PlayBlockerBreakFX (0, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.StandardBlocker2: {
					SFXManager.inst.PlayBlockerBreakFX (1, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.StandardBlocker3: {
					SFXManager.inst.PlayBlockerBreakFX (2, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.StandardBlocker4: {
					SFXManager.inst.PlayBlockerBreakFX (3, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.StandardBlocker5: {
					SFXManager.inst.PlayBlockerBreakFX (4, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.TargetTile1: {
					SFXManager.inst.PlayMudFX (tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.TargetTile2: {
					SFXManager.inst.PlayTarFX (tilePosition.x, tilePosition.y);
					break;
				}
			}
			// The destruction is recorded before the moving check, so it counts even when the cube
			// is left in place below.
			DropControlUtil.AddDestroyCube (targetCube.Type);

			if (targetGoalIndex != -1) {
				Transition body = targetCube.transition;
				// A goal cube still in motion keeps its tile slot and is not counted this time.
				if (AnimationDriver.IsMoving (body)) {
					return;
				}

				this.ProcessObjectiveCubeBeforeDestroy (targetCube);
				targetCube.ResetGameObjectStateToIdle();
				CubeManager.inst.DeSpawnCube (targetCube);
				targetCube = null;
				tile.SetCubeData (layer, targetCube);
			} else {
				this.ProcessObjectiveCubeBeforeDestroy (targetCube);
				CubeManager.inst.DeSpawnCube (targetCube);
				AudioManager.inst.PlaySound (3039, 0f);
				targetCube = null;
				tile.SetCubeData (layer, targetCube);

				if (cubeConfig.DestroySwap == string.Empty) {
					return;
				}

				// The config string is parsed by name. For example, DestroySwap "StandardBlocker1"
				// respawns a StandardBlocker1 cube, and a name that is not a CubeType throws
				// ArgumentException.
				CubeType respawnCubeType = (CubeType)System.Enum.Parse (typeof(CubeType), cubeConfig.DestroySwap);

				CubeManager.inst.SpawnCubeInTile (respawnCubeType, tile);
				if (CubeManager.IsStandardBlocker (respawnCubeType)) {
					AudioManager.inst.PlaySound (3041, 0f);
				}

				// The shake always reads the Mid layer, whatever layer was destroyed.
				GenericCube swapCube = tile.GetCubeData (TileLayer.Mid);
				if (swapCube != null) {
					swapCube.PlayCubeShakeAnimation ();
				}
			}
		}

		/// <summary>
		/// Time bombs count as their normal type. In DestroyCube and DefeatBoss levels, the type
		/// goes through ProcessTargetCube. Separately, a boss that accepts the type collects one. A
		/// cube carrying a positive BonusValue also launches its bonus-time prefab.
		/// </summary>
		private void ProcessObjectiveCubeBeforeDestroy(GenericCube targetCube) {
            CubeType type = targetCube.Type;
            if (CubeManager.IsTimeBomb(type))
            {
                type = CubeManager.ConvertTimeBombTypeToNormalCubeType(type);
            }
			if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyCube ||
                GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss) 
            {
                this.ProcessTargetCube(type);
			}

			if (this.boss != null && boss.IsObjectiveType (type)) {
				boss.CollectCube(type, 1);
			}

			if (targetCube.BonusValue > 0) {
				this.initBonusTimePrefabAndSetupMovement(targetCube.BonusPrefab, targetCube.BonusValue);
			}
		}

		/// <summary>
		/// Same flow as destroyCubeInBoardTile, minus ProcessObjectiveCubeBeforeDestroy, the
		/// drop-control record, the mud and tar effects and both sounds. Goal counters and the boss
		/// are therefore unchanged.
		/// </summary>
		private void destroyCubeInBoardTileWithoutProcessTargetCube(ref GenericCube targetCube, ref NormalBoardTile tile, TileLayer layer) {
			CubeConfig cubeConfig = CubeManager.inst.cubeConfigList[targetCube.Type];
			int targetGoalIndex = this.getObjectiveGoalIndexInLevel (targetCube.Type);

			targetCube.ResetGameObjectStateToIdle();

			Vector3 tilePosition = tile.TileSceneObject.transform.position;
			switch (targetCube.Type) {
			case CubeType.StandardBlocker1: {
					SFXManager.inst.PlayBlockerBreakFX (0, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.StandardBlocker2: {
					SFXManager.inst.PlayBlockerBreakFX (1, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.StandardBlocker3: {
					SFXManager.inst.PlayBlockerBreakFX (2, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.StandardBlocker4: {
					SFXManager.inst.PlayBlockerBreakFX (3, tilePosition.x, tilePosition.y);
					break;
				}
			case CubeType.StandardBlocker5: {
					SFXManager.inst.PlayBlockerBreakFX (4, tilePosition.x, tilePosition.y);
					break;
				}
			}

			if (targetGoalIndex != -1) {
				Transition body = targetCube.transition;
				if (AnimationDriver.IsMoving (body)) {
					return;
				}

				targetCube.ResetGameObjectStateToIdle();
				CubeManager.inst.DeSpawnCube (targetCube);
				targetCube = null;
				tile.SetCubeData (layer, targetCube);
			} else {
				CubeManager.inst.DeSpawnCube (targetCube);
				targetCube = null;
				tile.SetCubeData (layer, targetCube);

				if (cubeConfig.DestroySwap == string.Empty) {
					return;
				}

				CubeType respawnCubeType = (CubeType)System.Enum.Parse (typeof(CubeType), cubeConfig.DestroySwap);

				CubeManager.inst.SpawnCubeInTile (respawnCubeType, tile);

				GenericCube swapCube = tile.GetCubeData (TileLayer.Mid);
				if (swapCube != null) {
					swapCube.PlayCubeShakeAnimation ();
				}
			}
		}

		private CubeType convertTargetTypeToCubeType(TALRORALevelData.TARGET_TYPE targetType) {
			// Mapped by enum name. A target type with no CubeType of the same name throws
			// ArgumentException.
			return (CubeType)System.Enum.Parse(typeof(CubeType), targetType.ToString());
		}

		/// <summary>
		/// Returns the index of the last target whose type matches, or -1 if none does.
		/// StandardBlocker0 is looked up as StandardBlocker1, so with targets [StandardBlocker1,
		/// other] a StandardBlocker0 cube gives 0.
		/// </summary>
		private int getObjectiveGoalIndexInLevel(CubeType type) {
			int goalIndex = -1;
			// patch for goldnugget start from 1
			if (type == CubeType.StandardBlocker0) {
				type = CubeType.StandardBlocker1;
			}
			for (int ii = 0; ii < GameSceneManager.inst.CurrentLevelData.targetType.Count; ii++) {
				CubeType cubeTargetType = this.convertTargetTypeToCubeType(GameSceneManager.inst.CurrentLevelData.targetType[ii]);
				if (cubeTargetType == type) {
					goalIndex = ii;
				}
			}

			return goalIndex;
		}

		/// <summary>
		/// For each destroyable combination that no bomb pattern already contains, plays
		/// "idle-remindCombo" on its normal cubes that are in the "idle" state on layer 1. With
		/// isShow false nothing is triggered. If either list is null the method returns at once.
		/// </summary>
		private void ShowCombinationIndicator(bool isShow) {
			if (this._combineListForDestroy == null || this._bombPatternList == null) {
				return;
			}
			foreach (CombineCubeData combineData in this._combineListForDestroy) {
				bool isAlreadyInBombList = false;


				foreach (CombinePatternData pattern in this._bombPatternList) {
					if (pattern.IsCombineIsAlreadyInside (combineData)) {
						isAlreadyInBombList = true;
					}
				}

				// We doesn't need to play wiggle animation when it is bomb pattern
				if (isAlreadyInBombList) {
					continue;
				}

				foreach (GenericBoardTileData tile in combineData.TileList) {
					GenericCube cubeData = tile.GetCubeData(TileLayer.Mid);
					if (cubeData == null) {
						continue;
					}
					if (isShow && cubeData.IsNormalCube() && cubeData.IsPlayInStateName("idle", 1)) {
						cubeData.TriggerReminderAnimation("idle-remindCombo");
					}
				}
			}
		}

		/// <summary>
		/// Each owned GoldIdol or DiamondIdol booster shows its icon and adds one move. With a
		/// limit of 20 and both idols, the limit becomes 22. A limit of -1 means unlimited moves,
		/// so no icon is shown and -1 is kept. First throws InvalidOperationException if a booster
		/// name is missing from PermanentBoosterDict.
		/// </summary>
		private void checkAndSetupPermanantBooster() {
			List<string> boosters = UserProgressHandler.GetInstance().Controller.GetPermanentBoosters().ToList();
			int tempMoveLimitation = currentMoveLimitation;

			GUIManager.inst.HideAllIdolBoosterIcon();
			foreach (string boosterName in boosters) {
				switch (BoosterData.PermanentBoosterDict.First(v => v.Value == boosterName).Key)
				{
				case BoosterTypeDef.GoldIdol:
					if (tempMoveLimitation == -1) { // unlimit moving
						break;
					}
					GUIManager.inst.ShowGoldIdolBoosterIcon();
					tempMoveLimitation ++;
					break;
				case BoosterTypeDef.DiamondIdol:
					if (tempMoveLimitation == -1) { // unlimit moving
						break;
					}
					GUIManager.inst.ShowDiamondIdolBoosterIcon();
					tempMoveLimitation ++;
					break;
				}
			}

			currentMoveLimitation = tempMoveLimitation;
		}

		/// <summary>
		/// Returns the progress ratio for the current objective, unclamped. ReachScore uses score
		/// over the first score target, so 1500 of 3000 gives 0.5. DestroyCube divides summed
		/// progress by summed targets, so (5+10) over (10+20) gives 0.5. DestroyGel returns the
		/// cleared fraction, and with JellyMaxCount 0 float division yields NaN. DropToBottom and
		/// unlisted objectives return 0.
		/// </summary>
		public float GetPercentageOfCompletion() {
            TALRORALevelData.OBJECTIVE objective = GameSceneManager.inst.CurrentLevelData.objective;
            switch(objective) {
                case TALRORALevelData.OBJECTIVE.ReachScore:
                {
                    return (float)this.Score / (float)GameSceneManager.inst.CurrentLevelData.scoreTarget[0];
                }
                case TALRORALevelData.OBJECTIVE.DestroyCube:
				{
						int targetCount = 0;
						int targetMaxCount = 0;
						for (int ii = 0; ii < GameSceneManager.inst.CurrentLevelData.targetType.Count; ii++) {
							targetCount += this.GameTarget [ii];
							targetMaxCount += GameSceneManager.inst.CurrentLevelData.targetNumber [ii];
						}
						return (float)targetCount / (float)targetMaxCount;
				}
                case TALRORALevelData.OBJECTIVE.DestroyGel:
                {
                    return (float)(this.JellyMaxCount - this.JellyCount) / (float)this.JellyMaxCount;
                }
				case TALRORALevelData.OBJECTIVE.DropToBottom:
				{
					return 0.0f;
				}
				case TALRORALevelData.OBJECTIVE.DefeatBoss: {
					// Reads boss.PercentComplete directly, so boss must already be set for
					// DefeatBoss levels.
					return this.boss.PercentComplete;
				}
                default:
                return 0.0f;
            }
        }

		/// <summary>
		/// ReachScore is cleared when GameConstraint reaches 0, and DestroyGel when JellyCount
		/// reaches 0. DropToBottom and DestroyCube are cleared when every GameTarget entry reaches
		/// its targetNumber, so an empty GameTarget counts as cleared. DefeatBoss is cleared when
		/// PercentComplete reaches 1. Other objectives return false.
		/// </summary>
		public bool ObjectiveCleared() {
            TALRORALevelData.OBJECTIVE objective = GameSceneManager.inst.CurrentLevelData.objective;
            switch(objective) {
                case TALRORALevelData.OBJECTIVE.ReachScore:
                {
                    return this.GameConstraint == 0;
                }
                case TALRORALevelData.OBJECTIVE.DestroyGel:
                {
                    return this.JellyCount == 0;
                }
				case TALRORALevelData.OBJECTIVE.DropToBottom:
				case TALRORALevelData.OBJECTIVE.DestroyCube:
				{
						bool isCleared = true;
						for (int ii = 0; ii < this.GameTarget.Count; ii++) {
							if (this.GameTarget [ii] < GameSceneManager.inst.CurrentLevelData.targetNumber [ii]) {
								isCleared = false;
							}
						}
						return isCleared;
                }
				case TALRORALevelData.OBJECTIVE.DefeatBoss: {
					return (this.boss.PercentComplete >= 1.0f);
				}
                
			}
            return false;
        }

		private void startSpinningHourGlass() {
			// The hourglass starts only once the path holds at least two tiles, and it is given
			// the current move limit.
			if (this.PathList.Count >= 2) {
				GUIManager.inst.PlaySpingingHourGlass (currentMoveLimitation);
			}
		}

		#endregion
    }
}

/*
 * Drives the match-3 board through its game states and carries out the tile destruction, ghost
 * movement and drag-path rules used along the way. UpdateData runs once per frame while cubes are
 * initialized, and calls gameFlow.Update, which calls the per-state callbacks. After a drag ends,
 * ProcessInput moves to ResolveCombination. ResolveCombination and RefillBoard then alternate
 * until nothing matches, falls, spawns or flies. Play then returns to WaitForUserInput, unless a
 * booster runs or the objective is cleared. Shared flags such as justSpentMove,
 * justToggleTrapWalls, overAllCombo and isDelayForBombSequence carry state between these callbacks
 * across frames.
 */
using UnityEngine;
using System;
using GameScenes.Data.Board;
using GameScenes.Data.Board.Interface;
using GameScenes.Data;
using GameScenes.Data.GameObject.Cubes;
using System.Linq;

namespace GameScenes.Utils.Board
{
    public partial class BoardManager : MonoBehaviour
    {
        #region Unity Callback
        /// <summary>
        /// Destroys every cube on one tile, layer by layer, and adds the summed BlastScore to
        /// Score. It also starts a tile-bomb chain if the tile holds one, and may trigger bonus
        /// time.
        /// </summary>
        private void destroyAllObjectInsideTile(Vector2 positionInBoard)
        {
            // Board rows are indexed by y first, so TileList[y][x] is column x of row y.
            int x = (int)positionInBoard.x;
            int y = (int)positionInBoard.y;
            NormalBoardTile currentTile = boardData.TileList[y][x] as NormalBoardTile;

            // A tile with neither a mid nor a top cube is left alone, even if it has a tile bomb,
            // and it shows no score text.
            if (currentTile.GetCubeData(TileLayer.Mid) == null && currentTile.GetCubeData(TileLayer.Top) == null)
            {
                return;
            }

            int scoreFromDestroyCube = 0;
            Transform tileTransform = currentTile.TileSceneObject.transform;

            bool canspawnTarget = false;
            // Layers are visited in the order TileLayer declares them, so effects and destruction
            // happen in that order.
            foreach (TileLayer layer in Enum.GetValues(typeof(TileLayer)))
            {
                GenericCube currentCubeData = currentTile.GetCubeData(layer);
                if (currentCubeData == null)
                {
                    continue;
                }
                // Cubes whose type has no config add no score and are not destroyed by this loop.
                CubeConfig config = CubeManager.inst.cubeConfigList[currentCubeData.Type];
                if (config != null)
                {
                    scoreFromDestroyCube += config.BlastScore;
                    if (layer == TileLayer.Mid)
                    {
                        playCubeBreakEffect(currentTile);
                    }
                    else if ((layer == TileLayer.Top) && (currentCubeData.Type == CubeType.StandardCage))
                    {
                        Transform tileCageTransform = currentCubeData.SceneObject;
                        SFXManager.inst.PlayWebBreak(tileCageTransform.position.x, tileCageTransform.position.y);
                    }
                    else if (layer == TileLayer.TileBomb)
                    {
                        // The tile bomb starts a bomb chain keyed on the mid cube's type, or -1
                        // when the tile has no mid cube.
                        CheckTileBombSequence(currentTile, currentTile.GetCubeData(TileLayer.Mid) != null ? (int)currentTile.GetCubeData(TileLayer.Mid).Type : -1, null);
                        // BombSequencePool now refers to TempBombSequencePool as filled by
                        // CheckTileBombSequence. A BombNoneSequenceData entry for this tile is
                        // then queued, with a null radius and wall in its lists, and
                        // ProcessBombSequence consumes it later.
                        BombSequencePool = TempBombSequencePool;

                        IBombSequence None = new BombNoneSequenceData();
                        None.OriginateTile = currentTile;
                        None.TileList.Add(currentTile);
                        None.TileRaduisList.Add(null);
                        None.WallList.Add(null);
                        ProcessBombList.Add(None);
                    }
                    // Tile bombs feed the bomb chain above instead of being destroyed here.
                    if (layer != TileLayer.TileBomb)
                    {
                        // A StandardBlocker1 also takes the mid cube under it down, through the
                        // variant that skips target-cube processing.
                        if (currentCubeData.Type == CubeType.StandardBlocker1)
                        {
                            GenericCube midCube = currentTile.GetCubeData(TileLayer.Mid);
                            destroyCubeInBoardTileWithoutProcessTargetCube(ref midCube, ref currentTile, TileLayer.Mid);
                        }

                        // Regrowth cages get an indirect destroy instead of despawning here.
                        // Either branch counts as a destroyed cube for bonus time.
                        if (currentCubeData.Type == CubeType.RegrowthCage)
                        {
                            currentCubeData.InDirectDestroy();
                            canspawnTarget = true;
                        }
                        else
                        {
                            destroyCubeInBoardTile(ref currentCubeData, ref currentTile, layer);
                            canspawnTarget = true;
                        }
                    }
                    // Follows the DestroySwap chain: each name is parsed into a CubeType, and its
                    // config adds score and destroys the layer's current cube again. For example,
                    // if A swaps to B and B has an empty DestroySwap, the score grows by A and B's
                    // BlastScore, and the layer is destroyed twice. A null config ends the chain.
                    while ((config != null) && (config.DestroySwap != string.Empty))
                    {
                        // Enum.Parse throws if DestroySwap is not a CubeType name.
                        CubeType destroySwapType = (CubeType)Enum.Parse(typeof(CubeType), config.DestroySwap);
                        config = CubeManager.inst.cubeConfigList[destroySwapType];
                        if (config != null)
                        {
                            if (layer == TileLayer.Mid)
                            {
                                playCubeBreakEffect(currentTile);
                            }
                            // The layer's cube is read again because the previous destroy may have
                            // replaced it.
                            currentCubeData = currentTile.GetCubeData(layer);
                            scoreFromDestroyCube += config.BlastScore;
                            destroyCubeInBoardTile(ref currentCubeData, ref currentTile, layer);
                        }
                    }
                }
            }

            // Bonus time starts as soon as any mid or top cube is destroyed, except on
            // DestroyGel levels, where it waits until no target tiles remain.
            if (canspawnTarget)
            {
                if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
                {
                    int currentTargetTileCount = boardData.CountTotalCubeTypeInboard(CubeType.TargetTile1);
                    // The counts cover TargetTile1 and TargetTile2, so the sum is zero exactly
                    // when no target tile of either type remains.
                    int currentPortalTileCount = boardData.CountTotalCubeTypeInboard(CubeType.TargetTile2);
                    if ((currentTargetTileCount + currentPortalTileCount) == 0)
                    {
                        GameSceneManager.inst.IsTriggerBonusTime = true;
                    }
                }
                else
                {
                    GameSceneManager.inst.IsTriggerBonusTime = true;
                }
            }
            // The score text appears at the tile's position even when the sum is 0.
            SFXManager.inst.PlayTextFX(TEXT_FX_TYPE.WHAT, currentTile.TileSceneObject.transform.position.x, currentTile.TileSceneObject.transform.position.y, scoreFromDestroyCube.ToString());
            Score += scoreFromDestroyCube;
        }

        /// <summary>
        /// Runs on entry to WaitForUserInput. Per-move board updates run only if a move was spent
        /// and play comes straight from ResolveCombination.
        /// </summary>
        private void transitionToWaitForUserInputCallback(GameFlow.State fromState)
        {
            // Trap walls, regrowth cages, the time bomb text and the ghosts each advance once per
            // spent move.
            if (justSpentMove && (fromState.Id == (int)Match3Flow.GameState.ResolveCombination))
            {
                WallManager.UpdateToggleTraps();
                RegrowCageManager.GetInstance().UpdateRegrowCage();
                // This makes the next WaitForUserInput update go back to ResolveCombination once,
                // so the changes just made get resolved.
                justToggleTrapWalls = true;
                UpdateTimeBombText();
                UpdateGhosts();
            }
            // The flag is cleared on every entry, so one spent move cannot trigger the updates
            // twice.
            justSpentMove = false;
        }

        public bool IsTargetType(CubeType cubeType)
        {
            // On DestroyGel levels only the two target-tile types count, whatever targetType
            // lists.
            if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
            {
                return ((cubeType == CubeType.TargetTile1) || (cubeType == CubeType.TargetTile2));
            }

            // talrora50 not support reach score type for 5.0
            if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.ReachScore)
            {
                return false;
            }

            // For other objectives, a type counts if any listed target type converts to it.
            foreach (TALRORALevelData.TARGET_TYPE type in GameSceneManager.inst.CurrentLevelData.targetType)
            {
                if (cubeType == convertTargetTypeToCubeType(type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns each GhostBlocker on the top layer into a Possessed status on the mid cube below
        /// it, then removes and despawns the blocker. The mid cube is used without a null check, so
        /// each ghost blocker is expected to sit over a mid cube.
        /// </summary>
        private void InitGhosts()
        {
            foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
            {
                GenericBoardTileData tileData = gameTile.UserData;
                GenericCube cube = tileData.GetCubeData(TileLayer.Top);
                if ((cube != null) && (cube.Type == CubeType.GhostBlocker))
                {
                    GenericCube possessedCube = tileData.GetCubeData(TileLayer.Mid);
                    possessedCube.SetStatus(GenericCube.CubeStatus.Possessed);
                    tileData.SetCubeData(TileLayer.Top, null);
                    CubeManager.inst.DeSpawnCube(cube);
                    possessedCube.UpdatePossessedState();
                }
            }
        }

        /// <summary>
        /// Arrival callback handed to GhostEffect.Play; nothing happens on arrival.
        /// </summary>
        private void OnGhostReachedTarget(Transform startCube, Transform endCube)
        {
        }

        /// <summary>
        /// Creates the ghost effect, scales it by APP_SCALE on x and y, and plays it from the
        /// source cube's scene object to the target's.
        /// </summary>
        private void SpawnGhostsFx(GenericCube startCube, GenericCube endCube)
        {
            Transform ghostFx = Instantiate(SFXManager.inst.GhostFxPrefab) as Transform;
            ghostFx.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
            GhostEffect ghostEffect = ghostFx.GetComponent<GhostEffect>();
            ghostEffect.Play(startCube.SceneObject, endCube.SceneObject, OnGhostReachedTarget);
        }

        /// <summary>
        /// Moves each ghost from its possessed normal cube to a new mid cube. Objective cubes are
        /// tried first, then any eligible normal cube. A ghost with no target stays where it is.
        /// </summary>
        private void UpdateGhosts()
        {
            justPossessed.Clear();
            foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
            {
                // Tiles that took a ghost in this pass are skipped. Otherwise a ghost moved to a
                // tile later in the row scan would move again in the same pass.
                if (justPossessed.Contains(gameTile))
                    continue;

                // find a normal cube that is possessed
                GenericBoardTileData tileData = gameTile.UserData;
                GenericCube cube = tileData.GetCubeData(TileLayer.Mid);
                if ((cube == null) || !CubeManager.IsNormalCube(cube.Type) || (cube.Status != GenericCube.CubeStatus.Possessed))
                    continue;

                // found an existing cube that is possessed
                GameTile<GenericBoardTileData> ghostTarget = FindNewTargetForGhost(true);
                if (ghostTarget == null)
                    ghostTarget = FindNewTargetForGhost(false);
                if (ghostTarget == null)
                    continue;

                cube.SetStatus(GenericCube.CubeStatus.Normal);
                GenericCube endCube = ghostTarget.UserData.GetCubeData(TileLayer.Mid);
                endCube.SetStatus(GenericCube.CubeStatus.Possessed);
                justPossessed.Add(ghostTarget);

                // play effect
                SpawnGhostsFx(cube, endCube);
            }
        }

        /// <summary>
        /// Fills the shared ghostTargets list again on each call. Candidate mid cubes must be
        /// normal, must not be time bombs, must not be possessed, and must not be in justPossessed.
        /// If the flag is set, they must also be target types. One candidate is picked at random.
        /// </summary>
        private GameTile<GenericBoardTileData> FindNewTargetForGhost(bool findObjectiveCubesOnly)
        {
            // build list of possible targets
            ghostTargets.Clear();
            foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
            {
                if (justPossessed.Contains(gameTile))
                    continue;

                // find a normal cube that is not possessed
                GenericBoardTileData tileData = gameTile.UserData;
                GenericCube cube = tileData.GetCubeData(TileLayer.Mid);

                if (cube == null)
                    continue;

                if ( !CubeManager.IsNormalCube(cube.Type) ||
                     (CubeManager.IsTimeBomb(cube.Type)) ||
                     (cube.Status == GenericCube.CubeStatus.Possessed) ||
                     (findObjectiveCubesOnly && !IsTargetType(cube.Type)) )
                    continue;

                // found an existing cube that is not possessed
                ghostTargets.Add(gameTile);
            }

            // could not find a new target
            if (ghostTargets.Count < 1)
                return null;

            // Random.Range with int bounds excludes the maximum, so the index runs from 0 to
            // Count-1.
            return ghostTargets[UnityEngine.Random.Range(0, ghostTargets.Count)];
        }

        /// <summary>
        /// Idle-state update. It checks, in this order, pending trap toggles, combo reporting, a
        /// boss attack, idle animations, a triggered booster, a cleared objective and finally
        /// player input.
        /// </summary>
        private GameFlow.State updateWaitForUserInputCallback()
        {
            // Set when a spent move toggled traps; it causes one extra combination pass.
            if (justToggleTrapWalls)
            {
                justToggleTrapWalls = false;
                return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
            }


            // overAllCombo collects combine groups during ResolveCombination. It is shown once the
            // board settles, then reset along with the streak.
            if (overAllCombo > 0)
            {
                Debug.Log("Total Combo: " + overAllCombo);

                // Do't play combo score effect if On tutorial.
                if(!TutorialManager.inst.IsOn())
                    SFXManager.inst.PlayTotalCombinationFX(overAllCombo, 0, 0, 1);

                overAllCombo = 0;
                ComboManager.ResetStreakCount();
            }

            // While the boss attacks, the state stays idle, and boosters and input wait.
            if ((boss != null) && (boss.IsBossAttacking()))
            {
                return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
            }

            // The fall counters are set to fixed values here. Only the objective-cleared branch of
            // updateResolveCombinationCallback advances them.
            timeSinceLastCubeFell = 5;
            framesSinceLastCubeFell = 100;
            foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
            {
                GenericBoardTileData tileData = gameTile.UserData;
                if (!(tileData is NormalBoardTile))
                {
                    continue;
                }
                updateCubeIdleTransition(tileData);

            }

            // A triggered booster comes before the objective check and player input.
            if (IsBoosterTriggered())
            {
                return gameFlow.GetState(Match3Flow.GameState.ResolveBooster);
            }

			if (ObjectiveCleared())
			{
				return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
			}

            // update time limit before check for player input
            TriggerCallToAction(_currentTimeCount);

            // get player input
            if (isReceivingInput)
            {
                return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
            }

            return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
        }

        private GameFlow.State updateProcessInputCallback()
        {
            // The drag is resolved only once input has stopped and the board can be checked; the
            // black masks are cleared first.
            if (!isReceivingInput && canCheckForCombination())
            {
                ClearTileBlackMasks();
                return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
            }

            return gameFlow.GetState(Match3Flow.GameState.ProcessInput);
        }

        /// <summary>
        /// The booster is activated once, when the state is entered; updateResolveBoosterCallback
        /// then advances it.
        /// </summary>
        private void transitionToResolveBoosterCallback(GameFlow.State fromState)
        {
            currentBooster.Activate();
        }

        /// <summary>
        /// Stays in ResolveBooster while currentBooster.Update returns true. After that, the
        /// booster is released, the others are enabled again, and the board goes to
        /// ResolveCombination.
        /// </summary>
        private GameFlow.State updateResolveBoosterCallback()
        {
            if (currentBooster.Update())
            {
                return gameFlow.GetState(Match3Flow.GameState.ResolveBooster);
            }

            currentBooster = null;
            isBoosterTrigger = false;

            BoosterManager.inst.EnableAllBooster();
            // After a no-time-limit booster, touch input is turned back on and its icon and auto
            // path line are cleared.
            if (isNoTimeLimitBoosterUsed)
            {
                EnableRecieveTouchInput = true;
                GUIManager.inst.ForceHideBoosterIcon();
                _newAutoPathLine.Clear();
            }

            return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
        }

        private void triggerSelectedBoosterCallBack(BoosterStatus selectedBooster)
        {
            Debug.Log("TriggerSelectedBoosterCallBack Type: " + selectedBooster.BoosterType);
        }

        private void triggerDeSelectedBoosterCallBack()
        {
            Debug.Log("DeSelectedBoosterCallBack Type");
            // The freeze time bar is hidden only when no no-time-limit booster is in use.
            if (!isNoTimeLimitBoosterUsed)
                GUIManager.inst.ShowFreezeTimeBar(false);

            isBoosterTrigger = false;
        }

        /// <summary>
        /// One frame of match resolution: combine detection, flying cubes, per-tile messages, one
        /// bomb-sequence step, wall removal and match counting. If nothing is pending, it counts
        /// spawns and falls to decide between RefillBoard, another resolve pass and the idle state.
        /// </summary>
        private GameFlow.State updateResolveCombinationCallback()
        {
            // This is read before the drop-control data is reset, so the reset cannot affect it.
            bool canCheckForCombinations = canCheckForCombination();

            DropControlUtil.ResetDataForEachMove();
            DropControlUtil.ResetPositionListOfControlCube();

            if(EnableCubeCombine)
            {
                if (canCheckForCombinations)
                {
                    CheckIsCubeCombineInBoardExist(false);
                    if (_combineListForDestroy.Count > 0)
                    {
                        // Each combine group adds 1 to the combo total shown later by the idle
                        // state.
                        overAllCombo += _combineListForDestroy.Count;
                        deActivateNoTimeLimitBooster();
                        PlayReadyToCombineAnimation(_combineListForDestroy);
                        ComboManager.InitComboDatas(_bombPatternList, _combineListForDestroy);
                    }
                }
            }
            UpdateFlyingCubeList();

            foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
            {
                GenericBoardTileData tileData = gameTile.UserData;
                if (!(tileData is NormalBoardTile))
                {
                    continue;
                }
                updateCubeMessage(tileData as NormalBoardTile);

                //update Objective Gem
                UpdateObjectiveGem(tileData);
            }

            // Call Take out each group in each frame
            if (!isDelayForBombSequence)
            {
                // Takes one queued bomb sequence per frame, unless a bomb delay is running; when
                // the queue is empty, new bomb tile data is generated.
                if (ProcessBombList.Count > 0)
                {
                    ProcessBombSequence();
                }
                else
                {
                    GenerateBombTileData();
                }
            }

            WallManager.DestroyAllWallInDestroyList(new WallManager.DespawnWallData(CubeManager.inst.DeSpawnWall));

            // countMatchCallback builds combinationCount up from zero during the two scans below.
            combinationCount = 0;
            gameBoard.CalculateHorizontalMatches(getCubeTypeCallback, boardData.CanHoldCubeInTileCallback, boardData.IsEmptyTileCallback, boardData.IsCombinableCallback, countMatchCallback);
            gameBoard.CalculateVerticalMatches(getCubeTypeCallback, boardData.CanHoldCubeInTileCallback, boardData.IsEmptyTileCallback, boardData.IsCombinableCallback, countMatchCallback);
            // Matches, the path-line delay and flying cubes keep the state here, so refills wait
            // until they are done.
            if ((combinationCount > 0) || isDelayAfterDestroyPathLine ||flyingCubeList.Count  > 0 )
            {
                return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
            }

            // cubeSpawnCount is zeroed so this pass, with the counting callback, only tells
            // whether spawns are pending; RefillBoard runs the fill with spawnNewCubesCallback.
            cubeSpawnCount = 0;
            gameBoard.FillBoardWithNewCubes(countCubeSpawnCallback, boardData.CanHoldCubeInTileCallback, boardData.IsEmptyTileCallback, boardData.IsBlockedTileCallback, boardData.IsPassThroughTileCallback, getTileFeatureCallback);

            int moveCount = gameBoard.CalculateCubesFall(boardData.IsBlockedTileCallback, boardData.IsMovableTileCallback, boardData.IsEmptyTileCallback, boardData.IsPassThroughTileCallback, countMoveTileCallback, getTileFeatureCallback);

            // Slides are computed only when no cube can fall straight down.
            if (moveCount == 0)
            {
                moveCount = gameBoard.CalculateCubesSlide(boardData.IsBlockedTileCallback, boardData.IsMovableTileCallback, boardData.IsEmptyTileCallback, boardData.IsPassThroughTileCallback, countMoveTileCallback, getTileFeatureCallback);
            }

            // Any pending spawn, move or combine group sends the board to RefillBoard to animate
            // it.
            if ((combinationCount != 0) || (cubeSpawnCount != 0) || (moveCount != 0) || _combineListForDestroy.Count != 0)
            {
                return gameFlow.GetState(Match3Flow.GameState.RefillBoard);
            }

            // With the objective cleared, bonus time is triggered and the state keeps cycling here
            // instead of waiting for input.
            if (ObjectiveCleared())
            {
                GameSceneManager.inst.IsTriggerBonusTime = true;
                timeSinceLastCubeFell += Time.deltaTime;
                framesSinceLastCubeFell++;
                return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
            }

            return gameFlow.GetState(Match3Flow.GameState.WaitForUserInput);
        }

        /// <summary>
        /// Animates falls, flying cubes and drop animations, and spawns new cubes when allowed. It
        /// updates portal messages and visibility on normal tiles, and stays until motion, bomb
        /// delays and pending falls finish. It then returns to ResolveCombination to look for new
        /// matches.
        /// </summary>
        private GameFlow.State updateRefillBoardCallback()
        {
            UpdateCubeFall();
            UpdateFlyingCubeList();
            CheckCubeAnimDrop();

            DropControlUtil.ResetPositionListOfControlCube();

            if (canSpawnNewCubes())
            {
                gameBoard.FillBoardWithNewCubes(spawnNewCubesCallback, boardData.CanHoldCubeInTileCallback, boardData.IsEmptyTileCallback, boardData.IsBlockedTileCallback, boardData.IsPassThroughTileCallback, getTileFeatureCallback);
            }

            foreach (GameTile<GenericBoardTileData> gameTile in gameBoard.AllTilesByRow())
            {
                GenericBoardTileData tileData = gameTile.UserData;
                if (!(tileData is NormalBoardTile))
                {
                    continue;
                }
                updatePortalMessage(tileData);
                updateCubeVisibility(gameTile);
            }

            if (CheckAllCubeIsMoving() || isDelayForBombSequence || IsWaitingForCubeFall())
            {
                return gameFlow.GetState(Match3Flow.GameState.RefillBoard);
            }

            return gameFlow.GetState(Match3Flow.GameState.ResolveCombination);
        }

        #endregion
        #region Public Mthod
        /// <summary>
        /// Per-frame entry point. It returns true before cubes are initialized. After that, it
        /// returns true only when combinations can be checked, the state is not Unpaused and no
        /// bomb sequence is queued.
        /// </summary>
        public bool UpdateData()
        {
            if (!isInitCube)
            {
                return true;
            }

            // Idle time since the last drag step; CheckMovementLimitation resets it, and
            // TriggerCallToAction reads it.
            _currentTimeCount += Time.deltaTime;

            updateAnimationTransitionInfo();
            gameFlow.Update();
            ScanBoardColumn();

            updatePortalData();
            bool isMoving = CheckAllCubeIsMoving();
            if(!TutorialManager.inst.IsOn())
            {
                // Time attack counts down only outside tutorials and only while time remains. The
                // percentage is remaining time over objConfig: 45 left of 60 gives 75.
                if (GameSceneManager.inst.CurrentLevelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack && GameConstraint > 0.0f)
                {
                    GameConstraint -= Time.deltaTime;
                    TimeSpent += Time.deltaTime;
                    float gameTimerPercentage = (100 * GameConstraint) / GameSceneManager.inst.CurrentLevelData.objConfig;
                    GUIManager.inst.PlayHourGlassBehaviorWithRemainTime(gameTimerPercentage);
                }
            }

            UpdateTimeLimitationCount();
            if (GameSceneManager.inst.CurrentLevelData.constraint == TALRORALevelData.CONSTRAINT.TimeAttack)
            {
                GUIManager.inst.SwitchIceBlender = true;
            }

            ProcessBoardManagerMessage();
            if (canCheckForCombination() && gameFlow.CurrentState.Id != (int)Match3Flow.GameState.Unpaused)
            {
                return (ProcessBombList.Count == 0);
            }

            return false;
        }

        /// <summary>
        /// Adds to the time used by the current move on TimeLimitation levels, after counting is
        /// enabled by the second path tile. On reaching the limit, it releases the drag and stops
        /// counting.
        /// </summary>
        public void UpdateTimeLimitationCount()
        {


            bool isMoving = CheckAllCubeIsMoving();

            // Tutorials are not limited by time.
            if (GameSceneManager.inst.OnTutorial)  // Tutorial not affected
                return;

            if (GameSceneManager.inst.CurrentLevelData.moveLimitation != TALRORALevelData.LIMITATION_CONSTRAINT.TimeLimitation)
                return;

            if (!EnableCountTimeForTimeLimitation)
                return;


            //If player has release mouse, it will not count time for time limitation anymore
            if(!isDelayForBombSequence &&
               !isDelayAfterDestroyPathLine &&
                !isDelayBeachBallDrop &&
                !isMoving &&
                PathList.Count <= 0)
            {
                return;
            }


            // The count is capped at the limit. A limit of 3.0, a count of 2.98 and a delta of
            // 0.033 give exactly 3.0, which triggers the timeout below.
            if (TimeLimitationCount + Time.deltaTime >= currentMoveLimitation)
                TimeLimitationCount = currentMoveLimitation;
            else
                TimeLimitationCount += Time.deltaTime;


            // Counting stops and input is forced to release, so the timeout fires once per move.
            if (TimeLimitationCount >= currentMoveLimitation)
            {
                ReleaseDragMouse(true);
                EnableCountTimeForTimeLimitation = false;
                EnableForceReleaseInput = true;
                GUIManager.inst.PlayGuageTimeout();
            }
        }

        /// <summary>
        /// Handles the drag entering a tile, according to the level's move-limitation mode. A new
        /// tile joins PathList and is swapped with the held cube. Going back onto the previous swap
        /// tile undoes that swap. Each mode keeps its own rule for which tiles may join.
        /// </summary>
        private void CheckMovementLimitation(GenericBoardTileData tile)
        {
            if (GameSceneManager.inst == null)
                return;

            // Any drag step resets the idle timer and the goal-reminder count, whatever the mode.
            _currentTimeCount = 0.0f;
            GoalRemindingUtil.ResetShowGoalRemindingTypeCount();
            switch(GameSceneManager.inst.CurrentLevelData.moveLimitation)
            {
                case TALRORALevelData.LIMITATION_CONSTRAINT.TileLimitation:
                    if (!PathList.Contains(tile))
                    {
                        // A tile is added while the path count is at most the limit: with a limit
                        // of 3, additions happen at counts 0 to 3, allowing four entries.
                        if (currentMoveLimitation >= PathList.Count)
                        {
                            PathList.Add(tile);
                            SwapDragTile(_currentHoldTileData, tile, true);
                            RenderMovementRange(tile);
                        }
                    }
                    else
                    {
                        // Moving back onto the last swapped tile reverses the swap instead of
                        // adding the tile.
                        if ((_previousSwaptileData != null) && (_previousSwaptileData == tile))
                        {
                            SwapDragTile(_currentHoldTileData, tile, false);
                            RenderMovementRange(tile);
                        }
                        else if (currentMoveLimitation >= PathList.Count)
                        {
                            PathList.Add(tile);
                            SwapDragTile(_currentHoldTileData, tile, true);
                            RenderMovementRange(tile);
                        }
                    }
                    EnableRecieveTouchInput = true;
                    lastPathtilePosition = tile.PositionInBoard;
                    break;
                // Time mode has no tile cap. Each addition spins the hourglass, and a tile already
                // in the path may be added again.
                case TALRORALevelData.LIMITATION_CONSTRAINT.TimeLimitation:
                    if (!PathList.Contains(tile))
                    {
                        // The timer starts when a tile is added to a non-empty path, unless the
                        // limit is -1.
                        if (PathList.Count > 0 && currentMoveLimitation != -1)
                        {
                            EnableCountTimeForTimeLimitation = true;
                        }
                        PathList.Add(tile);
                        startSpinningHourGlass();
                        SwapDragTile(_currentHoldTileData, tile, true);
                        RenderTimeRange(tile);
                    }
                    else
                    {
                        if ((_previousSwaptileData != null) && (_previousSwaptileData == tile))
                        {
                            SwapDragTile(_currentHoldTileData, tile, false);

                            RenderTimeRange(tile);
                        }
                        else
                        {
                            PathList.Add(tile);
                            startSpinningHourGlass();
                            SwapDragTile(_currentHoldTileData, tile, true);
                            RenderTimeRange(tile);
                        }
                    }
                    EnableRecieveTouchInput = true;
                    lastPathtilePosition = tile.PositionInBoard;
                    break;
                // The allowed area is drawn before the checks. Only tiles in CurrentMoveRange's
                // available list may join the path.
                case TALRORALevelData.LIMITATION_CONSTRAINT.AreaLimitation:
                    RenderAreaRange(tile);
                    if (!PathList.Contains(tile))
                    {
                        if ((CurrentMoveRange != null) && (CurrentMoveRange.IsTileExistinAvaliableMoveList(tile)))
                        {
                            PathList.Add(tile);
                            SwapDragTile(_currentHoldTileData, tile, true);
                        }
                    }
                    else
                    {
                        if ((_previousSwaptileData != null) && (_previousSwaptileData == tile))
                        {
                            SwapDragTile(_currentHoldTileData, tile, false);
                        }
                        else if ((CurrentMoveRange != null) && (CurrentMoveRange.IsTileExistinAvaliableMoveList(tile)))
                        {
                            PathList.Add(tile);
                            SwapDragTile(_currentHoldTileData, tile, true);
                        }
                    }
                    EnableRecieveTouchInput = true;
                    lastPathtilePosition = tile.PositionInBoard;
                    break;
            }
        }
        #endregion
        #region Get Set
        /// <summary>
        /// The state id is cast straight to GameState; other code compares ids with (int)GameState
        /// values too.
        /// </summary>
        public Match3Flow.GameState GetCurrentGameState()
        {
            return (Match3Flow.GameState)gameFlow.CurrentState.Id;
        }
        #endregion
    }
}

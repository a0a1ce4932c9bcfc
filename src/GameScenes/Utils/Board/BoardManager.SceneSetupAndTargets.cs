/*
 * Builds the board's scene objects and keeps score of the level's goals for the BoardManager
 * component. Tile masks, backgrounds and portals come from pooled prefabs in row order. The board
 * boundary is gathered during that pass, the board is centered, and the shared scale and offset
 * are then applied to layer root objects found by name. Target progress lives in GameTarget,
 * indexed in step with the level's targetType and targetNumber lists. Queued board messages are
 * drained each call, and those that cannot be served yet stay queued. Leftover moves or time
 * become random bombs through a coroutine, and ClearAllBoardData returns every pooled object.
 */
using GameScenes.Data;
using GameScenes.Data.Board;
using GameScenes.Data.GameObject.Cubes;
using GameScenes.Data.GameObject.Portal;
using GameScenes.Utils.GameObject;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace GameScenes.Utils.Board
{
    public partial class BoardManager : MonoBehaviour
    {
        /// <summary>
        /// Shared by every BoardManager instance and created lazily from Mathf.Lerp the first time
        /// a cube leaves a portal.
        /// </summary>
        private static MathUtils.EaseEquation lerpEase;

        /// <summary>
        /// Turns on the renderer of the tile's mid-layer cube once its local y is at or below a
        /// checkpoint, and never turns it off. The checkpoint starts at 742. It moves to just above
        /// the cube resting in this column when one is recorded, and it moves to 40 above the tile
        /// when the tile has a portal.
        /// </summary>
        private void updateCubeVisibility(GameTile<GenericBoardTileData> gameTile)
        {
            GenericBoardTileData boardTileData = gameTile.UserData;

            if (boardTileData.GetCubeData(TileLayer.Mid) != null &&
                boardTileData.GetCubeData(TileLayer.Mid).SceneObject != null)
            {
                int x = (int)gameTile.X;
                float checkPoint = 742;
                // cubeDropPointDictionary is keyed by column and holds a row index into TileList,
                // with -1 meaning no resting cube is recorded for that column.
                if (cubeDropPointDictionary[x] != -1)
                {
                    int y = cubeDropPointDictionary[x];
                    Vector2 sittingCubePos = boardData.TileList[y][x].PositionInScene;

                    // Both terms are truncated to int before they are added. With a resting cube
                    // at y 300.7 and a TILE_HEIGHT of 100, the checkpoint is 300 + 88 = 388.
                    checkPoint = (int)sittingCubePos.y + (int)(AbstractGameObject.TILE_HEIGHT * 0.88f);
                }

                // This test runs after the drop-point test, so a portal on the tile takes
                // precedence over the resting cube.
                if (boardTileData.PortalData != null)
                {
                    checkPoint = boardTileData.PositionInScene.y + 40;
                }
                // A cube with a scene object but no CubeSprite is skipped, so only the sprite's
                // Renderer is toggled.
                if (boardTileData.GetCubeData(TileLayer.Mid).SceneObject.localPosition.y <= checkPoint && boardTileData.GetCubeData(TileLayer.Mid).CubeSprite != null)
                {
                    boardTileData.GetCubeData(TileLayer.Mid).CubeSprite.GetComponent<Renderer>().enabled = true;
                }
            }
        }
        /// <summary>
        /// Counts target tiles in the Bottom layer of normal tiles. The count is stored only on
        /// DestroyGel levels, where JellyMaxCount keeps the highest count seen.
        /// </summary>
        private void ScanBoardColumn()
        {
            // Without board data, JellyCount and JellyMaxCount keep their previous values.
            if (boardData == null)
            {
                return;
            }
            int tileCounter = 0;
            foreach (GameTile<GenericBoardTileData> tile in gameBoard.AllTilesByColumnFromBottom())
            {
                if (!(tile.UserData is NormalBoardTile))
                {
                    continue;
                }
                NormalBoardTile normalTile = (NormalBoardTile)tile.UserData;
                if (normalTile.GetCubeData(TileLayer.Bottom) != null)
                {
                    // Only TargetTile1 and TargetTile2 in the Bottom layer are counted. Cubes in
                    // other layers do not count, even on the same tile.
                    if (normalTile.GetCubeData(TileLayer.Bottom).Type == CubeType.TargetTile2 || normalTile.GetCubeData(TileLayer.Bottom).Type == CubeType.TargetTile1)
                    {
                        tileCounter++;
                    }
                }
            }
            if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
            {
                JellyCount = tileCounter;
                // JellyMaxCount only ever grows here, while JellyCount follows the latest scan.
                if (JellyCount > JellyMaxCount)
                {
                    JellyMaxCount = tileCounter;
                }
            }
        }
        /// <summary>
        /// Spawns one finger indicator under the "7_FingerIndicator" root on each call. The pool is
        /// fetched and reparented only once, with unit scale. The instance is placed at x 0 and y 0
        /// with the prefab's own z, and its transform is passed to
        /// fingerIndicator.SetupSceneObject.
        /// </summary>
        private void generateBoardFingerIndicator()
        {
            Transform bonusCubeRoot = UnityEngine.GameObject.Find("7_FingerIndicator").transform;
            //set up pool
            if (fingerPool == null)
            {
                fingerPool = PoolManager.Pools["FingerPool"];
                fingerPool.transform.parent = bonusCubeRoot;
                fingerPool.transform.localScale = Vector3.one;
            }
            Vector3 position = new Vector3(0, 0, FingerIndicator.position.z);
            Transform fnger = fingerPool.Spawn(FingerIndicator, position, Quaternion.identity);

            fingerIndicator.SetupSceneObject(fnger.transform);
        }
        /// <summary>
        /// Walks every tile in row order and gives each one a hidden mask from TilePrefab[2],
        /// stored as TileMaskSceneObject. Normal tiles also get a background sprite, feed the
        /// boundary scan and, where present, get a portal sprite. Once all tiles are placed, the
        /// board is centered and the tile root is scaled and offset.
        /// </summary>
        private void GenerateBoardTranformInScene()
        {
            Vector3 tileScale = new Vector3(0.625f, 0.625f, 1);
            Transform bonusCubeRoot = UnityEngine.GameObject.Find("1_BoardTile").transform;
            //set up pool
            if (tilePool == null)
            {
                tilePool = PoolManager.Pools["TilePool"];
                tilePool.transform.parent = bonusCubeRoot;
                tilePool.transform.localScale = Vector3.one;
            }
            // The count is reset first, so running the setup again does not add to the previous
            // total.
            boardData.TotalCubeInBoard = 0;
            foreach (GameTile<GenericBoardTileData> tile in gameBoard.AllTilesByRow())
            {
                GenericBoardTileData tmpTileData = tile.UserData;

                Vector3 prefabPosition = new Vector3(tmpTileData.PositionInScene.x, tmpTileData.PositionInScene.y, -75);
                var bgTile = tilePool.Spawn(TilePrefab[2], prefabPosition, Quaternion.identity);
                // Spawn positions the instance, and localPosition is then set to the same values
                // so the coordinates apply relative to the pool's parent.
                bgTile.localPosition = prefabPosition;
                bgTile.localScale = new Vector3(tileScale.x, tileScale.y, 1);
                // The mask is kept hidden at creation, and other code decides when to show it.
                bgTile.GetComponent<Renderer>().enabled = false;
                tmpTileData.TileMaskSceneObject = bgTile;

                // Non-normal tiles stop here with only the mask. They are not counted and do not
                // affect the boundary used for centering.
                if (!(tmpTileData is NormalBoardTile))
                {
                    continue;
                }
                boardData.TotalCubeInBoard++;
                ScanBoardBoundary((int)tile.X, (int)tile.Y);
                prefabPosition = new Vector3(tmpTileData.PositionInScene.x, tmpTileData.PositionInScene.y, 0);
                // Tiles that reach this point have passed the NormalBoardTile test, so an
                // ObjectiveBoardTile here is also a NormalBoardTile. The branch differs from the
                // other one only in using TilePrefab[1] instead of TilePrefab[0].
                if (tmpTileData is ObjectiveBoardTile)
                {
                    var newPlayGound = tilePool.Spawn(TilePrefab[1], prefabPosition, Quaternion.identity);
                    newPlayGound.localScale = tileScale;
                    prefabPosition = new Vector3(tmpTileData.PositionInScene.x, tmpTileData.PositionInScene.y, 20);
                    newPlayGound.localPosition = prefabPosition;
                    tmpTileData.TileSceneObject = newPlayGound;
                    // Gives a checkerboard pattern. An even sum of board x and y gets alpha 0.1
                    // and an odd sum gets 0.5, so (0,0) is faint and (1,0) is stronger.
                    if ((tmpTileData.PositionInBoard.x + tmpTileData.PositionInBoard.y) % 2 == 0)
                    {
                        newPlayGound.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.1f);
                    }
                    else
                    {
                        newPlayGound.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
                    }
                }
                else
                {
                    var newPlayGound = tilePool.Spawn(TilePrefab[0], prefabPosition, Quaternion.identity);
                    newPlayGound.localScale = tileScale;
                    prefabPosition = new Vector3(tmpTileData.PositionInScene.x, tmpTileData.PositionInScene.y, 20);
                    newPlayGound.localPosition = prefabPosition;
                    tmpTileData.TileSceneObject = newPlayGound;

                    if ((tmpTileData.PositionInBoard.x + tmpTileData.PositionInBoard.y) % 2 == 0)
                    {
                        newPlayGound.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.1f);
                    }
                    else
                    {
                        newPlayGound.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
                    }
                }
                if (tmpTileData.PortalData != null)
                {
                    prefabPosition = new Vector3(tmpTileData.PositionInScene.x, tmpTileData.PositionInScene.y, -55);
                    Transform newPortal;
                    // A PortalIn gets PortalPrefab[0], and any other portal type gets
                    // PortalPrefab[1].
                    if (tmpTileData.PortalData is PortalIn)
                    {
                        newPortal = tilePool.Spawn(PortalPrefab[0], prefabPosition, Quaternion.identity);
                    }
                    else
                    {
                        newPortal= tilePool.Spawn(PortalPrefab[1], prefabPosition, Quaternion.identity);
                    }
                    newPortal.localScale = tileScale;
                    newPortal.localPosition = prefabPosition;
                    tmpTileData.PortalData.SceneObject = newPortal;
                }

            }

            // This must follow the loop, because the boundaries come from ScanBoardBoundary calls
            // made for each normal tile.
            CenterBoard(topBoundary, bottomBoundary, leftBoundary, rightBoundary);

            isInitTile = true;

            bonusCubeRoot.localScale = new Vector3(shareScale, shareScale, 1);
            bonusCubeRoot.localPosition = new Vector3(offsetX, offsetY, 20);
            // The local z of 20 set above is overridden in world space, so the tile layer's depth
            // is decided by boardTileZPos alone.
            bonusCubeRoot.position = new Vector3(bonusCubeRoot.position.x, bonusCubeRoot.position.y, boardTileZPos);
        }
        private bool hasPortalOut(NormalBoardTile tile)
        {
            return tile.PortalData is PortalOut;
        }
        private bool hasPortalIn(NormalBoardTile tile)
        {
            return tile.PortalData is PortalIn;
        }
        private bool hasCage(GenericBoardTileData tile)
        {
            // HasCubeData is tested first. The result is true only when the Top-layer cube exists
            // and is a StandardCage.
            return tile.HasCubeData() && tile.GetCubeData(TileLayer.Top) != null && tile.GetCubeData(TileLayer.Top).Type == CubeType.StandardCage;
        }
        /// <summary>
        /// Spawns no cubes. It marks cubes as initialised and applies shareScale, offsetX and
        /// offsetY to the cube and consequence roots, then forces their world z to cubeZPos and
        /// consequenceZPos. The bomb root is only scaled, and its position is left as it is.
        /// </summary>
        private void GenerateAllCubeTranformInScene()
        {
            Debug.Log("GenerateAllCubeTranformInScene");
            Transform bonusCubeRoot = UnityEngine.GameObject.Find("3_Cubes").transform;
            Transform bonusBomCubeRoot = UnityEngine.GameObject.Find("4_Bombs").transform;
            Transform allCombineCubeRoot = UnityEngine.GameObject.Find("6_Consequence").transform;

            isInitCube = true;
            #region

            bonusBomCubeRoot.localScale = new Vector3(shareScale, shareScale, 1);
            bonusCubeRoot.localScale = new Vector3(shareScale, shareScale, 1);
            bonusCubeRoot.localPosition = new Vector3(offsetX, offsetY, 20);
            bonusCubeRoot.position = new Vector3(bonusCubeRoot.position.x, bonusCubeRoot.position.y, cubeZPos);

            allCombineCubeRoot.localScale = new Vector3(shareScale, shareScale, 1);
            allCombineCubeRoot.localPosition = new Vector3(offsetX, offsetY, -10);
            allCombineCubeRoot.position = new Vector3(allCombineCubeRoot.position.x, allCombineCubeRoot.position.y, consequenceZPos);
            #endregion
        }
        /// <summary>
        /// Coroutine that the caller must start. After half a second it despawns the cube and
        /// notifies DropControlUtil with the cube's type. It then adds one to the GameTarget slot
        /// of the target type whose lowercased enum name equals typeName.
        /// </summary>
        private IEnumerator ReachButtomObject(GenericCube cube, string typeName)
        {

            yield return new WaitForSeconds(0.5f);
            CubeManager.inst.DeSpawnCube(cube);
            DropControlUtil.DestroyControlCube(cube.Type);
            foreach (TALRORALevelData.TARGET_TYPE Type in Enum.GetValues(typeof(TALRORALevelData.TARGET_TYPE)))
            {
                // typeName must already be lowercase. For example, "ruby" matches
                // TARGET_TYPE.Ruby, while "Ruby" matches nothing and no progress is counted.
                if (Type.ToString().ToLower() != typeName)
                {
                    continue;
                }
                // IndexOf finds only the first slot for this type. A type missing from the level's
                // targets gives -1 and is ignored.
                int targetIndex = GameSceneManager.inst.CurrentLevelData.targetType.IndexOf(Type);
                if (targetIndex < 0)
                {
                    continue;
                }
                GameTarget[targetIndex]++;
            }
        }
        /// <summary>
        /// Maps a cleared cube's type to a target type and passes it on to the overload below.
        /// Types without a mapping return false.
        /// </summary>
        private bool ProcessTargetCube(CubeType type)
        {
            if (CubeManager.IsNormalCube(type))
            {
                if (CubeManager.IsTimeBomb(type))
                {
                    type = CubeManager.ConvertTimeBombTypeToNormalCubeType(type);
                }
                // Normal cube types are mapped by enum name, so each normal CubeType name must
                // also exist in TARGET_TYPE. Enum.Parse throws an ArgumentException for a name it
                // cannot find.
                TALRORALevelData.TARGET_TYPE tmpType = (TALRORALevelData.TARGET_TYPE)Enum.Parse(typeof(TALRORALevelData.TARGET_TYPE), type.ToString());

                return ProcessTargetCube(tmpType);
            }
            switch (type)
            {
                case CubeType.SuperTileBomb:
                    return ProcessTargetCube(TALRORALevelData.TARGET_TYPE.ColorBomb);
                case CubeType.SurroundTileBomb:
                    return ProcessTargetCube(TALRORALevelData.TARGET_TYPE.SurroundBomb);
                case CubeType.CrossTilebomb:
                    return ProcessTargetCube(TALRORALevelData.TARGET_TYPE.CrossBomb);
                // Horizontal and vertical bombs both count toward the single VHBomb target.
                case CubeType.HorizontalTilebomb:
                    return ProcessTargetCube(TALRORALevelData.TARGET_TYPE.VHBomb);
                case CubeType.VerticalTilebomb:
                    return ProcessTargetCube(TALRORALevelData.TARGET_TYPE.VHBomb);
                case CubeType.StandardBlocker1:
                    return ProcessTargetCube(TALRORALevelData.TARGET_TYPE.StandardBlocker1);
                case CubeType.StandardCage:
                    return ProcessTargetCube(TALRORALevelData.TARGET_TYPE.StandardCage);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Counts one cleared target, and only on DestroyCube or DefeatBoss levels. The first slot
        /// whose targetType matches is advanced and capped at its targetNumber, then true is
        /// returned, so later slots with the same type are left untouched.
        /// </summary>
        private bool ProcessTargetCube(TALRORALevelData.TARGET_TYPE target)
        {
            if (GameSceneManager.inst.CurrentLevelData.objective != TALRORALevelData.OBJECTIVE.DestroyCube &&
                GameSceneManager.inst.CurrentLevelData.objective != TALRORALevelData.OBJECTIVE.DefeatBoss)
            {
                return false;
            }
            // targetType and GameTarget are indexed with the same i as targetNumber, so both must
            // be at least as long as targetNumber.
            for (int i = 0; i < GameSceneManager.inst.CurrentLevelData.targetNumber.Count; i++)
            {
                if (GameSceneManager.inst.CurrentLevelData.targetType[i] != target)
                {
                    continue;
                }

                CubeType type = convertTargetTypeToCubeType(target);
                if (!targetCubeIsMetRequirement.ContainsKey(type))
                {
                    // The first time a target type is counted, its entry is added as false, so the
                    // dictionary ends up holding every type counted so far.
                    targetCubeIsMetRequirement.Add(type, false);
                }

                GameTarget[i]++;
                // With a goal of 10, a count of 9 becomes 10, is capped at 10 and marks the goal
                // as met, with no sound. A count of 7 becomes 8 and plays the target sound.
                if (GameTarget[i] >= GameSceneManager.inst.CurrentLevelData.targetNumber[i])
                {
                    GameTarget[i] = GameSceneManager.inst.CurrentLevelData.targetNumber[i];
                    targetCubeIsMetRequirement[type] = true;
                }
                else
                {
                    playTargetCubeSound(target);
                }
                return true;
            }
            return false;
        }

        private void playTargetCubeSound(TALRORALevelData.TARGET_TYPE target)
        {
            // StandardBlocker1 plays 3022, and the listed gem and symbol targets play 3021. Any
            // other target plays nothing.
            switch (target)
            {
                case TALRORALevelData.TARGET_TYPE.StandardBlocker1:
                    AudioManager.inst.PlaySound(3022);
                    break;
                case TALRORALevelData.TARGET_TYPE.Emerald:
                    AudioManager.inst.PlaySound(3021);
                    break;
                case TALRORALevelData.TARGET_TYPE.Amethyst:
                    AudioManager.inst.PlaySound(3021);
                    break;
                case TALRORALevelData.TARGET_TYPE.Heart:
                    AudioManager.inst.PlaySound(3021);
                    break;
                case TALRORALevelData.TARGET_TYPE.Ruby:
                    AudioManager.inst.PlaySound(3021);
                    break;
                case TALRORALevelData.TARGET_TYPE.Sapphire:
                    AudioManager.inst.PlaySound(3021);
                    break;
                case TALRORALevelData.TARGET_TYPE.Star:
                    AudioManager.inst.PlaySound(3021);
                    break;
                case TALRORALevelData.TARGET_TYPE.Topaz:
                    AudioManager.inst.PlaySound(3021);
                    break;
            }

        }

        /// <summary>
        /// Spawns a cube of the given type on the tile at (posX, posY) and returns whatever
        /// mid-layer cube that tile then holds. The tile is expected to have a mid-layer cube after
        /// the spawn. If the cube has a scene object and is not already moving, a 0.1 s lerp move
        /// is started using the scene position of tile's mid-layer cube. Normal cubes and
        /// BlastBlockers also play the portal-exit animation.
        /// </summary>
        private GenericCube SpawnCubeAtPortalOut(CubeType type, NormalBoardTile tile, int posX, int posY)
        {
            NormalBoardTile tmpTile = (NormalBoardTile)boardData.TileList[posY][posX];
            CubeManager.inst.SpawnCubeInTileForPortal(type, tmpTile, 40);

            GenericCube cube = tmpTile.GetCubeData(TileLayer.Mid);
            if (cube.SceneObject == null)
            {
                return cube;
            }
            // In the warp handler, tile and (posX, posY) refer to the same tile, so this reads the
            // position of the cube that was just spawned.
            Vector3 oldCubePos = tile.GetCubeData(TileLayer.Mid).PositionInScene;
            Transition transition = cube.transition;
            if (!AnimationDriver.IsMoving(transition))
            {
                Transition tmpTransition = transition;

                Vector3 passingValue = oldCubePos;
                float durationTime = 0.1f;
                if (lerpEase == null)
                {
                    lerpEase = new MathUtils.EaseEquation(Mathf.Lerp);
                }
                AnimationDriver.SetupMovingSprite(tmpTransition, passingValue, durationTime, lerpEase);
                if (cube.IsNormalCube() || cube.Type == CubeType.BlastBlocker)
                {
                    cube.TriggerAnimationTransition("idle-portalExit");
                }
            }
            return cube;
        }
        /// <summary>
        /// Handles a portal message. Data[0] holds the board position of the exit tile, Data[1] the
        /// cube type, Data[2] the portal index, Data[3] the cube status, and Data[4] the bomb
        /// value. It returns true when the message is finished and should be dropped, and false
        /// when it should be retried on a later call.
        /// </summary>
        private bool handlePortalWarpInMessage(MessageData message)
        {
            Vector2 data = (Vector2)message.Data[0];
            int portalIndex = Convert.ToInt32(message.Data[2]);
            int oldPosX = (int)data.x;
            int oldPosY = (int)data.y;
            NormalBoardTile oldTile = (NormalBoardTile)boardData.TileList[oldPosY][oldPosX];

            
            // If the exit tile is already occupied or the index has no entry portal, the message
            // is dropped without moving anything.
            if (oldTile.GetCubeData(TileLayer.Mid) != null || !PortalManager.GetPortalInPosition(portalIndex).HasValue)
            {

                return true;
            }
            Vector2 tmpVector = PortalManager.GetPortalInPosition(portalIndex).Value;
            NormalBoardTile tmpTile = (NormalBoardTile)boardData.TileList[(int)tmpVector.y][(int)tmpVector.x];
            
            GenericCube checkingCube = tmpTile.GetCubeData(TileLayer.Mid);
            if (checkingCube == null)
            {
                return true;
            }
            // While the entry cube is still busy with an animation or is an unsupported type,
            // false is returned and the warp waits for a later call.
            if (checkingCube.JustTriggeredAnimationTransition)
            {
                return false;
            }
            Animator mAnimator = checkingCube.animator;
            if (mAnimator != null)
            {
                if (!(checkingCube.IsNormalCube() || checkingCube.Type == CubeType.BlastBlocker || CubeManager.IsObjectiveCube(checkingCube.Type))
                        || (!checkingCube.IsInIdleState() && !checkingCube.IsInResetState()))
                {
                    return false;
                }
            }

            // -1 marks that no bomb value was carried through the portal.
            int CubeBombValueSpawnAtPortalIn = -1;

            ((PortalOut)oldTile.PortalData).PlayExitAnimation();
            if (CubeManager.IsTimeBomb(checkingCube.Type))
            {
                // Data[4] is read only when the entry cube is a time bomb, so messages for other
                // cubes need not provide it. It must hold a boxed int to unbox with this cast.
                CubeBombValueSpawnAtPortalIn = (int)message.Data[4];
            }
            CubeType typeRecieveFromOldPortal = (CubeType)message.Data[1];
            GenericCube.CubeStatus statusRecieveFromOldPortal = (GenericCube.CubeStatus)message.Data[3];
            // The entry cube is despawned and its slot cleared before the exit cube is spawned, so
            // the cube is never on both tiles at once.
            CubeManager.inst.DeSpawnCube(checkingCube);
            tmpTile.SetCubeData(TileLayer.Mid, null);
            // Status and bomb value are copied onto the new cube after it spawns, so the warped
            // cube keeps the state it had at the entry.
            GenericCube spawnedCube = SpawnCubeAtPortalOut(typeRecieveFromOldPortal, oldTile, oldPosX, oldPosY);
            spawnedCube.SetStatus(statusRecieveFromOldPortal);
            if (CubeManager.IsNormalCube(spawnedCube.Type))
            {
                spawnedCube.UpdatePossessedState();
            }
            if (CubeBombValueSpawnAtPortalIn != -1)
            {
                spawnedCube.SetBombValue(CubeBombValueSpawnAtPortalIn);
            }
            
            return true;
        }
        private void ProcessBoardManagerMessage()
        {
            // During a bomb sequence nothing is handled, and every queued message stays queued.
            if (isDelayForBombSequence)
            {
                return;
            }
            // Removals are gathered and applied after the loop, so the queue is not changed while
            // it is being enumerated.
            List<MessageData> boardMessageToBeRemove = new List<MessageData>();
            foreach (MessageData message in boardMessageData)
            {
                // Spawn-from-view messages are always handled and always dropped.
                if (message.EventType == (int)BoardEvents.SpawnCubeFromView)
                {
                    NormalBoardTile checkTile = (NormalBoardTile)boardData.TileList[(int)((Vector2)message.Data[0]).y][(int)((Vector2)message.Data[0]).x];
                    CubeManager.inst.SpawnCubeInTile((CubeType)message.Data[1], checkTile);
                    boardMessageToBeRemove.Add(message);
                }
                // Portal messages are dropped only when the warp handler reports them finished.
                // Otherwise they are retried on the next call.
                if (message.From == (int)Module.PortalManager && message.EventType == (int)BoardEvents.SpawnCubeToPosition)
                {
                    if (handlePortalWarpInMessage(message))
                    {
                        boardMessageToBeRemove.Add(message);
                    }
                }
            }
            foreach (MessageData message in boardMessageToBeRemove)
            {
                boardMessageData.Remove(message);
            }
        }

        /// <summary>
        /// Starts turning leftover moves or time into bombs and reports whether that is still
        /// running. The delay per bomb is computed only while moveCompensationDelayTime is
        /// negative. StartCoroutine runs the body up to its first yield at once, so a call made
        /// with constraint left usually already returns true.
        /// </summary>
        public bool ProcessMoveCompensation()
        {
            if (moveCompensationDelayTime < 0)
            {
                if (GameSceneManager.inst.CurrentLevelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount)
                {
                    if (GameConstraint*0.35f > 5)
                    {
                        // With 20 moves left, 20 × 0.35 = 7 > 5, so each bomb waits 20/300 ≈ 0.067
                        // s. With 10 moves left, 3.5 ≤ 5, so each bomb waits 0.35 s.
                        moveCompensationDelayTime = GameConstraint/300;
                    }
                    else
                    {
                        moveCompensationDelayTime = 0.35f;
                    }
                }
                else
                {
                    // One bomb is counted per MAXTIME_CALL_TO_ACTION seconds left, rounded up.
                    // With 30 s left and a step of 2, that gives 15 bombs, 5.25 > 5, and a delay
                    // of 15/300 = 0.05 s.
                    int tmpNumberOfBomb = (int) Math.Ceiling(GameConstraint/MAXTIME_CALL_TO_ACTION);
                    if (tmpNumberOfBomb*0.35f > 5)
                    {
                        moveCompensationDelayTime = tmpNumberOfBomb/300f;
                    }
                    else
                    {
                        moveCompensationDelayTime = 0.35f;
                    }
                }
            }

            if (!isProcessMoveConsation)
            {
                StartCoroutine(CreateBombMoveCompensation());
            }
            return isProcessMoveConsation;
        }


        /// <summary>
        /// Repeats until the constraint reaches zero. Each round picks a random tile that holds a
        /// plain cube, plays a sound, waits, adds MOVE_COMPENSATION_SCORE and spawns a random bomb
        /// type on that tile. The constraint is then reduced.
        /// </summary>
        private IEnumerator CreateBombMoveCompensation()
        {
            bool isAlreadytriggerLastBomb = false;
            while (GameConstraint > 0)
            {
                hasMoveCompensationStarted = true;
                isProcessMoveConsation = true;
                currentBombSequenceCount = 0;
                currentDelayCount = 0;

                // Random.Range with int bounds excludes the upper bound, so x covers 0 to 5 and y
                // covers 0 to 6.
                int x = UnityEngine.Random.Range(0, 6);
                int y = UnityEngine.Random.Range(0, 7);
                int failCount = 0;
                // A tile qualifies only if it is a normal tile with a mid-layer cube whose type is
                // not above YellowCube in the enum's order, and it has no Top-layer cube and no
                // tile bomb.
                while (!(boardData.TileList[y][x] is NormalBoardTile) ||
                    boardData.TileList[y][x].GetCubeData(TileLayer.Mid) == null ||
                    boardData.TileList[y][x].GetCubeData(TileLayer.Top) != null ||
                    boardData.TileList[y][x].GetCubeData(TileLayer.Mid).Type > CubeType.YellowCube ||
                    boardData.TileList[y][x].GetCubeData(TileLayer.TileBomb) != null)
                {
                    x = UnityEngine.Random.Range(0, 6);
                    y = UnityEngine.Random.Range(0, 7);
                    failCount++;
                    if (failCount <= 500)
                    {
                        continue;
                    }
                    // After about 500 failed picks the constraint is zeroed. The round is then
                    // skipped and the outer loop ends.
                    GameConstraint = 0;
                    break;
                }
                if (failCount >= 500)
                {
                    continue;
                }
                GenericBoardTileData tmpTile = boardData.TileList[y][x];
                AudioManager.inst.PlaySound(3025);
                yield return new WaitForSeconds(moveCompensationDelayTime);
                Score += MOVE_COMPENSATION_SCORE;
                // Random.Range excludes the upper bound, so the bomb is one of the CubeType values
                // 14 to 17.
                int bomb = UnityEngine.Random.Range(14, 18);
                CubeType newType = (CubeType)bomb;
                CubeManager.inst.SpawnCubeInTile(newType, tmpTile);
                if (GameSceneManager.inst.CurrentLevelData.constraint == TALRORALevelData.CONSTRAINT.MoveCount)
                {
                    GameConstraint--;
                }
                else
                {
                    // Time is spent in MAXTIME_CALL_TO_ACTION steps, with one extra bomb once less
                    // than a step remains. With 5 s and a step of 2, the values run 5 → 3 → 1 →
                    // 0.01 → 0, giving four bombs.
                    if (GameConstraint - MAXTIME_CALL_TO_ACTION >= 0)
                    {
                        GameConstraint -= MAXTIME_CALL_TO_ACTION;
                    }
                    else if (!isAlreadytriggerLastBomb)
                    {
                        GameConstraint = 0.01f;
                        isAlreadytriggerLastBomb = true;
                    }
                    else
                    {
                        GameConstraint = 0;
                    }
                }
            }
            isProcessMoveConsation = false;
        }

        /// <summary>
        /// Coroutine that places each requested bomb type on a different random tile chosen from
        /// the positions that can take a tile bomb. The random index list is consumed from the
        /// front, so no position is used twice. Types left over once the positions run out are not
        /// spawned. Each spawn waits moveCompensationDelayTime after its sound.
        /// </summary>
        public IEnumerator CreateBombForStartBooster(List<CubeType> bombTypes)
        {
            // Positions are gathered once, before any bomb is spawned, and are not checked again
            // as bombs appear.
            List<Vector2> avaliablePos = boardData.GetAllBoardPositionThatCanSpawnTileBomb();
            List<int> randdomIndex = RandomUtil.GenerateRandomIndexList(avaliablePos.Count);
            foreach ( CubeType bombType in bombTypes )
            {
                if (avaliablePos.Count < 1 || randdomIndex.Count < 1)
                {
                    break;
                }
                Vector2 boardPos = avaliablePos[randdomIndex[0]];
                int x = (int)boardPos.x;
                int y = (int)boardPos.y;
                GenericBoardTileData tmpTile = boardData.TileList[y][x];
                AudioManager.inst.PlaySound(3025);
                yield return new WaitForSeconds(moveCompensationDelayTime);            
                CubeManager.inst.SpawnCubeInTile(bombType, tmpTile);
                randdomIndex.RemoveAt(0);
            }
        }

        /// <summary>
        /// Collects the normal tiles on row y within reach of column x, walking outward one step at
        /// a time and taking the left tile then the right tile at each step. Non-normal tiles are
        /// skipped without ending the walk. Columns beyond 0 to 5 are not checked.
        /// </summary>
        private List<GenericBoardTileData> GetHorizontalMoveRange(int x, int y, int currentRange)
        {
            // Under AreaLimitation the reach is the full limit. Otherwise it shrinks as the path
            // grows: a limit of 4 with a path of 2 tiles gives 3.
            int range = (GameSceneManager.inst.CurrentLevelData.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.AreaLimitation) ? currentMoveLimitation : currentMoveLimitation - PathList.Count + 1;
            List<GenericBoardTileData> returnData = new List<GenericBoardTileData>();

            // With a reach of 3 and a currentRange of 1, distances 1 and 2 are scanned. From x 1
            // that gives x 0, 2 and 3. A result of 0 or less returns an empty list.
            int limitLoop = range - currentRange;
            for (int i = 1; i <= limitLoop; i++)
            {
                if (x - i >= 0 && boardData.TileList[y][x - i] is NormalBoardTile)
                {
                    NormalBoardTile tmpTile = (NormalBoardTile)boardData.TileList[y][x - i];
                    returnData.Add(tmpTile);
                }

                if (x + i <= 5 && boardData.TileList[y][x + i] is NormalBoardTile)
                {
                    NormalBoardTile tmpTile = (NormalBoardTile)boardData.TileList[y][x + i];
                    returnData.Add(tmpTile);
                }
            }
            return returnData;
        }
        /// <summary>
        /// Resets the move counters, even when there is no board data. It then despawns every cube
        /// layer on normal tiles and releases pooled tiles, walls and bonus objects.
        /// </summary>
        public void ClearAllBoardData()
        {
            hasMoveCompensationStarted = false;
            MoveUsed = 0;
            if (boardData == null)
            {
                return;
            }
            foreach (GameTile<GenericBoardTileData> tile in gameBoard.AllTilesByRow())
            {
                GenericBoardTileData tmpTileData = tile.UserData;
                if (!(tmpTileData is NormalBoardTile))
                {
                    continue;
                }
                foreach (TileLayer type in allTileLayers)
                {
                    if (tmpTileData.GetCubeData(type) == null)
                    {
                        continue;
                    }
                    GenericCube tmpCube = tmpTileData.GetCubeData(type);
                    if (type == TileLayer.Mid && tmpCube.IsNormalCube())
                    {
                        // Mid-layer normal cubes have their bonus value zeroed before they go back
                        // to the pool.
                        tmpCube.SetBonusValue(0);
                    }
                    CubeManager.inst.DeSpawnCube(tmpCube);
                    // Each layer slot is nulled so that tiles keep no reference to despawned
                    // cubes.
                    tmpTileData.SetCubeData(type, null);
                }
            }

            //Despawn all pool in prefab
            tilePool.DespawnAll();

            //Despawn all walls
            foreach (GenericWall allWall in WallManager.GetAllWallDataInGrid())
            {
                CubeManager.inst.ForceDeSpawnWall(allWall);
            }
            WallManager.DestroyAllWallInGridData();

            //Despawn all cube bonus
            foreach (CubeBonusObject bonus in cubeBonusObject)
            {
                bonusCubePool.Despawn(bonus.SceneObject);
            }
            cubeBonusObject.Clear();

            // After each tracked bonus object is released, DespawnAll also returns anything still
            // active in the bonus pool.
            bonusCubePool.DespawnAll();
        }

        /// <summary>
        /// Rerolls the cubes of every matched group until no match remains or the attempts pass
        /// RANDOMCUBEMAXATTEMP_COUNT, which allows up to that count plus one passes. The fall
        /// timers are held at 5 s and 100 frames during the rerolls and then zeroed.
        /// </summary>
        private void SetupStartBoard()
        {
            timeSinceLastCubeFell = 5f;
            framesSinceLastCubeFell = 100;

            int attempts = 0;
            while (_combineListForDestroy.Count > 0 && attempts <= RANDOMCUBEMAXATTEMP_COUNT)
            {
                if (_combineListForDestroy == null)
                {
                    return;
                }
                foreach (CombineCubeData data in _combineListForDestroy)
                {
                    for (int i = 0; i < data.TileList.Count; i++)
                    {
                        // Each tile in a group gets a fresh random type weighted by the board's
                        // RandomCubeChanceList, replacing the old mid-layer cube.
                        CubeType tmpType = BoardTileFactory.GenerateRandomCubeType(boardData.RandomCubeChanceList);
                        CubeManager.inst.DeSpawnCube(data.TileList[i].GetCubeData(TileLayer.Mid));
                        CubeManager.inst.SpawnCubeInTile(tmpType, data.TileList[i]);
                    }
                }
                // CheckIsCubeCombineInBoardExist(false) is called before the list count is tested
                // again.
                CheckIsCubeCombineInBoardExist(false);
                attempts++;
            }
            timeSinceLastCubeFell = 0f;
            framesSinceLastCubeFell = 0;
        }

        /// <summary>
        /// Uses up one move. It lowers the constraint, counts the move, flags that a move was just
        /// spent and decrements time-bomb values.
        /// </summary>
        private void SpendMove()
        {
            GameConstraint--;
            MoveUsed++;
            justSpentMove = true;
            DecrementTimeBombValues(false);
        }

        /// <summary>
        /// Ends the player's drag. A path that made a match in time spends a move and records the
        /// path length. A path with no match, or one made after the time limit ran out, is played
        /// back in reverse with touch input disabled. The time-limit counter is reset in every
        /// case.
        /// </summary>
        private void GenerateRevertPathLineToPreviousState()
        {
            // A currentMoveLimitation of -1 means there is no time limit, so it never counts as a
            // timeout.
            bool isTimeOut = TimeLimitationCount >= currentMoveLimitation;

            if (currentMoveLimitation == -1)
            {
                isTimeOut = false;
            }
            if (_combineListForDestroy.Count > 0)
            {
                
                _revertPathLine.Clear();
                if (isTimeOut)
                {
                    AudioManager.inst.PlaySound(3012);
                    _revertPathLine.AddRange(PathList);
                    // The path is reversed so the revert starts from the last tile touched: A, B,
                    // C becomes C, B, A.
                    _revertPathLine.Reverse(0, _revertPathLine.Count);
                    EnableRecieveTouchInput = false;
                    StartCoroutine(ProcessRevertCubeInPathLine());
                }
                else
                {
                    SpendMove();
                    AudioManager.inst.PlaySound(3011);
                    LevelStatUtil.AddMoveRangeStat(PathList.Count);
                }
            }
            else
            {
                // With no match, a timeout plays 3010 and a normal release plays 3012.
                if (isTimeOut)
                {
                    AudioManager.inst.PlaySound(3010);
                }
                else
                {
                    AudioManager.inst.PlaySound(3012);
                }

                _revertPathLine.AddRange(PathList);
                _revertPathLine.Reverse(0, _revertPathLine.Count);
                EnableRecieveTouchInput = false;
                StartCoroutine(ProcessRevertCubeInPathLine());
            }

            EnableCountTimeForTimeLimitation = false;
            TimeLimitationCount = 0;
        }

        /// <summary>
        /// Does nothing when there is no auto path. Otherwise it resets the delay counter before
        /// the path is moved.
        /// </summary>
        private void ProcessAutoPath()
        {
            if (_newAutoPathLine.Count <= 0)
            {
                return;
            }
            currentDelayCount = 0;

            ProcessMovingCubeForAutoPathLine(_newAutoPathLine);
        }
    }
}

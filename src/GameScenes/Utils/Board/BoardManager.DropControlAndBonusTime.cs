/*
 * Sets up level-specific board behaviour: drop control for objective cubes, the hourglass display,
 * a normal-cube check on one tile, and the bonus-time objects that fly to the GUI gauge.
 * setupObjectiveCubeDropControl reads the current level data from GameSceneManager, initialises
 * DropControlUtil with the targets, rates and the board's drop-chance types, and then registers
 * the columns where target cubes already sit. initBonusTimePrefabAndSetupMovement takes each bonus
 * object from bonusCubePool, adds it to the cubeBonusObject list and then calls
 * setupMovementForBonusObj to start its transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameScenes.Data.Board;
using GameScenes.Data.GameObject.Portal;
using GameScenes.Utils.GameObject;
using PathologicalGames;
using UnityEngine;

namespace GameScenes.Utils.Board
{
    public partial class BoardManager : MonoBehaviour
    {
        public enum BoardEventType
        {
            CreateCube,
        }

        public enum TilePrefabIndex
        {
            Normal,
            Objective,
            BlackMask,
            Blank
        }

        public enum PortalPrefabIndex
        {
            PortalIn,
            PortalOut
        }

        /// <summary>
        /// Five escalation steps in ascending order, so valid indices run from 0 to 4.
        /// </summary>
        private static readonly GAMEPLAY_SOUNDS[] cubeCombineEscalationSounds =
        {
            GAMEPLAY_SOUNDS.EscalationStep01,GAMEPLAY_SOUNDS.EscalationStep02,GAMEPLAY_SOUNDS.EscalationStep03,
            GAMEPLAY_SOUNDS.EscalationStep04,GAMEPLAY_SOUNDS.EscalationStep05
        };

        private void setupObjectiveCubeDropControl()
        {
            // For DropToBottom every target type is drop-controlled; for DefeatBoss only the
            // objective-cube targets are, and any other objective leaves DropControlUtil
            // untouched.
            if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DropToBottom)
            {
                var targetType = new List<CubeType>();
                foreach (TALRORALevelData.TARGET_TYPE t in GameSceneManager.inst.CurrentLevelData.targetType)
                {
                    // Conversion goes by enum name, so each TARGET_TYPE name must also exist in
                    // CubeType or Enum.Parse throws ArgumentException.
                    CubeType type = (CubeType) Enum.Parse(typeof (CubeType), t.ToString());
                    targetType.Add(type);
                }

                // Only the Type integers of the board's drop chances are passed on; their
                // GenerateChance weights are not.
                List<int> cubeChanceList = boardData.DropCubeChanceList.Select(x => x.Type).ToList();
                DropControlUtil.Init(targetType, GameSceneManager.inst.CurrentLevelData.ControlCubeDroprate,
                    boardData.TotalCubeInBoard, GameSceneManager.inst.CurrentLevelData.targetNumber, cubeChanceList);
                foreach (CubeType type in targetType)
                {
                    // Cubes already on the board count toward drop control, and each one is
                    // registered under its column (pos.x), not its row.
                    List<Vector2> allTileContainType = boardData.GetAllPositionInBoardForCubeType((type));
                    foreach (Vector2 pos in allTileContainType)
                        DropControlUtil.AddSpawnControlCube(type, (int) pos.x);
                }
            }
            else if (GameSceneManager.inst.CurrentLevelData.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
            {
                // Non-objective targets are dropped here, so targetType ends up holding only
                // objective cube types.
                bool isContainObjcetiveType = false;
                var targetType = new List<CubeType>();
                foreach (TALRORALevelData.TARGET_TYPE t in GameSceneManager.inst.CurrentLevelData.targetType)
                {
                    CubeType type = (CubeType) Enum.Parse(typeof (CubeType), t.ToString());
                    if (CubeManager.IsObjectiveCube(type))
                    {
                        isContainObjcetiveType = true;
                        targetType.Add(type);
                    }
                }
                // When no target is an objective cube, DropControlUtil.Init and the column
                // registration are skipped entirely.
                if (isContainObjcetiveType)
                {
                    List<int> cubeChanceList = boardData.DropCubeChanceList.Select(x => x.Type).ToList();
                    DropControlUtil.Init(targetType, GameSceneManager.inst.CurrentLevelData.ControlCubeDroprate,
                        boardData.TotalCubeInBoard, GameSceneManager.inst.CurrentLevelData.targetNumber, cubeChanceList);
                    foreach (CubeType type in targetType)
                    {
                        List<Vector2> allTileContainType = boardData.GetAllPositionInBoardForCubeType((type));
                        foreach (Vector2 pos in allTileContainType)
                            DropControlUtil.AddSpawnControlCube(type, (int) pos.x);
                    }
                }
            }
        }

        private void setupHourGlass()
        {
            // The hourglass is hidden only when defaultLevelMoveLimitation equals -1; any other
            // value, including 0, shows it.
            GUIManager.inst.DisplayHourGlass(defaultLevelMoveLimitation != -1);
        }

        private bool isTileContainNormalCube(Vector2 positionInboard)
        {
            // TileList is indexed row first by y, then by x, with no bounds check, so positions
            // must lie inside the board.
            GenericBoardTileData tile = boardData.TileList[(int) positionInboard.y][(int) positionInboard.x];
            if (tile == null) return false;
            // A missing tile or an empty Mid layer counts as not holding a normal cube; only the
            // Mid layer is inspected.
            if (tile.GetCubeData(TileLayer.Mid) == null) return false;
            return CubeManager.IsNormalCube(tile.GetCubeData(TileLayer.Mid).Type);
        }

        private void initBonusTimePrefabAndSetupMovement(Transform basePrefab, int bonusValue)
        {
            // The bonus object starts at the base prefab's world position and takes its scale, so
            // it appears in place of that prefab.
            Transform obj = bonusCubePool.Spawn(BonusCubePrefab, basePrefab.position, Quaternion.identity).transform;
            obj.localScale = basePrefab.localScale;
            var bonus = new CubeBonusObject(obj, bonusValue);
            // The base prefab must carry a TextMesh, because its colour is copied onto the bonus
            // object.
            bonus.SetUpColor(basePrefab.gameObject.GetComponent<TextMesh>().color);
            cubeBonusObject.Add(bonus);
            setupMovementForBonusObj(bonus);
        }

        private void setupMovementForBonusObj(CubeBonusObject bonusPrefab)
        {
            Vector3 gaugePosition = GUIManager.inst.GetGaugePosition();
            var finalPosition = new Vector3(gaugePosition.x, gaugePosition.y + 1f, gaugePosition.z + 1f);
            Transition transition = bonusPrefab.GetTransition();
            float scaleForCurrentTranstform = GUIManager.inst.GetScaleForCurrentTranstform();
            // Flight time scales with the start-to-gauge distance through PhysicsUtil, so farther
            // objects take longer to arrive.
            float distance = MathUtils.GetDistanceBetweenPosition(bonusPrefab.SceneObject.position, gaugePosition);
            float timeFromDistance = PhysicsUtil.GetTimeFromDistance(distance);
            // The destination is the gauge position pulled 50 units back on z, and the object
            // scales to the GUI's current scale on x and y while z stays at 1; no completion
            // callback is passed.
            AnimationDriver.SetupMovingAndScalingSpriteEaseXYZ(transition,
                new Vector3(gaugePosition.x, gaugePosition.y, gaugePosition.z - 50),
                new Vector3(scaleForCurrentTranstform, scaleForCurrentTranstform, 1f), timeFromDistance,
                MathUtils.EaseOutSine, MathUtils.EaseInSine, null);
        }
    }
}

/*
 * Handles touch-drag input on a match-3 board. HitTest runs on each touch: it moves the held cube
 * after the finger, tests the touch ray against every tile, and then routes each hit tile to a
 * booster, to the drag path in PathList, or to the automatic path line. SwapDragTile picks a cube
 * up on its first call, lifting it off its tile and leaving a ghost copy there; later calls move
 * the held cube forward or back along the path through MoveSwapCube. The movement-range methods
 * compute which tiles can be reached and shade every other tile with a black mask.
 * ReleaseDragMouse drops the held cube into its current tile, then either spends a move or replays
 * the path in reverse, and finally clears the drag state these methods share (PathList, the hold
 * and swap fields, the auto path line and the timers).
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using GameScenes.Data.Board;
using GameScenes.Data.Board.Interface;
using GameScenes.Data.GameObject.Cubes;

namespace GameScenes.Utils.Board
{
	public partial class BoardManager : MonoBehaviour
	{
		/// <summary>
		/// Returns true when the ray hits at least one tile other than the tile that holds the
		/// cube. It returns false when input is being ignored or a booster trigger is pending, and
		/// returns true early when a booster fires on a hit tile.
		/// </summary>
		public bool HitTest(Vector2 touch, Ray ray)
		{
			bool result = false;

			bool boardTest = false;

			// Touches are accepted only while the flow is waiting for user input or processing it.
			bool isRightGameFlow = gameFlow.CurrentState.Id == (int)Match3Flow.GameState.WaitForUserInput ||
			                       gameFlow.CurrentState.Id == (int)Match3Flow.GameState.ProcessInput;
			

			// 보드가 없거나 움직임이 없으면 입력을 무시한다..
			if (boardData == null || GameConstraint <= 0f || EnableRecieveTouchInput == false || EnableForceReleaseInput || !isRightGameFlow || IsTimeBombExploding())
			{
				return false;
			}
			// ReleaseDragMouse sets this back to false.
			isReceivingInput = true;

			// The held cube is moved before the tile loop, so it follows the finger even when the
			// ray misses every tile.
			RenderHoldingCube(touch, ray, true);

			// 레이캐스트에 맞은 오브젝트를 찾는다.
			foreach (GameTile<GenericBoardTileData> t in this.gameBoard.AllTilesByRow())
			{
				// This local hides the boardData field; the field is reached through
				// this.boardData, as in the path-finding call below.
				GenericBoardTileData boardData = t.UserData;
				if (boardData.TileSceneObject == null
					|| !boardData.TileSceneObject.GetComponent<Collider>().bounds.IntersectRay(ray)
					|| (_currentHoldTileData == boardData))
					continue;

				result = true;

				// When a booster fires on this tile, the whole hit test ends with true and the
				// remaining tiles are never checked.
				if (activateBoosterToBoard(boardData.PositionInBoard))
				{
					return true;
				}

				if (isBoosterTrigger)
				{
					return false;
				}

				if (isRemoveingCubeBooster || isSwapingCubeBooster || isDestroyObstacleBooster ||
				    isShuffleBoardBooster)
				{
					ResetPathTileList();
				}

				// boardTest is declared outside the loop. Once the tutorial rejects one tile, path
				// extension is blocked for every later tile hit in the same call.
				if (TutorialManager.inst.IsInputValid($"Level{GameSceneManager.inst.CurrentLevelData.id}GamePlay",
					    boardData.TileName) == false)
				{
					boardTest = true;
				}

				// While the destroy-obstacle booster is active, a tile not yet in the path is
				// added if it has a top cube, or a mid cube whose type lies in the enum range
				// Glass through RiceCake (inclusive, compared by enum order).
				if (!PathList.Contains(boardData) && isDestroyObstacleBooster)
				{
					GenericCube midCube = boardData.GetCubeData(TileLayer.Mid);
					GenericCube topCube = boardData.GetCubeData(TileLayer.Top);

					if (midCube != null || topCube != null)
					{
						if ((midCube != null && midCube.Type >= CubeType.Glass && midCube.Type <= CubeType.RiceCake) || topCube != null)
						{
							PathList.Add(boardData);
							lastPathtilePosition = boardData.PositionInBoard;
						}
					}
				}
				else if (CheckAddTileDataToTilePath(boardData) && boardTest == false &&
				         isBoosterTrigger == false)
				{
					CheckMovementLimitation(boardData);
				}
				else if (PathList.Count > 0)
				{
					// A tile already in the path that is not the last path tile is ignored, so
					// touching back over the path does nothing here.
					if (lastPathtilePosition != boardData.PositionInBoard && PathList.Contains(boardData))
					{
					}
					else if (boardData.HasCubeData() && boardData.GetCubeData(TileLayer.Mid) != null)
					{
						// On a cube tile that cannot join the path, the first such hit computes an
						// auto path line toward it. A later hit, once the line is stored, starts
						// that path.
						if (_newAutoPathLine.Count == 0)
						{
							_newAutoPathLine = PathFindingUtil.GetCalculateNewPath(PathList, boardData,
								this.boardData);
						}
						else
						{
							// Time counting starts only in time-limited levels, and only when
							// currentMoveLimitation is not -1.
							if (GameSceneManager.inst.CurrentLevelData.moveLimitation ==
							    TALRORALevelData.LIMITATION_CONSTRAINT.TimeLimitation &&
							    currentMoveLimitation != -1)
							{
								EnableCountTimeForTimeLimitation = true;
							}

							// Input is switched off before the auto path runs, so the guard at the
							// top ignores touches made while it plays.
							EnableRecieveTouchInput = false;
							ProcessAutoPath();
							startSpinningHourGlass();
						}
					}
				}

				// The connection line is drawn only in tile-limited levels, and only while none of
				// the four booster modes is active.
				if (isRemoveingCubeBooster == false && isSwapingCubeBooster == false && isDestroyObstacleBooster == false && isShuffleBoardBooster == false
				    && GameSceneManager.inst != null
				    && GameSceneManager.inst.CurrentLevelData.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.TileLimitation)
				{
					DrawConnectionLine();
				}

				SetDirectionForSurroundCube(touch, boardData.PositionInBoard);
			}

			// With an empty path there is nothing to route, so the hit result is returned as it
			// is.
			if (PathList.Count == 0)
			{
				return result;
			}

			// A missing auto path line is computed from the raw touch position and is not run yet.
			// Reaching the code after this with a stored, non-empty line, whether from an earlier
			// call or from the loop above, starts it.
			if (_newAutoPathLine.Count == 0)
			{
				_newAutoPathLine = PathFindingUtil.GetCalculateNewPathFromInput(PathList, touch, boardData);
				return result;
			}

			if (GameSceneManager.inst.CurrentLevelData.moveLimitation ==
			    TALRORALevelData.LIMITATION_CONSTRAINT.TimeLimitation && currentMoveLimitation != -1)
			{
				EnableCountTimeForTimeLimitation = true;
			}

			EnableRecieveTouchInput = false;
			ProcessAutoPath();
			startSpinningHourGlass();
			return result;
		}

		/// <summary>
		/// Does nothing unless a cube is held and touch input is enabled. The combination indicator
		/// is refreshed even when the cube has not moved.
		/// </summary>
		public void RenderHoldingCube(Vector2 touch, Ray ray, bool isHolding)
		{
			if (_currentHoldCubeData == null || EnableRecieveTouchInput == false)
			{
				return;
			}

			//홀딩을 했는데, routine 실행중 일때에는 움직이지 않고.
			//홀딩 했는데, 일정거리 이상 offset 움직였을 때 부터 표시.
			if(_origianlCubePickupPoint != null)
			{
				// The cube follows the finger only after the touch has moved farther than its
				// type's ThresholdOffsetForPickup from the pickup point. For example, with a
				// threshold of 0.3, a touch 0.2 away leaves it in place.
				float distance = MathUtils.DistanceVector2d(_origianlCubePickupPoint.Value, touch);
				CubeConfig cubeConfig = CubeManager.inst.cubeConfigList[_currentHoldCubeData.Type];

				if (cubeConfig != null && distance > cubeConfig.ThresholdOffsetForPickup)
				{
					// A cube goes to Pick only from idle or from a select/idle transition. A cube
					// already in Move is set to Hold.
					if (_currentHoldCubeData.IsInIdleState() || _currentHoldCubeData.LastTriggeredAnimationTransition  == "select-idle" ||  _currentHoldCubeData.LastTriggeredAnimationTransition  == "idle-select" )
						_currentHoldCubeData.SetGameobjectMainState(ObjectState.Pick, this);

					//PickUp 상태가 되야 move로 넘어갈 수 있음.
					if (_currentHoldCubeData.MainState == ObjectState.Move)
						_currentHoldCubeData.SetGameobjectMainState(ObjectState.Hold, this);

					// The tile centre and the touch are both shifted down half a tile height. The
					// cube is then clamped to a box one tile wide and one tile high around the
					// shifted centre; with a TILE_WIDTH of 1 and a tile at x 3, the cube's x stays
					// within 2.5 to 3.5.
					Vector2 preTilePos = (Vector2)_currentHoldTileData.TileSceneObject.position;
					preTilePos.y -= AbstractGameObject.TILE_HEIGHT / 2f;
					Vector2 curTouchPos = new Vector2(touch.x, touch.y - AbstractGameObject.TILE_HEIGHT / 2f);
					Vector2 boundOffset = new Vector2(AbstractGameObject.TILE_WIDTH / 2f, AbstractGameObject.TILE_HEIGHT / 2f);

					float minY = (preTilePos.y - boundOffset.y);

					float maxY = (preTilePos.y + boundOffset.y);

					// move cube position in clamped boundary
					curTouchPos.x = Mathf.Clamp(curTouchPos.x, preTilePos.x - boundOffset.x,
						preTilePos.x + boundOffset.x);

					curTouchPos.y = Mathf.Clamp(curTouchPos.y, minY, maxY);
					_currentHoldCubeData.SceneObject.position = curTouchPos;

					// This expects the cube's scene object to have an "Anim" child that holds a
					// "Sprite" child. Alpha 0.9 makes the dragged cube slightly see-through.
					SpriteRenderer cubeSprite =
						_currentHoldCubeData.SceneObject.Find("Anim").Find("Sprite").GetComponent<SpriteRenderer>();
					Color tmpColor = cubeSprite.color;
					tmpColor.a = 0.9f;
					cubeSprite.color = tmpColor;

					fingerIndicator.SetPosition(touch);
				}
			}
			
			ShowCombinationIndicator(true);
		}

		//연결된 타일마다 방향 지정해주는 기능 
		public void SetDirectionForSurroundCube(Vector2 touch, Vector2 positionInBoard)
		{
			// The held cube faces right when the touch is at or to the right of the last path tile
			// in scene space, and faces left otherwise.
			if (_currentHoldTileData != null && _currentHoldCubeData != null && PathList.Count > 0)
			{
				GenericBoardTileData prepath = PathList[PathList.Count - 1];

				if (touch.x >= prepath.PositionInScene.x)
				{
					_currentHoldCubeData.SetObjectDirection(BaseCube.ObjectDirection.Right, this);
				}
				else
				{
					_currentHoldCubeData.SetObjectDirection(BaseCube.ObjectDirection.Left, this);
				}
			}

			// Only normal tiles holding a normal mid cube are turned. Neighbours in another row
			// face toward the touch's x. Neighbours in the same row face the centre tile, so a
			// neighbour on the right faces left.
			foreach (GameTile<GenericBoardTileData> t in this.gameBoard.AdjacentTiles((int) positionInBoard.x, (int) positionInBoard.y))
			{
				if (t.UserData is NormalBoardTile)
				{
					NormalBoardTile surroundTileData = (NormalBoardTile) t.UserData;

					GenericCube cubeData = surroundTileData.GetCubeData(TileLayer.Mid);

					if (cubeData == null)
					{
						continue;
					}

					if (!CubeManager.IsNormalCube(cubeData.Type))
					{
						continue;
					}

					float surroundTileSceneX = surroundTileData.TileSceneObject.transform.position.x;
					BaseCube.ObjectDirection direction;

					if (surroundTileData.PositionInBoard.y != positionInBoard.y)
					{
						direction = touch.x >= surroundTileSceneX
							? BaseCube.ObjectDirection.Right
							: BaseCube.ObjectDirection.Left;
					}
					else
					{
						direction = surroundTileData.PositionInBoard.x > positionInBoard.x
							? BaseCube.ObjectDirection.Left
							: BaseCube.ObjectDirection.Right;
					}

					cubeData.SetObjectDirection(direction, this);
				}
			}
		}

		/// <summary>
		/// Collects the adjacent normal tiles that hold a mid cube and that have, in any layer of
		/// allTileLayers, a cube whose config sets IsDesCombineRd. The break adds each tile at most
		/// once. A tile without a mid cube is skipped even if its other layers would qualify.
		/// </summary>
		public List<GenericBoardTileData> GetSurroundTileListForCombineRadius(Vector2 positionInBoard)
		{
			List<GenericBoardTileData> list = new List<GenericBoardTileData>();

			foreach (GameTile<GenericBoardTileData> t in this.gameBoard.AdjacentTiles((int)positionInBoard.x, (int)positionInBoard.y))
			{
				if (t.UserData is NormalBoardTile)
				{
					NormalBoardTile surroundTileData = (NormalBoardTile)t.UserData;

					GenericCube cubeData = surroundTileData.GetCubeData(TileLayer.Mid);

					if (cubeData == null)
					{ 
						continue;
					}


					foreach(TileLayer layer in allTileLayers)
					{ 
						if (surroundTileData.GetCubeData(layer) == null)
						{
							continue;
						}

						GenericCube targetCube = surroundTileData.GetCubeData(layer);

						// A SurroundTileBombChild is looked up with the SurroundTileBomb config;
						// the cube itself keeps its type.
						CubeType lookupType = targetCube.Type;
						if (lookupType == CubeType.SurroundTileBombChild)
						{
							lookupType = CubeType.SurroundTileBomb;
						}

						CubeConfig config = CubeManager.inst.cubeConfigList[lookupType];

						if (config.IsDesCombineRd == false)
						{
							continue;
						}

						list.Add(surroundTileData);
						break;
					}

				}
			}

			return list;
		}

		///**
		// * 기존 Process bomb sequence에 문제있을 경우를 대비해 씹힌 로우의 영향받는 타일 리스트를 생성하는 우회 로직, 
		// * 코드 꼬임으로 처리 기타 파라미터, 및 특정 상황이 되면 static 스태틱이 되는 문제등 다양한 문제가 있기 떄문에 우회하여 씹힌 사이드는 끝에 넣는다. 
		// **/
		private void GenerateCombineRadiusForProcessBombList(List<CombineCubeData> combineList)
		{
			// TileList and TileRaduisList in each ProcessBombList entry share indexes. Only a
			// bombed tile whose radius entry is null and whose mid cube's config sets
			// IsEmitBlastRd gets a radius list. That list holds the surrounding combine-radius
			// tiles, minus any tile found in combinedTileList or excludedTileList.
			List<GenericBoardTileData> combinedTileList = new List<GenericBoardTileData>();

			List<GenericBoardTileData> excludedTileList = new List<GenericBoardTileData>();

			foreach (CombineCubeData cubeCombine in combineList)
			{		
				combinedTileList.AddRange(cubeCombine.TileList);
			}

			//일단 저장되어있는 ProcessbombList 순회하면서
			foreach (var bombSeq in ProcessBombList)
			{
				// 호출된 폭탄 영향을 받는 타일을 순회한다.
				for (int i = 0; i < bombSeq.TileList.Count; i++)
				{
					GenericBoardTileData bombedTile = bombSeq.TileList[i];

					// An entry that is already set, even to an empty list, is kept, so calling
					// this again never overwrites earlier radius lists.
					List <GenericBoardTileData> radiusList = bombSeq.TileRaduisList[i];

					//이미 setting 된 작동 구간이 있거나, normal 타일이 아니거나, 폭탄이 아니면 무시.
					if (radiusList != null  || bombedTile.GetCubeData(TileLayer.Mid) == null)
                    {
						continue;
                    }

					CubeConfig bombCubeConfig = CubeManager.inst.cubeConfigList[bombedTile.GetCubeData(TileLayer.Mid).Type];

					if (bombCubeConfig.IsEmitBlastRd == false)
                    {
						continue;
                    }
					//지금 호출된 폭탄을 중심으로만 리스트를 만드는거임.
					List<GenericBoardTileData> allRadiusTile = GetSurroundTileListForCombineRadius(bombedTile.PositionInBoard);

					List<GenericBoardTileData> refinedRadiusTile = new List<GenericBoardTileData>();

					foreach(var tmpTile in allRadiusTile)
                    {
						if (combinedTileList.Exists(t => t == tmpTile) || excludedTileList.Exists(t => t == tmpTile))
						{
							continue;
                        }
						refinedRadiusTile.Add(tmpTile);

					}

					bombSeq.TileRaduisList[i] = refinedRadiusTile;
				}
			}
		}

		/// <summary>
		/// Hides the black mask on every tile that has a mask object, with no boundary check.
		/// </summary>
		private void ClearTileBlackMasks()
		{
			foreach (GameTile<GenericBoardTileData> t in this.gameBoard.AllTilesByRow())
			{
				GenericBoardTileData boardData = t.UserData;
				if (boardData.TileMaskSceneObject == null)
				{
					continue;
				}
				boardData.ShowTileBlackMask(false);
			}
		}

		/// <summary>
		/// Only tiles inside the inclusive left/right/top/bottom boundaries are updated; tiles
		/// outside keep their current mask. A tile is masked when it is not in the available move
		/// list.
		/// </summary>
		private void UpdateTileBlackMasks()
		{
			foreach (GameTile<GenericBoardTileData> t in this.gameBoard.AllTilesByRow())
			{
				GenericBoardTileData boardData = t.UserData;
				if (boardData.TileMaskSceneObject == null || t.X < leftBoundary || t.X > rightBoundary || t.Y < topBoundary || t.Y > bottomBoundary)
				{
					continue;
				}
				boardData.ShowTileBlackMask(!CurrentMoveRange.AvaliableMoveTileList.Contains(boardData));
			}
		}

		/// <summary>
		/// When CurrentMoveRange is null, nothing happens even for a non-null tile. A null tile
		/// leaves an empty range and clears the masks without redrawing them. Otherwise the range
		/// is computed from the remaining path length and trimmed, then the tile itself is added as
		/// available even if it is an obstacle.
		/// </summary>
		public void RenderMovementRange(GenericBoardTileData tile)
		{
			if (this.CurrentMoveRange == null)
			{
				return;
			}

			if (this.CurrentMoveRange.AvaliableMoveTileList.Count > 0)
			{
				ClearTileBlackMasks();
			}

			this.CurrentMoveRange = new MoveRangeData();
			if (tile == null)
			{
				return;
			}

			this.CurrentMoveRange = CalculatePathMovementRange(tile);
			this.CurrentMoveRange = TrimPathMovementRange(tile, this.CurrentMoveRange);
			this.CurrentMoveRange.AddTileToAvaliableMoveRange(tile);

			UpdateTileBlackMasks();
		}

		/// <summary>
		/// The area range is computed only while the current range is empty, so once computed it
		/// stays until RenderMovementRange resets it.
		/// </summary>
		private void RenderAreaRange(GenericBoardTileData tile)
		{
			if (this.CurrentMoveRange == null || tile == null || this.CurrentMoveRange.AvaliableMoveTileList.Count != 0)
			{
				return;
			}
			
			this.CurrentMoveRange = CalculateAreaMovementRange(tile);
			this.CurrentMoveRange.AddTileToAvaliableMoveRange(tile);

			UpdateTileBlackMasks();
		}

		/// <summary>
		/// Like the area range, the time range is built only once per reset of CurrentMoveRange.
		/// </summary>
		private void RenderTimeRange(GenericBoardTileData tile)
		{
			if (this.CurrentMoveRange == null || tile == null || this.CurrentMoveRange.AvaliableMoveTileList.Count != 0)
			{
				return;
			}

			this.CurrentMoveRange = CalculateTimeMovementRange(tile);
			this.CurrentMoveRange.AddTileToAvaliableMoveRange(tile);

			UpdateTileBlackMasks();
		}

		/// <summary>
		/// Obstacle tiles are recorded as unavailable rather than left out of the range.
		/// </summary>
		private void addTileToMoveRage(MoveRangeData moveRange, GenericBoardTileData tile)
		{
			if (MoveRangeCalculationUtil.IsObstacle(tile))
			{
				moveRange.AddTileToUnavaliableMoveRange(tile);
			}
			else
			{
				moveRange.AddTileToAvaliableMoveRange(tile);
			}
		}

		/// <summary>
		/// Adds every tile that GetHorizontalMoveRange returns for row y, with 0 as its third
		/// argument.
		/// </summary>
		private void addHorizontalMoveRange(MoveRangeData moveRange, int x, int y)
		{
			List<GenericBoardTileData> tiles = GetHorizontalMoveRange(x, y, 0);
			foreach (var tile in tiles)
			{
				addTileToMoveRage(moveRange, tile);
			}
		}

		/// <summary>
		/// For each step i from 1 to range, this adds the tile i rows above and i rows below,
		/// together with the horizontal range of those rows, and the tiles i columns left and right
		/// in the same row. The bounds are fixed at rows 0 to 6 and columns 0 to 5, and TileList is
		/// indexed [y][x]. A range of zero or less adds nothing. For example, at x 2, y 0 with
		/// range 1, it adds (2,1) and its row, then (1,0) and (3,0).
		/// </summary>
		private void calculateMoveRange(MoveRangeData moveRange, int x, int y, int range)
		{
			for (int i = 1; i <= range; i++)
			{
				if (y - i >= 0)
				{
					addTileToMoveRage(moveRange, this.boardData.TileList[y - i][x]);
					addHorizontalMoveRange(moveRange, x, y - i);
				}

				if (y + i <= 6)
				{
					addTileToMoveRage(moveRange, this.boardData.TileList[y + i][x]);
					addHorizontalMoveRange(moveRange, x, y + i);
				}

				if (x - i >= 0)
				{
					addTileToMoveRage(moveRange, this.boardData.TileList[y][x - i]);
				}

				if (x + i <= 5)
				{
					addTileToMoveRage(moveRange, this.boardData.TileList[y][x + i]);
				}
			}
		}

		/// <summary>
		/// The radius is the full static currentMoveLimitation. Tiles that are not normal tiles
		/// give an empty range.
		/// </summary>
		private MoveRangeData CalculateAreaMovementRange(GenericBoardTileData tile)
		{
			MoveRangeData moveRange = new MoveRangeData();
			if (tile is NormalBoardTile && GameSceneManager.inst != null && GameSceneManager.inst.CurrentLevelData != null)
			{
				int x = (int)tile.PositionInBoard.x;
				int y = (int)tile.PositionInBoard.y;
				int range = BoardManager.currentMoveLimitation;
				this.calculateMoveRange(moveRange, x, y, range);
			}
			return moveRange;
		}

		private MoveRangeData CalculatePathMovementRange(GenericBoardTileData tile)
		{
			MoveRangeData moveRange = new MoveRangeData();
			if (tile is NormalBoardTile && GameSceneManager.inst != null && GameSceneManager.inst.CurrentLevelData != null)
			{
				int x = (int)tile.PositionInBoard.x;
				int y = (int)tile.PositionInBoard.y;
				// The radius is the number of steps still allowed; for example, a limit of 5 with
				// 3 tiles already in the path leaves 5 - 3 + 1 = 3.
				int range = BoardManager.currentMoveLimitation - PathList.Count + 1;
				this.calculateMoveRange(moveRange, x, y, range);
			}
			return moveRange;
		}


		/// <summary>
		/// The starting tile only gates the calculation; the result is every tile on the board that
		/// has a mid cube, no top cube and a config marked IsMovable.
		/// </summary>
		private MoveRangeData CalculateTimeMovementRange(GenericBoardTileData tile)
		{
			MoveRangeData moveRange = new MoveRangeData();
			if (tile is NormalBoardTile && GameSceneManager.inst != null && GameSceneManager.inst.CurrentLevelData != null)
			{
				foreach (GameTile<GenericBoardTileData> t in this.gameBoard.AllTilesByRow())
				{
					GenericBoardTileData boardData = t.UserData;

					if (boardData.HasCubeData() && boardData.GetCubeData(TileLayer.Top) == null && boardData.GetCubeData(TileLayer.Mid) != null)
					{
						GenericCube cube = boardData.GetCubeData(TileLayer.Mid);
						CubeConfig config = CubeManager.inst.cubeConfigList[cube.Type];

						if (config.IsMovable)
						{
							moveRange.AddTileToAvaliableMoveRange(boardData);
						}
					}
				}
			}
			return moveRange;
		}

		/// <summary>
		/// Uses the same remaining distance as CalculatePathMovementRange. When no level data is
		/// loaded it returns an empty range.
		/// </summary>
		private MoveRangeData TrimPathMovementRange(GenericBoardTileData originalTile, MoveRangeData currentPathRange)
		{

			MoveRangeData result = new MoveRangeData();
			if (GameSceneManager.inst != null && GameSceneManager.inst.CurrentLevelData != null)
			{
				int remainingDistance = BoardManager.currentMoveLimitation - PathList.Count + 1;
				result.AddTilesToAvaliableMoveRange(MoveRangeCalculationUtil.GetTrimMoveRange(originalTile, remainingDistance, currentPathRange));
			}
			return result;
		}

		/// <summary>
		/// With no cube held, this picks one up. The cube is taken off the tile, the pickup point
		/// that RenderHoldingCube measures from is recorded, and a ghost of the same type is put in
		/// the tile's mid layer; for time bombs the ghost copies the bomb value. The method returns
		/// before any combination check. A tile with no mid cube picks nothing up.
		/// </summary>
		public void SwapDragTile(GenericBoardTileData currentTile, GenericBoardTileData newBoardTile, bool isAddNewTile)
		{
			_lastHoldTileData = null;
			if (_currentHoldCubeData == null)
			{
				_previousPathList.Clear();

				if (newBoardTile.GetCubeData(TileLayer.Mid) == null)
				{
					return;
				}

				_currentHoldCubeData = newBoardTile.GetCubeData(TileLayer.Mid);
				_currentHoldCubeData.SetGameobjectMainState(ObjectState.Selection, this);
				_origianlCubePickupPoint = new Vector2(newBoardTile.TileSceneObject.position.x,
					newBoardTile.TileSceneObject.position.y);


				newBoardTile.SetCubeData(TileLayer.Mid, null);
				_previousSwaptileData = _currentHoldTileData;
				_currentHoldTileData = newBoardTile;

				//ghost cube data
				if (_currentGhostCubeData == null)
				{
					_currentGhostCubeData = CubeManager.inst.SpawnCube(_currentHoldCubeData.Type, _currentHoldCubeData.PositionInBoard);

					if (_currentGhostCubeData != null)
					{
						if (CubeManager.IsTimeBomb(_currentHoldCubeData.Type))
						{
							_currentGhostCubeData.SetBombValue(_currentHoldCubeData.BombValue);
						}


						Animator aniMator = _currentGhostCubeData.animator;
						aniMator.SetTrigger("startghost");
					}

					newBoardTile.SetCubeData(TileLayer.Mid, _currentGhostCubeData);

					_currentGhostCubeData.ResetGameObjectStateToIdle();
				}

				return;
			}
			else
			{
				// Moving forward, the hold moves to newBoardTile only if MoveSwapCube actually
				// placed the held cube there.
				if (isAddNewTile)
				{
					MoveSwapCube(_currentHoldTileData, newBoardTile);
					if (newBoardTile.GetCubeData(TileLayer.Mid) == _currentHoldCubeData)
					{
						_previousSwaptileData = _currentHoldTileData;
						_currentHoldTileData = newBoardTile;
						_currentHoldTileData.SetCubeData(TileLayer.Mid, _currentHoldCubeData);
					}
				}
				else
				{
					// Moving back, the cube returns only when newBoardTile is the previous swap
					// tile, and the last path entry is dropped. For example, with path [A,B,C]
					// held at C, stepping back to B leaves [A,B] held at B, with A as the previous
					// tile.
					if (PathList.Count > 1)
					{
						if (_previousSwaptileData != null && _previousSwaptileData == newBoardTile)
						{
							TrimTilePathGraphicAt(_previousSwaptileData);
							MoveSwapCube(_currentHoldTileData, newBoardTile);
							PathList.RemoveAt(PathList.Count - 1);
							_currentHoldTileData = _previousSwaptileData;
							_currentHoldTileData.SetCubeData(TileLayer.Mid, _currentHoldCubeData);

							if (PathList.Count > 1)
							{
								_previousSwaptileData = PathList[PathList.Count - 2];
							}
							else
							{
								_previousSwaptileData = PathList[PathList.Count - 1];
							}
						}
					}
					else if (PathList.Count == 0)
					{
						_currentHoldCubeData = null;
						_currentHoldTileData = null;
					}

					// When no ghost exists, one of the held cube's type is spawned in the hold
					// tile.
					if (_currentGhostCubeData == null)
					{
						_currentGhostCubeData = CubeManager.inst.SpawnCubeInTile(_currentHoldCubeData.Type,
							_currentHoldTileData).GetCubeData(TileLayer.Mid);
						Animator aniMator = _currentGhostCubeData.animator;
						aniMator.SetTrigger("startghost");
					}
				}

				if (_currentGhostCubeData != null)
				{
					MoveSwapTileForGhostCube(currentTile, _currentHoldTileData);
				}

			}

			// After any swap, combinations are checked again and their consequences are processed.
			CheckIsCubeCombineInBoardExist(true);
			ShowCombinationIndicator(true);

			ProcessConsequence();
		}

		public bool IsHoldingCubeExist()
		{
			return !(_currentHoldCubeData == null);
		}

		/// <summary>
		/// Moves the cube in newTile to currentTile and puts the held cube in newTile. The
		/// displaced cube animates to currentTile's scene position (shifted down by
		/// halfHeightOffset and 100 forward in z), over a time based on board distance: 1 for a
		/// straight neighbour, about 1.41 for a diagonal. A cube with pending output messages or no
		/// scene object blocks the swap. newTile must be a NormalBoardTile, or the cast throws.
		/// </summary>
		public void MoveSwapCube(GenericBoardTileData currentTile, GenericBoardTileData newTile)
		{
			NormalBoardTile surroundTileData = (NormalBoardTile)newTile;
			int x = (int)currentTile.PositionInBoard.x;
			int y = (int)currentTile.PositionInBoard.y;
			GenericCube preTileCube = surroundTileData.GetCubeData(TileLayer.Mid);

			if (preTileCube != null
			    && preTileCube.SceneObject != null
			    && preTileCube.OutputMessageList.Count == 0)
			{
				preTileCube.SetGameobjectMainState(ObjectState.Switch, this);
				_currentHoldCubeData.SetGameobjectMainState(ObjectState.Move, this);
				Vector3 currentTilePos = currentTile.PositionInScene;
				currentTilePos += new Vector3(0f, -halfHeightOffset, 100F);
                AnimationDriver.SetupMovingSprite(
                    preTileCube.transition,
                    currentTilePos,
                    PhysicsUtil.GetTimeFromDistanceForSwap(Vector3.Distance(currentTile.PositionInBoard, surroundTileData.PositionInBoard)),
                    new MathUtils.EaseEquation(Mathf.Lerp));
				boardData.TileList[y][x].SetCubeData(TileLayer.Mid, preTileCube);
				boardData.TileList[y][x].GetCubeData(TileLayer.Mid).SetBoardPosition(x, y);
				surroundTileData.SetCubeData(TileLayer.Mid, _currentHoldCubeData);
			}
			else if (preTileCube == null)
			{
				boardData.TileList[y][x].SetCubeData(TileLayer.Mid, preTileCube);
				surroundTileData.SetCubeData(TileLayer.Mid, _currentHoldCubeData);
			}
		}

		/// <summary>
		/// Outside the input states nothing changes, not even isReceivingInput. With no cube or
		/// tile held, only isReceivingInput is cleared.
		/// </summary>
		public void ReleaseDragMouse(bool isReleaseBecauseTimeUp)
		{
			bool isRightGameFlow = gameFlow.CurrentState.Id == (int)Match3Flow.GameState.WaitForUserInput ||
				gameFlow.CurrentState.Id == (int)Match3Flow.GameState.ProcessInput;
			if (!isRightGameFlow)
			{
				return;
			}

			isReceivingInput = false;

			if (_currentHoldCubeData == null || _currentHoldTileData == null)
			{
				return;
			}

			int tileX = (int)_currentHoldTileData.PositionInBoard.x;
			int tileY = (int)_currentHoldTileData.PositionInBoard.y;

			if (_currentGhostCubeData != null)
			{				
				Animator aniMator = _currentGhostCubeData.animator;
				aniMator.SetTrigger("stopghost");				
			}

			// The held cube is dropped into its current tile and snapped to that tile's scene
			// position. _lastHoldTileData remembers the tile after the hold fields are cleared.
			_currentHoldCubeData.SetGameobjectMainState(ObjectState.Drop, this);
			_currentHoldCubeData.PositionInBoard = new Vector2(tileX, tileY);
			_currentHoldCubeData.SceneObject.localPosition = _currentHoldCubeData.PositionInScene;

			_currentHoldTileData.SetCubeData(TileLayer.Mid, _currentHoldCubeData);
			_currentHoldTileData.SetMainStateToAllObjectInTile(ObjectState.Drop, this);

			_lastHoldTileData = _currentHoldTileData;

			_currentHoldCubeData = null;

			_currentHoldTileData = null;

			combineEscalation = 0;

			// A path of two or more tiles counts as a move only if the release was not caused by
			// time running out and the tutorial accepts the last tile. Otherwise the path is
			// reversed and replayed by the revert coroutine.
			if (PathList.Count > 1)
			{
				if (!isReleaseBecauseTimeUp && TutorialManager.inst.PushEvent($"Level{GameSceneManager.inst.CurrentLevelData.id}GamePlay", PathList.Last().TileName))
				{
					// Unless combining is forced, a move is spent and the time-limit counters and
					// bomb patterns are reset. With forced combining, combinations are checked
					// again and a revert line is built instead.
					if (!GameConfig.inst.IsForceCombine)
					{
						SpendMove();
						
						EnableCountTimeForTimeLimitation = false;

						//이것도  restart는 리셋하지말아야됨.
						TimeLimitationCount = 0;

						_bombPatternList.Clear();
					}
					else
					{
						
						CheckIsCubeCombineInBoardExist(true);
						GenerateRevertPathLineToPreviousState();
					}

					// Worked example: a GameConstraint of 30 with an objConfig of 60 stops the
					// hourglass at 100 * 30 / 60 = 50.
					float hourGlassTime = 100f * GameConstraint / GameSceneManager.inst.CurrentLevelData.objConfig;

					GUIManager.inst.StopHourGlass(hourGlassTime);
				}
				else
				{
					_revertPathLine.AddRange(PathList);
					_revertPathLine.Reverse(0, _revertPathLine.Count);

					StartCoroutine(ProcessRevertCubeInPathLine());
				}

				// Touch input stays off after a multi-tile release; this method never turns it
				// back on.
				EnableRecieveTouchInput = false;
			}
			else
			{
				
				// A single-tile path still reports its tile to the tutorial, then sound 3005 is
				// played.
				if (PathList.Count > 0)
				{
					TutorialManager.inst.PushEvent($"Level{GameSceneManager.inst.CurrentLevelData.id}GamePlay", PathList.Last().TileName);
				}

				AudioManager.inst.PlaySound(3005, 0f);
			}

			// A copy of the finished path is kept; SwapDragTile clears it at the next pickup.
			_previousPathList.AddRange(PathList);

			ResetPathTileList();
			PathList.Clear();
			_origianlCubePickupPoint = null;
			_combineListForDestroy.Clear();
			_currentTimeCount = 0F;
			currentDelayCount = 0F;

			// Clearing the auto path line means the next HitTest computes a fresh one instead of
			// running a stale path.
			_newAutoPathLine.Clear();

			EnableCountTimeForTimeLimitation = false;

			TimeLimitationCount = 0;

			GoalRemindingUtil.ResetShowGoalRemindingTypeCount();

			if (fingerIndicator != null)
			{
				fingerIndicator.ResetIndicator();
			}
		}
	}
}

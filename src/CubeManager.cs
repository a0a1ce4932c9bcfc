/*
 * Creates board cubes and walls and recycles them through an object pool, using per-type settings
 * read from CubeConfig.xml at Start. Spawn methods take a prefab from CubePrefabs, indexed by the
 * CubeType value, wrap it in a GenericCube or GenericWall and record it in cubeList or wallList.
 * DeSpawnCube and the wall despawn methods only act on objects held in those lists. Walls with no
 * replacement type play a destroy animation and wait in wallWaitingDestroyList until Update
 * returns them to the pool. Static predicates group cube types for the rest of the board code.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CubeManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake so other components can reach it from their Start.
	/// </summary>
	public static CubeManager inst;
    public Transform[] CubePrefabs;
	private PathologicalGames.SpawnPool cubePool;
	/// <summary>
	/// Keyed by CubeType. Spawning reads it with the indexer, so every spawned type needs an entry
	/// or KeyNotFoundException is thrown.
	/// </summary>
	public Dictionary<CubeType, CubeConfig> cubeConfigList; 
	/// <summary>
	/// Objective cubes grouped by type as createNewCube spawns them.
	/// </summary>
	private Dictionary<CubeType, List<GameScenes.Data.GameObject.Cubes.GenericCube>> objectiveCubeList;
	
	public List<GameScenes.Data.GameObject.Cubes.GenericCube> cubeList = new List<GameScenes.Data.GameObject.Cubes.GenericCube>();
	public List<GenericWall> wallList = new List<GenericWall>();
	/// <summary>
	/// Walls that are playing their destroy animation; Update moves the ready ones through
	/// wallDestroyList and despawns them.
	/// </summary>
	public List<GenericWall> wallWaitingDestroyList = new List<GenericWall>();
	public List<GenericWall> wallDestroyList = new List<GenericWall>();



    public int TimeBombCountDown
    {
        get;
        set;
    }

    #region Unity events
    private void Awake () 
	{
		inst = this;
    }

    private void Start()
    {
		cubeConfigList = new Dictionary<CubeType, CubeConfig>();
		// A pool named CubePool must already be registered with PoolManager before this Start
		// runs.
		cubePool = PathologicalGames.PoolManager.Pools["CubePool"];
		cubePool.transform.localScale = Vector3.one;
		LoadCubeConfig();

		objectiveCubeList = new Dictionary<CubeType, List<GameScenes.Data.GameObject.Cubes.GenericCube>>();
    }
    #endregion

    #region Read config data
    private void LoadCubeConfig()
	{
		var filepath = FileManager.LoadAppFile("CubeConfig/CubeConfig.xml");
		try {
			var configList = XML.DeserializeObject<CubesConfigData>(filepath);
			
			for (int i = 0; i < configList.cubesConfig.Count; i++) {
                var cubeConfig = configList.cubesConfig[i];
                // An unknown Name makes Enum.Parse throw ArgumentException, which is caught below,
                // so no entries after it are loaded.
                var cubeType = (CubeType)System.Enum.Parse( typeof(CubeType), cubeConfig.Name );
                // An entry is accepted if its value is defined or its string form is a
                // comma-joined combination of flag names.
                if (System.Enum.IsDefined(typeof(CubeType), cubeType) | cubeType.ToString().Contains(","))
				{
					cubeConfigList[cubeType] = cubeConfig;
				} else {
					Debug.LogError (cubeConfig.Name + " is not a member of the enumeration.");
				}
			}
		} catch (System.ArgumentException) {
			Debug.LogError("Cann't deserializeObject CubeConfig.xml.");
		}
	}
	#endregion
	
	#region Cube function
	public GameScenes.Data.GameObject.Cubes.GenericCube createNewCube(CubeType cubeType,Vector2 position)
    {
		Vector3 scale = new Vector3(Main.BOARD_OBJECTSCALE, Main.BOARD_OBJECTSCALE, 1.0f);
		GameScenes.Data.GameObject.Cubes.GenericCube cube = new GameScenes.Data.GameObject.Cubes.GenericCube();
		
		cube.Type = cubeType;
		cube.PositionInBoard = position;
		// CubePrefabs must be ordered so that each index equals its CubeType value. Every cube
		// prefab needs an Anim child; a Sprite under it is optional.
		var cubeObject = cubePool.Spawn(CubePrefabs[(int)cubeType], CubePrefabs[(int)cubeType].position, Quaternion.identity);


        if (cubeObject.Find("Anim").Find("Sprite") != null)
        {
            cube.CubeSprite = cubeObject.Find("Anim").Find("Sprite").GetComponent<SpriteRenderer>();
            if (cube.CubeSprite != null)
            {
                cube.CubeSprite.GetComponent<Renderer>().enabled = true;
                cube.CubeSprite.transform.localScale = Vector3.one;
            }
        }
        
		cube.SceneObject = cubeObject;
		cube.SceneObject.localScale = scale;
		
		// Types mapped to a null config return here without the idle reset, objective tracking,
		// bonus value or Normal status.
		if (cubeConfigList[cubeType] == null) {
			return cube;
		}
		cube.ResetGameObjectStateToIdle();
		if ( IsObjectiveCube(cube.Type) ) {
			if( !objectiveCubeList.ContainsKey( cube.Type ) )
				objectiveCubeList.Add (cube.Type, new List<GameScenes.Data.GameObject.Cubes.GenericCube>() { cube });
			else
				objectiveCubeList[cube.Type].Add( cube );
		}
		cube.SetBonusValue (0);
		
		// Time bombs get their starting countdown value here.
		if (CubeManager.IsTimeBomb (cubeType))
			cube.SetInitialBombValue();
		
		cube.SetStatus(GameScenes.Data.GameObject.Cubes.GenericCube.CubeStatus.Normal);
		return cube;
    }

    /// <summary>
    /// Spawn cube with parameter.
    /// </summary>
    /// <returns>The cube.</returns>
    /// <param name="cubeType">Cube type.</param>
    /// <param name="position">Position.</param>
    public GameScenes.Data.GameObject.Cubes.GenericCube SpawnCube(CubeType cubeType, Vector2 position)
    {
		GameScenes.Data.GameObject.Cubes.GenericCube cube = createNewCube(cubeType, position);
		// The scene object is placed at the cube's scene position; adding the cube to cubeList
		// makes it eligible for DeSpawnCube.
		cube.SceneObject.localPosition = cube.PositionInScene;
        cubeList.Add (cube);
        return cube;
    }

	private GameScenes.Data.GameObject.Cubes.GenericCube SpawnCubeForPortal (CubeType cubeType, Vector2 position, float yOffset)
	{
		GameScenes.Data.GameObject.Cubes.GenericCube cube = createNewCube(cubeType, position);
		var pos = cube.PositionInScene;
		// Only the scene object is offset, and PositionInScene keeps the tile's position.
		// SpawnCubeForDropAtDropPoint instead moves PositionInScene itself.
		pos.y += yOffset;
		cube.SceneObject.localPosition = pos;
		cubeList.Add (cube);
		return cube;
	}
	
	public GameScenes.Data.GameObject.Cubes.GenericCube SpawnCubeForDropAtDropPoint( CubeType cubeType, Vector2 position, float yOffset )
	{
		GameScenes.Data.GameObject.Cubes.GenericCube cube = createNewCube( cubeType, position );
		// PositionInScene itself is raised by yOffset, so the cube starts above its tile.
		cube.PositionInScene = new Vector3( cube.PositionInScene.x, cube.PositionInScene.y + yOffset, cube.PositionInScene.z );
		cube.SceneObject.localPosition = cube.PositionInScene;
		if (cubeConfigList[cubeType] != null) {
            cube.StartPlayRandomAtiveIdleSubState();
		}
		cubeList.Add (cube);
		return cube;
	}
	
	public GameScenes.Data.Board.GenericBoardTileData SpawnCubeInTile(CubeType cubeType, GameScenes.Data.Board.GenericBoardTileData tile)
    {
		CubeConfig config = cubeConfigList[cubeType];
		// The config's TileLayer string picks the layer. Any cube already on that layer is
		// despawned first, so each layer holds one cube.
		TileLayer layer = (TileLayer)System.Enum.Parse(typeof(TileLayer), config.TileLayer);
		if (tile.GetCubeData (layer) != null) {
			DeSpawnCube(tile.GetCubeData (layer));
		}
		GameScenes.Data.GameObject.Cubes.GenericCube cube = SpawnCube (cubeType, tile.PositionInBoard);
	
		tile.SetCubeData (layer, cube);
		return tile;
    }

	public GenericWall SpawnWall(int cubeTypeInt, Vector2 positionInGrid, WallManager.WallSide direction, int trapToggleFrequency, bool startWithTrapOn)
	{
		Vector3 scale = new Vector3(Main.BOARD_OBJECTSCALE, Main.BOARD_OBJECTSCALE, 1.0f);
		GenericWall wall = new GenericWall();

		// Walls come from the same pool and prefab array, indexed by the int type.
		CubeType cubeType = (CubeType)cubeTypeInt;
		wall.Type = cubeType;
		wall.WallDirection = direction;
		wall.PositionInGrid = positionInGrid;
		var cubeObject = cubePool.Spawn(CubePrefabs[cubeTypeInt], CubePrefabs[cubeTypeInt].position, Quaternion.identity);

		wall.SetupConfig (false, false);

		wall.CubeSprites = cubeObject.Find("Anim").GetComponentsInChildren<SpriteRenderer>().ToList();
		foreach (var sprite in wall.CubeSprites)
		{
			sprite.GetComponent<Renderer>().enabled = true;
			sprite.transform.localScale = Vector3.one;
		}

		wall.SceneObject = cubeObject;
		wall.SceneObject.localScale = scale;
		wall.SceneObject.localPosition = wall.PositionInScene;

		// Trap setup follows positioning; trapToggleFrequency and startWithTrapOn are passed
		// straight to the wall.
		wall.SetupTrap (trapToggleFrequency, startWithTrapOn);

		if (cubeConfigList[cubeType] != null) {
			wall.ResetGameObjectStateToIdle();
		}
		
		wallList.Add (wall);
		return wall;
	}

	public void DeSpawnWall(GenericWall wall)
	{
		if(!wallList.Contains(wall)){
			return;
		}
		wallList.Remove(wall);
		// A wall's transition node may be null, so it is checked before being reset.
		var node = wall.transition;
		if( node != null ) {
			node.Reset();
			node.ClearAllNode();
		}
		var config = cubeConfigList[wall.Type];
		// A non-empty DestroySwap replaces the wall at once. A sound plays, the old object is
		// despawned, and the named type is spawned at the same grid position and side through
		// WallManager, with SpawnWall as factory, trap frequency 0 and the trap off; the new wall
		// then plays DestroyWall.
		if (config != null && config.DestroySwap != string.Empty)
		{
			AudioManager.inst.PlaySound(3040);
			cubePool.Despawn(wall.SceneObject);

			var newWallType = (CubeType)System.Enum.Parse(typeof(CubeType), config.DestroySwap);
			var newWall = WallManager.SpawnWallInGridPosition(SpawnWall, wall.PositionInGrid, wall.WallDirection, (int)newWallType, 0, false);
			if (newWall != null)
			{
				newWall.TriggerAnimationTransition("DestroyWall");
			}
		}
		else if (config != null && config.DestroySwap == string.Empty)
		{
			// Without a swap, the wall animates and waits in wallWaitingDestroyList. It has
			// already left wallList, so only Update's destroyWallInWaitingList despawns it.
			wall.TriggerAnimationTransition("DestroyWall");
			wallWaitingDestroyList.Add(wall);
		}
	}

	public void ForceDeSpawnWall(GenericWall wall)
	{
		if(!wallList.Contains(wall)){
			return;
		}
		wallList.Remove(wall);
		var node = wall.transition;
		if( node != null ) {
			node.Reset();
			node.ClearAllNode();
		}
		// The wall is removed and despawned immediately, with no swap, animation or sound.
		cubePool.Despawn(wall.SceneObject);
	}
	
	public GameScenes.Data.Board.GenericBoardTileData SpawnCubeInTileForPortal (CubeType cubeType, GameScenes.Data.Board.GenericBoardTileData tile, float yOffset)
	{
		CubeConfig config = cubeConfigList[cubeType];
		// Unlike SpawnCubeInTile, a cube already on this layer is not despawned before the new one
		// is set.
		TileLayer layer = (TileLayer)System.Enum.Parse(typeof(TileLayer), config.TileLayer);
		GameScenes.Data.GameObject.Cubes.GenericCube cube = SpawnCubeForPortal (cubeType, tile.PositionInBoard, yOffset);
		tile.SetCubeData (layer, cube);
		return tile;
	}

    
    public void DeSpawnCube(GameScenes.Data.GameObject.Cubes.GenericCube cube)
    {
		// Cubes not in cubeList are ignored, so a second despawn of the same cube does nothing.
		if(!cubeList.Contains(cube)){
			return;
		}
		cubeList.Remove(cube);
        var node = cube.transition;
		node.Reset();
		node.ClearAllNode();
		cubePool.Despawn(cube.SceneObject);
    }

    public static bool IsTimeBomb(CubeType cubeType)
    {
        return cubeType == CubeType.AmethystTimeBomb || cubeType == CubeType.EmeraldTimeBomb || cubeType == CubeType.HeartTimeBomb ||
            cubeType == CubeType.RubyTimeBomb || cubeType == CubeType.SapphireTimeBomb || cubeType == CubeType.StarTimeBomb ||
            cubeType == CubeType.TopazTimeBomb;
    }

    public static bool IsInCage(CubeType cubeType)
    {
		return cubeType == CubeType.StandardCage || cubeType == CubeType.RegrowthCage;
    }

    public static bool IsStuckInCage(CubeType cubeType, Vector2 positionInBoard)
    {
        // A StandardCage always holds its cube; a RegrowthCage does so only while
        // RegrowCageManager reports it active at that board position.
        if (cubeType == CubeType.StandardCage)
        {
            return true;
        }
		if (cubeType == CubeType.RegrowthCage && RegrowCageManager.GetInstance().IsRegrowCageIsActive(positionInBoard) == true)
		{
			return true;
		}
		return false;
    }

    public static CubeType ConvertTimeBombTypeToNormalCubeType(CubeType cubeType)
    {
        switch (cubeType)
        {
            case CubeType.AmethystTimeBomb: return CubeType.Amethyst;
            case CubeType.SapphireTimeBomb: return CubeType.Sapphire;
            case CubeType.HeartTimeBomb: return CubeType.Heart;
            case CubeType.RubyTimeBomb: return CubeType.Ruby;
            case CubeType.StarTimeBomb: return CubeType.Star;
            case CubeType.EmeraldTimeBomb: return CubeType.Emerald;
            case CubeType.TopazTimeBomb: return CubeType.Topaz;
        }
        // Any type that is not one of the seven time bombs maps to None.
        return CubeType.None;
    }
 
    public static bool IsStandardBlocker(CubeType cubeType)
    {
        return cubeType == CubeType.StandardBlocker1 || cubeType == CubeType.StandardBlocker2 || cubeType == CubeType.StandardBlocker3 ||
            cubeType == CubeType.StandardBlocker4 || cubeType == CubeType.StandardBlocker5;
    }

    public static bool IsNormalCube(CubeType cubeType)
    {
        // The seven plain types count as normal, and so does every time bomb.
        return (cubeType == CubeType.Amethyst) || (cubeType == CubeType.Emerald) || (cubeType == CubeType.Heart) ||
            (cubeType == CubeType.Ruby) || (cubeType == CubeType.Sapphire) || (cubeType == CubeType.Star) ||
            (cubeType == CubeType.Topaz) || CubeManager.IsTimeBomb(cubeType);
    }
	
	public static bool IsTrapWall(CubeType cubeType)
	{
		return cubeType == CubeType.TrapWallVertical || cubeType == CubeType.TrapWalllHorizontal;
	}
	
	public static bool IsObjectiveCube(CubeType cubeType) {
		return cubeType == CubeType.ObjectiveGem1 || cubeType == CubeType.ObjectiveGem2;
	}
	
	public static bool IsBossCube(CubeType cubeType) {
		return cubeType == CubeType.Boss;
	}
	
	public static bool IsTargetTile(CubeType cubeType) {
		return cubeType == CubeType.TargetTile1 || cubeType == CubeType.TargetTile2;
	}

	public static bool IsTileBomb(CubeType cubeType) {
		return cubeType == CubeType.SurroundTileBomb || cubeType == CubeType.HorizontalTilebomb || cubeType == CubeType.VerticalTilebomb 
			|| cubeType == CubeType.CrossTilebomb || cubeType == CubeType.SuperTileBomb || cubeType == CubeType.SurroundTileBombChild;
	}


	
	#endregion
	
	/// <summary>
	/// Types without a config entry score 0; isCombineScore picks CombineScore, otherwise
	/// BlastScore.
	/// </summary>
	public int GetCubeScore(CubeType type, bool isCombineScore)
	{
		int score = 0;
		if (cubeConfigList.ContainsKey(type)) {
			if (isCombineScore) {
				score = cubeConfigList[type].CombineScore;
			} else {
				score = cubeConfigList[type].BlastScore;
			}
		}
		return score;
	}
	
	#region Update Wall
	private void Update()
	{
		destroyWallInWaitingList();
	}
	
	private void destroyWallInWaitingList()
	{
		// Ready walls are collected into wallDestroyList and removed afterwards, because removing
		// from wallWaitingDestroyList while enumerating it would throw InvalidOperationException.
		// Walls that are not yet ready get the DestroyWall trigger again each frame.
		foreach (GenericWall destroyWall in wallWaitingDestroyList) {
			if (destroyWall.IsWallReadyToDestroy()) {
				wallDestroyList.Add (destroyWall);
			} else {
				destroyWall.TriggerAnimationTransition ("DestroyWall");
			}
			
		}
		foreach (GenericWall wallDestory in wallDestroyList) {
			wallWaitingDestroyList.Remove (wallDestory);
			cubePool.Despawn (wallDestory.SceneObject);
		}
		// Cleared so the next frame starts with an empty batch.
		wallDestroyList.Clear ();
	}
	#endregion
}

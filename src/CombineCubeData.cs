/*
 * Groups a run of matched board tiles along one axis and records the matched cube type, with the
 * run's first and last tiles kept as endpoints. Runs are compared by shared tiles, so a horizontal
 * and a vertical run that cross can be found and their joint tiles collected. The run can be given
 * a CombinationData through SetupCombinationData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameScenes.Data.Board;
using GameScenes.Data.GameObject.Cubes;

public class CombineCubeData
{
	public  enum Axis
	{
		Horizontal,
		Vertical
	}
	public CombineCubeData ()
	{
		TileList = new List<GenericBoardTileData>();
		Endpoint = new List<GenericBoardTileData>();
	}
	/// <summary>
	/// Needs a non-empty list, because the first tile is read to work out the cube type. A time
	/// bomb cube is recorded under the normal type that CubeManager gives for it, so it matches
	/// like its plain cube.
	/// </summary>
	public CombineCubeData (List<GenericBoardTileData> combineData,Axis currentAxis)
	{
		TileList = new List<GenericBoardTileData>();
		Endpoint = new List<GenericBoardTileData>();
		AddTileListData(combineData);
		CombineAxis = currentAxis;
		GenericBoardTileData firstTile = combineData.First();
		if(firstTile.GetCubeData(TileLayer.Mid) != null)
		{
			if(firstTile != null)
			{
				CombineCubeType = firstTile.GetCubeData(TileLayer.Mid).Type;
				
				if(CubeManager.IsTimeBomb(CombineCubeType))
				{
					CombineCubeType = CubeManager.ConvertTimeBombTypeToNormalCubeType(CombineCubeType);
				}
			}
		}
	}
	public List<GenericBoardTileData> TileList { get; private set;}
	
	public Axis CombineAxis {get;set;}
	public string Name { get; private set;}
	public List<GenericBoardTileData> Endpoint { get; private set; }
	public CubeType CombineCubeType {get; private set;}
	
	public CombinationData CombinationData { get; private set;}
	
	public void SetupCombinationData(CombinationData combination)
	{
		this.CombinationData = combination;
	}
	
	/// <summary>
	/// Tiles are appended in the order given. Endpoint is rebuilt from the first and last tiles of
	/// the whole list, so for a single tile both endpoints are that tile. A null list changes
	/// nothing.
	/// </summary>
	public  void AddTileListData (List<GenericBoardTileData> combineData)
	{
		if(combineData != null)
		{
			TileList.AddRange(combineData);
			
			Endpoint = new List<GenericBoardTileData>();
			Endpoint.Add(TileList.First());
			Endpoint.Add(TileList.Last());
			
		}
		
		
	}
	
	
	/// <summary>
	/// Two runs connect when they share at least one tile, found with Intersect and
	/// GenericBoardTileData's default equality.
	/// </summary>
	public bool IsConbineCubeDataCanConnect(CombineCubeData checkCombineData)
	{
		if(TileList.Intersect(checkCombineData.TileList).Any())
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns the shared tiles once each, in the order they appear in this run's TileList.
	/// </summary>
	public List<GenericBoardTileData> GetJointTiles(CombineCubeData checkCombineData)
	{
		List<GenericBoardTileData> jointTileList = TileList.Intersect(checkCombineData.TileList).ToList();
		return jointTileList;
	}
	
}

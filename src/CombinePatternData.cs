/*
 * Collects tile groups into one pattern for a board, along with the joint tiles where groups meet,
 * and derives the pattern's length from both. Groups and joints are added with duplicate checks. A
 * running tile count is kept as groups arrive, so TotalLength costs nothing to read. ResetData
 * empties the pattern but keeps its name and bomb settings.
 */
using GameScenes.Data.Board;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class CombinePatternData
{
	private int _totalCube;

	public CombinePatternData()
	{
		this.CombineList = new List<CombineCubeData>();
		this.Joints = new List<GenericBoardTileData>();
		// "N" format gives 32 hex digits without hyphens.
		this.Name = Guid.NewGuid().ToString("N");
		this.TileBombOrigin = null;
	}

	public GenericBoardTileData TileBombOrigin { get; set; }

	public List<CombineCubeData> CombineList { get; private set; }

	public List<GenericBoardTileData> Joints { get; private set; }

	public int TotalLength
	{
		// Joint tiles are counted in every group they belong to, so each is subtracted once; two
		// 3-tile groups with one joint give 6 - 1 = 5.
		get { return this._totalCube - this.Joints.Count; }
	}

	public CubeType BombType { get; set; }

	public string Name { get; private set; }

	public void AddCombineCubeData(CombineCubeData combine)
	{
		// Groups already in the list and groups with no tiles are skipped, so neither inflates
		// _totalCube.
		if (!this.CombineList.Exists(c => { return c == combine; }) && combine.TileList.Count > 0)
		{
			this.CombineList.Add(combine);
			this._totalCube += combine.TileList.Count;
		}
	}

	public bool IsCombineIsAlreadyInside(CombineCubeData checkCombine)
	{
		return this.CombineList.Exists(c => { return c == checkCombine; });
	}

	public void AddJoints(List<GenericBoardTileData> jointList)
	{
		if (jointList != null)
		{
			foreach (GenericBoardTileData jointTile in jointList)
			{
				if (!this.Joints.Exists(j => { return j == jointTile; }))
				{
					this.Joints.Add(jointTile);
				}
			}
		}
	}

	public bool IsPositionIsExistinPattern(int x, int y)
	{
		Vector2 checkPos = new Vector2(x, y);
		bool result = false;
		foreach (CombineCubeData combine in this.CombineList)
		{
			// Exact Vector2 equality; returns on the first match, false when there are no groups.
			result = combine.TileList.Any(c => { return c.PositionInBoard == checkPos; });
			if (result)
			{
				return result;
			}
		}

		return result;
	}

	public List<GenericBoardTileData> GetAllTileListInPattern()
	{
		List<GenericBoardTileData> allTiles = new List<GenericBoardTileData>();
		List<List<GenericBoardTileData>> tileDatas = this.CombineList.Select(c => c.TileList).ToList();
		foreach (List<GenericBoardTileData> tileData in tileDatas)
		{
			allTiles.AddRange(tileData);
		}

		// Tiles shared by several groups appear once.
		allTiles = allTiles.Distinct().ToList();
		return allTiles;
	}

	public void ResetData()
	{
		// New lists are assigned, so lists obtained earlier by callers keep their old contents.
		this.CombineList = new List<CombineCubeData>();
		this.Joints = new List<GenericBoardTileData>();
		this._totalCube = 0;
	}
}

/*
 * Keeps the tiles a move may and may not reach, on a board assumed to be 6 by 7 until set. The add
 * methods keep duplicates.
 */
using UnityEngine;
using System.Collections.Generic;
using GameScenes.Data.Board;

public class MoveRangeData
{
	public MoveRangeData ()
	{
		AvaliableMoveTileList = new List<GenericBoardTileData>();
		UnavaliableMoveTileList = new List<GenericBoardTileData>();
		
		BoardWidth = 6;
		BoardHeight = 7;
	}
	
	public List<GenericBoardTileData> AvaliableMoveTileList { get; private set;}
	public List<GenericBoardTileData> UnavaliableMoveTileList { get; private set;}
	
	public int BoardWidth { get;set;}
	public int BoardHeight { get;set;}

	
	public void AddTileToAvaliableMoveRange(GenericBoardTileData tile)
	{
		AvaliableMoveTileList.Add(tile);
	}
	
	public void AddTilesToAvaliableMoveRange(List<GenericBoardTileData> tileList)
	{
		AvaliableMoveTileList.AddRange(tileList);
	}
	
	public void AddTileToUnavaliableMoveRange(GenericBoardTileData tile)
	{
		UnavaliableMoveTileList.Add(tile);
	}
	
	public void AddTilesToUnavaliableMoveRange(List<GenericBoardTileData> tileList)
	{
		UnavaliableMoveTileList.AddRange(tileList);
	}
	
	/// <summary>
	/// Replaces both lists with new ones, so any list fetched earlier keeps its old contents.
	/// </summary>
	public void ClearAllData()
	{
		AvaliableMoveTileList = new List<GenericBoardTileData>();
		UnavaliableMoveTileList = new List<GenericBoardTileData>();
	}
	
	/// <summary>
	/// Matches by reference, not by board position.
	/// </summary>
	public bool IsTileExistinAvaliableMoveList(GenericBoardTileData tile)
	{
		return AvaliableMoveTileList.Exists(tl=>tl == tile);
	}
}

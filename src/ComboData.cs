/*
 * Collects the tiles of one combo, its total cube count, and where and whether its combo text has
 * been shown. A set of tiles belongs to the combo when every tile's board position is already in
 * TileList.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameScenes.Data.Board;

public class ComboData
{
	public ComboData ()
	{
		IsAlreadyShowText = false;
		TileList = new List<GenericBoardTileData>();
	}
	public Vector3 TextPosition {get;set;}
	public bool IsAlreadyShowText {get;set;}
	public int TotalCubeInCombo {get;set;}
	public List<GenericBoardTileData> TileList { get; private set; }
	
	/// <summary>
	/// An empty list gives false. Otherwise every tile must match by PositionInBoard, not by
	/// reference, and one miss makes the result false.
	/// </summary>
	public bool IsTileListExistInThisCombo(List<GenericBoardTileData> boardTileData)
	{
		if(boardTileData.Count == 0)
			return false;
		
		bool isTrue = true;
		foreach( GenericBoardTileData tileData in boardTileData)
		{
			if(!TileList.Exists(t=>t.PositionInBoard == tileData.PositionInBoard))
			{
				isTrue = false;
			}
		}
		return isTrue;
	}
	
	/// <summary>
	/// Keeps duplicates; only AddTileListDatas removes them.
	/// </summary>
	public void AddTileListData (List<GenericBoardTileData> data)
	{
		foreach(GenericBoardTileData tileData in data)
		{
			TileList.Add(tileData);
		}
	}
	
	/// <summary>
	/// Distinct runs over the whole list, so duplicates added earlier are removed as well, and
	/// TileList becomes a new list instance.
	/// </summary>
	public void AddTileListDatas (List<List<GenericBoardTileData>> datas)
	{
		foreach(List<GenericBoardTileData> tileDatas in datas)
		{
			TileList.AddRange(tileDatas);
		}
		
		TileList = TileList.Distinct().ToList();
	}
}

/*
 * Holds the state of one bomb sequence under the name "BombSequence", with the same defaults and
 * behaviour as the none-sequence type: origin tile, radius-grouped tiles, effect tiles, progress
 * flags, a BombStep starting at 2 and a wall history kept in WallList.
 */
using System;
using System.Collections.Generic;
using GameScenes.Data.Board.Interface;

namespace GameScenes.Data.Board
{
	public class BombSequenceData : IBombSequence
	{
		public BombSequenceData ()
		{
			BombStep = 2;
			Name = "BombSequence";
			TileList = new List<GenericBoardTileData>();
			TileRaduisList = new List<List<GenericBoardTileData>>();
			EffectTile = new List<GenericBoardTileData>();
			IsPlayEffectTileDone = false;
			IsPlayOriginTileEffectDone = false;
			IsDelayForOriginalTile = false;
			IsDelayForEffectTile = true;
			
			ModifierOperator = SequenceModifier.Operator.Plus;
			ModifierStep = 0;
			
			WallList = new List<List<GenericWall>>();
			IsThisCombineSequence = false;
			
			
			WallAtOriginalTile = new List<GenericWall>();
		}
		public CubeType Type { get; set; }
		public int BombStep { get; set; }
		
		public string Name { get; set; }
		public List<GenericBoardTileData> TileList { get; set; }
		public List<List<GenericBoardTileData>> TileRaduisList { get; set; }
		public GenericBoardTileData OriginateTile { get; set; }
		public List<GenericWall> WallAtOriginalTile { get; set; }
		public List<GenericBoardTileData> EffectTile { get; set; }

		public bool IsPlayOriginTileEffectDone { get; set; }
		public bool IsPlayEffectTileDone { get; set; }
		
		public bool IsDelayForOriginalTile { get; set; }
		public bool IsDelayForEffectTile { get; set; }
		public bool IsThisCombineSequence { get; set; }
		
		public List<List<GenericWall>> WallList { get; set; }
		
		public SequenceModifier.Operator ModifierOperator { get; set; }
		
		public int ModifierStep { get; set; }
		#region IBombSequence implementation

		/// <summary>
		/// Each call applies the operator again. Plus adds ModifierStep, and the default of 0
		/// leaves BombStep at 2. With Multiply and a ModifierStep of 0, BombStep becomes 0.
		/// </summary>
		public void UpdateModifierStep ()
		{
			if(ModifierOperator == SequenceModifier.Operator.Plus)
			{
				BombStep += ModifierStep;
				
			}else if(ModifierOperator == SequenceModifier.Operator.Multiply)
			{
				BombStep *= ModifierStep;
			
			}
		}
		
		/// <summary>
		/// Appends a list that matches the input one for one. Walls already in any earlier list,
		/// compared with ==, are stored as null so that each wall is kept only once across
		/// WallList. Example: with [[A]] stored, input [A, B] adds [null, B]; input [] adds [].
		/// </summary>
		public void CheckWallExistenseAndAddWallToList (List<GenericWall> wallList)
		{
			List<GenericWall> newWallList = new List<GenericWall>();
			foreach(GenericWall newWall in wallList)
			{
				bool existWallInList = false;
				foreach(List<GenericWall> wallDataList in WallList)
				{
					if(wallDataList != null)
						if(wallDataList.Exists(w=>w==newWall))
							existWallInList = true;
					
				}
				if(existWallInList)
				{
					newWallList.Add(null);
				}else {
					newWallList.Add(newWall);
				}
			}
			
			WallList.Add(newWallList);
		}

		#endregion
		
	}
}

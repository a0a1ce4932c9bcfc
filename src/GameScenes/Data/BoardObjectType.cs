/*
 * Describes a board object by category, name and symbol.
 */
using System;

namespace GameScenes.Data
{
	public class BoardObjectType
	{
		public BoardObjectType ()
		{
		}
		
		public enum ObjectType
		{
			Tile, Cube, Obstacle, Portal, TileBomb, Wall
		}
		
		public ObjectType DataType { get; set; }
		public string Name { get; set; }
		public String Symbol { get; set; }
		
	}
}

/*
 * Holds the bomb sequences that belong to one event, in a list that starts empty.
 */
using System.Collections.Generic;
using GameScenes.Data.Board.Interface;

namespace GameScenes.Data.Board
{
	public class EventSequence
	{
		public EventSequence ()
		{
			BombSequenceListInEvent = new List<IBombSequence>();
		}
		public List<IBombSequence> BombSequenceListInEvent { get; set; }
	}
}

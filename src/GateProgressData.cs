/*
 * Per-gate record of bought map pieces and of friend ids given as pieces; growth in either sets
 * ShouldBeSynced.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class GateProgressData 
{
	private int boughtMapPieces;

	/// <summary>
	/// Used by XML deserialization; the friend list stays null until FriendList is set.
	/// </summary>
	public GateProgressData()
	{

	}
	public GateProgressData(int GateId)
	{
		this.GateId = GateId;
		this.BoughtMapPieces = 0;
		this.friendMapPieceList = new List<string>();
		this.ShouldBeSynced = true;
	}

	[XmlAttribute ( "GateId" )]
	public int GateId { get; set; }

	[XmlAttribute ( "BoughtMapPieces" )]
	public int BoughtMapPieces{
		get{
			return boughtMapPieces;
		}
		set{
			// Only increases are stored and flagged; for example, setting 5 then 3 keeps 5.
			if(value > boughtMapPieces){
				ShouldBeSynced = true;
				boughtMapPieces = value;
			}
		}
	}

	private List<string> friendMapPieceList;
	public List<string> FriendList
	{
		get
		{
			return friendMapPieceList;
		}
		set
		{
			friendMapPieceList = value;
		}
	}

	public void AddFriendMapPiece(string friendId)
	{
		friendMapPieceList.Add(friendId);
		ShouldBeSynced = true;
	}

	public bool ShouldBeSynced{ get; set; }
}

/*
 * A map gate node that records which friends sent map pieces and how many pieces were bought.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
public class UserGate : UserNode
{
    public List<string> FriendMapPieceList;
    public int BoughtMapPieces;

    public UserGate()
    :base()
    {
        this.NodeId = 0;
        this.Unlocked = false;
        this.FriendMapPieceList = new List<string>();
    }

    public UserGate(int gateId, bool unlocked)
	:base()
	{
        this.NodeId = gateId;
        this.Unlocked = unlocked;
        this.FriendMapPieceList = new List<string>();
	}

    public void AddMapPiece(string friendId)
    {
            // No duplicate check, so one friend can appear more than once.
            FriendMapPieceList.Add(friendId);
    }

    public void BuyMapPieces(int mapPieces)
    {
        this.BoughtMapPieces += mapPieces;
    }

}

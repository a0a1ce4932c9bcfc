using System.Xml.Serialization;
using System.Xml;
using UnityEngine;
using System.Collections.Generic;


public class GiftDataList : List<GiftData>, IUserData
{

	public GiftDataList() : base()
	{
	}


	public void GenerateDefaultData()
	{
		this.Clear();
	}

	/// <summary>
	/// Merges old gifts into this list, summing the quantities of matching gifts.
	/// </summary>
	/// <param name="old">Old.</param>
	public void MergeWith( GiftDataList old )
	{
		foreach( GiftData gift in old )
		{
			// A gift matches on type and level; a null LevelId matches only another null.
			GiftData sameGift = this.Find( r=>r.GiftType == gift.GiftType && r.LevelId == gift.LevelId);
			if( sameGift != null )
			{
				sameGift.Quantity+= gift.Quantity;
			}else
			{
				// Adds the same object from old, so both lists then share it.
				this.Add( gift );
			}
		}
	}

}

public class GiftData
{
	[XmlAttribute] public string GiftType;
	public int? LevelId; // an element: XmlSerializer takes no nullable attribute
	[XmlAttribute] public int Quantity;

}

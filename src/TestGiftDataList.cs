using System.Xml.Serialization;
using System.Xml;
using UnityEngine;
using System.Collections.Generic;


public class TestGiftDataList : List<TestGiftData>, IUserData
{

	public TestGiftDataList() : base()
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
	public void MergeWith( TestGiftDataList old )
	{
		foreach( TestGiftData gift in old )
		{
			// A gift matches on type and level; a null LevelId matches only another null.
			TestGiftData sameGift = this.Find( r=>r.GiftType == gift.GiftType && r.LevelId == gift.LevelId);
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

public class TestGiftData
{
	[XmlAttribute] public string GiftType;
	[XmlAttribute] public int? LevelId;
	[XmlAttribute] public int Quantity;

}

/*
 * Player resources, defaulting to five hearts, no gold and the local creation time.
 */
using System;
using System.Xml.Serialization;

public class UserItem : IUserData
{
	public int Hearts;
	public int Gold;
	public bool IsJustPassLevel;
	public DateTime MostRecentTimeStamp;

	public UserItem()
	{
		this.Hearts = 5;
		this.Gold = 0;
        this.IsJustPassLevel = false;
		this.MostRecentTimeStamp = DateTime.Now;
	}

	/// <summary>
	/// Copies all four fields from the given item.
	/// </summary>
	public void Copy(UserItem userItem)
	{
		this.Hearts = userItem.Hearts;
		this.Gold = userItem.Gold;
        this.IsJustPassLevel = userItem.IsJustPassLevel;
		this.MostRecentTimeStamp = userItem.MostRecentTimeStamp;
	}

	public void GenerateDefaultData()
	{

	}
}

/*
 * Gift module built on AbstractModule. It turns the backend JSON gift list into a GiftDataList and
 * builds the gift path under the user item. AddGift records a gift both locally and as a server
 * transaction.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestModule : AbstractModule<GiftDataList> {

	#region implemented abstract members of AbstractModule

	protected override bool isOnline ()
	{
		return true;
	}

	protected override GiftDataList convertBackendResultToUserData ( string body )
	{
		getGiftResult gr = JsonFx.Json.JsonReader.Deserialize<getGiftResult>(body);
		GiftDataList result = new GiftDataList();
		// Each backend gift becomes one GiftData; a null levelNumber stays null in LevelId.
		foreach( getGiftData gd in gr.gifts )
		{
			GiftData tgd = new GiftData();
			tgd.GiftType = gd.giftType;
			tgd.LevelId = gd.levelNumber;
			tgd.Quantity = gd.giftAmount;

			result.Add( tgd );
		}
		return result;
	}

	protected override string genereateModuleUrl ( string userId, string userItemId )
	{
		// The path is built from userItemId alone.
		return "/api/v2/user_items/" + userItemId + "/gifts";
	}

	protected override GiftDataList mergeWithOldData ( GiftDataList newData, GiftDataList oldData )
	{
		// Appends old entries without merging duplicates, unlike GiftDataList.MergeWith.
		newData.AddRange( oldData );
		return newData;
	}
	#endregion

	public void AddGift( string giftType )
	{
		GiftData newGift = new GiftData();
		newGift.LevelId = 1;
		newGift.GiftType = giftType;

		userData.Add( newGift ); 
		// The transaction mirrors the local gift, always with levelNumber 1, and is added before
		// the local save and the send to the server.
		string transaction = "{\"addGifts\":[{\"levelNumber\":" + newGift.LevelId + ", \"giftType\":\"" + giftType + "\"}],\"useGifts\":[]}";
		addTransaction ( transaction );
		saveLocally ();
		sendChangeToServer ();

	}

	public GiftData LoadGift( string giftType )
	{
		// Returns the first gift of that type, or null.
		GiftData gift = userData.Find( g=> g.GiftType == giftType );
		return gift;
	}

	public void LoadGiftFromServer()
	{
		loadRemotely ();
	}

	private class getGiftResult
	{
		public getGiftData[] gifts;
	}

	private class getGiftData
	{
		public int? levelNumber;
		public string giftType;
		public int giftAmount;
	}
}

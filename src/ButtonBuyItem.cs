/*
 * Plain Button that holds the PurchaseItemData assigned to it for later retrieval.
 */
using UnityEngine;
using GameScenes;

public class ButtonBuyItem : Button
{
	private PurchaseItemData itemData;
	public void SetPurchaseItemData( PurchaseItemData item )
	{
		itemData = item;
	}
	
	public PurchaseItemData GetPurchaseItemData()
	{
		return itemData;
	}
}

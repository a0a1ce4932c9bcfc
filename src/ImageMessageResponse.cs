/*
 * Wraps an image message from a campaign. It sets the message to show itself once its resources
 * arrive, then starts the fetch. Button presses whose action type is "action" go to a handler
 * chosen by the button's action value. Handlers that need data read it from gameParameter, which
 * the MessageResponse base builds from the same dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using DeltaDNA;
public class ImageMessageResponse : MessageResponse
{
	private ImageMessage imageMessage;


	private Dictionary<string,System.Action>buttonActions;

	public ImageMessageResponse(ImageMessage imageMessage, Dictionary<string,object>dictionary): base(dictionary)
	{
		// Keys must match the action values sent with the message buttons exactly; an unknown
		// value is logged and ignored.
		this.buttonActions = new Dictionary<string, System.Action>()
		{
			{"OpenGoldStore", new System.Action(OpenGoldStore)},
			{"Buy", new System.Action(PurchaseItem)},
			{"OpenMailPopup", new System.Action(OpenMailPopup) },
			{"OpenUrl", new System.Action(OpenURL) },
			{"GiveGold",new System.Action(GiveGold) }
		};

		this.imageMessage = imageMessage;
		// Subscribed before FetchResources so the handler is already in place whenever the
		// resource-ready event fires.
		imageMessage.OnDidReceiveResources += () => 
		{
			imageMessage.Show();
		};

		imageMessage.FetchResources();

		// Other action types get no handling here.
		imageMessage.OnAction += (args) =>
		{
			if(args.ActionType == "action" )
			{
				if(buttonActions.ContainsKey(args.ActionValue))
				{
					buttonActions[args.ActionValue]();
				}
				else
				{
					Debug.LogError("Button action " + args.ActionValue + " was not found on Dictionary!");
				}
			}
		};
	}
	public ImageMessage ImageMessage { get{return imageMessage; } }


	private void OpenGoldStore()
	{
		// All popups are cleared first so the new popup opens alone.
		PopupInSceneManager.inst.DespawnAllPopup();
		PopupInSceneManager.inst.SpawnPopup(PopupType.GoldShopPopup,string.Empty,null);
	}

	private void PurchaseItem()
	{
		if(this.gameParameter.Parameters.ContainsKey("productId"))
		{
			GoldStoreManager.Instance.OnBuyItem(this.gameParameter.Parameters["productId"].ToString());
		}
		else
		{
			Debug.LogError("Cannot purchase special offer without productId parameter!");
		}
	}

	private void OpenURL()
	{
		if(this.gameParameter.Parameters.ContainsKey("url"))
		{
			Application.OpenURL(this.gameParameter.Parameters["url"].ToString());
		}
		else
		{
			Debug.LogError("Cannot open url without url parameter!");
		}
	}

	private void OpenMailPopup()
	{
		PopupInSceneManager.inst.DespawnAllPopup();
		PopupInSceneManager.inst.SpawnPopup(PopupType.MessageCenterPopup,string.Empty,null);
	}

	private void GiveGold()
	{
		if(this.gameParameter.Parameters.ContainsKey("goldAmount"))
		{
			// JSON numbers arrive as long. If goldAmount is missing, nothing happens.
			var goldAmount = System.Convert.ToInt32(this.gameParameter.Parameters["goldAmount"]);
			// The same amount is reported to the sync controller with a fixed reason text.
			PPLSDK.GoldStore.GiveGold(goldAmount);
            PPLSDK.GoldStore.GoldSyncController.reportAddGold(goldAmount, "DDNA give Golds");
		}
	}
}

/*
 * Fills a message row from a RequestData: the sender's name and profile picture, an icon sprite
 * name and a localized message line. SetupMessage must run first, because getMessageText and
 * getIconName read the stored request and the gameType that SetupMessage derives from the level's
 * constraint. gameType stays Move when the level is not a TALRORALevelData.
 */
using UnityEngine;
using NorneRel.Request;

public class Button2DMessageBar : Button2DCheckbox
{
	public TextCtrl FriendName;
	public TextCtrl MessageName;
	public SwitchSprite Icon;
	public Transform profilePic;

	private RequestData request;
	/// <summary>
	/// Stays Move unless SetupMessage finds level data whose constraint isn't MoveCount; it is
	/// never reset, so a reused bar keeps a previous Time value when the next level lookup finds no
	/// data.
	/// </summary>
	private string gameType = "Move";

	public RequestData Request
	{
		get { return request; }
	}

	public void SetupMessage( RequestData request, int levelId = 0 )
	{
		this.request = request;
		
		FriendData friend = PPLSDK.FriendStore.GetFriendDataBySocialId( request.fromSocialId );
		FriendName.Text = friend == null ? "Your Friend" : friend.Name;
		
		PPLSDK.SocialHelper.LoadProfilePicture( request.fromSocialId, profilePic );

		TALRORALevelData data = LevelDataManager.GetLevelDataById(levelId) as TALRORALevelData;
		if(data != null) {
			gameType = data.constraint == TALRORALevelData.CONSTRAINT.MoveCount ? "Move" : "Time";
		}
		Icon.ChangeSprite( getIconName(request.actionType,request.itemType) );
		MessageName.Text = getMessageText(request.actionType,request.itemType);
	}
	
	private string getMessageText( RequestData.RequestActionType actionType, RequestData.ItemType itemType )
	{
		// The key joins the action and item names from the stored request, so the parameters only
		// steer the MoreMove checks; a MoreMove item in a Time level swaps in the MoreTime key.
		string key = request.actionType.ToString() + request.itemType.ToString();
		if (itemType == RequestData.ItemType.MoreMove && gameType == "Time")
			key = request.actionType.ToString() + "MoreTime";
		string result = Localization.T (key);
		if (request.itemType == RequestData.ItemType.MapPiece && request.actionType == RequestData.RequestActionType.Send) {
			string chapterText = string.Empty;
			// Level ids below 10000 are shown as chapter index plus one, e.g. levelId 4 fills
			// ChapterX's {0} with 5; larger ids use the NewChapter text.
			if(request.levelId < 10000)
			{
				chapterText = Localization.T("ChapterX").Replace("{0}", (request.levelId + 1).ToString());
			}
			else
			{
				chapterText = Localization.T("NewChapter");
			}
			result = result.Replace("{0}", chapterText);
		}
		else if (itemType == RequestData.ItemType.MoreMove)
		{
			result = result.Replace("{0}", request.levelId.ToString());
		}
		return result;
	}

	private string getIconName( RequestData.RequestActionType actionType, RequestData.ItemType itemType)
	{
		string iconName = "MSG_";
		// The icon names the reply action, so an Ask request shows a Send icon and a Send request
		// shows a Got icon.
		if (request.actionType == RequestData.RequestActionType.Ask) {
			iconName += "Send";
		} else if (request.actionType == RequestData.RequestActionType.Send) {
			iconName += "Got";
		}
		
		if (request.itemType == RequestData.ItemType.MapPiece) {
			iconName += "Map";
		} else if (request.itemType == RequestData.ItemType.Heart) {
			iconName += "Heart";
		} else if (request.itemType == RequestData.ItemType.MoreMove) {
			if (gameType == "Move") {
				iconName += "Move";
			} else {
				iconName += "GotTime";
			}
		}
		return iconName;
	}
}

/*
 * Fills a re-engagement row either for a known friend (SetupMessage: name, profile picture,
 * idle-days text) or for an invitable friend (SetupInviteFriend: name, invite text, picture
 * downloaded from a URL). Both paths pick a Social_ icon and a Reengage localization key from the
 * item type, with MoreMove choosing Move or Time wording from gameType. The stored item type,
 * social id and level id are exposed read-only for whatever acts on the row.
 */
using System.Collections;
using NorneRel.Request;
using UnityEngine;

public class Button2DReengageBar : Button2DCheckbox
{

	public TextCtrl FriendName;
	public TextCtrl MessageName;
	public SwitchSprite Icon;
	public Transform profilePic;
	
	private RequestData.ItemType itemType;
	public RequestData.ItemType ItemType {
		get { return itemType; }
	}
	private string socialId;
	public string SocialId {
		get { return socialId; }
	}
	private int levelId;
	public int LevelId {
		get { return levelId; }
	}

	private string gameType = "Move";

	public void SetupMessage( string socialId, RequestData.ItemType itemType, int idleDays, int levelId = 0 )
	{
		this.itemType = itemType;
		this.socialId = socialId;
		this.levelId = levelId;
		FriendName.Text = PPLSDK.FriendStore.GetFriendDataBySocialId( socialId ).Name;
		
		PPLSDK.SocialHelper.LoadProfilePicture( socialId, profilePic );

		TALRORALevelData data = LevelDataManager.GetLevelDataById(levelId) as TALRORALevelData;
		if(data != null) {
			gameType = data.constraint == TALRORALevelData.CONSTRAINT.MoveCount ? "Move" : "Time";
		}
		Icon.ChangeSprite( getIconName(itemType) );
		MessageName.Text = getMessageText(itemType,idleDays);
	}

	public void SetupInviteFriend( InvitableFriendData friendData )
	{
		itemType = RequestData.ItemType.Invite;

		FriendName.Text = friendData.Name;
		// The second argument only feeds the MoreMove day count, so for Invite it leaves the text
		// unchanged.
		MessageName.Text = getMessageText(itemType,this.levelId);
		// The invitation id is stored in place of a social id, so SocialId holds an invite id for
		// these rows.
		this.socialId = friendData.InvitationId;

		StartCoroutine( loadProfilePic(this.profilePic,friendData.ProfilePictureUrl) );

		Icon.ChangeSprite( getIconName(itemType) );
	}
	
	private string getMessageText( RequestData.ItemType itemType, int idleDays = 0 )
	{
		string key = "Reengage" + itemType.ToString();
		if (itemType == RequestData.ItemType.MoreMove) {
			if (gameType == "Time") {
				key = "ReengageMoreTime";
			} else {
				key = "ReengageMoreMove";
			}
		}
		string result = Localization.T( key );

		if (itemType == RequestData.ItemType.MoreMove) {
			// Idle days above 365 are shown as 3; e.g. 10 shows 10, while 400 shows 3.
			string day = idleDays <= 365 ? idleDays.ToString() : "3";
			result = result.Replace("{0}", day);
		}
		return result;
	}

	private string getIconName( RequestData.ItemType itemType )
	{
		string iconName = "Social_";
		
		if ( itemType == RequestData.ItemType.Invite ) {
			iconName += "InviteFriend";
		} else if ( itemType == RequestData.ItemType.Heart ) {
			iconName += "SendHeart";
		} else if ( itemType == RequestData.ItemType.MoreMove ) {
			if (gameType == "Move") {
				iconName += "SendMove";
			} else {
				iconName += "SendTime";
			}
		}
		return iconName;
	}

	private IEnumerator loadProfilePic( Transform target, string url )
	{
		WWW www = new WWW (url);
		// Waits for the download to finish before reading the texture; the WWW is disposed right
		// after, and no image object is added if no texture came back.
		yield return www;
		Texture2D texture = www.texture;
		www.Dispose();
		if (texture != null) {
			
			GameObject imageIcon = new GameObject("image");
			SpriteRenderer spriteRenderer = imageIcon.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = Sprite.Create (texture, new Rect(0,0,texture.width,texture.height), new Vector2(0.5f,0.5f), 1f);
			spriteRenderer.sprite.name = "image";
			
			imageIcon.transform.parent = target;
			// Scales the sprite so its height fills 100 local units whatever the image size: a
			// 50-pixel-high texture at 1 pixel per unit gets scale 2.
			imageIcon.transform.localScale = Vector3.one*100/texture.height;

			imageIcon.transform.localPosition = Vector3.zero;
			imageIcon.transform.localRotation = Quaternion.identity;
			imageIcon.layer = target.gameObject.layer;
		}
	}
}

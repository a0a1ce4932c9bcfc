/*
 * A single row in the friend list. Its setup methods configure it as a friend score, the user's
 * own score, an invite-all row or a single-friend invite. Each of them sets clickType, which
 * decides what a press does. A friend row allows sending a heart unless a timestamp stored under
 * "SendHeart:" plus the social id lies within the countdown. A sent heart stores a new timestamp,
 * and a successful single invite refills the row with the next friend from a shared index list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FriendSlot : Button2D
{
    /// <summary>
    /// With None, ProcessInput ignores every press. SetupUserScore does not change this value.
    /// </summary>
    private FriendSlotClickType clickType = FriendSlotClickType.None;
    
    public Transform ToggleInvite;
    public Transform ToggleRegular;
    public Transform ToggleMail;
    public Transform ToggleCrown;
    
    public Transform ToggleFriendText;
    public Transform ToggleFriendGem;
    
    public Transform ProfilePicHolder;
    
    public tk2dTextMesh RankText;
    public TextCtrl ScoreText;
    public TextCtrl NameText;
    
    /// <summary>
    /// For score rows this is the friend's social id; for invite rows it is the InvitationId. It is
    /// used as the request target and in the heart storage key.
    /// </summary>
    private string socialId = string.Empty;
    /// <summary>
    /// Indexes into PPLSDK's invitable friend list. Invited entries are removed from this same list
    /// object, so every holder of the list sees the removal.
    /// </summary>
    private List<int> randomFriendToBeInvitedList;

    public void SetupFriendScore(string socialId, int score, int rank)
    {
        setupBasicScore(score, rank);

        FriendData data = PPLSDK.FriendStore.GetFriendDataBySocialId(socialId);
        NameText.Text = data.Name;
		PPLSDK.SocialHelper.LoadProfilePicture (socialId, ProfilePicHolder);

        bool enabled = true;
        // The value here is written by sendHeartToFriendCallback as DateTime.Now.ToString().
        String strItem = PersistentStorage.GetString("SendHeart:"+socialId);
        if (!String.IsNullOrEmpty(strItem))
        {
            try
            {
                // Parse and the ToString that wrote the value both use the current culture.
                DateTime parsedLastSentDate = DateTime.Parse(strItem);
                // This is CountDown Timer
                int countDown = (Debug.isDebugBuild) ? 5 : GameConfig.inst.SentHeartToFriendCountDown; //Originally 100 -> For debug 5 min
                if((DateTime.Now - parsedLastSentDate).TotalMinutes < countDown)
                {
                    enabled = false;
                }
            }
            catch(Exception)
            {
                Debug.LogError("Cannot Parse String [" + strItem + "] To DateTime");
                // A timestamp that cannot be parsed keeps the send-heart button disabled.
                enabled = false;
            }
        }
        // Sets clickType to SendHeart or None and shows or hides the mail toggle to match.
        setSentHeartButton(enabled);

        NameText.SetColor(new Color(0f, 0f, 0f));
        NameText.SetDropShadowColor(new Color(0.77f, 0.8f, 0.97f));
        
        this.socialId = socialId;
    }
    
    public void SetupUserScore(int score, int rank)
    {
        setupBasicScore(score, rank);

		if (PPLSDK.IsLoggedIn) {
			NameText.Text = PPLSDK.SocialName == null ? string.Empty : PPLSDK.SocialName;
			PPLSDK.SocialHelper.LoadProfilePicture(PPLSDK.SocialUserId, ProfilePicHolder);
		} else{
            // When not logged in, the literal "You" is shown without localization.
            NameText.Text = "You";
		}
        // The user's own row never shows the mail toggle. clickType keeps whatever an earlier
        // setup gave it.
        ToggleMail.gameObject.SetActive(false);
        NameText.SetColor(new Color(0.65f, 0.93f, 0.97f));
        NameText.SetDropShadowColor(new Color(0.13f, 0.47f, 0.51f));
	}
	
	public void SetupFriendInviteAll()
    {
        ToggleInvite.gameObject.SetActive(true);
        ToggleFriendText.gameObject.SetActive(true);
        ToggleFriendGem.gameObject.SetActive(true);

		// This leaves socialId and the index list unchanged.
		clickType = FriendSlotClickType.InviteAll;
	}
	
	public void SetupFriendInvite(InvitableFriendData friendData, List<int> randomFriendToBeInvitedList)
    {
        ToggleInvite.gameObject.SetActive(true);
        ToggleFriendText.gameObject.SetActive(false);
        ToggleFriendGem.gameObject.SetActive(false);
        NameText.gameObject.SetActive(true);

        // The picture loads in a coroutine from the URL, while the name is set at once.
        StartCoroutine(loadProfilePic(ProfilePicHolder, friendData.ProfilePictureUrl));

		NameText.Text = friendData.Name;
        NameText.SetColor(new Color(0f,0f,0f));
        NameText.SetDropShadowColor(new Color(0.77f, 0.8f, 0.97f));

        clickType = FriendSlotClickType.InviteFriend;
        this.socialId = friendData.InvitationId;
		this.randomFriendToBeInvitedList = randomFriendToBeInvitedList;
	}
	
	private void setupBasicScore(int score, int rank)
    {
        ToggleInvite.gameObject.SetActive(false);
        NameText.gameObject.SetActive(true);

        ToggleRegular.gameObject.SetActive(true);        
        // Only rank 1 shows the crown.
        ToggleCrown.gameObject.SetActive(rank == 1);
        
        this.RankText.text = rank.ToString();
        this.RankText.Commit();
        
        // "N0" adds group separators and no decimals, so 1234567 shows as "1,234,567" under an
        // English culture.
        this.ScoreText.Text = score.ToString("N0");
	}

    public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray, bool isValid = true)
    {
        // A None row returns before the base button sees the input.
        if (clickType == FriendSlotClickType.None) return false;
        
        if (base.ProcessInput(pressed, hold, released, ray))
        {
            // When isValid is false the base button still takes the press, but nothing is sent and
            // the method returns false.
            if (isValid)
            {
                if(clickType == FriendSlotClickType.InviteAll)
                {
					// A null recipient list goes with the invite-all row, and an explicit one-id
					// list goes with the single invite below.
					PPLSDK.SocialHelper.Invite("Let's play Bounty Blast", null, onInviteFriendCallback, "Invite");
                    StandardEventWrapper.GetInstance().SendInvite((int)StandardEventWrapper.InviteAction.INVITE_ALLFRIENDS, string.Empty);
                }
                else if (clickType == FriendSlotClickType.InviteFriend)
                {
		            StandardEventWrapper.GetInstance().SendInvite((int)StandardEventWrapper.InviteAction.INVITE_ONEFRIEND, string.Empty);
					PPLSDK.SocialHelper.Invite("Let's play Bounty Blast", new string[]{socialId}, onInviteFriendCallback, "Invite");
                }
                else if (clickType == FriendSlotClickType.SendHeart)
                {
					// Sends one heart to this row's friend. Its callback disables the button and
					// stores the send time.
					PPLSDK.RequestCenter.SendToFriend(NorneRel.Request.RequestData.ItemType.Heart, sendHeartToFriendCallback, 0, new string[]{socialId}, null, null);
                    AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.SendHeart, string.Empty);
                }
                return true;
            } 
        }
        return false;
    }
	
	private void onInviteFriendCallback(bool success, string requestId, string[] friendIds)
    {
		if (!success) return;

        //Tracking num of friend invited in analytics
        AnalyticsHelper.getInstance().AddFriendsInvited(friendIds.Length);

        //Change this invite to the next friend in same slot
        if(randomFriendToBeInvitedList == null || randomFriendToBeInvitedList.Count == 0)
            return;

        // Takes the first index and removes it. ElementAt then throws if that index is outside the
        // current invitable list. Score rows keep a null list, so they stop at the check above.
        int nextFriendInListIndex = randomFriendToBeInvitedList.First();
		randomFriendToBeInvitedList.Remove(nextFriendInListIndex);

		InvitableFriendData nextFriendData = PPLSDK.FriendStore.GetInvitableFriendList().ElementAt(nextFriendInListIndex);
		SetupFriendInvite (nextFriendData, randomFriendToBeInvitedList);
			
	}
	
    private void setSentHeartButton(bool enabled)
    {
        // Choosing None also makes ProcessInput ignore presses.
        if (enabled) clickType = FriendSlotClickType.SendHeart;
        else clickType = FriendSlotClickType.None;
        ToggleMail.gameObject.SetActive(enabled);
    }
    
    private void sendHeartToFriendCallback(bool success, string[] messageIdList)
    {
        if (success)
        {
			FacebookFeedHelper.PostShareHeart();
            setSentHeartButton(false);

            // Same key that SetupFriendScore reads, so this timestamp starts the countdown.
            String strItem = "SendHeart:"+socialId;
            DateTime now = DateTime.Now;
            PersistentStorage.SetString(strItem, now.ToString());

            //Tracking Send Heart
            AnalyticsHelper.getInstance().ViralAction(Analytics.ViralActionType.Action_306_SendHeart);

            //Send Standard Event
            StandardEventWrapper.GetInstance().SendMessage(messageIdList, NorneRel.Request.RequestData.ItemType.Heart.ToString());

            //Tracking AppsFlyers Event
            AppsFlyerAdsEventTracker appsFlyerTracker = AdsEventCenter.GetInstance().GetTracker<AppsFlyerAdsEventTracker>();
            // A missing tracker only logs an error; the heart counts as sent anyway.
            if (appsFlyerTracker != null)
            {
                appsFlyerTracker.TrackSendHeart();
            }
            else
            {
                Debug.LogError("AppsFlyerAdsEventTracker is null!!! It must be something wrong with it");
            }
		}
	}	
    
    private IEnumerator loadProfilePic(Transform target, string url)
    {
        WWW www = new WWW(url);
        yield return www;
        Texture2D texture = www.texture;
        www.Dispose();

        // If no texture was produced, no image object is added.
        if (texture != null)
        {
            GameObject go = new GameObject("image");
            SpriteRenderer rs = go.AddComponent<SpriteRenderer>();
            // At 1 pixel per unit the sprite is as many units as pixels. The scale below of 100 /
            // height makes it 100 units tall, so a 50-pixel-tall picture gets scale 2.
            rs.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);
            rs.sprite.name = "image";
            go.transform.parent = target;
            go.transform.localScale = Vector3.one * 100.0f / texture.height;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            // The new child takes the holder's layer, so cameras that cull by layer treat it like
            // its holder.
            go.layer = target.gameObject.layer;
        }
    }

    private enum FriendSlotClickType
    {
        None = 0,
        InviteAll = 1,
        InviteFriend = 2,
        SendHeart = 3
    }
}

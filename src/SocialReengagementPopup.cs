/*
 * Builds a scrollable list of message bars, one per idle friend followed by invitable friends up
 * to 50 rows in total, and sends requests to the checked rows when Okay is pressed. Start gathers
 * idle friends, setupMessage instantiates one bar per entry under the slider at 135-unit spacing,
 * and UpdateLayout sizes the slider from the row count. ProcessInput routes each input to close,
 * slider, select-all, Okay and then each bar, keeping SelectAll and Okay in sync through
 * updateOkayAndCheckAllButtonStatus. On Okay, heart sends run first, move sends start from their
 * callback, and invites go last. Update re-runs the layout when flagged and closes the popup when
 * a scene-state message for destination 42 arrives.
 */
using UnityEngine;
using Soomla.Store;
using System.Collections.Generic;
using NorneRel.Request;
using System.Linq;

public class SocialReengagementPopup : SnapSidePopup
{
    public Button2DCheckbox SelectAll;
    public Button2D Okay;
    public Slider Slider;
    public Transform SoftMask;
    public Transform UserPicHolder;
    public Transform MessageBarPerfab;
    /// <summary>
    /// Rows in display order; a row's index times 135 gives its local y, and the count drives
    /// slider sizing and the close-on-empty rule.
    /// </summary>
    private List<Button2DReengageBar> messageList = new List<Button2DReengageBar>();
    private Animator hourGlassAnimator;
    private bool isSocialReengagement;
    private int lastGateId = -1;
    /// <summary>
    /// Starts at (0,0), so the first UpdateLayout on a nonzero screen runs the slider sizing
    /// branch.
    /// </summary>
    private Vector2 oldScreenSize;

    public override void Start ()
    {
        base.Start ();
        
        List<IdleFriend> idleFriends = FriendProgressHandler.GetInstance().Controller.GetIdleFriendList();
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.MessageCenterPopup);
        // Rows must exist before UpdateLayout, because the slider range comes from
        // messageList.Count; if no rows are created here the popup closes itself.
        setupMessage(idleFriends);
        
        UpdateLayout();
        
        this.toShow = true;
    }
    
    void UpdateLayout()
    {
        // The soft mask and paper are realigned on every call, outside the screen-size check
        // below.
        SoftMask.localPosition = new Vector3(mainGrp.localPosition.x, SoftMask.localPosition.y, SoftMask.localPosition.z);
        Transform paperTrans = transform.Find("Anim/Paper/PaperGrp/Paper");
        paperTrans.position = new Vector3(paperTrans.position.x, buttonClose.transform.position.y, paperTrans.position.z);
        
        // Slider sizing is recomputed only when the screen dimensions change.
        if (oldScreenSize.x != Screen.width || oldScreenSize.y != Screen.height)
        {
            oldScreenSize = new Vector2(Screen.width, Screen.height);
            
            int contentLen = messageList.Count * 135;
            // Example: 10 rows give contentLen 1350; with Screen.height 1920 and lossyScale.x 2,
            // boundHeight = 180 - 960 = -780, so 1350 > -780 and the slider is enabled.
            float boundHeight = 180 - Screen.height / contentGrp.transform.lossyScale.x;
            if (contentLen > boundHeight)
            {
                this.Slider.enabled = true;
                // contentLen / 2 is integer division, so 1350 rows of content give a center y of
                // -675.
                this.Slider.Init(-115, boundHeight, new Vector2(500, contentLen), new Vector2(250, -contentLen / 2));    
            }
            else
            {
                this.Slider.enabled = false;
                // With the slider off, the list is parked at local y -155 and does not scroll.
                this.Slider.transform.localPosition = new Vector3(0, -155, 0);
            }               
        } 
    }
    
    // Update is called once per frame
    public override void Update () {
        base.Update();
        
        if( Main.doUpdateLayout)
        {
            UpdateLayout();
        }
        
        CheckSceneStateMessage();
    }
    
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (buttonClose != null) {
            if(buttonClose.ProcessInput(pressed, hold, released, ray))
            {
                this.closePopup();

                return true;
            }
        }
        
        // The slider's return value does not end processing, so the same input still reaches the
        // buttons and bars below.
        if(Slider.ProcessInput(pressed, hold, released, ray))
        {

        }
        
        if( null != SelectAll )
        {
            if( SelectAll.ProcessInput(pressed, hold, released, ray, true))
            {
                // Copies SelectAll's new state onto every row, then refreshes Okay's enabled
                // state.
                this.messageList.ForEach(m => m.IsChecked = SelectAll.IsChecked);
                this.updateOkayAndCheckAllButtonStatus();
                
                return true;
            }
        }
        
        
        //Check okay button
        if(null != Okay)
        {
            if(Okay.ProcessInput(pressed, hold, released, ray))
            {
                // Checked rows are split by item type; checked rows of any other type are not
                // sent.
                List<Button2DReengageBar> sendHeartMsgs = this.messageList.Where(m => m.IsChecked && m.ItemType == RequestData.ItemType.Heart).ToList();
                List<Button2DReengageBar> sendMoveMsgs = this.messageList.Where(m => m.IsChecked && m.ItemType == RequestData.ItemType.MoreMove).ToList();
                List<Button2DReengageBar> sendInviteMsgs = this.messageList.Where(m => m.IsChecked && m.ItemType == RequestData.ItemType.Invite).ToList();
                
                // Sends are chained through callbacks so moves start only after the heart request
                // reports back, and invites after moves.
                this.sendHeart(sendHeartMsgs, ()=>{
                    this.sendMove(sendMoveMsgs, ()=>{
                        this.sendInvite(sendInviteMsgs);
                    });
                });
                
                // Closes immediately without waiting for the sends; the callbacks keep working
                // from the lists captured above.
                this.closePopup();
            }
        }
        
        
        foreach(Button2DReengageBar message in this.messageList)
        {
            // The first bar that consumes the input ends the loop and the method.
            if(message.ProcessInput(pressed, hold, released, ray, this.Slider.IsValidClick))
            {                   
                // After a single toggle, SelectAll is set to true only if every row is now
                // checked.
                var isAllChecked = this.messageList.All(m=>m.IsChecked);
                
                if(SelectAll.IsChecked != isAllChecked)
                {
                    SelectAll.IsChecked = isAllChecked;
                }
                
                this.updateOkayAndCheckAllButtonStatus();
                
                return true;
            }               
        }
        
        return false;
        
    }
    
    
    private void setupMessage(List<IdleFriend> idleFriends)
    {
        foreach (IdleFriend current in idleFriends)
        {
            Button2DReengageBar newMessage = Instantiate(this.MessageBarPerfab, Vector3.zero, Quaternion.identity).GetComponent<Button2DReengageBar>();
            // Friends idle on a gate level get an Invite row; all others get a MoreMove row.
            RequestData.ItemType itemType = (UserProgress.IsGateLevel(current.LevelId)) ? RequestData.ItemType.Invite : RequestData.ItemType.MoreMove;
            newMessage.SetupMessage(current.SocialId, itemType, (int)current.IdleDays, current.LevelId);
            this.addMessageBarToMessageList(newMessage);
        }
        
        // Caps the list at 50 rows: for example 12 idle friends leave room for 38 invitable
        // friends through Take.
        if( this.messageList.Count < 50 )
        {
            int maxListLen = 50 - this.messageList.Count;
            List<InvitableFriendData> list = PPLSDK.FriendStore.GetInvitableFriendList().Take(maxListLen).ToList();
            
            foreach (InvitableFriendData current in list)
            {
                Button2DReengageBar newMessage = Instantiate(this.MessageBarPerfab, Vector3.zero, Quaternion.identity).GetComponent<Button2DReengageBar>();
                newMessage.SetupInviteFriend(current);
                this.addMessageBarToMessageList(newMessage);
            }            
        }
        
        // If neither source produced a row, this closes the popup straight away.
        this.updateOkayAndCheckAllButtonStatus();
    }
    
    private void addMessageBarToMessageList(Button2DReengageBar messageBar)
    {
        // Bars are parented to the slider so they scroll with it; the count is read before Add, so
        // rows land at y 0, -135, -270 and so on, at z -1.
        messageBar.transform.parent = this.Slider.transform;
        messageBar.transform.localPosition = new Vector3(0, -1 * this.messageList.Count * 135, -1);                

        // Scale is reset after reparenting so each bar appears at its prefab size under the
        // slider.
        messageBar.transform.localScale = Vector3.one;
        this.messageList.Add(messageBar);
    }   
    
    private void acceptRequestCallback(bool result)
    {
        this.closePopup();
    }   

    private void updateOkayAndCheckAllButtonStatus()
    {
        // An empty list closes the popup and returns before the buttons are touched.
        bool isListEmpty = this.messageList == null || this.messageList.Count == 0;
        if (isListEmpty)   
        {
            this.closePopup();
            return;
        }

        // Okay is enabled only while at least one row is checked.
        this.Okay.EnableButton(this.messageList.Any(m => m.IsChecked));
        this.SelectAll.EnableButton(true);
    }   
    
    private void closePopup()
    {
        // The previous scene state is restored before the popup is despawned.
        SceneStateManager.SwitchToPreviousScene();
        PopupInSceneManager.inst.DespawnPopup(this, false, false);
    }

    private void sendHeart(List<Button2DReengageBar> sendHeartMsgs, System.Action finishCallback)
    {
        // A null or empty list skips the request but still calls finishCallback, so the chain
        // continues to moves and invites.
        if( null != sendHeartMsgs && sendHeartMsgs.Count > 0 )
        {
            PPLSDK.RequestCenter.SendToFriend(RequestData.ItemType.Heart, delegate(bool result, string[] messageIdList)
            {
                // The achievement event is sent whether or not the request succeeded.
                AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.SendHeart, string.Empty);
                if( result )
                {
                    StandardEventWrapper.GetInstance().SendMessage(messageIdList, RequestData.ItemType.Heart.ToString());
                    AnalyticsHelper.getInstance().ViralAction(Analytics.ViralActionType.Action_306_SendHeart);
                    AppsFlyerAdsEventTracker afTracker = AdsEventCenter.GetInstance().GetTracker<AppsFlyerAdsEventTracker>();
                    if( null != afTracker)
                    {
                        afTracker.TrackSendHeart();
                    }
                    else
                    {
                        Debug.LogError("AppsFlyerAdsEventTracker is null!!! It must be something wrong with it");
                    }   
                }
                // Runs on success and failure alike, so a failed heart send does not stop the move
                // and invite sends.
                finishCallback();
            }, 0, sendHeartMsgs.Select(m => m.SocialId).ToArray() , null, null);
        }
        else
        {
            finishCallback();
        }
    }
    
    private void sendMove(List<Button2DReengageBar> sendMoveMsgs, System.Action finishCallback)
    {
        if( null != sendMoveMsgs && sendMoveMsgs.Count > 0)
        {
            // ToDictionary throws ArgumentException if two checked rows share a SocialId.
            Dictionary<string, int> sendMoveFbIdSkipdLevelPair = sendMoveMsgs.ToDictionary(x => x.SocialId, x => x.LevelId);
            PPLSDK.RequestCenter.SendMoreMoveToFriend(sendMoveFbIdSkipdLevelPair, delegate(bool result, string[] messageidList) {
                if (result)
                {
                    AnalyticsHelper.getInstance().ViralAction(Analytics.ViralActionType.Action_305_SendMove);
                    AppsFlyerAdsEventTracker afTracker = AdsEventCenter.GetInstance().GetTracker<AppsFlyerAdsEventTracker>();
                    if( null != afTracker)
                    {
                        afTracker.TrackSendMove();
                    }
                    else
                    {
                        Debug.LogError("AppsFlyerAdsEventTracker is null!!! It must be something wrong with it");
                    }                   
                }
                
                // Message ids are reported whenever they are present, independent of the result
                // flag.
                if( null != messageidList )
                {
                    StandardEventWrapper.GetInstance().SendMessage(messageidList, "SendMove");
                }
                
                finishCallback();
            });          
        }
        else
        {
            finishCallback();            
        }    
    }
    
    private void sendInvite(List<Button2DReengageBar> sendInviteMsgs)
    {
        if( null != sendInviteMsgs && sendInviteMsgs.Count > 0)
        {
            // One invite call covers the SocialIds of every checked invite row, followed by one
            // event carrying the row count.
            PPLSDK.SocialHelper.Invite("Let's play Bounty Blast", sendInviteMsgs.Select(m=>m.SocialId).ToArray(), null, "Invite");
            StandardEventWrapper.GetInstance().SendInvite(sendInviteMsgs.Count, "");
        }   
    }
    
    private void CheckSceneStateMessage()
    {
        // Messages addressed to destination 42 are read each frame.
        List<MessageData> messageDatas = SceneStateManager.GetMessageDataListFromDestination(42);
        
        if(messageDatas != null && messageDatas.Count > 0)
        {
            Utils.LogWarning(("SocialReengagementPopup.CheckSceneStateMessage() MSG.Count: "+messageDatas.Count));
            // Any message closes the popup, and only the first is visited; clearing afterwards
            // keeps the same messages from being handled again next frame.
            foreach(MessageData msg in messageDatas)
            {
                
                closePopup();
                break;
            }
            SceneStateManager.ClearMessageDataFromDestination(42);
        }
    }
}

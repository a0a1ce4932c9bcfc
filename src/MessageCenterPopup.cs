/*
 * Shows the player's pending social requests as a scrollable list of checkable bars and applies
 * the checked ones. Start fills in the name and picture, asks the request center for messages, and
 * records whether the last unlocked node is a gate; setupMessage later builds one bar per request
 * under the Slider. ProcessInput routes touches to close, select-all, Okay and the bars, and keeps
 * the select-all box and the Okay button in step with the checks. Okay accepts send requests first
 * and ask requests after them, and acceptRequestCallback then either closes the popup or clears
 * the bars and re-runs Start to reload the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NorneRel.Request;
public class MessageCenterPopup : SnapSidePopup
{
    public Button2DCheckbox SelectAll;
    public Button2D Okay;
    public Slider Slider;
    public TextCtrl UserNameText;
    public Transform SoftMask;
    public Element HourGlass;
    public Transform UserPicHolder;
    public Transform MessageBarPerfab;
    public Transform NoMessageText;
    
    /// <summary>
    /// Bars in display order; a bar's index sets its vertical slot, and the list count drives the
    /// scroll height and the empty-list state.
    /// </summary>
    private List<Button2DMessageBar> messageList = new List<Button2DMessageBar>();
    private Animator hourGlassAnimator;
    /// <summary>
    /// Screen size and bar count at the last layout pass; UpdateLayout rebuilds the slider only
    /// when one of them differs.
    /// </summary>
    private Vector2 oldScreenSize;
    private int oldTotalFriendMsg;
    /// <summary>
    /// Stays -1 unless the last unlocked node was a gate when Start ran; acceptRequestCallback only
    /// tests gate passing when it is positive.
    /// </summary>
    private int lastGateId = -1;

    public override void Start()
    {
        base.Start();
        UserNameText.Text = PPLSDK.SocialName == null ? string.Empty : PPLSDK.SocialName + " !";
        PPLSDK.SocialHelper.LoadProfilePicture(PPLSDK.SocialUserId, UserPicHolder);
        // The list arrives later through setupMessage, so the bars do not exist yet when
        // UpdateLayout runs just below.
        PPLSDK.RequestCenter.GetMessage(setupMessage);

        int lastNodeId = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId();
        if (UserProgress.IsGateLevel(lastNodeId))
        {
            this.lastGateId = lastNodeId;
        }

        UpdateLayout();
        base.toShow = true;
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.MessageCenterPopup);
    }

    private void UpdateLayout()
    {
        SoftMask.localPosition = new Vector3(mainGrp.localPosition.x, SoftMask.localPosition.y, SoftMask.localPosition.z);
        // X is the midpoint between 540 and the paper's x, so a paper x of 100 gives 320; screen
        // pixels are divided by APP_SCALE to get local units.
        HourGlass.transform.localPosition = new Vector3((540 + base.transform.Find("Anim/Paper").localPosition.x) * 0.5f, (Screen.height * 0.5f / Main.APP_SCALE), HourGlass.transform.localPosition.z);
        NoMessageText.localPosition = new Vector3(HourGlass.transform.localPosition.x, Screen.height * 0.65f / Main.APP_SCALE, NoMessageText.localPosition.z);
        NoMessageText.gameObject.SetActive(false);

        Transform tContentPaper = base.transform.Find("Anim/Paper/PaperGrp/Paper");
        tContentPaper.position = new Vector3(tContentPaper.position.x, buttonClose.transform.position.y, tContentPaper.position.z); ;

        // oldTotalFriendMsg is set only after setupMessage's own UpdateLayout call, so a new bar
        // count always forces one rebuild here.
        if (this.oldScreenSize.x != (float)Screen.width || this.oldScreenSize.y != (float)Screen.height || oldTotalFriendMsg != messageList.Count)
        {
            this.oldScreenSize = new Vector2((float)Screen.width, (float)Screen.height);
            // Each bar takes 135 units, so 4 bars give 540.
            int totalMessageHeight = messageList.Count * 135;
            // Screen height converted to content units by the group's world scale and subtracted
            // from 180; the list scrolls only when its height exceeds this.
            float max = 180f - ((float)Screen.height / contentGrp.transform.lossyScale.x);
            if ((float)totalMessageHeight > max)
            {
                this.Slider.enabled = true;
                // Content size is 500 by the list height, centred at x 250 and half the height
                // downward, because the bars stack down from y 0.
                this.Slider.Init(-115f, max, new Vector2(500, totalMessageHeight), new Vector2(250f, (float)(-totalMessageHeight / 2)));
            }
            else
            {
                this.Slider.enabled = false;
                this.Slider.transform.localPosition = new Vector3(0f, -155f, 0f);
            }
        }
    }
    
    public override void Update()
    {
        base.Update();

        if (Main.doUpdateLayout == true)
        {
            UpdateLayout();
        }
        
        CheckSceneStateMessage();
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray))
        {
            closePopup();
            return true;
        }

        if (this.Slider.ProcessInput(pressed, hold, released, ray))
        {
           
        }

        if (SelectAll != null && SelectAll.ProcessInput(pressed, hold, released, ray, true))
        {
            // Every bar copies the new state of the select-all box.
            messageList.ForEach(m => {
                m.IsChecked = SelectAll.IsChecked;
            });
            updateOkayAndCheckAllButtonStatus();
            return true;
        }

        if (Okay != null && Okay.ProcessInput(pressed, hold, released, ray))
        {
            // Disabled before the asynchronous accept so a second tap can't resend; the button is
            // rebuilt when acceptRequestCallback re-runs Start.
            Okay.EnableButton(false); // prevent double touch

            AnalyticsHelper.getInstance().AcceptMessage(SelectAll.IsChecked);
            // Checked bars are split by action type, because sends and asks are accepted through
            // separate request-center calls.
            var selectedSendRequests = messageList.Where(m => m.IsChecked && m.Request.actionType == RequestData.RequestActionType.Send).Select(n => n.Request).ToList();
            var selectedAskRequests = messageList.Where(m => m.IsChecked && m.Request.actionType == RequestData.RequestActionType.Ask).Select(n => n.Request).ToList();

            if (selectedSendRequests != null && selectedSendRequests.Count > 0)
            {
                PPLSDK.RequestCenter.AcceptSendRequest(selectedSendRequests, (result, messageIdList) => {
                    if (result)
                    {
                        // Each accepted heart fires its own analytics, tracker and achievement
                        // events, while the feed post and the achievement save happen once; 3
                        // hearts give 3 of each event and 1 post.
                        var count = selectedSendRequests.Count(x => x.itemType == RequestData.ItemType.Heart);
                        if (count > 0)
                        {
                            for (;count > 0; count--)
                            {
                                AnalyticsHelper.getInstance().ViralAction(Analytics.ViralActionType.Action_306_SendHeart);

                                var eTracker = AdsEventCenter.GetInstance().GetTracker<AppsFlyerAdsEventTracker>();
                                if (eTracker != null)
                                {
                                    eTracker.TrackSendHeart();
                                }
                                else
                                {
                                    UnityEngine.Debug.LogError("AppsFlyerAdsEventTracker is null!!! It must be something wrong with it");
                                }

                                AchievementManager.SendEventMessage(AchievementEventDefinition.EventDataType.SendHeart, string.Empty);
                            }
                            FacebookFeedHelper.PostShareHeart();
                            AchievementManager.SaveAchievementStatus();
                        }

                        if (selectedSendRequests.Any(x => x.itemType == RequestData.ItemType.MapPiece))
                        {
                            FacebookFeedHelper.PostJoinParty();
                        }

                        giveItemsToUser(selectedSendRequests);
                    }

                    // Ask requests are accepted only after the sends succeed.
                    if (result && selectedAskRequests != null && selectedAskRequests.Count > 0)
                    {
                        PPLSDK.RequestCenter.AcceptAskRequest(selectedAskRequests, acceptRequestCallback);
                    }
                    else
                    {
                        // When the sends fail or no asks follow, the callback still runs with
                        // false, so the close-or-reload step still happens.
                        acceptRequestCallback(false, messageIdList);
                    }
                });
            }
            else if (selectedAskRequests != null && selectedAskRequests.Count > 0)
            {
                // With no checked send requests, ask requests are accepted directly.
                PPLSDK.RequestCenter.AcceptAskRequest(selectedAskRequests, acceptRequestCallback);
            }
        }
        
        foreach (var item in messageList)
        {
            // The slider's IsValidClick is passed so a drag used for scrolling is not taken as a
            // tap on a bar.
            if (item.ProcessInput(pressed, hold, released, ray, this.Slider.IsValidClick))
            {
                // The select-all box mirrors whether every bar is checked after a bar toggles.
                bool doSelectAll = messageList.All(m => m.IsChecked == true);
                if (SelectAll.IsChecked != doSelectAll)
                {
                    SelectAll.IsChecked = doSelectAll;
                }
                updateOkayAndCheckAllButtonStatus();
                return true;
            }
        }

        return false;
    }

    private void setupMessage(List<RequestData> requestList)
    {
        AnalyticsHelper.getInstance().ViewMessage();

        // The hourglass is removed as soon as the list arrives, whether or not it is empty.
        HourGlass.Destroy();

        foreach (var request in requestList)
        {
            var bar = GameObject.Instantiate(MessageBarPerfab, Vector3.zero, Quaternion.identity).GetComponent<Button2DMessageBar>();
            bar.SetupMessage(request, request.levelId);
            bar.transform.parent = this.Slider.transform;
            // The y slot uses the count before Add, so bars land at 0, -135, -270 and so on.
            bar.transform.localPosition = new Vector3(0, -messageList.Count * 135, -1);
            bar.transform.localScale = Vector3.one;

            messageList.Add(bar);
        }

        if (callback != null)
        {
            // The caller registered on the base popup receives the number of requests as a string.
            callback(requestList.Count.ToString());
        }

        updateOkayAndCheckAllButtonStatus();
        UpdateLayout();
        oldTotalFriendMsg = this.messageList.Count;
    }

    private void acceptRequestCallback(bool result, string[] messageIdList)
    {
        if (result)
        {
            // The accepted messages' own action type, from their bars (message id = request id + "_" + sender).
            var accepted = messageList.First(m => messageIdList.Contains(m.Request.requestId + "_" + m.Request.fromSocialId)).Request;
            StandardEventWrapper.GetInstance().AcceptMessages(messageIdList, accepted.actionType.ToString());
        }

        // If a gate was last unlocked and the accepted items now let it be passed, the popup
        // closes instead of reloading.
        if (lastGateId > 0 && UserProgressHandler.GetInstance().Controller.CanPassGate(lastGateId))
        {
            closePopup();
        }
        else
        {
            // c never changes, so the loop removes child 0 until childCount reaches zero;
            // DestroyImmediate shrinks childCount at once, which is what ends the loop.
            for (int c = 0; c < this.Slider.transform.childCount;)
            {
                GameObject.DestroyImmediate(this.Slider.transform.GetChild(0).gameObject);
            }

            messageList.Clear();
            // Re-running Start fetches the messages again and rebuilds the bars through
            // setupMessage.
            Start();
        }
    }

    private void updateOkayAndCheckAllButtonStatus()
    {
        // An empty list shows the no-message text and disables both buttons; otherwise Okay is
        // enabled only while at least one bar is checked.
        bool isListEmpty = messageList == null || messageList.Count == 0;

        if (isListEmpty)
        {
            NoMessageText.gameObject.SetActive(true);
            Okay.EnableButton(false);
            SelectAll.IsChecked = false;
            SelectAll.EnableButton(false);
        }
        else
        {
            NoMessageText.gameObject.SetActive(false);
            Okay.EnableButton(messageList.Any(m => m.IsChecked == true));
            SelectAll.EnableButton(true);
        } 
    }

    private void giveItemsToUser(List<RequestData> sendRequestList)
    {
        // All accepted hearts are added in one call with their total count.
        var myHeartCount = sendRequestList.Count(m => m.actionType == RequestData.RequestActionType.Send && m.itemType == RequestData.ItemType.Heart);
        if (myHeartCount > 0)
        {
            UserItemHandler.GetInstance().Controller.AddHeart((uint)myHeartCount);
        }

        // give map piece requests
        var myMapPieces = sendRequestList.Where(m => m.actionType == RequestData.RequestActionType.Send && m.itemType == RequestData.ItemType.MapPiece);
        foreach (var mapPiece in myMapPieces)
        {
            // Each map piece is credited per request with its level and sender.
            UserProgressHandler.GetInstance().Controller.AddFriendMapPiece(mapPiece.levelId, mapPiece.fromSocialId);
        }

        // give more moves
        var isAcceptMoreMoves = false;
        // Unlike the two filters above, this one checks only the item type, not the action type.
        var status = sendRequestList.Where(m => m.itemType == RequestData.ItemType.MoreMove);
        foreach (var item in status)
        {
            PPLSDK.GiftManager.AddGift("five_more_move", item.levelId, 1);
            isAcceptMoreMoves = true;
        }

        if (isAcceptMoreMoves)
        {
            // A single notice is pushed to the map screen however many move gifts were added.
            var msgData = new MessageData
            {
                To = (int)SceneType.MapScreen,
                From = (int)SceneType.MessageCenterPopup,
                EventType = 7
            };

            SceneManager.inst.PushMessageData(msgData);
        }
    }

    private void closePopup()
    {
        // Scene state goes back first, then the map screen is notified and the popup despawned.
        SceneStateManager.SwitchToPreviousScene();

        MessageData msgData = new MessageData();
        msgData.To = (int)SceneType.MapScreen;
        msgData.From = (int)SceneType.MessageCenterPopup;
        msgData.EventType = 3;
        SceneManager.inst.PushMessageData(msgData);

        PopupInSceneManager.inst.DespawnPopup(this);
    }

    private void CheckSceneStateMessage()
    {
        // Any queued message addressed to this popup closes it, and the queue is cleared
        // afterwards so the same messages are not handled again next frame.
        List<MessageData> MSGList = SceneStateManager.GetMessageDataListFromDestination((int)SceneStateManager.SceneStateType.MessageCenterPopup);
        if (MSGList != null && MSGList.Count > 0)
        {
            Utils.LogWarning("MessageCenterPopup.CheckSceneStateMessage() MSG.Count: " + MSGList.Count);
            
            //Handle Event
            foreach (MessageData msg in MSGList)
            {
                closePopup();
            }
            SceneStateManager.ClearMessageDataFromDestination((int)SceneStateManager.SceneStateType.MessageCenterPopup);
        }
    }
}

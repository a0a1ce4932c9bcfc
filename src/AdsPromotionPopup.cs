/*
 * Shows an advertised promotion described by a PromopackageData record. SetupPromoData must be
 * called before Start runs, because it stores the record that Start, closePopup and the purchase
 * callbacks read without a null check; it also sets up the GUI, starts the image download and
 * finds the matching store pack. Each frame, Update redraws the HH:MM:SS counter from the promo
 * manager's elapsed time and handles Close messages sent to the starter-package destination. OK
 * and Action either open a URL or buy the pack once a reconnect popup reports "connected"; a
 * successful purchase shows a reward popup and marks the promo as purchased.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;

public class AdsPromotionPopup : SnapCenterPopup
{
    /// <summary>
    /// Delay in seconds that TerminateMeSelf waits before it checks canSkip.
    /// </summary>
    public const float SHOWTIME = 3f;

    public float ShowTime;
    public Button2D BtnClose;
    public Button2D BtnOk;
    public Button2D BtnAction;

    public TextCtrl ButtonText;

    public TextCtrl CounterText;
    public SpriteRenderer ImageRenderer;
    public Transform CounterTransform;
    public Transform BlackOverlay;

    /// <summary>
    /// Gates the automatic close in TerminateMeSelf and is reset to false there, so each true value
    /// allows at most one automatic close.
    /// </summary>
    private bool canSkip = false;
    /// <summary>
    /// Set by initVirtualProduct. It stays null when no store pack's market ProductId equals
    /// CounterActionSource, and tryPurchaseGold then only logs.
    /// </summary>
    private VirtualCurrencyPack virtualProduct;
    private PromopackageData promotionData;

    /// <summary>
    /// Seconds component last written to the counter. The -1 start value forces the first redraw,
    /// since a non-negative TimeSpan has Seconds between 0 and 59.
    /// </summary>
    private int lastSecondTime = -1;

    public void SetupPromoData(PromopackageData data)
    {
        // The record is stored first because initGUI and initVirtualProduct both dereference
        // promotionData.
        promotionData = data;
        initGUI();
        initVirtualProduct();
        // Forwards with nulls through the event-shaped overload to the parameterless updateGold,
        // whose body is empty.
        updateGold(null, null, null);
    }

    public override void Start()
    {
        base.Start();
        // Both subscriptions land on updateGold overloads whose parameters match the event
        // signatures.
        StoreEvents.OnMarketPurchase += updateGold;
        PPLSDK.GoldStore.OnGoldChanged += updateGold;
        AudioManager.inst.PlaySound(AudioTypeDef.StarterPackPopup, 0);
        AdsEventCenter.GetInstance().ViewedScreen("AdsPromotionPopup");
        // Only "Purchase" promos report the offer as presented, keyed by CounterActionSource, the
        // same value initVirtualProduct matches against a market ProductId.
        if (promotionData.ActionType == "Purchase")
        {
            StandardEventWrapper.GetInstance().SpecialOfferPresent(promotionData.CounterActionSource);
        }
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.StarterPackagePopup);
    }

    public override void Init(string param)
    {
        base.Init(param);
        AudioManager.inst.PlaySound(AudioTypeDef.popup_open, 0);
    }

    public override void DespawnPopup()
    {
        base.DespawnPopup();
        LevelSelectGUI.GetInstance().UpdateMaxHeartNumber();
        LevelSelectGUI.GetInstance().UpdateSwitchHeartBar();
        AudioManager.inst.PlaySound(AudioTypeDef.StarterPackCancel, 0);
        // Guards the case where the popup is despawned without SetupPromoData having stored a
        // record.
        if (promotionData != null)
        {
            AdsPromoManager.GetInstance().CheckTimeAndUpdateStatus(promotionData.Name, true);

            // The promo icon on the level-select screen is hidden only when the manager reports
            // that the last visit is done.
            if (AdsPromoManager.GetInstance().GetLastVisitIsDoneStatus(promotionData.Name))
            {
                LevelSelectGUI.GetInstance().ShowPromoIcon(promotionData.Name, false);
            }
        }

        AudioManager.inst.PlaySound(AudioTypeDef.popup_close, 0);
    }

    //---------------------------
    // Process touch
    //---------------------------
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        // The buttons are tested in the order Close, Ok, Action. The first one that consumes the
        // input returns true, so the others are not tested for that event.
        if (BtnClose != null && BtnClose.ProcessInput(pressed, hold, released, ray))
        {
            closePopup();
            return true;
        }

        if (BtnOk != null && BtnOk.ProcessInput(pressed, hold, released, ray))
        {
            performCounterAction();
            return true;
        }

        // Action and Ok lead to the same counter action.
        if (BtnAction != null && BtnAction.ProcessInput(pressed, hold, released, ray))
        {
            performCounterAction();
            return true;
        }

        return false;
    }

    private void closePopup()
    {
        if (promotionData.ActionType == "Purchase")
        {
            // Elapsed time since the promo started, cut to whole seconds by the int cast; for
            // example 90.7 s is reported as 90.
            TimeSpan ts = AdsPromoManager.GetInstance().GetTimeDifferentFromStartTime(promotionData.Name);
            StandardEventWrapper.GetInstance().SpecialOfferDecline(promotionData.CounterActionSource, (int)ts.TotalSeconds);
        }
        // Status is saved before the previous scene state is restored and before the popup
        // despawns itself.
        AdsPromoManager.GetInstance().SaveStatusDataWhenQuit();
        SceneStateManager.SwitchToPreviousScene();
        PopupInSceneManager.inst.DespawnPopup(this);
    }

    private void performCounterAction()
    {
		// A "LinkURL" promo opens CounterActionSource as a URL and is marked purchased at once,
		// with no store transaction.
		if (promotionData.ActionType == "LinkURL")
        {
            ApplicationHelper.OpenURL(promotionData.CounterActionSource, true);
            AdsPromoManager.GetInstance().PurchasePromo(promotionData.Name);
        }
        else
        {
            // Every other action type first shows a reconnect popup. Only the status "connected"
            // goes on to the purchase; any other status leaves this popup open.
            PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldReconnectPopup, string.Empty, (status) =>
            {
                if (status == "connected")
                {
                    tryPurchaseGold();
                    AudioManager.inst.PlaySound(AudioTypeDef.GoldStorePurchase);
                }
            });
        }
    }

    private void tryPurchaseGold()
    {
        Debug.LogWarning("StarterPackagePopup Virtual Product Item ID: " + (virtualProduct != null ? virtualProduct.ItemId : "null") + " ProductId: " + (virtualProduct != null ? virtualProduct.CurrencyItemId : "null"));
        if (promotionData != null && virtualProduct != null)
        {
            // The PurchaseWithMarket cast already succeeded for this pack in initVirtualProduct,
            // which dereferenced it while matching.
            AnalyticsHelper.getInstance().SelectGold((virtualProduct.PurchaseType as PurchaseWithMarket).MarketItem.ProductId);
            Debug.LogWarning("StarterPackagePopup Item LocalID: " + virtualProduct.ItemId);
            AdsEventCenter.GetInstance().ViewedContent("Gold", virtualProduct.ItemId, (float)(virtualProduct.PurchaseType as PurchaseWithMarket).MarketItem.Price);
            // goldPurchaseSuccessful receives the PurchaseResult, and goldVerify receives the
            // amount, product id, price and extra data.
            PPLSDK.GoldStore.BuyItem(virtualProduct.ItemId,
                              goldPurchaseSuccessful,
                              goldVerify);
        }
    }

    /// <summary>
    /// Reports a fixed 92 gold and builds a success result for CounterActionSource, then sends it
    /// straight to goldPurchaseSuccessful without calling the store.
    /// </summary>
    private void tryPurchaseForEditor()
    {
        PPLSDK.GoldStore.GoldSyncController.reportAddGold(92, "Editor Test");
        SoomlaGoldItem product = new SoomlaGoldItem(
                                     92,
                                     promotionData.CounterActionSource,
                                     0,
                                     null
                                 );
        PurchaseResult successResult = PurchaseResultFactory.CreateSuccess(product);
        goldPurchaseSuccessful(successResult);
    }

    private void goldVerify(int amount, string productId, double price, Dictionary<string, string> extraData)
    {
        AnalyticsHelper.getInstance().GetGold(promotionData.CounterActionSource,
                                              AnalyticsHelper.FromScreen.AdsPromotionPopup);
        // Only a price above zero sends the purchase event. That path indexes extraData["token"],
        // which throws KeyNotFoundException if the key is absent.
        if (price > 0)
            AdsEventCenter.GetInstance().Purchase(extraData["token"], productId, price);
    }

    private void goldPurchaseSuccessful(PurchaseResult result)
    {
        // A result that is not SUCCESS changes nothing: no reward popup appears and the promo is
        // not marked purchased.
        if (result.status != PurchaseStatus.SUCCESS) return;
        int amount = result.goldItem.CurrencyAmount;
        Debug.LogWarning("AdsPromotionPopup goldPurchaseSuccessful: " + amount);
        TimeSpan ts = AdsPromoManager.GetInstance().GetTimeDifferentFromStartTime(promotionData.Name);
        StandardEventWrapper.GetInstance().SpecialOfferAccept(result.goldItem.ProductId, (int)ts.TotalSeconds);

        // When the reward popup closes, this popup despawns, passes the amount on to its own
        // callback and hides the promo icon.
        PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldRewardPopup, amount.ToString(), (x) =>
        {
            PopupInSceneManager.inst.DespawnPopup(this);
            if (callback != null) callback(amount.ToString());

            LevelSelectGUI.GetInstance().ShowPromoIcon(promotionData.Name, false);
        });
        // The promo is marked purchased right away, while the reward popup is still showing.
        AdsPromoManager.GetInstance().PurchasePromo(promotionData.Name);
        var mi = PPLSDK.GoldStore.GetMarketItemForProductId(result.goldItem.ProductId);
        StandardEventWrapper.GetInstance().PurchaseGold(
        result.goldItem.CurrencyAmount,
        result.goldItem.ProductId,
        mi.MarketCurrencyCode,
        result.goldItem.Price,
        result.goldItem.ExtraData);
    }

    /// <summary>
    /// After SHOWTIME seconds, and only if canSkip is set, despawns the popup, turns the game GUI
    /// back on and sends a Resume message from SYSTEM to MAIN_GAME.
    /// </summary>
    IEnumerator TerminateMeSelf()
    {
        yield return new WaitForSeconds(SHOWTIME);

        if (canSkip)
        {
            canSkip = false;
            PopupInSceneManager.inst.DespawnPopup(this);

            GameScenes.GameSceneManager.inst.SetShowGUI(true);

            MessageData message = new MessageData()
            {
                To = GameScenes.Destination.MAIN_GAME,
                From = GameScenes.Destination.SYSTEM,
                EventType = SceneEventDef.Resume
            };
            SceneManager.inst.PushMessageData(message);
        }
    }

    #region GUI
    private void initGUI()
    {
        // Custom button text applies only to the "PromoPopupWithButton" type, and only when a
        // ButtonText control is assigned.
        if (promotionData.PopupType == "PromoPopupWithButton" && ButtonText != null)
        {
            ButtonText.Text = promotionData.ButtonText;
        }

        if (!promotionData.EnableCounter)
        {
            // Hiding the counter does not stop updateTimeInterval from writing CounterText.
            CounterTransform.gameObject.SetActive(false);
        }

        // The overlay follows the flag either way, so it is also switched on explicitly.
        BlackOverlay.gameObject.SetActive(promotionData.EnableBlackOverlay);

        StartCoroutine(LoadImage());
    }

    //: Ads - Load promo image from external URL
    IEnumerator LoadImage()
    {
        WWW www = new WWW(promotionData.ExternalImageURL);
        yield return www;

        // A pivot at the center and 1 pixel per unit make the sprite one world unit per texture
        // pixel before any transform scale.
        Sprite downloadSprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f), 1);
        ImageRenderer.sprite = downloadSprite;
    }

    /// <summary>
    /// Replaces the child named "image" under target. Destroy is deferred until the end of the
    /// frame, and a null texture or one 50 pixels wide or less leaves no image at all.
    /// </summary>
    public void attachPicture(Transform target, Texture pic)
    {
        if (target != null)
        {
            Transform image = target.Find("image");
            if (image != null)
            {
                Destroy(image.gameObject);
                image = null;
            }

            if (pic != null && pic.width > 50)
            {
                GameObject go = new GameObject("image");
                SpriteRenderer sprRender = go.AddComponent<SpriteRenderer>();

                sprRender.sprite = Sprite.Create(pic as Texture2D, new Rect(0.0f, 0.0f, pic.width, pic.height), new Vector2(0.5f, 0.5f), 1);
                sprRender.sprite.name = "image";

                // The local transform is reset so the image sits at the target's origin at its
                // scale. The layer is copied so the same cameras render it.
                go.transform.parent = target;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;

                go.layer = target.gameObject.layer;
            }
        }
    }

    private void updateTimeInterval()
    {
        if (promotionData == null) return;

        TimeSpan ts = AdsPromoManager.GetInstance().GetTimeDifferentFromStartTime(promotionData.Name);

        // Redraws only when the seconds component changes and the span is not negative. ts.Hours
        // drops whole days, so 1 day 2 h 3 min 4 s shows as 02:03:04.
        if (lastSecondTime != ts.Seconds && ts.TotalSeconds >= 0)
        {
            CounterText.Text = ts.Hours.ToString("D2") + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
            lastSecondTime = ts.Seconds;
        }
    }

    void Update()
    {
        updateTimeInterval();

        CheckSceneStateMessage();
    }

    private void CheckSceneStateMessage()
    {
        List<MessageData> messageList = SceneStateManager.GetMessageDataListFromDestination(GameScenes.Destination.STARTER_PACKAGE_POPUP);

        if (messageList != null && messageList.Count > 0)
        {
            Utils.LogWarning("HeartOfferPackPopup.CheckSceneStateMessage() MSG.Count: " + messageList.Count);
            foreach (MessageData message in messageList)
            {
                // Only Close is acted on. Messages of any other type are dropped when the list is
                // cleared below.
                if (message.EventType == SceneEventDef.Close)
                {
                    Utils.LogWarning("HeartOfferPackPopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    closePopup();
                }
            }
            // The list is cleared after the loop so each message is handled in one frame only.
            SceneStateManager.ClearMessageDataFromDestination(GameScenes.Destination.STARTER_PACKAGE_POPUP);
        }
    }
    #endregion

    private void initVirtualProduct()
    {
        var currencyPacks = PPLSDK.GoldStore.GetVirtualCurrencyPacks();

        // Linear search in which the first pack whose market ProductId equals CounterActionSource
        // wins.
        foreach (VirtualCurrencyPack currencyPack in currencyPacks)
        {
            if ((currencyPack.PurchaseType as PurchaseWithMarket).MarketItem.ProductId == promotionData.CounterActionSource)
            {
                Debug.LogWarning("AdsPromotionPopup Found VirtualProduct For ID: " + promotionData.CounterActionSource);
                virtualProduct = currencyPack;
                break;
            }
        }
    }

    private void updateGold(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
    {
        updateGold();
    }

    private void updateGold(int gold)
    {
        updateGold();
    }

    private void updateGold()
    {
    }
}

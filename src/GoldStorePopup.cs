/*
 * Shows the gold store: a list of offer slots, the player's gold total and a close button, and
 * routes input to them. Offers arrive from GoldStoreManager.PopulateOffers through the dictionary
 * form of AddOfferItem, which turns element-value settings into the arguments of the full form
 * that builds a slot. A slot click calls OnBuyButtonClicked with the slot's product id, which is
 * normally GoldStoreManager.OnBuyItem. The popup closes either from its close button or from a
 * close message posted to it through SceneStateManager, which it polls every frame.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

// Token: 0x02005A71 RID: 23153
public class GoldStorePopup : SnapCenterPopup
{
    // Token: 0x06023F15 RID: 147221 RVA: 0x001D0604 File Offset: 0x001CEA04
    public override void Start()
    {
        base.Start();
        // Offers are filled by the manager into this popup; when opened through OpenPopup they are
        // populated again, and an offer already shown is not added a second time.
        GoldStoreManager.Instance.PopulateOffers(this);
        // The handler is set again here so that a popup spawned without OpenPopup still forwards
        // buy clicks to the manager.
        OnBuyButtonClicked = GoldStoreManager.Instance.OnBuyItem;
        closeButton.Start();
        closeButton.EnableButton(true);
        closeButton.Initialize();
        // The label is set only here, so it shows the balance from when the popup started.
        goldAmount.text = PPLSDK.GoldStore.GetGoldLeft().ToString();
        AdsEventCenter.GetInstance().ViewedScreen("GoldScreen");
        SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.GoldStorePopup);
    }

    // Token: 0x06023F17 RID: 147223 RVA: 0x001D06B4 File Offset: 0x001CEAB4
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        // While a purchase is running, all input is swallowed and false is returned; nothing
        // reaches the close button, the slots or the base class.
        if (GoldStoreManager.Instance.IsProcessignOrder)
        {
            return false;
        }
        // The close button is checked before the slots, so it takes precedence if both would react
        // to the same input.
        if (closeButton.ProcessInput(pressed, hold, released, ray))
        {
            closePopup();
            return true;
        }
        // The first slot whose button handles the input starts a buy, and later slots are not
        // asked.
        using (List<GoldStoreSlot>.Enumerator enumerator = itemSlots.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                GoldStoreSlot goldStoreSlot = enumerator.Current;
                if (goldStoreSlot.Button.ProcessInput(pressed, hold, released, ray))
                {
                    OnBuyButtonClicked(goldStoreSlot.ProductId);
                    return true;
                }
            }
        }
        return base.ProcessInput(pressed, hold, released, ray);
    }

    // Token: 0x06023F1F RID: 147231 RVA: 0x001D07A0 File Offset: 0x001CEBA0
    private void closePopup()
    {
        // Scene state is restored before the popup is despawned. The campaign request then fires
        // only when the current scene name contains "LevelSelect".
        SceneStateManager.SwitchToPreviousScene();
        PopupInSceneManager.inst.DespawnPopup(this, false, false);
        AdsPromoManager.GetInstance().TriggerCloseGoldShop();
        if (SceneManager.inst.currentSceneName.Contains("LevelSelect"))
        {
            CampaignController.RequestCampaign(DecisionPoint.storeExit);
        }
    }

    // Token: 0x06023F26 RID: 147238 RVA: 0x001D0824 File Offset: 0x001CEC24
    public void AddOfferItem(string productId, int goldAmount, string mainImgKey, string bonusGrpKey, string bonusColorKey, string bonusTextColorHex, string bonusTextString, string promotionGrpKey, string promotionColorKey, string promotionTextColorHex, string promotionTextString, string buttonColorKey, string price, string oldPrice, string discountTagString, bool doLeadingButton, bool doEmphasize)
    {
        // An offer whose product id already has a slot is ignored, so repeated PopulateOffers
        // calls do not duplicate slots.
        if (itemSlots.Exists(slot => slot.ProductId == productId))
        {
            return;
        }
        Transform transform = Object.Instantiate<Transform>(slotPrefab);
        transform.SetParent(contentGrp, false);
        // Slots stack downward 130 units apart, starting from y = -50, using the child count after
        // parenting. Example: the first child gives y -50, and the third gives -50 + 2 × -130 =
        // -310. Any other children of contentGrp also count toward this.
        transform.localPosition = new Vector3(250f, (float)(-50 + (contentGrp.childCount - 1) * -130), 0f);
        // slotPrefab must carry a GoldStoreSlot component, since it is fetched here and again for
        // the list.
        transform.GetComponent<GoldStoreSlot>().SetupSlot(productId, goldAmount, mainImgKey, bonusGrpKey, bonusColorKey, bonusTextColorHex, bonusTextString, promotionGrpKey, promotionColorKey, promotionTextColorHex, promotionTextString, buttonColorKey, price, oldPrice, discountTagString, doLeadingButton, doEmphasize);
        itemSlots.Add(transform.GetComponent<GoldStoreSlot>());
    }

    // Token: 0x06023F2C RID: 147244 RVA: 0x001D08AC File Offset: 0x001CECAC
    public void AddOfferItem(string productId, GetProductPriceText getPrice, Dictionary<string, string> visualSettings)
    {
        // Each value starts empty, zero or false, so any setting the config leaves out gets that
        // default.
        int goldAmount = 0;
        string mainImgKey = string.Empty;
        string bonusGrpKey = string.Empty;
        string bonusColorKey = string.Empty;
        string bonusTextColorHex = string.Empty;
        string bonusTextString = string.Empty;
        string promotionGrpKey = string.Empty;
        string promotionColorKey = string.Empty;
        string promotionTextColorHex = string.Empty;
        string promotionTextString = string.Empty;
        string buttonColorKey = string.Empty;
        // The price text comes from the callback for this product, not from the visual settings.
        string price = getPrice(productId);
        string oldPrice = string.Empty;
        string discountTagString = string.Empty;
        bool doLeadingButton = false;
        bool doEmphasize = false;
        using (Dictionary<string, string>.Enumerator enumerator = visualSettings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, string> keyValuePair = enumerator.Current;
                string key;
                // Keys are matched exactly and case-sensitively; unknown keys are ignored.
                switch (key = keyValuePair.Key)
                {
                    case "GoldAmount":
                        // If the value is not an integer, TryParse sets goldAmount to 0; for
                        // example, "abc" gives 0 gold.
                        int.TryParse(keyValuePair.Value, out goldAmount);
                        break;
                    case "MainImgKey":
                        mainImgKey = keyValuePair.Value;
                        break;
                    case "BonusGrpKey":
                        bonusGrpKey = keyValuePair.Value;
                        break;
                    case "BonusColorKey":
                        bonusColorKey = keyValuePair.Value;
                        break;
                    case "BonusTextColorHex":
                        bonusTextColorHex = keyValuePair.Value;
                        break;
                    case "BonusTextString":
                        bonusTextString = keyValuePair.Value;
                        break;
                    case "PromotionGrpKey":
                        promotionGrpKey = keyValuePair.Value;
                        break;
                    case "PromotionColorKey":
                        promotionColorKey = keyValuePair.Value;
                        break;
                    case "PromotionTextColorHex":
                        promotionTextColorHex = keyValuePair.Value;
                        break;
                    case "PromotionTextString":
                        promotionTextString = keyValuePair.Value;
                        break;
                    case "ButtonColorKey":
                        buttonColorKey = keyValuePair.Value;
                        break;
                    case "CrossedOutProductId":
                        // The value names another product whose price text is shown as the old
                        // price; an empty value shows no old price.
                        if (string.IsNullOrEmpty(keyValuePair.Value))
                        {
                            oldPrice = string.Empty;
                        }
                        else
                        {
                            oldPrice = getPrice(keyValuePair.Value);
                        }
                        break;
                    case "DiscountTagString":
                        discountTagString = keyValuePair.Value;
                        break;
                    case "DoLeadingButton":
                        // Parsed as true or false with case ignored; any other text leaves the
                        // flag false.
                        bool.TryParse(keyValuePair.Value, out doLeadingButton);
                        break;
                    case "DoEmphasize":
                        bool.TryParse(keyValuePair.Value, out doEmphasize);
                        break;
                }
            }
        }
        AddOfferItem(productId, goldAmount, mainImgKey, bonusGrpKey, bonusColorKey, bonusTextColorHex, bonusTextString, promotionGrpKey, promotionColorKey, promotionTextColorHex, promotionTextString, buttonColorKey, price, oldPrice, discountTagString, doLeadingButton, doEmphasize);
    }

    // Token: 0x06023F2D RID: 147245 RVA: 0x001D05E8 File Offset: 0x001CE9E8
    public override void Update()
    {
        base.Update();
        // Posted messages are polled every frame, so a close request is acted on in the next
        // Update.
        CheckSceneStateMessage();
    }

    // Token: 0x06023F3F RID: 147263 RVA: 0x001091C0 File Offset: 0x001075C0
    private void CheckSceneStateMessage()
    {
        // Reads the messages addressed to destination 12; a null or empty list means there is
        // nothing to do.
        List<MessageData> messageDataListFromDestination = SceneStateManager.GetMessageDataListFromDestination(12);
        if (messageDataListFromDestination != null && messageDataListFromDestination.Count > 0)
        {
            Utils.LogWarning("GoldStorePopup.CheckSceneStateMessage() MSG.Count: " + messageDataListFromDestination.Count);
            foreach (MessageData messageData in messageDataListFromDestination)
            {
                // Each message with EventType 1 closes the popup; other messages are dropped.
                if (messageData.EventType == 1)
                {
                    Utils.LogWarning("GoldStorePopup.CheckSceneStateMessage() msg.EventType: SceneEvent.Close");
                    closePopup();
                }
            }
            // The list is cleared after the loop, so each message is handled only once, whatever
            // its type.
            SceneStateManager.ClearMessageDataFromDestination(12);
        }
    }

    // Token: 0x040225D1 RID: 148945
    [SerializeField]
    private Transform slotPrefab;

    // Token: 0x040225D2 RID: 148946
    [SerializeField]
    private Transform contentGrp;

    // Token: 0x040225D3 RID: 148947
    [SerializeField]
    private Button2D closeButton;

    // Token: 0x040225D4 RID: 148948
    [SerializeField]
    private TextMesh goldAmount;

    // Token: 0x040225D5 RID: 148949
    private readonly List<GoldStoreSlot> itemSlots = new List<GoldStoreSlot>();

    // Token: 0x040225D6 RID: 148950
    public UnityAction<string> OnBuyButtonClicked;

    // Token: 0x02005A72 RID: 23154
    public delegate string GetProductPriceText(string productId);
}

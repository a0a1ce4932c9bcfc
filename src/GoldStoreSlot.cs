/*
 * Draws one gold-store product tile from a set of display values. SetupSlot copies its arguments
 * into the same serialized fields used for inspector test customization, and then UpdateSlotVisual
 * reads only those fields, so runtime setup and editor preview share one drawing path. OnValidate
 * re-runs the drawing from the inspector values while EnableTest is on. The bonus and promotion
 * banners each show the child groups whose key matches, tint their text through HexToColor, and
 * swap ribbon and star sprites by key. The price layout, discount tag, icon and emphasis scaling
 * are applied after the banners.
 */
using UnityEngine;
using System;

public class GoldStoreSlot : MonoBehaviour
{
    #region Properties
    public Button2D Button { get { return button; } }
    /// <summary>
    /// Set only by SetupSlot; the inspector test path never changes it.
    /// </summary>
    public string ProductId { get; private set; }
    public string CrossedOutProductID { get; private set; }
    #endregion

    #region Test Customization Properties
    /// <summary>
    /// These fields are the single source UpdateSlotVisual draws from: SetupSlot overwrites them at
    /// runtime, and with EnableTest on they can be edited by hand and previewed.
    /// </summary>
    [Header("Test Customization")]
    [SerializeField] private bool EnableTest;
    [SerializeField] private int GoldAmount;
    [SerializeField] private string MainImgKey;
    [SerializeField] private string BonusGrpKey;
    [SerializeField] private string BonusColorKey;
    [SerializeField] private string BonusTextColorHex;
    [SerializeField] private string BonusTextString;
    [SerializeField] private string PromotionGrpKey;
    [SerializeField] private string PromotionColorKey;
    [SerializeField] private string PromotionTextColorHex;
    [SerializeField] private string PromotionTextString;
    [SerializeField] private string ButtonColorKey;
    [SerializeField] private string Price;
    [SerializeField] private string OldPrice;
    [SerializeField] private string DiscountTagString;
    [SerializeField] private bool DoLeadingButton;
    [SerializeField] private bool DoEmphasize;
    #endregion

    #region Internal Use Properties
    [Header("Don't Touch These")]
    [SerializeField] private SpriteRenderer mainImage;
    /// <summary>
    /// Each entry is compared with BonusGrpKey; every entry with an equal key is shown and every
    /// other entry is hidden.
    /// </summary>
    [SerializeField] private GoldStoreDynamicContent[] bonusDynamicContent;
    [SerializeField] private GoldStoreDynamicContent[] promotionDynamicContent;
    [SerializeField] private tk2dTextMesh textGoldAmount;
    [SerializeField] private TextCtrl textPromotion;
    [SerializeField] private TextCtrl textPrice;
    [SerializeField] private TextCtrl textOldPrice;
    [SerializeField] private SwitchSprite9SliceButton btn;
    [SerializeField] private Button2D button;
    [SerializeField] private TextCtrl discountText;
    [SerializeField] private GameObject discountTag;
    [SerializeField] private SpriteRenderer bonus_flagMain;
    [SerializeField] private SpriteRenderer bonus_flagBot;
    [SerializeField] private SpriteRenderer bonus_flagTop;
    [SerializeField] private SpriteRenderer bonus_cornerRib;
    [SerializeField] private SpriteRenderer bonus_starSmall;
    [SerializeField] private SpriteRenderer promotion_centerRib;
    [SerializeField] private SpriteRenderer promotion_starBig;

    [SerializeField] private GameObject auraEffect;
    [SerializeField] private Transform mainBg;
    #endregion

    #region Internal Use Classes
    /// <summary>
    /// Pairs a lookup key with the group to toggle and the text label to fill when that key is
    /// chosen.
    /// </summary>
    [Serializable]
    public class GoldStoreDynamicContent
    {
        public string key;
        public GameObject group;
        public TextCtrl text;
    }
    #endregion

    #region Slot Set Up
    /// <summary>
    /// Every argument is stored before the single redraw, so the order of the assignments does not
    /// matter; productId is only stored and is not drawn.
    /// </summary>
    public void SetupSlot(
        string productId,
        int goldAmount,
        string mainImgKey,
        string bonusGrpKey,
        string bonusColorKey,
        string bonusTextColorHex,
        string bonusTextString,
        string promotionGrpKey,
        string promotionColorKey,
        string promotionTextColorHex,
        string promotionTextString,
        string buttonColorKey,
        string price,
        string oldPrice,
        string discountTagString,
        bool doLeadingButton,
        bool doEmphasize)
    {
        ProductId = productId;
        GoldAmount = goldAmount;
        MainImgKey = mainImgKey;
        BonusGrpKey = bonusGrpKey;
        BonusColorKey = bonusColorKey;
        BonusTextColorHex = bonusTextColorHex;
        BonusTextString = bonusTextString;
        PromotionGrpKey = promotionGrpKey;
        PromotionColorKey = promotionColorKey;
        PromotionTextColorHex = promotionTextColorHex;
        PromotionTextString = promotionTextString;
        ButtonColorKey = buttonColorKey;
        Price = price;
        OldPrice = oldPrice;
        DiscountTagString = discountTagString;
        DoLeadingButton = doLeadingButton;
        DoEmphasize = doEmphasize;

        UpdateSlotVisual();
    }

    /// <summary>
    /// Without this guard, every inspector edit would redraw the slot from whatever values the test
    /// fields happen to hold.
    /// </summary>
    private void OnValidate()
    {
        if (!EnableTest)
        {
            return;
        }

        UpdateSlotVisual();
    }

    /// <summary>
    /// Needs every serialized reference below to be assigned, and needs a child named "Anim" under
    /// the button; a missing one throws partway through the redraw.
    /// </summary>
    private void UpdateSlotVisual()
    {
        textGoldAmount.text = GoldAmount.ToString();

        btn.UpdateSprite(ButtonColorKey);
        // Finds the Animator on the button's "Anim" child and sets its bool parameter to
        // DoLeadingButton.
        button.transform.Find("Anim").GetComponent<Animator>().SetBool(DoLeadingButton ? "DoLeadingAnimation" : "DoLeadingAnimation", DoLeadingButton);
        button.DoLeadingAnimation = DoLeadingButton;

        // An empty or null bonus text hides every bonus group and leaves the bonus sprites as they
        // were; only a non-empty text needs a valid BonusTextColorHex.
        if (!string.IsNullOrEmpty(BonusTextString))
        {
            for (int i = 0; i < bonusDynamicContent.Length; ++i)
            {
                if (bonusDynamicContent[i].key == BonusGrpKey)
                {
                    bonusDynamicContent[i].group.gameObject.SetActive(true);
                    bonusDynamicContent[i].text.Text = BonusTextString;
                    bonusDynamicContent[i].text.SetColor(HexToColor(BonusTextColorHex));
                }
                else
                {
                    bonusDynamicContent[i].group.gameObject.SetActive(false);
                }
            }

            // Sprite keys are a fixed prefix plus the color key, so a color key of "Blue" looks up
            // "FlagMain_Blue", "FlagBottom_Blue" and so on.
            bonus_flagMain.sprite = SpriteManager.GetSpriteByKey("FlagMain_" + BonusColorKey, SpriteManager.Category.DynamicContentAsset);
            bonus_flagBot.sprite = SpriteManager.GetSpriteByKey("FlagBottom_" + BonusColorKey, SpriteManager.Category.DynamicContentAsset);
            bonus_flagTop.sprite = SpriteManager.GetSpriteByKey("FlagTop_" + BonusColorKey, SpriteManager.Category.DynamicContentAsset);
            bonus_cornerRib.sprite = SpriteManager.GetSpriteByKey("CornerRibbon_" + BonusColorKey, SpriteManager.Category.DynamicContentAsset);
            bonus_starSmall.sprite = SpriteManager.GetSpriteByKey("SmallStar_" + BonusColorKey, SpriteManager.Category.DynamicContentAsset);
        }
        else
        {
            // Make sure to turn everything off
            for (int i = 0; i < bonusDynamicContent.Length; ++i)
            {
                bonusDynamicContent[i].group.gameObject.SetActive(false);
            }
        }

        // Same rules as the bonus block: an empty text hides every promotion group, and a
        // non-empty text shows the groups whose key equals PromotionGrpKey.
        if (!string.IsNullOrEmpty(PromotionTextString))
        {
            for (int i = 0; i < promotionDynamicContent.Length; ++i)
            {
                if (promotionDynamicContent[i].key == PromotionGrpKey)
                {
                    promotionDynamicContent[i].group.gameObject.SetActive(true);
                    promotionDynamicContent[i].text.Text = PromotionTextString;
                    promotionDynamicContent[i].text.SetColor(HexToColor(PromotionTextColorHex));
                }
                else
                {
                    promotionDynamicContent[i].group.gameObject.SetActive(false);
                }
            }

            // Keys are built as for the bonus sprites, e.g. "Blue" gives "CenterRibbon_Blue" and
            // "BigStar_Blue".
            promotion_centerRib.sprite = SpriteManager.GetSpriteByKey("CenterRibbon_" + PromotionColorKey, SpriteManager.Category.DynamicContentAsset);
            promotion_starBig.sprite = SpriteManager.GetSpriteByKey("BigStar_" + PromotionColorKey, SpriteManager.Category.DynamicContentAsset);
        }
        else
        {
            // Make sure to turn everything off
            for (int i = 0; i < promotionDynamicContent.Length; ++i)
            {
                promotionDynamicContent[i].group.gameObject.SetActive(false);
            }
        }

        if (!string.IsNullOrEmpty(DiscountTagString))
        {
            discountTag.SetActive(true);
            discountText.Text = DiscountTagString;
        }
        else
        {
            discountTag.SetActive(false);
        }

        textPrice.Text = Price;

        // With an old price the two labels sit 18 units above and below the centre; without one
        // the price moves back to 0, so an offset from an earlier setup does not remain.
        if (!string.IsNullOrEmpty(OldPrice))
        {
            textPrice.transform.localPosition = new Vector3(0f, 18f, textPrice.transform.localPosition.z);
            textOldPrice.transform.localPosition = new Vector3(0f, -18f, textOldPrice.transform.localPosition.z);

            textOldPrice.gameObject.SetActive(true);
            textOldPrice.Text = OldPrice;
        }
        else
        {
            textPrice.transform.localPosition = new Vector3(0f, 0f, textPrice.transform.localPosition.z);

            textOldPrice.gameObject.SetActive(false);
        }

        // Update current product icon
        var icon = SpriteManager.GetSpriteByKey(MainImgKey, SpriteManager.Category.Generic);

        // If the key has no sprite, the icon from the previous setup stays on screen.
        if (icon != null)
        {
            mainImage.sprite = icon;
        }

        // Scale it if it's to be emphasized
        transform.localScale = DoEmphasize ? new Vector3(1.1f, 1.1f, 1f) : Vector3.one;
        // Emphasis scales the slot to 1.1 on x and y and turns the aura on; otherwise the scale
        // returns to one and the aura is hidden.
        auraEffect.SetActive(DoEmphasize);

        // Only the z of the background changes here (-3.5 when emphasized, -3 otherwise); x and y
        // are kept.
        mainBg.localPosition = new Vector3(mainBg.localPosition.x, mainBg.localPosition.y, DoEmphasize ? -3.5f : -3f);
    }
    #endregion

    #region Color Utility
    /// <summary>
    /// Reads the first six characters as RR GG BB hex pairs, e.g. "FF8000" gives (1, about 0.502,
    /// 0) with alpha 1. Any characters after the sixth are ignored. A string shorter than six
    /// characters throws. A leading '#' is not accepted by the HexNumber parse.
    /// </summary>
    private Color HexToColor(string hex)
    {
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

        return new Color((float)r / 255f, (float)g / 255f, (float)b / 255f);
    }
    #endregion
}

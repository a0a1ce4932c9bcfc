/*
 * Drives one permanent-booster shop panel: the icon sprite, name, price, info-icon animation and
 * purchase-button lock state for the booster held in BoosterType. Start caches child references by
 * path. SetupSprite, PlayInitialAnimation and ShowAlreadyPurchaseIcon look those references up
 * again when they are still null, so they also work if called before Start. Cost and unlock state
 * come from BoosterManager.inst, so BoosterType must be set before these calls.
 */
using UnityEngine;


public class PanelPermanantBooster : MonoBehaviour {
    
    public Button2D TutorialIcon;
	public Button2D PurchaseIcon;
    public Animator BoosterIconAnimator;

    private SwitchSprite switchSprite;
    private TextCtrl textPrice;
    private TextCtrl textName;
    private Animator purchaseButtonAnim;
    private Animator tutorialIconAnimator;

    /// <summary>
    /// Selects the sprite, name, price and lock state shown by the panel; set it before SetupSprite
    /// or PlayInitialAnimation.
    /// </summary>
    public  BoosterTypeDef BoosterType { get; set;}

    // Use this for initialization
	void Start () {
        textName = transform.Find("Name").GetComponent<TextCtrl>();
        textPrice = transform.Find("Button").Find("Anim").Find("Sprite").GetComponentInChildren<TextCtrl>();
        purchaseButtonAnim = transform.Find("Button").GetComponentInChildren<Animator>();
        tutorialIconAnimator = transform.Find("InfoButton").Find("Anim").GetComponent<Animator>();
	
	}
	
	// Update is called once per frame
	void Update () {	
	}

    /// <summary>
    /// The sprite name is "Booster_" plus the enum name, for example "Booster_GoldIdol".
    /// BoosterTypeDef.None leaves the sprite unchanged.
    /// </summary>
    public void SetupSprite() {
        var boosterSpriteName = string.Format("Booster_{0}", this.BoosterType);
        if (this.switchSprite == null) {
            this.switchSprite = transform.GetComponentInChildren<SwitchSprite>();
        }

        if (this.BoosterType != BoosterTypeDef.None && this.switchSprite != null) {
            this.switchSprite.ChangeSprite(boosterSpriteName);
            Booster booster = BoosterManager.inst.GetBooster(this.BoosterType);
            if (booster != null && this.textPrice != null) {
                this.textPrice.Text = booster.Cost.ToString();
            }
        }

        Booster currentBooster = BoosterManager.inst.GetBooster(this.BoosterType);
        if (this.textName == null) {
            this.textName = transform.Find("Name").GetComponent<TextCtrl>();
        }
        if (this.textPrice == null) {
            this.textPrice = transform.Find("Button").Find("Anim").Find("Sprite").GetComponentInChildren<TextCtrl>();
        }
        if (this.tutorialIconAnimator == null) {
            this.tutorialIconAnimator = transform.Find("InfoButton").Find("Anim").GetComponent<Animator>();
        }

        // tutorialIconAnimator is ensured just above, since displayInfoIcon uses it without a null
        // check.
        displayInfoIcon();
       
        // When PurchaseIcon is assigned, the price is written again together with the localized
        // name taken from the booster's own type.
        if (textPrice != null && textName != null && PurchaseIcon != null) {
            textPrice.Text = currentBooster.Cost.ToString();
            textName.Text = getNameFromBoosterType(currentBooster.BoosterType);
        }
    }

    /// <summary>
    /// Sets the button's SkipInit and Initialized flags, then locks or unlocks it. A booster that
    /// is missing or has UnlockBooster false counts as locked, which also disables PurchaseIcon.
    /// </summary>
    public void PlayInitialAnimation(bool skipInit){
        if (this.purchaseButtonAnim == null) {
            this.purchaseButtonAnim = transform.Find("Button").GetComponentInChildren<Animator>();
        }

        if (purchaseButtonAnim != null)
        {
            purchaseButtonAnim.SetBool("SkipInit", skipInit);
            purchaseButtonAnim.SetBool("Initialized", true);
            if (BoosterManager.inst.GetBooster(this.BoosterType) != null && BoosterManager.inst.GetBooster(this.BoosterType).UnlockBooster) {
                this.ShowLockAnimation(false);
                PurchaseIcon.EnableButton(true);
               
            }
            else {
                this.ShowLockAnimation(true);
                PurchaseIcon.EnableButton(false);
            }
        }
    }
    

    /// <summary>
    /// Replaces the purchase button with the "Pay_Check" child and disables purchasing.
    /// </summary>
    public void ShowAlreadyPurchaseIcon() {
        if (this.purchaseButtonAnim == null) {
            this.purchaseButtonAnim = transform.Find("Button").GetComponentInChildren<Animator>();
        }
        purchaseButtonAnim.gameObject.SetActive(false);
        transform.Find("Pay_Check").gameObject.SetActive(true);
        PurchaseIcon.EnableButton(false);
    }

    /// <summary>
    /// Does nothing until the purchase button animator has been found.
    /// </summary>
    public void ShowLockAnimation(bool lockStatus) {
        if (purchaseButtonAnim != null)
        {
            purchaseButtonAnim.SetBool("isLocked",lockStatus);
        }
    }

    #region private method

    /// <summary>
    /// Only the four permanent booster types have titles; any other type yields an empty string.
    /// </summary>
    private string getNameFromBoosterType(BoosterTypeDef type) {
        string name = string.Empty;
        switch(type){
            case BoosterTypeDef.GoldIdol:
                name = Localization.T("PermanantBoosterGoldIdolTitle");
                break;
            case BoosterTypeDef.DiamondIdol:
                name = Localization.T("PermanantBoosterDiamondIdolTitle");
                break;
            case BoosterTypeDef.PlusMaxHeart:
                name = Localization.T("PermanantBoosterPlusMaxHeartTitle");
                break;
            case BoosterTypeDef.FastHeartCooldown:
                name = Localization.T("PermanantBoosterFastHeartCooldownTitle");
                break;
        }
        return name;
    }

    private void displayInfoIcon() {
        tutorialIconAnimator.SetBool("Initialized",true);
    }
    #endregion
    
}

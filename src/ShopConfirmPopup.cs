/*
 * Confirms the purchase of a booster chosen by name. Init maps the param string to a
 * BoosterTypeDef, shows that booster's icon and fills in the localized title. The opener then sets
 * where it came from and a callback that refreshes its purchase icon. Pressing OK hands the
 * purchase to GoldBuyHelper. On success the popup records analytics, runs the callback, applies
 * heart-related effects and starts the booster's purchase animation. Update then polls the
 * animator and despawns the popup once the Finish state is reached. When
 * ShouldProcessPurchaseBooster is false, OK just closes the popup.
 */
using System;
using UnityEngine;
/// <summary>
/// Shop confirm popup 
/// </summary>
public class ShopConfirmPopup : SnapCenterPopup
{
    #region Variable

    public Button2D ButtonClose;
    public Button2D ButtonOK;

    public TextCtrl titleText;

    /// <summary>
    /// Signature of the callback that ShopPopup passes in to mark its panel as bought.
    /// </summary>
    public delegate void UpdatePurchaseIconDelegate();

    /// <summary>
    /// Name of the screen that opened this popup. Only LevelSelectGUI is told apart; any other
    /// value is treated as gameplay when max hearts change.
    /// </summary>
    private string openfrom = string.Empty;
    private UpdatePurchaseIconDelegate updatePurchaseIcon;

    public BoosterTypeDef BoosterType { get; set; }

    /// <summary>
    /// Set when the purchase animation starts. checkFinishStatus despawns the popup once this flag
    /// is set and the animator is in Finish.
    /// </summary>
    private bool didCloseWithPurchase = false;
    /// <summary>
    /// Icon of the booster being confirmed. It stays null for the three tilebomb types, so no
    /// purchase animation plays for them.
    /// </summary>
    private Transform selectedTransformBooster;
    private Animator boosterAnim;
    /// <summary>
    /// Defaults to true. When it is false, OK closes the popup without buying.
    /// </summary>
    public bool ShouldProcessPurchaseBooster
    {
        get
        {
            return processPurchaseBooster;
        }
        set
        {
            processPurchaseBooster = value;
        }
    }


    public Transform Icon_PlusMaxHeart;
    public Transform Icon_GoldIdol;
    public Transform Icon_DiamondIdol;
    public Transform Icon_FastHeartCoolDown;

    public Animation RayAnimation;

    private bool processPurchaseBooster = true;


    #endregion

    #region Unity's methods

    // Use this for initialization
    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// The param is compared against enum names, so callers pass BoosterTypeDef.ToString(). A null
    /// or unmatched param leaves BoosterType as it was and activates no icon.
    /// </summary>
    public override void Init(string param)
    {
        base.Init(param);

        if (param != null)
        {
            if (param == BoosterTypeDef.Random_Color_Tilebombs.ToString())
            {
                BoosterType = BoosterTypeDef.Random_Color_Tilebombs;
            }
            else if (param == BoosterTypeDef.Random_Surround_Tilebombs.ToString())
            {
                BoosterType = BoosterTypeDef.Random_Surround_Tilebombs;
            }
            else if (param == BoosterTypeDef.Random_Line_Tilebombs.ToString())
            {
                BoosterType = BoosterTypeDef.Random_Line_Tilebombs;
            }
            else if (param == BoosterTypeDef.PlusMaxHeart.ToString())
            {
                // Only the four types from here down have an icon. Each activates its icon and
                // remembers it for the purchase animation.
                BoosterType = BoosterTypeDef.PlusMaxHeart;
                Icon_PlusMaxHeart.gameObject.SetActive(true);
                selectedTransformBooster = Icon_PlusMaxHeart;
            }
            else if (param == BoosterTypeDef.GoldIdol.ToString())
            {
                BoosterType = BoosterTypeDef.GoldIdol;
                Icon_GoldIdol.gameObject.SetActive(true);
                selectedTransformBooster = Icon_GoldIdol;
            }
            else if (param == BoosterTypeDef.DiamondIdol.ToString())
            {
                BoosterType = BoosterTypeDef.DiamondIdol;
                Icon_DiamondIdol.gameObject.SetActive(true);
                selectedTransformBooster = Icon_DiamondIdol;
            }           
            else if (param == BoosterTypeDef.FastHeartCooldown.ToString())
            {
                BoosterType = BoosterTypeDef.FastHeartCooldown;
                Icon_FastHeartCoolDown.gameObject.SetActive(true);
                selectedTransformBooster = Icon_FastHeartCoolDown;
            }
        }

        setupTextToPopup();

        toShow = true;
    }

    private void setupTextToPopup()
    {
        // The localized template holds a {0} placeholder that is replaced with the booster's own
        // title, for example the GoldIdol title for GoldIdol. A type not listed in the switch
        // keeps the raw template.
        string title = Localization.T("GetPermenantBooster");
        switch (BoosterType)
        {
            case BoosterTypeDef.Random_Color_Tilebombs:
                title = title.Replace("{0}", Localization.T("StartBoosterColorTitle"));
                break;
            case BoosterTypeDef.Random_Line_Tilebombs:
                title = title.Replace("{0}", Localization.T("StartBoosterLineTitle"));
                break;
            case BoosterTypeDef.Random_Surround_Tilebombs:
                title = title.Replace("{0}", Localization.T("StartBoosterSurroundTitle"));
                break;

            case BoosterTypeDef.PlusMaxHeart:
                title = title.Replace("{0}", Localization.T("PermanantBoosterPlusMaxHeartTitle"));
                break;
            case BoosterTypeDef.GoldIdol:
                title = title.Replace("{0}", Localization.T("PermanantBoosterGoldIdolTitle"));
                break;
            case BoosterTypeDef.DiamondIdol:
                title = title.Replace("{0}", Localization.T("PermanantBoosterDiamondIdolTitle"));
                break;
            case BoosterTypeDef.FastHeartCooldown:
                title = title.Replace("{0}", Localization.T("PermanantBoosterFastHeartCooldownTitle"));          
                break;
        }

        titleText.Text = title;
    }

    /// <summary>
    /// Must be called before OK is pressed, because the PlusMaxHeart branch reads openfrom.
    /// </summary>
    public void SetupWhereThisPopupOpenFrom(string from)
    {
        openfrom = from;
    }

    /// <summary>
    /// A successful purchase invokes this callback, so it has to be set before OK is pressed.
    /// </summary>
    public void SetupUpdatePurchaseIconCallBack(UpdatePurchaseIconDelegate callback)
    {
        updatePurchaseIcon = callback;
    }

    /// <summary>
    /// OK is checked before Close. OK returns true as soon as it is pressed, whatever the purchase
    /// result turns out to be.
    /// </summary>
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {

        if (ButtonOK != null)
        {
            if (ButtonOK.ProcessInput(pressed, hold, released, ray))
            {
                if (ShouldProcessPurchaseBooster)
                {
                    Debug.LogWarning("ShopConfirmPopup:ProcessInput : ShouldProcessPurchaseBooster TRUE");

                    // The result arrives through the callback. A failed purchase does nothing more
                    // and leaves the popup open.
                    GoldBuyHelper.BuyPermanentBooster(BoosterType, (purchaseSuccessful) =>
                    {
                        if (purchaseSuccessful)
                        {
                            Debug.LogWarning("ShopConfirmPopup:ProcessInput : purchaseSuccessful");
                            AnalyticsHelper.getInstance().GetJungleStoreItem(BoosterType.ToString());
                            AnalyticsHelper.getInstance().GetItem(BoosterType.ToString());
                            updatePurchaseIcon.Invoke();

                            //check if the booster is plus max heart , we have to update the player hp in my intem to gain new hp for user.
                            if (BoosterType == BoosterTypeDef.PlusMaxHeart)
                            {
                                if (openfrom == "LevelSelectGUI")
                                {
                                    LevelSelectGUI.GetInstance().UpdateMaxHeartNumber();
                                    LevelSelectGUI.GetInstance().UpdateSwitchHeartBar();
                                }
                                else
                                {
                                    // Outside level select, the gameplay HUD heart buttons and
                                    // heart bar are refreshed instead.
                                    GameScenes.GameSceneManager.inst.ButtonPlus.UpdateMaxHeartNumber();
                                    GameScenes.GameSceneManager.inst.ButtonPlusEx.UpdateMaxHeartNumber();
                                    GameScenes.GameSceneManager.inst.HeartPanel.UpdateSwitchHeartBar();
                                }

                                // Tops hearts up to the new slot count. For example, 6 slots and 5
                                // hearts adds 1 heart. Nothing is added when hearts already equal
                                // or exceed the slot count.
                                if (UserItemHandler.GetInstance().Controller.GetHeartSlotCount() > UserItemHandler.GetInstance().Controller.Hearts)
                                {
                                    int numberofNewHearts = UserItemHandler.GetInstance().Controller.GetHeartSlotCount() - UserItemHandler.GetInstance().Controller.Hearts;
                                    UserItemHandler.GetInstance().Controller.AddHeart(Convert.ToUInt32(numberofNewHearts));
                                }
                            }
                            else if (BoosterType == BoosterTypeDef.FastHeartCooldown)
                            {
                                   PPLSDKConfig.inst.HeartCooldown = 900; // 15 mins
                            }
                            // Starts the animation only after all the effects above are applied.
                            // The popup then closes through checkFinishStatus, not here.
                            playPurchesedItem();
                        }
                    } ,  Analytics.ScreenType.PermaShopScreen);
                }
                else
                {
                    PopupInSceneManager.inst.DespawnPopup(this, false);
                    AudioManager.inst.PlaySound(1006, 0.0f);
                }

                return true;
            }
        }

        if (ButtonClose != null)
        {
            if (ButtonClose.ProcessInput(pressed, hold, released, ray))
            {
                PopupInSceneManager.inst.DespawnPopup(this, false);
                AudioManager.inst.PlaySound(1006, 0.0f);

                return true;
            }
        }

        return false;
    }


    private void Update()
    {
        checkFinishStatus();
    }

    /// <summary>
    /// Polled every frame. Once the base layer of the purchase animation reaches the Finish state,
    /// the popup despawns and the flag is reset, so this happens only once.
    /// </summary>
    private void checkFinishStatus()
    {
        if (didCloseWithPurchase && boosterAnim != null)
        {
            if (boosterAnim.GetCurrentAnimatorStateInfo(0).IsName("Finish"))
            {
                PopupInSceneManager.inst.DespawnPopup(this, false);
                didCloseWithPurchase = false;
            }
        }
    }

    /// <summary>
    /// Hides and disables OK so it can't be pressed during the animation, then fires the StartAnim
    /// trigger and the ray animation. With no icon, or no Animator under it, nothing happens and
    /// the popup stays open.
    /// </summary>
    private void playPurchesedItem()
    {
        if (selectedTransformBooster != null)
        {
            boosterAnim = selectedTransformBooster.GetComponentInChildren<Animator>();
            if (boosterAnim != null)
            {
                ButtonOK.EnableButton(false);
                ButtonOK.gameObject.SetActive(false);
                didCloseWithPurchase = true;
                boosterAnim.SetTrigger("StartAnim");
                RayAnimation.Play("RayDoubleRotation_Purchase");
            }
        }  
    }

    /// <summary>
    /// Plays the closing sound after the base despawn work.
    /// </summary>
    public override void DespawnPopup()
    {
        base.DespawnPopup();

        AudioManager.inst.PlaySound(1004, 0.0f);
    }

    #endregion

}

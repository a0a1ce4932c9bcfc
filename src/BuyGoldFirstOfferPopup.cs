/*
 * Shows a folding popup with buy and close buttons and plays sound 1005 when it opens.
 */
using UnityEngine;
using Soomla.Store;

public class BuyGoldFirstOfferPopup : FoldingPopup
{

    public Button2D ButtonBuy;
    public Button2D ButtonClose;

    public override void Init(string param)
    {
        base.Init(param);
    }

    public override void Start()
    {
        base.Start();
        toShow = true;

        AudioManager.inst.PlaySound(1005);
    }

    /// <summary>
    /// Either button consumes the input and returns true; no other action follows here.
    /// </summary>
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (ButtonBuy != null && ButtonBuy.ProcessInput(pressed, hold, released, ray))
        {
            return true;
        }
        if (ButtonClose != null && ButtonClose.ProcessInput(pressed, hold, released, ray))
        {
            return true;
        }
        return false;
    }

}

/*
 * Shows a free-gold amount given as the Init param and plays a sound on start. OK replaces this
 * popup with the shop popup.
 */
using UnityEngine;

public class FreeGoldPrizePopup : FoldingPopup
{

    public tk2dTextMesh AmountText;

    public Button2D ButtonOK;

    //------------------------------------------------------------------
    public override void Init(string param)
    {
        // The param text is shown as the amount exactly as passed, and it is set before base.Init
        // runs.
        AmountText.text = param;
        base.Init(param);
    }

    //------------------------------------------------------------------
    public override void Start()
    {
        base.Start();
        toShow = true;
        AudioManager.inst.PlaySound(1005);
    }

    //------------------------ Input Button Event ------------------------
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (ButtonOK != null && ButtonOK.ProcessInput(pressed, hold, released, ray))
        {
            // The popup despawns itself first and then spawns FakeShopPopup with an empty param.
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
            PopupInSceneManager.inst.SpawnPopup(PopupType.FakeShopPopup, string.Empty, null);

            return true;
        }

        return false;
    }
}

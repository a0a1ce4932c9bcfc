/*
 * Shows a single booster icon with an OK button. Pressing OK destroys the button and sets
 * ClosingPopup but does not despawn; removal is done by the separate public Despawn method.
 */
using UnityEngine;

public class BoosterChestPopup : SnapCenterPopup
{
    [SerializeField]
    Button2D buttonOK;
    [SerializeField]
    SwitchSprite booster;
    [HideInInspector]
    public bool ClosingPopup = false;

    public override void Start()
    {
        base.Start();
        toShow = true;
    }

	//---------------------------
	// Set reward icon sprites
	//---------------------------
	public void SetupSprite(BoosterTypeDef BoosterType)
	{
		// The sprite name is "Booster_" plus the enum name. None leaves the current sprite as it
		// is.
		string spr = "Booster_" +BoosterType.ToString();
		if (BoosterType != BoosterTypeDef.None)
			booster.ChangeSprite( spr );
	}

    public override void Update()
    {
        base.Update();
    }

    //---------------------------
    // Process touch
    //---------------------------
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        // Input is ignored once toDestroy is set.
        if (toDestroy == true)
        {
            return false;
        }

        if (buttonOK != null && buttonOK.ProcessInput(pressed, hold, released, ray) == true)
        {
            // After the button is destroyed the popup stays on screen, and ClosingPopup is the
            // only signal that OK was pressed.
            buttonOK.Destroy();

            ClosingPopup = true;
            return true;
        }

        return false;
    }

    public void Despawn()
    {
        PopupInSceneManager.inst.DespawnPopup(this);
    }
}

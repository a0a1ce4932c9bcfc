/*
 * Shows a booster reward icon with one OK button. SetupSprite chooses the sprite from either a
 * BoosterTypeDef or an item-name string, and pressing OK destroys the button, sets ClosingPopup
 * and despawns the popup.
 */
using UnityEngine;

public class AdventHaloweenRewardPopup : SnapCenterPopup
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
		// The sprite name is "Booster_" plus the enum name; for example ShuffleBoard gives
		// "Booster_ShuffleBoard". None leaves the current sprite as it is.
		string spr = "Booster_" +BoosterType.ToString();
		if (BoosterType != BoosterTypeDef.None)
			booster.ChangeSprite( spr );
	}
	public void SetupSprite(string itemname)
	{
		string spr = "";
		// Maps four snake_case item names to booster sprites. Any other name, including an empty
		// one, falls back to "gold_popup".
		switch(itemname)
		{
			case "destroy_object":	spr = "Booster_"+BoosterTypeDef.DestroyObject;	break;
			case "shuffle_board":	spr = "Booster_"+BoosterTypeDef.ShuffleBoard;	break;
			case "no_time_limitation":		spr = "Booster_"+BoosterTypeDef.NoTimeLimitation;		break;
			case "remove_color_cube":	spr = "Booster_"+BoosterTypeDef.RemoveColorCube;	break;
			default:				spr = "gold_popup";					break;
		}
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
        // Once toDestroy is set, input is ignored, so OK cannot fire twice while the popup closes.
        if (toDestroy == true)
        {
            return false;
        }

        if (buttonOK != null && buttonOK.ProcessInput(pressed, hold, released, ray) == true)
        {
            // The button is destroyed before the despawn request.
            buttonOK.Destroy();

            ClosingPopup = true;
            Despawn();
            return true;
        }

        return false;
    }

    public void Despawn()
    {
        PopupInSceneManager.inst.DespawnPopup(this);
    }
}

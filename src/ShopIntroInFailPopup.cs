using UnityEngine;
/// <summary>
/// Shop intro in fail popup.
/// </summary>
public class ShopIntroInFailPopup : SnapCenterPopup 
{
	#region Variable

	public Button2D buttonOk;
    public Button2D buttonClose;

    public TextCtrl DetailText;
    public TextCtrl TitleText;

	#endregion

	#region Unity's methods

	// Use this for initialization
    public override void Start()
    {
		base.Start ();

        toShow = true;
	}

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (buttonClose != null)
        {
            if (buttonClose.ProcessInput(pressed, hold, released, ray))
            {
                // clearShadow is false, so the shadow stays for the popup underneath.
                PopupInSceneManager.inst.DespawnPopup(this, clearShadow: false);
                return true;
            }
        }

        if (buttonOk != null)
        {
            if (buttonOk.ProcessInput(pressed, hold, released, ray))
            {
                PopupInSceneManager.inst.DespawnPopup(this, clearShadow: false);
                return true;
            }
        }

        return false;
    }
	

	#endregion

}

/*
 * Plain acknowledgement popup that shows once initialized and despawns when OK or Close is
 * pressed, consuming that input. OK is checked first, and both buttons do the same thing.
 */
using UnityEngine;
/// <summary>
/// Shop success popup 
/// </summary>
public class ShopSuccessPopup : SnapCenterPopup
{
    #region Variable

    public Button2D ButtonClose;
    public Button2D ButtonOK;

    #endregion

    #region Unity's methods

    // Use this for initialization
	public override void Start ()
    {
        base.Start();

	}

    /// <summary>
    /// toShow is set in Init rather than in Start, so the popup is flagged to show as soon as it is
    /// initialized.
    /// </summary>
    public override void Init(string param)
    {
        base.Init(param);
        toShow = true;
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        
        if (ButtonOK != null)
        {
            if (ButtonOK.ProcessInput(pressed, hold, released, ray))
            {
                PopupInSceneManager.inst.DespawnPopup(this, false);
                return true;
            }
        }

        if (ButtonClose != null)
        {
            if (ButtonClose.ProcessInput(pressed, hold, released, ray))
            {
                PopupInSceneManager.inst.DespawnPopup(this, false);
                return true;
            }
        }

        return false;
    }

	#endregion

}

/*
 * Shows a rate prompt with two buttons. Later records a decline event and closes. Rate stores a
 * flag in persistent storage, records acceptance, opens the platform's store review page and
 * closes. Input is consumed only when one of the buttons reports a hit.
 */
using UnityEngine;
/// <summary>
/// Rate us popup (Rate, Later).
/// </summary>
public class RateUsPopup : SnapCenterPopup 
{
	#region Variable

	public Button2D ButtonRate;
	public Button2D ButtonLater;

	#endregion

	#region Unity's methods

	// Use this for initialization
	public override void Start ()
    {
		base.Start ();
	}

    public override void Init(string param)
    {
        base.Init(param);
        toShow = true;
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {

        if (ButtonLater != null)
        {
            if (ButtonLater.ProcessInput(pressed, hold, released, ray))
            {
                StandardEventWrapper.GetInstance().RateUsDecline();

                PopupInSceneManager.inst.DespawnPopup(this, false);
                return true;
            }
        }

        if (ButtonRate != null)
        {
            if (ButtonRate.ProcessInput(pressed, hold, released, ray))
            {
                // RatingShown is written only on Rate, never on Later.
                PersistentStorage.SetString("RatingShown", "Yes");
                StandardEventWrapper.GetInstance().RateUsAccept();

                // Android opens its store through a market scheme URL; every other platform gets
                // the iOS store review URL.
                if (Application.platform == RuntimePlatform.Android)
                {
                    ApplicationHelper.OpenURL(@"market://details?id=APP_PACKAGE_ID");
                }
                else
                {
                    ApplicationHelper.OpenURL(@"http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=APP_STORE_ID&pageNumber=0&sortOrdering=2&type=Purple+Software&mt=8");
                }

                PopupInSceneManager.inst.DespawnPopup(this, false);
                return true;
            }
        }

        return false;
    }


    #endregion

}

/*
 * Receives callbacks on a win popup's star and gold reward objects and passes them on to
 * SummaryWinPopup.
 */
using UnityEngine;

public class AnimationHelper_WinpopupReference : MonoBehaviour {

    [SerializeField]
    Animator GoldReward;

    [SerializeField]
    SummaryWinPopup popup;

    void GoldRewardCallback()
    {
        popup.isReadyToShowButton = true;
    }

    void ShowButtonCallback()
    {
        // The star number comes from the object's name with "Star" removed, so "Star3" gives 3; a
        // name that does not parse leaves 0.
        int star = 0;
        int.TryParse(transform.name.Replace("Star", string.Empty), out star);

        if (star == 3)
            popup.CheckCanGetGoldReward();
        else
            popup.checkReadyToShowButtonOnFirstAndSecondStar(star);
    }
	
}

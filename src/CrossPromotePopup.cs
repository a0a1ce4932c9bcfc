/*
 * On start it shows the switch sprite's first frame; close despawns the popup and returns true,
 * while the ads button opens the configured cross-promotion URL.
 */
using UnityEngine;

public class CrossPromotePopup : SnapCenterPopup 
{
	public Button2D buttonConnect;
	public Button2D buttonClose;
    public Button2D buttonAds;

	public TextCtrl DetailText;

    public SwitchSprite selectSprite;
	
	public override void Start()
	{
		base.Start();
		toShow = true;
        initImage();
	}

    void initImage()
    {
        selectSprite.ChangeSprite(0);
    }

    override public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		if (buttonClose != null && buttonClose.ProcessInput (pressed, hold, released, ray)) 
		{
            PopupInSceneManager.inst.DespawnPopup(this, false, false);
			return true;
		}     
        if (buttonAds != null && buttonAds.ProcessInput(pressed, hold, released, ray))
        {
            string url = GameConfig.inst.GetStaticCrossPromoAdsURL();
            // With a null or empty URL neither the analytics event nor the link fires, and the ads
            // tap still returns false either way.
            if (!string.IsNullOrEmpty(url))
            {
                AnalyticsHelper.getInstance().ViewAdvertisement("ComingSoonAd");
                ApplicationHelper.OpenURL(url, true);
            }
        }
		return false;
	}
}

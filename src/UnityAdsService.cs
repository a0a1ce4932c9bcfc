/*
 * Advertising service whose Init looks up the first Android entry in the SDK ad config and passes
 * it to SetUnityAdsInformation, logging a warning and stopping when that returns false. The
 * Obsolete attribute is marked as an error, so any code that references this class fails to
 * compile.
 */
using System;
using System.Linq;
using UnityEngine;


[Obsolete("IAdvertisingService implementations are obsolete. Please use Fyber for ad aggregation and services", true)]
public class UnityAdsService : IAdvertisingService
{
    #region IAdvertisingService

    public bool IsInitialized { get; private set; }
    public bool IsSupported { get; private set; }
    public bool IsShowing { get; private set; }
    public bool AllowPrecache
    {
        get { return false; }
        set
        {
        }
    }

    #endregion


    #region IAdvertisingService implementations

    public void Init(bool testMode = false)
    {
		PPLSDKConfig.AdsInfoItem adInfo = PPLSDKConfig.inst.AdsInfo
											.FirstOrDefault(ad =>	ad.platform == PPLSDKConfig.PlatformType.ANDROID);

		if (!SetUnityAdsInformation(adInfo))
		{
			Debug.LogWarning("UnityAdsService.Init | No Ad Info item defined for current platform '" + Application.platform);

			return;
		}
	}

    public void Show(Action<AdvertisingHandler.AdShowResult> onCompleted)
    {
    }

    public void Dispose()
    {
    }

    #endregion


    #region utility methods

    private AdvertisingHandler.AdShowResult GetResult(string resultString)
    {
        // Maps an ad result string to AdShowResult; "Finished" becomes Completed, and any unlisted
        // string, such as "Pending", also falls through to Completed.
        switch (resultString)
        {
            case "Failed":
                return AdvertisingHandler.AdShowResult.Failed;

            case "Skipped":
                return AdvertisingHandler.AdShowResult.Skipped;

            case "Finished":
                return AdvertisingHandler.AdShowResult.Completed;
        }

        return AdvertisingHandler.AdShowResult.Completed;
    }

    private bool SetUnityAdsInformation(PPLSDKConfig.AdsInfoItem adInfo)
    {
		// Returns false for every input, so Init always takes the warning path.
		return false;
    }

    #endregion
}

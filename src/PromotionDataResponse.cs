/*
 * Builds a promotion package from the campaign parameters and adds it to the ads promo manager
 * during construction. Every key is read with the indexer, so each one must be present or
 * construction throws KeyNotFoundException.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PromotionDataResponse : GameParametersResponse {
    public PromotionDataResponse(Dictionary<string, object> dictionary)
        : base(dictionary) {
        PromopackageData promoPackage = new PromopackageData();
        promoPackage.ActionType = parameters["actionType"].ToString();
        promoPackage.ButtonText = parameters["buttonText"].ToString();
        promoPackage.CounterActionSource = parameters["counterActionSource"].ToString();
        // bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
        promoPackage.EnableBlackOverlay = bool.Parse(parameters["enableBlackOverlay"].ToString());
        promoPackage.TriggerPoint = parameters["triggerPoint"].ToString();
        promoPackage.ExternalImageURL = parameters["url"].ToString();
        promoPackage.ForceOpen = bool.Parse(parameters["forceOpen"].ToString());
        promoPackage.IconType = parameters["iconType"].ToString();
        promoPackage.Name = parameters["name"].ToString();
        promoPackage.PopupType = parameters["popupType"].ToString();
        // cooldownDuration is treated as seconds and divided in floating point, so 5400 gives 1.5
        // hours.
        promoPackage.TimeLimitInHour = Convert.ToSingle(parameters["cooldownDuration"].ToString()) / 3600f;
        AdsPromoManager.GetInstance().AddData(promoPackage);
    }
}

/*
 * Turns an engagement reply into a typed campaign response. GetResponse checks for an error first,
 * then for an image message, then for a "parameters" entry. GetGameParametersResponse looks up
 * parameters.responseType in a table and picks a subclass, falling back to the plain
 * GameParametersResponse. The chosen constructors do their own setup as soon as they are created.
 */
using UnityEngine;
using System.Collections.Generic;
using DeltaDNA;
using System;
public class CampaignResponseFactory 
{
    public static CampaignResponse GetResponse(Engagement engagement)
    {
        // An error takes priority even when JSON is present, and the message reads status code, "
        // : ", then the error text.
        if(!string.IsNullOrEmpty(engagement.Error))
        {
            return new ErrorCampaignResponse(engagement.DecisionPoint,engagement.StatusCode + " : " + engagement.Error);
        }
        else if(engagement.JSON != null && engagement.JSON.Count > 0)
        {
            var dictionary = engagement.JSON;

            var imageMessage = ImageMessage.Create(engagement);
            if (imageMessage != null)
            {
                return new ImageMessageResponse(imageMessage, dictionary);
            }
            else
            {
                if(dictionary.ContainsKey("parameters"))
                {
                    return GetGameParametersResponse(dictionary);
                }

            }
        }

        // Reached for a null or empty JSON body, or for a body with neither an image message nor
        // "parameters".
        return null;
    }

    public static GameParametersResponse GetGameParametersResponse(Dictionary<string,object>dictionary)
    {
        var parameters = dictionary["parameters"] as Dictionary<string, object>;
        if(parameters.ContainsKey("responseType"))
        {
            var responseType = parameters["responseType"].ToString();
            // The lookup uses the exact, case-sensitive string, so "shopoffer" falls back to the
            // generic response.
            if (customResponseByResponseType.ContainsKey(responseType))
            {
                return customResponseByResponseType[responseType](dictionary);
            }
            else
            {
                Debug.LogError("ResponseType not found on custom Dictionary. This shouldn't happen. Returning generic parameter");
                return new GameParametersResponse(dictionary);
            }
        }
        else
        {
            return new GameParametersResponse(dictionary);
        }

    }

    /// <summary>
    /// Maps each responseType to a constructor, so a new typed response needs an entry here.
    /// </summary>
    static Dictionary<string,Func<Dictionary<string,object>,GameParametersResponse>> customResponseByResponseType = new Dictionary<string, Func<Dictionary<string, object>, GameParametersResponse>>()
    {
        {"ShopOffer", dict => new ShopOfferResponse(dict)},
        {"WeekendEvent", dict => new WeekendEventResponse(dict)},
        {"PromotionData", dict => new PromotionDataResponse(dict)}
    };
}

/*
 * Sends an engagement request for a decision point and hands the reply to an optional callback.
 * Any parameters are copied onto a new engagement, which goes out through the DDNA instance. A
 * reply becomes a typed response through the factory, and a failure becomes an
 * ErrorCampaignResponse. The shorter overloads pass null for whatever they leave out.
 */
using UnityEngine;
using System.Collections.Generic;
using DeltaDNA;

public class CampaignController 
{
    public static void RequestCampaign(DecisionPoint decisionPoint)
    {
        RequestCampaign(decisionPoint, null, null);
    }

    public static void RequestCampaign(DecisionPoint decisionPoint, System.Action<CampaignResponse>callback)
    {
        RequestCampaign(decisionPoint,null, callback);
    }

    public static void RequestCampaign(DecisionPoint decisionPoint, Dictionary<string,object>parameters)
    {
        RequestCampaign(decisionPoint, parameters,null);
    }

    public static void RequestCampaign(DecisionPoint decisionPoint,Dictionary<string,object>parameters, System.Action< CampaignResponse> callback)
    {
        var engagement = new Engagement(decisionPoint.ToString());

        // With null parameters the engagement is sent with no extra params.
        if (parameters != null)
        {
            foreach(var parameter in parameters)
            {
                engagement.AddParam(parameter.Key, parameter.Value);
            }
        }


        DDNA.Instance.RequestEngagement(engagement, (response) =>
        {
            Debug.Log("DDNA.Engagement Response : " + response);
            // The factory can return null, so the callback may receive null.
            var campaignResponse = CampaignResponseFactory.GetResponse(response);
            // With no callback the response is still built, so its constructor work still runs.
            if (callback != null)
            {
                callback(campaignResponse);
            }
        }, 
        (exception) =>
        {
            var errorResponse = new ErrorCampaignResponse(decisionPoint.ToString(),exception.Message);
            if (callback != null)
            {
                callback(errorResponse);
            }
        });

    }
}

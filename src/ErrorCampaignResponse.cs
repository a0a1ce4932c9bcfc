/*
 * Holds an engagement failure message and logs it with its decision point; it passes no
 * dictionary, so IsCachedResponse is false.
 */
using UnityEngine;
public class ErrorCampaignResponse : CampaignResponse
{
	private string message;


	public ErrorCampaignResponse(string decisionPoint,string message) :base(null)
	{
		this.message = message;
		Debug.LogError("Error on RequestEngagement at " + decisionPoint + " : "+ message);
	}

	public string Message { get{return message;}}

}

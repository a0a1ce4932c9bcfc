/*
 * Adds game parameters, built by the factory from the same dictionary, possibly as a typed
 * subclass with its own setup.
 */
using UnityEngine;
using System.Collections.Generic;
public class MessageResponse : CampaignResponse
{
	protected GameParametersResponse gameParameter;

	public MessageResponse(Dictionary<string,object>dictionary): base (dictionary)
	{
		gameParameter = CampaignResponseFactory.GetGameParametersResponse(dictionary);
	}


	public GameParametersResponse GameParameter { get{return gameParameter;} }
}

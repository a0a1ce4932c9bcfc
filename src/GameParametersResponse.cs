/*
 * Reads the "parameters" entry of an engagement dictionary into Parameters, which stays null when
 * the entry is missing or is not a string-keyed dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
public class GameParametersResponse : CampaignResponse
{
	protected Dictionary<string,object>parameters;
	public GameParametersResponse(Dictionary<string,object>dictionary) : base(dictionary)
	{
		if(dictionary != null && dictionary.ContainsKey("parameters"))
		{
			this.parameters = dictionary["parameters"] as Dictionary<string,object>;
		}
	}

	public Dictionary<string,object>Parameters { get{return parameters;} }
}

using UnityEngine;
using System.Collections.Generic;
public abstract class CampaignResponse 
{
	protected bool isCachedResponse;

	public CampaignResponse(Dictionary<string,object>dictionary)
	{
		// The flag is only set when the key is present, so it defaults to false. Convert.ToBoolean
		// also accepts strings like "true".
		if(dictionary != null && dictionary.ContainsKey("isCachedResponse"))
		{
			isCachedResponse = System.Convert.ToBoolean(dictionary["isCachedResponse"]);
		}
	}
    /// <summary>
    /// Gets a value indicating whether this response is cached.
    /// This is useful to distinguish whether this response is returned from server response or is loaded from cached.
    /// </summary>
    /// <value><c>true</c> if this response is cached; otherwise, <c>false</c>.</value>
    public bool IsCachedResponse { get{return  isCachedResponse;}}

}

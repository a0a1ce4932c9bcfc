/*
 * Opens a URL through Unity and, unless told not to, reports the visit to analytics.
 */
using UnityEngine;

public class ApplicationHelper {

	public static void OpenURL(string url, bool sendAnalyticEvent = true)
	{
		Application.OpenURL(url);

		if(sendAnalyticEvent)
			AnalyticsHelper.getInstance().VisitLink(url);
	}
}

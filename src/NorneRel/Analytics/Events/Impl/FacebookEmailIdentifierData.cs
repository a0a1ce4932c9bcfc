/*
 * Wraps an email address as analytics identifier data under the fixed name "facebook_email",
 * storing the value exactly as passed to the constructor.
 */
using NorneRel.Analytics.Events.Api;
using UnityEngine;

namespace NorneRel.Analytics.Events.Impl
{
	public class FacebookEmailIdentifierData : IAnalyticsIdentifierData
	{
		private string identifierName = "facebook_email";
		private string email;

		public FacebookEmailIdentifierData(string email)
		{
			this.email = email;
		}

		public string GetIdentifierName()
		{
			return identifierName;
		}

		public string GetIdentifierValue()
		{
			return email;
		}

	}
}

/*
 * Holds one social id that acts both as an identifier named "facebook_id" and as the social
 * network id for the network "facebook". GetIdentifierValue and GetSocialNetworkId therefore
 * always return the same string.
 */
using NorneRel.Analytics.Events.Api;


namespace NorneRel.Analytics.Events.Impl
{
	public class FacebookIdentifierData : IAnalyticsIdentifierData, IAnalyticsSocialIdentifierData
	{
		private string socialNetworkName = "facebook";
		private string identifierType = "facebook_id";
		private string socialId;

		public FacebookIdentifierData(string socialId)
		{
			this.socialId = socialId;
		}

		public string GetIdentifierName()
		{
			return identifierType;
		}

		public string GetIdentifierValue()
		{
			return socialId;
		}

		public string GetSocialNetworkName()
		{
			return socialNetworkName;
		}

		public string GetSocialNetworkId()
		{
			return socialId;
		}

	}
}

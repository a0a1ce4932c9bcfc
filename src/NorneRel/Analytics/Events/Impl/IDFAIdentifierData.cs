/*
 * Wraps an advertising id as analytics identifier data under the fixed name "idfa", storing the
 * value exactly as passed to the constructor.
 */
using NorneRel.Analytics.Events.Api;
using UnityEngine;

namespace NorneRel.Analytics.Events.Impl
{
	public class IDFAIdentifierData : IAnalyticsIdentifierData
	{
		private string identifierName = "idfa";
		private string identifierValue;

		public IDFAIdentifierData(string id)
		{
			identifierValue = id;
		}

		public string GetIdentifierName()
		{
			return identifierName;
		}

		public string GetIdentifierValue()
		{

			return identifierValue;
		}

	}
}

/*
 * Wraps a device id as analytics identifier data under the fixed name "device_id", storing the
 * value exactly as passed to the constructor.
 */
using NorneRel.Analytics.Events.Api;
using UnityEngine;

namespace NorneRel.Analytics.Events.Impl
{
	public class DeviceIdentifierData : IAnalyticsIdentifierData
	{
		private string identifierName = "device_id";
		private string identifierValue;

		public DeviceIdentifierData(string id)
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

using NorneRel.Analytics.Events.Api;


namespace NorneRel.Analytics.Events.Impl
{
	/// <summary>
	/// Supplies the in-house id under the identifier name "ixrarex_id".
	/// </summary>
	public class IxrarexIdentifierData : IAnalyticsIdentifierData
	{
		private string identifierName = "ixrarex_id";
		private string identifierValue;

		public IxrarexIdentifierData(string id)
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

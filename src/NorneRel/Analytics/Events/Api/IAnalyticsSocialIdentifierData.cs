namespace NorneRel.Analytics.Events.Api
{
    /// <summary>
    /// Has the same name-and-value shape as IAnalyticsIdentifierData, but for a social network and
    /// the user's ID on it.
    /// </summary>
    public interface IAnalyticsSocialIdentifierData
    {
        /// <summary>
        /// Return the social network identifier name for the given implementation
        /// </summary>
        string GetSocialNetworkName();

        /// <summary>
        /// Return the specific analytics identifier value for the given implementation
        /// </summary>
        string GetSocialNetworkId();
    }
}

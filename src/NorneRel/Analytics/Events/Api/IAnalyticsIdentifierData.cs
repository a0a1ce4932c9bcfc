namespace NorneRel.Analytics.Events.Api
{
    /// <summary>
    /// The name says which kind of ID the value holds; the two are read as a pair.
    /// </summary>
    public interface IAnalyticsIdentifierData
    {
        /// <summary>
        /// Return the unique identifier name for the given implementation
        /// </summary>
        string GetIdentifierName();

        /// <summary>
        /// Return the specific analytics identifier value for the given implementation
        /// </summary>
        string GetIdentifierValue();
    }
}

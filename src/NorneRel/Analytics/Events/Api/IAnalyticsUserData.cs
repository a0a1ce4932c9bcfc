/*
 * Sets analytics user profile data: identity, provider properties, referrer attribution and cost,
 * age, location, gender, current level and installed games.
 */
namespace NorneRel.Analytics.Events.Api
{
    public interface IAnalyticsUserData
    {
        void SetUserDataIdentity(IAnalyticsIdentifierData identifierData);
        void SetUserPropertiesData(IAnalyticsUserPropertesData userPropertiesData);

        void SetUserDataReferrerId(string publisherName, string campaignName);

        /// <summary>
        /// The organic variant takes no publisher or campaign, unlike SetUserDataReferrerId.
        /// </summary>
        void SetUserDataReferrerIdOrganic();

        /// <summary>
        /// cost defaults to 0.0 when omitted.
        /// </summary>
        void SetUserDataReferrerCost(double cost = 0.0);

        void SetUserAge(int age);
        void SetUserLocation(string location);
        void SetUserGender(string gender);
        void SetUserCurrentLevel(int level);

        void SetUserDataIxrarexGamesInstalled(string[] bundleId);

    }
}

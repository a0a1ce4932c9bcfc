/*
 * Account service contract: login state, identity and token values, and events raised when init,
 * login and logout finish or fail. LoginType has only three distinct values, because NoId and
 * NotLoggedIn are aliases of Offline, so they compare equal to it and a switch cannot list them as
 * separate cases.
 */
using System;

namespace NorneRel.Account
{
    public enum LoginType
    {
        Offline,
        OnlineDevice,
        OnlineSocial,
        // Offline is the state with the default "NoId" account, before any login.
        NoId = Offline,
        NotLoggedIn = Offline,
    }

    public interface IAccountManager
    {
        LoginType LogStatus { get; }
        string AccountId { get; }

        string SocialId { get; }
        string AccessToken { get; }
        string UserItemId { get; }
        string SocialUserName { get; }

        /// <summary>
        /// Raised with a LoginType, separately from the login and logout completion events below.
        /// </summary>
        event Action<LoginType> LogTypeChanged;
        
        event Action InitComplete;
        event Action LoginComplete;
        event Action LoginFailed;
        event Action LogoutComplete;
        event Action LogoutFailed;

        /// <summary>
        /// Both flags default to false, so a caller passing only the three strings gets neither
        /// option.
        /// </summary>
        void Init(string gameId, string gameToken, string gameVersion, bool isStraightToSocial = false, bool isForcedOffline = false);
        void Login();
        void Logout();
        void Relogin();

        string GetDeviceId();
        string GetDeviceIdAlias();
    }
}

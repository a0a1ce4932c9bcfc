/*
 * Holds account fields stored as user data. GenerateDefaultData sets the placeholder state that
 * AccountManager reads as having no account, because of the "NoId" id.
 */
using NorneRel.Data;
using System;

namespace NorneRel.Account
{
    public class AccountData : IUserData
    {
        public string AccountId;
        public string SocialUserId;
        public string AccessToken;
        public DateTime AccessTokenExpiredDate;
        public string SocialName;
        public string UserItemId;

        public bool IsSocialLogin;

        public AccountData()
        {

        }

        public void GenerateDefaultData()
        {
            this.AccountId = "NoId";
            this.AccessToken = string.Empty;
            this.SocialName = string.Empty;
            this.AccessTokenExpiredDate = System.DateTime.MinValue;
            // Defaults to true, but AccountManager also requires a real account before treating
            // the login as social.
            this.IsSocialLogin = true;
        }
    }
}

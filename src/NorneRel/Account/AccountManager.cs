/*
 * Supplies the service-specific parts of the base login flow. It chooses the login URL and request
 * body and maps login JSON into AccountData. It also judges the stored account state. Social
 * requests send the social helper's access token with the device id, while device requests send
 * only the device id.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;
using System;
using NorneRel.Data;

namespace NorneRel.Account
{
    /// <summary>
    /// Account Manager class to handle login control.
    /// Connects to social/device logins.
    /// </summary>
    public class AccountManager : BaseAccountManager<AccountData>
    {
        /// <summary>
        /// Its field names mirror the keys of the login response, because JsonFx fills fields by
        /// matching names.
        /// </summary>
        internal class PPLLoginData
        {
            public int userId;
            public int userItemId;
            public string firstName;
            public string lastName;
            public string gender;
            public string locale;
            public string link;
            public string timeZone;
            public string device;
            public string email;
            public Dictionary<string, string> location;
            public int totalFriends;
            public string facebookId;
            public string accessToken;
            /// <summary>
            /// default(DateTime) is DateTime.MinValue, so a response without an expiry yields a
            /// token that HasValidToken treats as expired.
            /// </summary>
            public DateTime accessTokenExpiry = default(DateTime);

            public static PPLLoginData CreateFromJson(string data)
            {
                return JsonReader.Deserialize<PPLLoginData>(data);
            }
        }

        /// <summary>
        /// Each property reads straight from the current accountData, so it reflects the latest
        /// stored or converted login.
        /// </summary>
        public override string AccountId { get { return accountData.AccountId; } }
        public override string SocialId { get { return accountData.SocialUserId; } }
        public override string AccessToken { get { return accountData.AccessToken; } }
        public override string UserItemId { get { return accountData.UserItemId; } }
        public override string SocialUserName { get { return accountData.SocialName; } }

        /// <summary>
        /// Serializes as {"deviceId":…,"accessToken":…} for the social login endpoint.
        /// </summary>
        internal class PPLLoginRequestBody : IJsonSerializable
        {
            public string deviceId;
            public string accessToken;

            public string ToJson()
            {
                return JsonWriter.Serialize(this);
            }
        }

        internal class PPLLoginByDeviceIdRequestBody : IJsonSerializable
        {
            public string deviceId;

            public string ToJson()
            {
                return JsonWriter.Serialize(this);
            }
        }

        public AccountManager(MonoBehaviour engine, ISocialHelper socialHelper, ILocalStorage localStorage, IBackendHandler backendHandler, string[] extraPermisssions = null) 
            : base(engine, socialHelper, localStorage, backendHandler, extraPermisssions)
        {

        }

        protected override bool HasAccount()
        {
            // "NoId" is the value written by AccountData.GenerateDefaultData, so default data
            // counts as having no account.
            return !string.IsNullOrEmpty(accountData.AccountId) && accountData.AccountId != "NoId";
        }

        protected override bool HasValidToken()
        {
            // check if the token is expired
            return accountData.AccessTokenExpiredDate > System.DateTime.Now;
        }

        protected override bool IsSocialLogin()
        {
            // The HasAccount check matters because default data already has IsSocialLogin set to
            // true.
            return HasAccount() && accountData.IsSocialLogin;
        }

        protected override bool IsDeviceLogin()
        {
            return HasAccount() && !accountData.IsSocialLogin;
        }

        protected override AccountData ConvertToAccountData(string jsonResult)
        {
            // userId and userItemId are ints, so if the response omits them, their default 0
            // becomes the string "0", which HasAccount accepts.
            var ppl = JsonReader.Deserialize<PPLLoginData>(jsonResult);

            var data = new AccountData
            {
                AccessToken = ppl.accessToken,
                AccessTokenExpiredDate = ppl.accessTokenExpiry,
                AccountId = ppl.userId.ToString(),
                UserItemId = ppl.userItemId.ToString(),
                SocialName = ppl.firstName,
                SocialUserId = ppl.facebookId,
                IsSocialLogin = !string.IsNullOrEmpty(ppl.facebookId) && socialHelper.IsSessionValid
            };
            
            return data;
        }

        protected override IJsonSerializable GetDeviceRequestBody()
        {
            var jsonBody = new PPLLoginByDeviceIdRequestBody
            {
                deviceId = GetDeviceId()
            };

            return jsonBody;
        }

        protected override IJsonSerializable GetSocialRequestBody()
        {
            // The device id is sent alongside the social token so both identities reach the same
            // request.
            var jsonBody = new PPLLoginRequestBody
            {
                accessToken = socialHelper.AccessToken,
                deviceId = GetDeviceId()
            };

            return jsonBody;
        }

        protected override string GetDeviceLoginURL()
        {
            return BackendURL.LoginDeviceUrl;
        }

        protected override string GetSocialLoginURL()
        {
            return BackendURL.LoginFacebookUrl;
        }
    }
}

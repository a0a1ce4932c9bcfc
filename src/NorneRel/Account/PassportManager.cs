/*
 * Logs the player into the Passport backend, by device or with a social network token, and looks
 * up other users by id. The overrides here give the base account manager its login URL, request
 * body, login checks and reply parsing, and all of them read or fill the shared accountData.
 * Device and social logins post to the same URL and differ only in the body: a stored account id
 * for a device login, a social access token for a social one. InitialisationPath chooses the route
 * at start-up from the stored account data and the state of the social session.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using JsonFx.Json;
using Core.Utilities;

namespace NorneRel.Account
{
	/// <summary>
	/// Manages the login, account creation etc for the player with the backend.
	/// Can work with or without social networks, however works better when used in tandem (otherwise social playerids are constantly changing...
	/// </summary>
	public class PassportManager : BaseAccountManager<PassportData>
	{
		#region Constructors

		public PassportManager(MonoBehaviour engine, ISocialHelper socialHelper, ILocalStorage localStorage, IBackendHandler backendHandler, string[] extraPermissions = null) :
			base(engine, socialHelper, localStorage, backendHandler, extraPermissions)
		{}  

		#endregion

		#region Properties
		public override string AccountId
		{
			get { return accountData.AccountId; }
		}

		/// <summary>
		/// Falls back to an empty string when no social helper was supplied.
		/// </summary>
		public override string SocialId
		{
			get 
			{ 
				if (socialHelper != null)
					return socialHelper.SocialUserId;

				return String.Empty; 
			}
		}

		public override string AccessToken
		{
			get { return accountData.AccessToken; }
		}

		/// <summary>
		/// Passport has no user item id or social user name, so these two always return an empty
		/// string.
		/// </summary>
		public override string UserItemId
		{
			get { return String.Empty; }
		}


		public override string SocialUserName
		{
			get { return String.Empty; }
		}

		#endregion  // Properties 

		#region  Protected Methods

		/// <summary>
		/// "NoId" is treated as a sentinel for "no account yet", the same as a null or empty id.
		/// </summary>
		protected override bool HasAccount()
		{
			return !String.IsNullOrEmpty(accountData.AccountId) && accountData.AccountId != "NoId";
		}

		/// <summary>
		/// Token validity is judged only by the social session, and this check serves both the
		/// device and the social branch of InitialisationPath.
		/// </summary>
		protected override bool HasValidToken()
		{
			return socialHelper.IsSessionValid;
		}

		/// <summary>
		/// IsSocialLogin and IsDeviceLogin never hold at once and both are false without an
		/// account, which is what sends InitialisationPath to its new-user branch.
		/// </summary>
		protected override bool IsSocialLogin()
		{
			return accountData.IsSocialLogin && HasAccount();
		}

		protected override bool IsDeviceLogin()
		{
			return HasAccount() && !accountData.IsSocialLogin;
		}

		protected override PassportData ConvertToAccountData(string jsonResult)
		{
			PassportLoginResult result = null;

			result = JsonReader.Deserialize<PassportLoginResult>(jsonResult);
			
			PassportData data = new PassportData();
			data.AccountId = result.id;
			data.AccessToken = result.access_token;
			// The login type is taken from whether a social session is live when the reply is
			// parsed, not from which request was sent.
			data.IsSocialLogin = socialHelper.IsSessionValid;

			return data;
		}
		
		protected override IJsonSerializable GetDeviceRequestBody()
		{
			PassportLoginRequestBody requestBody = new PassportLoginRequestBody();

			requestBody.device = new PassportDeviceInfo();
			requestBody.device.id = GetDeviceId();
			requestBody.device.model = SystemInfo.deviceModel;
			
			// Only a stored device account re-sends its id; a social account or the "NoId"
			// sentinel sends null, and ToJson then drops the key so the backend sees no id.
			requestBody.id = !accountData.AccountId.Equals("NoId") && !accountData.IsSocialLogin ? accountData.AccountId : null;
			requestBody.facebook_token = null;

			return requestBody;
		}

		protected override IJsonSerializable GetSocialRequestBody() 
		{
			PassportLoginRequestBody requestBody = new PassportLoginRequestBody();
			
			requestBody.device = new PassportDeviceInfo();
			requestBody.device.id = GetDeviceId();
			requestBody.device.model = SystemInfo.deviceModel;
			
			requestBody.id = null;
			// A social login sends the social token and no account id, so the backend finds the
			// account from the token.
			requestBody.facebook_token = socialHelper.AccessToken;

			return requestBody;
		}

		protected override string GetDeviceLoginURL()
		{
			// Builds "{Passport base URL}/{game name}/login"; GetSocialLoginURL returns the same
			// string.
			return String.Format("{0}/{1}/login", ServicesConfig.inst.GetURL(ServicesConfigData.Server.Passport), ServicesConfig.inst.GameName);
		}

		protected override string GetSocialLoginURL()
		{
			return String.Format("{0}/{1}/login", ServicesConfig.inst.GetURL(ServicesConfigData.Server.Passport), ServicesConfig.inst.GameName);;
		}

		protected override void InitialisationPath(bool forceOffline, bool forceSocial)
		{
			if (socialHelper.IsInitialised)
				BenchmarkTimeGatherer.TagTime("Account Manager - Soical Network Init");
			else
				BenchmarkTimeGatherer.TagTime("Account Manager - No Social Network Init");

			// Offline mode resets to defaults, saves them and reports init complete without any
			// network call.
			if (forceOffline)
			{
		// For development purposes only!!!!
				SetDefaults();
				localStorage.SaveUserData(accountData, String.Empty);
				CallInitCompleteDelegate();
			}
			else
			if (forceSocial)
			{
				// Forced social login makes sure the social network is initialised, logs in there
				// and then exchanges the token with LoginByToken; if the social login fails, init
				// completes straight away.
				MakeSureSocialIsInitialised(() => 
				                            LoginSocialNetwork(() => 
				                               {
							                     	BenchmarkTimeGatherer.TagTime("Account Manager - Login Social Network");
							                     	LoginByToken(GetInitCompleteDelegate());
							                   		
				                               	  }, GetInitCompleteDelegate()));
			}
			else
			{	
				if (IsDeviceLogin())
				{
					// A stored account with a live session skips the network call and is marked
					// online at once.
					if (HasValidToken())
					{
						BenchmarkTimeGatherer.TagTime("Account Manager - Init Fast Device Login");
						LogStatus = LoginType.OnlineDevice;
						CallInitCompleteDelegate();
					}
					else
					{
						LoginByDevice(GetInitCompleteDelegate());
					}
				}
				else
				if (IsSocialLogin())
				{
					if (HasValidToken())
					{
						BenchmarkTimeGatherer.TagTime("Account Manager - Init Fast Social Login");
						LogStatus = LoginType.OnlineSocial;
						CallInitCompleteDelegate();
					}
					else
					{
						// A social account whose session has lapsed retries the social login and
						// falls back to a device login if that fails.
						MakeSureSocialIsInitialised(() => 
						                            LoginSocialNetwork(() => 
						                               	{
								                          	BenchmarkTimeGatherer.TagTime("Account Manager - Login Social Network");
								                       	  	LoginByToken(GetInitCompleteDelegate());

								                       	}, () => 
								                       		{
								                       			BenchmarkTimeGatherer.TagTime("Account Manager - Failed Login Social Network");
								                       	 		LoginByDevice(GetInitCompleteDelegate());
								                       		}));
					}
				}
				else
				{ 	
					BenchmarkTimeGatherer.TagTime("Account Manager - Init New User");
					
					// A new user gets init complete at once, and the device login then runs on its
					// own, reporting through the login completed and failed delegates instead of
					// init.
					CallInitCompleteDelegate();
					LoginByDevice(GetLoginCompletedDelegated(), GetLoginFailedDelegate());
				}
			}
		}

		/// <summary>
		/// Posts the ids to "{Passport base}/{game}/users" and gives the callback the matching
		/// users, or null on a failed request, an unreadable reply or no matches.
		/// </summary>
		public void GetUserData(string[] ids, Action<UserData[]> getUserDataCallback)
		{
			PassportGetUserRequest ggd = new PassportGetUserRequest();
			ggd.ids = ids;
			
			//This will be the url for the Passport getUserData
			backendHandler.MakeBackendRequest(String.Format("{0}/{1}/users", 
			                                                 ServicesConfig.inst.GetURL(ServicesConfigData.Server.Passport), 
			                                                 ServicesConfig.inst.GameName), 
			                                  
			                                  new BackendCallback((BackendResult result) => 				                                  
			           {
						// Processing our information we requisited from the database.
						if (result.Success)
						{
							PassportGetUserResult gduResult = PassportGetUserResult.CreateFromJson(result.Body);
							
							if (getUserDataCallback != null)
							{
								if (gduResult != null && gduResult.users.Length > 0)
									getUserDataCallback(gduResult.users);
								else
									getUserDataCallback(null);
							}
						}
						else
						{
							// A failed request still calls the callback with null, so callers can
							// wait on it whatever the outcome.
							Debug.Log("ERROR!!");
							if (getUserDataCallback != null)
								getUserDataCallback(null);
						}
					}), 
			                                 ggd);
		
		}

		#endregion
		#region Network Models
		private class PassportGetUserRequest : IJsonSerializable
		{
			public string[] ids = new string[0];
			#region IJsonSerializable implementation
			public string ToJson()
			{
				return JsonWriter.Serialize(this);
			}
			#endregion
		}
		private class PassportGetUserResult 
		{
			public UserData[] users;
			public static PassportGetUserResult CreateFromJson(string data)
			{				
				// The "users" value comes back as a generic object, so it is written back to JSON
				// and read again to get typed UserData entries; a reply with no "users" key gives
				// null.
				var parsed_data = JsonReader.Deserialize<Dictionary<string,object>>(data);
				if (parsed_data != null && parsed_data.ContainsKey("users"))
				{
					var ss = JsonWriter.Serialize(parsed_data["users"]);
					var pssresult = new PassportGetUserResult();
					pssresult.users = JsonReader.Deserialize<UserData[]>(ss); 
					return pssresult;
					
				}
				return null;
			}
			
		}
		public class UserData
		{
			public string id;
			public string facebook_id;
			public string facebook_name;
		}
		private class PassportLoginResult 
		{
			public string id;
			public string access_token;

			public static PassportLoginResult CreateFromJson(string data)
			{
				return JsonReader.Deserialize<PassportLoginResult>(data);
			}
		}

		private class PassportLoginRequestBody : IJsonSerializable
		{
			public string id;
			public string facebook_token;
			public PassportDeviceInfo device;
			
			public string ToJson()
			{
				// Writes the object, reads it back into a dictionary and removes id and
				// facebook_token when they are null, so those keys are left out of the body and
				// not sent as null.
				var data = JsonWriter.Serialize(this);
				var ss = JsonReader.Deserialize<Dictionary<string,object>>(data);

				if (ss["id"] == null)
				{
					ss.Remove("id");
				}

				if (ss["facebook_token"] == null)
				{
					ss.Remove("facebook_token");
				}

				return JsonWriter.Serialize(ss);

			}	
		}

		private class PassportDeviceInfo
		{
			public string id;
			public string model;
		}
		
		#endregion // Network Models 
	}
}

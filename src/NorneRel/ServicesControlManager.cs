/*
 * Drives the login lifecycle in stand-alone mode. Init starts the PassportInit chain, and the
 * account manager's events then start the DataCenterInit chain after account init, login and
 * logout. When a previous account ID is recorded, the data center result first transfers that
 * account's data and then goes to the pending login callback. Otherwise it goes to the init
 * callback, or to the login callback if the init callback is already used. isLoggingIn blocks
 * overlapping Login calls until the login completes or fails.
 */
using System;
using UnityEngine;
using NorneRel.Account;
using NorneRel.Data;

namespace NorneRel
{
	public class ServicesControlManager
	{
		const string production = "Production";
		const string staging = "Staging";

		private bool isLoggingIn = false;
		private string previousAccountID;
		private Action<bool> onInitCompleteCallback;
		private Action<bool> onLoginCompleteCallback;

		public bool IsLoggedIn
		{
			get 
			{
				IAccountManager passport = Services.GetService<IAccountManager>();
				return passport != null && passport.LogStatus == LoginType.OnlineSocial;
			}
		}
		
		public void Init(Action<bool> onInitComplete = null)
		{
			this.onInitCompleteCallback = onInitComplete;
			InitPassportService();
		}

		public void Login(Action<bool> onLoginComplete)
		{
			// A second Login call while one is pending returns early, so the first caller's
			// callback stays in place.
			if (isLoggingIn) { return; }
			isLoggingIn = true;

			onLoginCompleteCallback = onLoginComplete;

			IAccountManager passport = Services.GetService<IAccountManager>();
			if(passport == null)
			{
				if(Debug.isDebugBuild)
				{
					Debug.LogError("[SCM] Trying to log in but Account Manager is null.");
				}

				if(onLoginCompleteCallback != null)
				{
					onLoginCompleteCallback(false);
					onLoginCompleteCallback = null;
				}
				isLoggingIn = false;
				
				return;
			}

			// The current account ID is recorded only when the session is not yet socially logged
			// in. HandleOnDataServiceInit later transfers that account's data.
			if(!IsLoggedIn)
			{
				previousAccountID = passport.AccountId;
			}

			passport.Login();
		}

		public void Relogin()
		{
			IAccountManager passport = Services.GetService<IAccountManager>();
			#pragma warning disable 0642
			// A missing manager or a session that never logged in falls through to the warning.
			// Any other status triggers a relogin and returns.
			if (passport == null || passport.LogStatus == LoginType.NotLoggedIn) {;}
			#pragma warning restore 0642
			else 
			{
                passport.Relogin();
				return;
			}

			Debug.LogWarning("[SCM] You cannot relogin if you have not logged in before");
		}

		public void Logout()
		{
			// Clearing the ID makes the data center run after logout report to a callback without
			// any transfer.
			previousAccountID = null;

			IAccountManager accountManager = Services.GetService<IAccountManager>();

			if(accountManager == null)
			{
				Debug.LogError("[SCM] Account manager is null");
				return;
			}

			accountManager.Logout();
		}

		// init passport
		private void InitPassportService()
		{
			Services.StartSequence(
				"PassportInit", 
				new Action<bool>(
					delegate(bool success) {
						Debug.Log("Passport init sequence DONE");
					}
				),
				new Action(HandleAccountManagerOnAccountInit),
				new Action<LoginType>(HandleAccountManagerOnLoginComplete),
				new Action<LoginType>(HandleAccountManagerOnLoginFailed),
				new Action<LoginType>(HandleAccountManagerOnLogoutComplete),
				new Action(Relogin)
			);
		}

		// init datacenter
		private void InitDataService()
		{
			Services.StartSequence("DataCenterInit", new Action<bool>(HandleOnDataServiceInit), new Action(Relogin));
		}

		private void HandleAccountManagerOnAccountInit()
		{
			if (Debug.isDebugBuild) 
			{
				Debug.Log("SCM.HandleAccountManagerOnAccountInit"); 
			}

			InitDataService();
			
			IAccountManager passport = Services.GetService<IAccountManager>();
			// The ID is recorded after the data center run has been started.
			// HandleOnDataServiceInit reads it when that run ends.
			if(passport.LogStatus == LoginType.NotLoggedIn)
			{
				previousAccountID = passport.AccountId;
			}
		}

		private void HandleAccountManagerOnLoginComplete(LoginType status)
		{
			if (Debug.isDebugBuild) { Debug.Log("SCM.HandleAccountManagerOnLoginComplete | Status: " + status.ToString()); }

			InitDataService();
			isLoggingIn = false;
		}

		private void HandleAccountManagerOnLoginFailed(LoginType status)
		{
			if (Debug.isDebugBuild) { Debug.Log("SCM.HandleAccountManagerOnLoginFailed | Status: " + status.ToString()); }
			
			isLoggingIn = false;

			if(onLoginCompleteCallback != null)
			{
				// Reports false so callers can tell a failed login from a success.
				onLoginCompleteCallback(false);
				onLoginCompleteCallback = null;
			}
		}

		private void HandleAccountManagerOnLogoutComplete(LoginType status)
		{
			if (Debug.isDebugBuild) { Debug.Log("SCM.HandleAccountManagerOnLogoutComplete | Status: " + status.ToString()); }
			
			InitDataService();
			isLoggingIn = false;
		}

		private void HandleOnDataServiceInit(bool success)
		{
			// On this branch, the init callback is left pending and only the login callback is
			// called.
			if(!string.IsNullOrEmpty(previousAccountID))
			{
				Services.GetService<IDataCenter>().Transfer(previousAccountID);
				if(onLoginCompleteCallback != null)
				{
					onLoginCompleteCallback(success);
					onLoginCompleteCallback = null;
				}
			}
			else if(onInitCompleteCallback != null)
			{
				onInitCompleteCallback(success);
				onInitCompleteCallback = null;
			}
			else if(onLoginCompleteCallback != null)
			{
				onLoginCompleteCallback(success);
				onLoginCompleteCallback = null;
			}
		}
	}
}

/*
 * Creates the account manager, forwards its lifecycle events to callbacks taken from the sequence
 * arguments, registers it as IAccountManager and calls its Init. Args must hold, in order: an
 * account-init Action; three Action<LoginType> for login complete, login failed and logout
 * complete; and an unauthorized-request Action. The casts are direct, so a wrong type or a short
 * array throws. The sequence ends as successful right after Init is called, without waiting for
 * InitComplete.
 */
using System;
using UnityEngine;
using NorneRel.Account;
using NorneRel.Utilities.Mono;

namespace NorneRel {
	public class PassportInitSequence : SequenceHandler {
		
		private IAccountManager accountManager;
		private string gameID;
		private string gameToken;
		private string gameVersion;
		private string environment;
		private string previousAccountID;

		public PassportInitSequence(string gameID, string gameToken, string gameVersion) {
			this.gameID = gameID;
			this.gameToken = gameToken;
			this.gameVersion = gameVersion;
			this.SequenceID = "PassportInit";
		}

		public override void HandleSequence(SequenceInfo info) {
			base.HandleSequence(info);

			Action handleAccountManagerOnAccountInit = (Action) info.Args[0];
			Action<LoginType> handleAccountManagerOnLoginComplete = (Action<LoginType>) info.Args[1]; 
			Action<LoginType> handleAccountManagerOnLoginFailed = (Action<LoginType>) info.Args[2];
			Action<LoginType> handleAccountManagerOnLogoutComplete = (Action<LoginType>) info.Args[3];
			Action handleOnUnauthorizedRequestEvent = (Action) info.Args[4];
			
			MonoBehaviour monoEngine = Services.GetService<MonoUtility>().MonoEngine;

			ISocialHelper facebookHelper = Services.GetService<ISocialHelper>();
			IBackendHandler backendHandler = new BackendHandler();
			backendHandler.OnUnauthorizedRequest += handleOnUnauthorizedRequestEvent;

			// The backend handler is handed over without an Init call here; its only setup in this
			// method is the unauthorized-request subscription.
			accountManager = new PassportManager(monoEngine, facebookHelper, new LocalStorage("Shared"), backendHandler, null);
			
			accountManager.InitComplete += ()=>{
				if(handleAccountManagerOnAccountInit != null) {
					handleAccountManagerOnAccountInit();
				}
			};

			accountManager.LoginComplete += ()=>{
				if(handleAccountManagerOnLoginComplete != null) {
					handleAccountManagerOnLoginComplete(accountManager.LogStatus);
				}
			};

			accountManager.LoginFailed += ()=>{
				if(handleAccountManagerOnLoginFailed != null) {
					handleAccountManagerOnLoginFailed(accountManager.LogStatus);
				}
			};

			accountManager.LogoutComplete += ()=>{
				if(handleAccountManagerOnLogoutComplete != null) {
					handleAccountManagerOnLogoutComplete(accountManager.LogStatus);
				}
			};

			// Overwrite is off, so if an IAccountManager is already registered, the registry keeps
			// the earlier one and only logs a warning.
			Services.RegisterService(typeof(IAccountManager), accountManager);
			accountManager.Init(gameID, gameToken, gameVersion, Application.isWebPlayer, PPLSDKConfig.inst.OfflineMode);
			this.EndSequence(true);
		}
	}
}

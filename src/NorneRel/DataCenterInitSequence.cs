/*
 * Builds the data layer for the current account and reports back through the sequence chain.
 * HandleSequence creates a backend handler only when the account manager holds an access token,
 * registers that handler (or null) as the IBackendHandler service, then wires local storage and a
 * sync controller into the data center. The sequence ends only when the data center raises
 * OnInitComplete.
 */
using System;
using UnityEngine;
using NorneRel.Data;
using NorneRel.Account;
using NorneRel.Utilities.Mono;

namespace NorneRel {
	public class DataCenterInitSequence : SequenceHandler {

		private string gameID;
		private string gameToken;
		private string gameVersion;

		public DataCenterInitSequence(string gameID, string gameToken, string gameVersion) {
			this.gameID = gameID;
			this.gameToken = gameToken;
			this.gameVersion = gameVersion;
			this.SequenceID = "DataCenterInit";
		}

		public override void HandleSequence(SequenceInfo info) {
			base.HandleSequence(info);

			Action HandleOnUnauthorizedRequestEvent = null;
			try {
				// The first argument is an optional unauthorized-request callback. A null or empty
				// argument array throws here and is treated as no callback, and a non-Action value
				// becomes null through the as cast.
				HandleOnUnauthorizedRequestEvent = info.Args[0] as Action;
			} catch (Exception) {
				HandleOnUnauthorizedRequestEvent = null;
			}

			IDataCenter dataCenter = Services.GetService<IDataCenter>();
			MonoUtility monoUtility = Services.GetService<MonoUtility>();
			IAccountManager accountManager = Services.GetService<IAccountManager>();

			if (accountManager == null) {
				Debug.LogWarning("[DataCubes]DataCenterInitSequence | AccountManager cannot be null.");
				return;
			}

			IBackendHandler backendHandler = null;

			if (!string.IsNullOrEmpty(accountManager.AccessToken)) {
				backendHandler = new BackendHandler();
			}

			// Overwrite is on, so each run replaces the handler from the previous login or logout,
			// with null when there is no token.
			Services.RegisterService(typeof(IBackendHandler), backendHandler, true);

			if (backendHandler != null) {
				backendHandler.OnUnauthorizedRequest += HandleOnUnauthorizedRequestEvent;
				backendHandler.Init(monoUtility.MonoEngine, gameID, gameToken, gameVersion, accountManager.AccountId, accountManager.UserItemId, accountManager.AccessToken);
			}
			
			ILocalStorage localStorage = new DataStorage(accountManager.AccountId);
			ISyncController syncController = new SyncController(localStorage, backendHandler);

			dataCenter.OnInitComplete += HandleOnInitComplete;
			dataCenter.Initialize()
				.WithSyncController(syncController)
				.WithMonoEngine(monoUtility)
				.ProcessInit(backendHandler != null);
		}

		private void HandleOnInitComplete(bool obj) {
			IDataCenter dataCenter = Services.GetService<IDataCenter>();
			if (dataCenter != null) {
				dataCenter.OnInitComplete -= HandleOnInitComplete;
			}
			EndSequence(true);
		}
	}
}

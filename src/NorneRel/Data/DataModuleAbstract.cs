/*
 * Binds one typed data model to the shared data center. It registers itself and loads on
 * construction, then routes saving, loading, merging and operation generation through the center
 * while the model holds the live object. Raw values read from the center's key/value store become
 * a T through ConvertToObject, and outgoing changes are built as operation requests by
 * DataOperations. Merging chooses between a regular merger and a transfer merger, and a
 * per-account PlayerPrefs flag records whether an online transfer merge has already run.
 * Subclasses must override GetID, because the constructor calls it.
 */
using System;
using UnityEngine;
using NorneRel.Account;

namespace NorneRel.Data
{
	public class DataModuleAbstract<T> : IDataModule
		where T: new()
	{
		private IDataCenter dataCenter;
		protected DataModelAbstract<T> dataModel;
		protected IDataMerger<T> dataMerger;
		protected IDataMerger<T> transferMerger;
		protected SyncMode syncMode;
		private DataOperations<T> operations;

		protected ConvertToObject<T> convertToObject;
		protected bool runMergerLogicForSameAccounts = true;
		protected bool forceDefaultDataMergerForOnlineTransfers;

		public DataModuleAbstract(IDataCenter dataCenter, DataModelAbstract<T> dataModel, IDataMerger<T> dataMerger, SyncMode syncmode, IDataMerger<T> transferMerger = null)
		{
			this.dataCenter = dataCenter;
			this.dataModel = dataModel;
			// A null merger falls back to DefaultMerger, and a null transfer merger falls back to
			// the regular merger chosen here, so neither field is null after construction.
			this.dataMerger = (dataMerger != null ? dataMerger : new DefaultMerger<T>());
			this.transferMerger = (transferMerger != null ? transferMerger : this.dataMerger);
			syncMode = syncmode;

			// Both helpers need GetID, so a subclass's GetID override runs before that subclass's
			// constructor body. Without an override, construction throws NotImplementedException.
			convertToObject = new ConvertToObject<T>(GetID());
			operations = new DataOperations<T>(dataCenter, GetID());

			dataCenter.Register(this);
			dataCenter.OnInitComplete += HandleDataCenterOnInitComplete;

			// The module is registered and subscribed before this first Load, and the Load runs
			// before any subclass constructor body.
			Load();
		}

		public T Data
		{
			get
			{
				return dataModel.Data;
			}
			set
			{
				dataModel.Data = value;
			}
		}

		/// <summary>
		/// Save this instance based on the converted obj and its syncMode
		/// </summary>
		public void Save()
		{
			dataCenter.Save(this);
		}

		/// <summary>
		/// Load this instance based on the converted obj and its syncMode
		/// </summary>
		public void Load()
		{
			dataCenter.Load(this);
		}

		public void LoadFromKV()
		{
			//getting raw data from data center
			//conversion to raw object
			//returns default data if object is null
			var data = convertToObject.ConvertTo(new Func<string, string>(dataCenter.GetValue));

			// A null conversion result is not assigned; the model is asked to generate default
			// data instead.
			if (data == null)
			{
				GenerateDefaultData();
			}
			else
			{
				this.Data = data;
			}
		}

		public void LoadFromFile()
		{
			// Only BOTH-mode modules act. The mode is switched to OFFLINE just for the Load, so
			// the base GetSyncMode reports OFFLINE during it, and is restored to BOTH before the
			// Save. Other modes return without loading.
			if (syncMode == SyncMode.BOTH)
			{
				syncMode = SyncMode.OFFLINE;
				Load();
				syncMode = SyncMode.BOTH;
				Save();
			}
		}

		public void Deserialize(string rawData)
		{
			dataModel.Deserialize(rawData);
		}

		public string Serialize()
		{
			return dataModel.Serialize();
		}

		public void GenerateDefaultData()
		{
			dataModel.GenerateDefaultData();
		}

		/// <summary>
		/// Merge data using the default merger.
		/// </summary>
		public void Merge()
		{
			var remoteData = convertToObject.ConvertTo(new Func<string, string>(dataCenter.GetValue));
			// Local model data is the first argument and the freshly converted remote data the
			// second. A null merge result is replaced by default data.
			var possibleMergedData = dataMerger.Merge(dataModel.Data, remoteData);

			if (possibleMergedData == null)
			{
				dataModel.GenerateDefaultData();
			}
			else
			{
				dataModel.Data = possibleMergedData;
			}
		}

		/// <summary>
		/// Merge the local and remote raw data using the transfer merger
		/// </summary>
		public void MergeTransfer(string localRawData, string remoteRawData)
		{
			// Local raw data is deserialized and captured first, then remote, so the model briefly
			// holds the remote object until the merge result replaces it. That result is assigned
			// as is, with no default-data fallback.
			dataModel.Deserialize(localRawData);
			var localData = dataModel.Data;

			dataModel.Deserialize(remoteRawData);
			var remoteData = dataModel.Data;

			Data = transferMerger.Merge(localData, remoteData);

			OnLoadComplete(true);
		}

		public void MergeTransfer()
		{
			// Offline modules never take part in transfers.
			if (GetSyncMode() == SyncMode.OFFLINE)
				return;

			var toMergeData = convertToObject.ConvertTo(new Func<string, string>(dataCenter.GetValue));
			T possibleMergedData = default(T);

			// The transfer merger is used on the first transfer. Once an online merge is recorded
			// for this account and forceDefaultDataMergerForOnlineTransfers is set, later
			// transfers use the regular merger. The flag is written before merging, and only for
			// OnlineSocial logins, so other login types keep using the transfer merger.
			if (forceDefaultDataMergerForOnlineTransfers && HasMergedOnline())
			{
				possibleMergedData = dataMerger.Merge(dataModel.Data, toMergeData);
			}
			else
			{
				SetMergedOnline();
				possibleMergedData = transferMerger.Merge(dataModel.Data, toMergeData);
			}

			if (possibleMergedData == null)
			{
				dataModel.GenerateDefaultData();
			}
			else
			{
				dataModel.Data = possibleMergedData;
			}

			// OnLoadComplete(true) is raised before OnMergeComplete.
			OnLoadComplete(true);

			OnMergeComplete();
		}

		/// <summary>
		/// Returns the id.
		/// </summary>
		public virtual string GetID()
		{
			throw new NotImplementedException("You might be missing a GetID() override");
		}

		public virtual string GetLocalPath()
		{
			// For example, an ID of inventory gives inventory.json.
			return GetID() + ".json";
		}

		public virtual SyncMode GetSyncMode()
		{
			return syncMode;
		}

		public IOperationRequest[] GenerateOperations ()
		{
			return operations.GenerateOperations (Data);
		}

		public virtual void OnSaveComplete(bool success)
		{

		}

		public virtual void OnLoadComplete(bool success)
		{

		}

		public virtual void OnMergeComplete()
		{

		}

		public virtual void HandleDataCenterOnInitComplete(bool success)
		{

		}

		/// <returns><c>true</c> if this instance has merged online for the current account; otherwise, <c>false</c>.</returns>
		protected virtual bool HasMergedOnline()
		{
			var accountManager = Services.GetService<IAccountManager>();
			string id = (accountManager != null ? accountManager.AccountId : string.Empty);
			// Key format is account/module/has-merged-online, e.g. account 42 and ID inventory
			// give 42/inventory/has-merged-online. Only the exact string yes counts, and a missing
			// key reads as no.
			return PlayerPrefs.GetString(id + "/" + GetID() + "/has-merged-online", "no").Equals("yes");
		}

		protected virtual void SetMergedOnline()
		{
			var accountManager = Services.GetService<IAccountManager>();
			if (accountManager != null && accountManager.LogStatus == LoginType.OnlineSocial)
			{
				var key = accountManager.AccountId + "/" + GetID() + "/has-merged-online";
				PlayerPrefs.SetString(key, "yes");
			}
		}
	}
}

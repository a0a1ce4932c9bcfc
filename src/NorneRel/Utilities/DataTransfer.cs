using NorneRel.Account;
using NorneRel.Data;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Utilities
{
  /// <summary>
  /// Moves module data from an old account id to the current one. TriggerTransfer must be called
  /// first, or Transfer returns false.
  /// </summary>
  public class DataTransfer
  {
    #region Private Vars
    private IDataCenter dataCenter;
    private string fromId;
    #endregion

    #region Constructor
    public DataTransfer(IDataCenter dataCenter)
    {
      this.fromId = null;
      this.dataCenter = dataCenter;
    }
    #endregion
    /// <summary>
    /// Sets the id of the old account whose data is to be transferred.
    /// </summary>
    /// <param name="fromId">Id of the account to transfer data from.</param>
    public void TriggerTransfer(string fromId)
    {
      this.fromId = fromId;
    }
    /// <summary>
    /// Will start transferring data from "fromId" to new account.
    /// Returns true when a transfer was invoked for at least one module.
    /// </summary>
    /// <param name="filter">Filter to choose storage mode. Compatible with usage of bitwise operator. eg: SyncMode.OFFLINE | SyncMode.ONLINE</param>
    /// <returns>True when a transfer was invoked.</returns>
    public bool Transfer(SyncMode filter)
    {
      // With no source id set there is nothing to transfer, so no service or storage is touched.
      if (string.IsNullOrEmpty(fromId))
      {
        return false;
      }

      IAccountManager accountManager = Services.GetService<IAccountManager>();
      string newAccountId = (accountManager != null) ? accountManager.AccountId : string.Empty;

      if (dataCenter == null)
      {
        Debug.LogWarning("[DataTransfer]DataTransfer | data center reference cannot be null.");
        return false;
      }

      bool transferInvoked = false;
      // Storage is opened under the old account id, so the load below reads the old account's copy
      // of each module.
      ILocalStorage localStorage = new DataStorage(fromId);
      IEnumerable<IDataModule> modules = dataCenter.GetRegisteredModules();

      // With both flags set, each module gets the offline merge before the online one. No modules,
      // or a filter with neither flag, returns false.
      foreach (var module in modules)
      {
        if ((filter & SyncMode.OFFLINE) != 0)
        {
          string fromStorageData = localStorage.LoadData(module.GetLocalPath(), string.Empty);
          string toStorageData = module.Serialize();

          module.MergeTransfer(fromStorageData, toStorageData);
          transferInvoked = true;
        }

        if ((filter & SyncMode.ONLINE) != 0)
        {
          module.MergeTransfer();
          transferInvoked = true;
        }
      }

      // Reports only that a merge was called, not that it succeeded.
      return transferInvoked;
    }
  }
}

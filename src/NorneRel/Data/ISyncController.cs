/*
 * Moves data modules between a server and files. SyncToServer takes operations already serialised
 * as one string, SyncFromFile hands the loaded T to its callback, and SetDataCenterReference links
 * the controller to its data center.
 */
using System;
using NorneRel.Utilities.Mono;

namespace NorneRel.Data
{
	public interface ISyncController
	{
		event Action<ISyncRequest> SyncedToServer;
		event Action<ISyncRequest> SyncedFromServer;

		void MakeSaveRequest(IDataModule module);
		void MakeLoadRequest(IDataModule module);

		void SyncFromServer();
		void SyncToServer(string operations);

        void SyncFromFile<T>(string fileName,Action<T> onSyncComplete);
        void SyncToFile(string fileName, object dataObject, bool optimizedSync);

        void Dispose();
        void SetDataCenterReference(IDataCenter dataCenter);
	}
}

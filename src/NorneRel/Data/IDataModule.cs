namespace NorneRel.Data
{
	/// <summary>
	/// This interface is used by the DataCenter to log/save the user's data.
	/// </summary>
	public interface IDataModule
	{
        void Save();
        void Load();

        void LoadFromKV();
        void LoadFromFile();

        string Serialize();
        void Deserialize(string rawData);

        void GenerateDefaultData();
        
        // merges KV and file data
        void Merge();

        void MergeTransfer();

        void MergeTransfer(string localData, string remoteData);

        string GetID();
        
        string GetLocalPath();

        /// <summary>
        /// The flags returned decide whether file, server, or both are used for this module.
        /// </summary>
        SyncMode GetSyncMode();

        IOperationRequest[] GenerateOperations();

        /// <summary>
        /// Called with the outcome once a save finishes; OnLoadComplete does the same for loads.
        /// </summary>
        void OnSaveComplete(bool success);

        void OnLoadComplete(bool success);
	}
}

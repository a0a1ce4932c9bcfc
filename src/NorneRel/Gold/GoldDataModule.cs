using NorneRel.Data;


namespace NorneRel.Gold
{
	/// <summary>
	/// Online-synced module pairing a higher-value merger with a transfer merger that keeps local
	/// data.
	/// </summary>
	public class GoldDataModule : DataModuleAbstract<GoldData>
	{
		public GoldDataModule()
			: base(Services.GetService<IDataCenter>(), new GoldDataModel(), new GoldDataMerger(), SyncMode.ONLINE, new GoldDataTransferMerger()) //default data center, default data model, and default data merger
		{
		}

		/// <summary>
		/// This ID identifies the module; changing it separates it from data stored under the old
		/// ID.
		/// </summary>
		public override string GetID(){
			return "GoldData";
		}
	}
}

/*
 * Bridges gold values to a GoldDataModule: outgoing values are written into the module and saved,
 * and successful data-center pulls are republished through OnGoldUpdate. An IDataCenter must be
 * registered with Services before construction, as both this constructor and GoldDataModule's
 * resolve it.
 */
using System;
using NorneRel.Data;
using NorneRel.Gold;


namespace NorneRel.Gold
{
	public class DataCubesGoldSynchronizer : IGoldSynchronizer
	{
		private GoldDataModule goldDataModule;
		
		public event Action<IGoldData> OnGoldUpdate;
		
		public DataCubesGoldSynchronizer()
		{
			IDataCenter dataCenter = Services.GetService<IDataCenter>();
			this.goldDataModule = new GoldDataModule();
			dataCenter.OnPullFinishEvent += this.HandleOnPullFinishEvent;

		}

		private void HandleOnPullFinishEvent (bool success)
		{
			if(success && this.OnGoldUpdate != null)
				this.OnGoldUpdate(this.goldDataModule.Data); 
		}
		
		public void Synchronize(IGoldData goldData)
		{
			this.goldDataModule.Data.Gold = goldData.Gold; //Update DataCube data
			this.goldDataModule.Save(); //Mark DataCube as dirty, and ready to sync to server

		}
	}
}

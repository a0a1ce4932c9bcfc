/*
 * Supplies the default gold record, a new GoldData holding zero.
 */
using NorneRel.Data;



namespace NorneRel.Gold
{
	public class GoldDataModel : DataModelAbstract<GoldData>
	{

		public GoldDataModel()
		{
		}

		public override void GenerateDefaultData(){
			this.Data = new GoldData();
			this.Data.Gold = 0;
		}

	}

}

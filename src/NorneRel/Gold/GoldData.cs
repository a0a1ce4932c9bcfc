/*
 * Plain mutable holder for one gold count, exposed as IGoldData.
 */
namespace NorneRel.Gold
{
	public class GoldData : IGoldData
	{
		public GoldData()
		{
		}

		public int Gold{ get; set; }

	}

}

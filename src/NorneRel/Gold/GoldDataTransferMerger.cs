/*
 * Merge that always keeps the local value and discards the remote one, even when local is null.
 */
using NorneRel.Data;



namespace NorneRel.Gold
{
	public class GoldDataTransferMerger : DataMergerAbstract<GoldData>
	{
		public GoldDataTransferMerger()
		{
		}
		
		protected override GoldData ProcessMerge (GoldData localValue, GoldData remoteValue)
		{
			return localValue;
		}
	}
	
}

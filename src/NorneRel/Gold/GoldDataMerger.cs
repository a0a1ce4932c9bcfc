/*
 * Merges local and remote gold by keeping the non-null side, or the larger Gold when both exist.
 */
using NorneRel.Data;


namespace NorneRel.Gold
{
	public class GoldDataMerger : DataMergerAbstract<GoldData>
	{
		public GoldDataMerger()
		{
		}

		protected override GoldData ProcessMerge (GoldData localValue, GoldData remoteValue)
		{
			if(localValue == null){
				return remoteValue;
			}

			if(remoteValue == null){
				return localValue;
			}


			// Ties go to remote: 30 versus 30 returns remoteValue.
			if(localValue.Gold > remoteValue.Gold){
				return localValue;
			}else{
				return remoteValue;
			}
		}
	}

}

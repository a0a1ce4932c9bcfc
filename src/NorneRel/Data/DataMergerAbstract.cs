/*
 * Merges a local and a remote value of one type: the base rule keeps the remote value and falls
 * back to the local one only when the remote is null, and subclasses can override ProcessMerge to
 * change this.
 */
using UnityEngine;

namespace NorneRel.Data
{
	public abstract class DataMergerAbstract<T> : IDataMerger<T> where T : new()
	{

		protected DataMergerAbstract()
		{
		}
		
		public T Merge(T localData, T remoteData)
		{
			return this.ProcessMerge(localData, remoteData);
		}
		
		protected virtual T ProcessMerge(T localValue, T remoteValue)
		{
			if(remoteValue == null)
			{
				return localValue;
			}
			return remoteValue;
		}
	}
}

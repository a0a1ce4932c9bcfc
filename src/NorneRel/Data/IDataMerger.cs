/*
 * Combines a local and a remote value of the same type into one result.
 */
namespace NorneRel.Data
{
    public interface IDataMerger<T>
    {
        T Merge(T localData, T remoteData);
    }
}

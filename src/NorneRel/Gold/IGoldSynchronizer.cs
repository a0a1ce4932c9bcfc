/*
 * Synchronizes an IGoldData and reports gold updates through OnGoldUpdate.
 */
using System;

namespace NorneRel.Gold
{
    public interface IGoldSynchronizer
    {
        event Action<IGoldData> OnGoldUpdate;

        void Synchronize(IGoldData goldData);
    }
}

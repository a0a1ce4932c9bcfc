using System;
using System.Collections.Generic;

namespace NorneRel
{
    // start with a set of prequisite req for things...
    // load, init, etc.
    public interface ISequenceManager
    {
        /// <summary>
        /// Handler lists are stored under a key; Start runs the list with that same key.
        /// </summary>
        void AddInitSequence(string sequenceKey, List<ISequenceHandler> initSequenceList);
        void Start(string sequenceKey, Action<bool> onCompleteCallback = null, params object[] extraArgs);
        void Dispose();
    }
}

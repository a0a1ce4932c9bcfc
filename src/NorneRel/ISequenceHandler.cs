/*
 * A link in a chain of handlers: SetSuccessor sets the next handler, and OnSequenceComplete passes
 * an ISequenceResult.
 */
using System;

namespace NorneRel
{
    public interface ISequenceHandler
    {
        void HandleSequence(SequenceInfo sequenceInfo);
        void SetSuccessor(ISequenceHandler successor);

        event Action<ISequenceResult> OnSequenceComplete;
    }
}

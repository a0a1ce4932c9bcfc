/*
 * Outcome of one sequence step with its result type, info and id; StartSuccessor returns a bool.
 */
namespace NorneRel
{
    public interface ISequenceResult
    {
        SequenceResult.Result ResultType { get; }
        SequenceInfo Info { get; }
        string GetSequenceID();
        bool StartSuccessor();
    }
}

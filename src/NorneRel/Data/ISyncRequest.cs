/*
 * ResponseError lists server error kinds, with UnknownError as the catch-all. ISyncRequest is one
 * sync call: Sync runs it, and it exposes Successful, Result, ModuleID and an OnComplete callback
 * taking an ISyncRequest.
 */
using System;

namespace NorneRel.Data
{
    public enum ResponseError
    {
        MissingToken,
        InvalidToken,
        UnknownGame,
        MissingOperations,
        InvalidOperation,
        MissingRevision,
        InvalidRevision,
        StaleRevision,
        UnknownError
    }

	public interface ISyncRequest
	{
	    bool Successful { get; }
	    string Result { get; }
	    string ModuleID { get; }
    	Action<ISyncRequest> OnComplete { get; }

		void Sync();
	}
}

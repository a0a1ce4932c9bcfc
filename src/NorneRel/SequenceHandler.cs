using System;

namespace NorneRel
{
	/// <summary>
	/// Base for one step in a chain; a subclass calls EndSequence exactly once to hand control to
	/// the manager.
	/// </summary>
	public abstract class SequenceHandler : ISequenceHandler
	{

		public string SequenceID { get; protected set; }

		// event to notify when the sequence is done
		public event Action<ISequenceResult> OnSequenceComplete;

		// field that stores the reference of the next Successor(the next in the sequence)
		private ISequenceHandler successor;

		// field that stores the arguments
		private SequenceInfo info;
		
		public virtual void HandleSequence(SequenceInfo info)
		{
			// Stored so the same info, with its callback and args, goes to the successor.
			this.info = info;
		}

		public void SetSuccessor(ISequenceHandler successor)
		{
			this.successor = successor;
		}

		protected void EndSequence(bool success)
		{
			// Failure maps to NotHandled, which stops the chain without starting the successor.
			SequenceResult.Result result = success == true ? SequenceResult.Result.Handled : SequenceResult.Result.NotHandled;
			ISequenceResult seqResult = new SequenceResult(SequenceID, result, successor, info);

			if (OnSequenceComplete != null)
			{
				OnSequenceComplete(seqResult);
			}
		}
	}
}

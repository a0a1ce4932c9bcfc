using System;

namespace NorneRel
{
	/// <summary>
	/// Carries a finished step's outcome together with what is needed to start the next step.
	/// </summary>
	public class SequenceResult : ISequenceResult
	{
		// Enum Type signifying SequenceResult enum type
		public enum Result { Handled, NotHandled };

		private string sequenceID;
		private Result result;
		private ISequenceHandler successor;
		private SequenceInfo sequenceInfo;

		public SequenceResult(string sequenceID, Result result, ISequenceHandler successor, SequenceInfo info)
		{
			this.sequenceID = sequenceID;
			this.result = result;
			this.successor = successor;
			this.sequenceInfo = info;
		}

		public SequenceInfo Info
		{
			get 
			{ 
				return sequenceInfo; 
			}
		}
		
		// Get the Sequence ID of where the result came from
		public string GetSequenceID()
		{
			return sequenceID;
		}

		// Upon receiving a result that sequence is 'done' we can call this to fire another sequence if there is any
		public bool StartSuccessor()
		{
			if (successor != null)
			{
				// Passes the same SequenceInfo on, so every step in a group sees the same args
				// array.
				successor.HandleSequence(sequenceInfo);
				return true;
			}

			return false;
		}

		// get the result - handled or not
		public Result ResultType
		{
			get { return result; }
		}
	}
}

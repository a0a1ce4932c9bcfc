using System;

namespace NorneRel
{
	// stores the sequence info - so that we can keep track of the results and pass onto the next sequence, etc
	public class SequenceInfo 
	{
		/// <summary>
		/// Args may be null when no extra arguments are given; handlers indexing it must cope.
		/// </summary>
		public SequenceInfo(string groupID, Action<bool> onCompleteCallback, object[] extraArgs = null)
		{
			this.GroupID = groupID;
			this.OnCompleteCallback = onCompleteCallback;
			this.Args = extraArgs;
		}

		public string GroupID { get; protected set; }
		public Action<bool> OnCompleteCallback { get; protected set; }
		public object[] Args { get; protected set; }
	}
}

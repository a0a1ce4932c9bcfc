using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel {

	/// <summary>
	/// Keeps named groups of chained steps; each step's completion goes back through this manager.
	/// </summary>
	public class InitSequenceManager : ISequenceManager {

		// stores the initial initialization sequences 
		private Dictionary<string, List<ISequenceHandler>> initSequenceList;

		public InitSequenceManager() {
			initSequenceList = new Dictionary<string, List<ISequenceHandler>>();
		}

		// add list of successors that have been chained into the initialization sequence
		public void AddInitSequence(string key, List<ISequenceHandler> initSequences)
		{
			// Duplicate keys are ignored, so the first registered chain for a key wins.
			if (initSequenceList.ContainsKey(key)) 
			{
				if (Debug.isDebugBuild) {
					Debug.LogError("[InitSequence]InitSequenceManager.AddInitSequence | Sequence '" + key + "' already registered");
				}
				return;
			}
            
            initSequenceList.Add(key, new List<ISequenceHandler>());

			// iterate thru the sequence
			for (int i=0;i<initSequences.Count;i++)
			{
				// set the OnSequenceComplete so that it can chain to the next sequence
				initSequences[i].OnSequenceComplete += HandleOnSequenceComplete;

				// populate the list thru chaining - so that we can kickstart from the first sequence
				if (i + 1 < initSequences.Count)
				{
					// The last step keeps no successor, which marks the end of the group.
					initSequences[i].SetSuccessor(initSequences[i + 1]);
				}

				// populate the list
				initSequenceList[key].Add(initSequences[i]);
			}            
		}

		//	<summary>
		//	Starts a sequence series.
		//	</summary>
		public void Start(string key, Action<bool> onComplete = null, params object[] extraArgs) {
			if (!initSequenceList.ContainsKey(key)) 
			{
				if (Debug.isDebugBuild) {
					Debug.LogWarning("[InitSequence]InitSequenceManager.Start | No sequence with key '" + key + "' not registered.");
				}

				// fire other action when fail
				if (onComplete != null) {
					onComplete (false);
				}

				return;
			}

			if (initSequenceList[key].Count <= 0)
			{
				if (Debug.isDebugBuild) {
					Debug.LogWarning("[InitSequence]InitSequenceManager.Start | Sequence with key '" + key + "' contains no successors.");
				}

				// fire other action when fail
				if (onComplete != null) {
					onComplete (false);
				}

				return;
			}

			// start handling the first instance of the initSequenceList
			initSequenceList[key][0].HandleSequence(new SequenceInfo(key, onComplete, extraArgs));
		}

		public void Dispose() {
			if (initSequenceList != null)
			{
				foreach (KeyValuePair<string, List<ISequenceHandler>> kvp in initSequenceList) 
				{
					for (int i=0;i<kvp.Value.Count;i++)
					{
						kvp.Value[i].OnSequenceComplete -= HandleOnSequenceComplete;
					}
				}

				initSequenceList.Clear();
				initSequenceList = null;
			}
		}

		//	<summary>
		//	Handles onto the success and failure of the sequence.
		//	When Success - handles the chaining of the sequences (successors).
		// 	Note that 'true' for the callback when you recieve a success relates that the group has completed.
		//	</summary>
		private void HandleOnSequenceComplete(ISequenceResult result) {
			#pragma warning disable 0219
			if (Debug.isDebugBuild) {
				Debug.Log(result.GetSequenceID() + " " + result.ResultType);
			}
			#pragma warning restore 0219

			// Stopping on the first failure means later steps in the group never run.
			if (result.ResultType == SequenceResult.Result.Handled) {
				// if handled
				bool successorAvailable = result.StartSuccessor();

				// if there is no successor available - it is assumed that the sequence is completed
				if ( !successorAvailable ) {

					// execute other callbacks when completed
					if (result.Info.OnCompleteCallback != null) {
						// Fires true only after the last step succeeds.
						result.Info.OnCompleteCallback(true);
					}
				}
			} else {
				if (result.Info.OnCompleteCallback != null) {
					result.Info.OnCompleteCallback(false);
				}
			}
		}
	}
}

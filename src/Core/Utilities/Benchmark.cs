/*
 * Shows an on-screen IMGUI table of timed batches and their tags, read from the static lists in
 * BenchmarkTimeGatherer. Show adds one persistent GameObject that carries the panel in player
 * builds. OnGUI then redraws every batch on each GUI pass, with its total time or "Pending",
 * followed by each tag's time measured from the tag before it. BatchData and TagTimeData stamp
 * DateTime.Now when they are constructed, and the panel's button empties the gatherer's lists
 * through Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utilities
{
	public class BenchmarkGraphGame : MonoBehaviour
	{
		public static void Show()
		{
			// The static inst guard stops repeated calls from adding a second panel, and the
			// editor check means Show does nothing in the editor. DontDestroyOnLoad keeps the
			// panel across scene loads.
			if (!Application.isEditor && inst == null)
			{
				GameObject go = new GameObject("BenchmarkGraph");
				GameObject.DontDestroyOnLoad(go);
				inst = go.AddComponent<BenchmarkGraphGame>();
			}
		}
		
		private Vector2 scroll = Vector2.zero;
		private static BenchmarkGraphGame inst;
		void OnGUI()
		{
			if (GUILayout.Button("Clear", GUILayout.Width(100)))
			{
				BenchmarkTimeGatherer.Clear();
			}
			
			GUILayout.BeginHorizontal("box");
			GUILayout.Label("Events");
			GUILayout.Label("Duration", GUILayout.Width(150f));
			GUILayout.EndHorizontal();
			scroll = GUILayout.BeginScrollView(scroll);
			GUILayout.BeginVertical();
			if (BenchmarkTimeGatherer.Batches.Count > 0)
			{
				GUILayout.BeginVertical();
				for (int i = 0; i < BenchmarkTimeGatherer.Batches.Count; ++i)
				{
					GUILayout.BeginVertical("box");
					GUILayout.BeginHorizontal("box");
					GUILayout.Label(BenchmarkTimeGatherer.Batches[i].Name);
					// A zero duration means Stop has not run yet, because the constructor sets the
					// end time equal to the start time. After Stop, a batch begun at 10.0 s and
					// stopped at 12.5 s shows "2.5 sec(s)".
					GUILayout.Label(BenchmarkTimeGatherer.Batches[i].Duration.Ticks != 0 ? string.Format("{0} sec(s)", BenchmarkTimeGatherer.Batches[i].Duration.TotalSeconds.ToString()) : "Pending", GUILayout.Width(150f));
					GUILayout.EndHorizontal();
					for (int j = 0; j < BenchmarkTimeGatherer.Batches[i].Tags.Count; ++j)
					{
						GUILayout.BeginHorizontal("box");
						GUILayout.Label(string.Format(" - {0} ", BenchmarkTimeGatherer.Batches[i].Tags[j].Name));
						// Tag times are deltas: the first tag is measured from the batch start and
						// each later tag from the previous one, so tags at 1.5 s and 4 s after the
						// batch start show 1.5 and 2.5.
						GUILayout.Label(string.Format("{0} sec(s)", j == 0 ? BenchmarkTimeGatherer.Batches[i].Tags[j].StartTime.Subtract(BenchmarkTimeGatherer.Batches[i].StartTime).TotalSeconds.ToString() : BenchmarkTimeGatherer.Batches[i].Tags[j].StartTime.Subtract(BenchmarkTimeGatherer.Batches[i].Tags[j-1].StartTime).TotalSeconds.ToString()), GUILayout.Width(150f));
						GUILayout.EndHorizontal();
					}
					
					GUILayout.EndVertical();
				}
				GUILayout.EndVertical();
			}
			else
			{
				GUILayout.BeginHorizontal("box");
				GUILayout.Label("None");
				GUILayout.Label("None", GUILayout.Width(150f));
				GUILayout.EndHorizontal();
			}
			
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
		}
	}
	
	public class BenchmarkTimeGatherer
	{
		/// <summary>
		/// batches holds every batch the panel lists; batchStack is a second list that Clear resets
		/// together with it.
		/// </summary>
		static List<BatchData> batches = new List<BatchData>();
		static List<BatchData> batchStack = new List<BatchData>();
		
		public class BatchData
		{
			public BatchData(string name)
			{
				Name = name;
				this.startTime	= DateTime.Now;
				// Starting with the end equal to the start makes Duration zero until Stop runs,
				// and the panel reads that as pending.
				this.endTime	= this.startTime;
			}
			
			public string Name { get; private set; }
			
			private DateTime startTime;
			private DateTime endTime;
			
			public TimeSpan Duration 
			{
				get { return this.endTime.Subtract(this.startTime); }
			}
			
			public DateTime StartTime 
			{
				get { return this.startTime; }
			}
			
			List<TagTimeData> tags = new List<TagTimeData>();
			public List<TagTimeData> Tags { 
				get { return this.tags; }
			}
			
			public void AddTag(string name)
			{
				tags.Add(new TagTimeData(name));
			}
			
			public void Stop()
			{
				this.endTime = DateTime.Now;
			}
		}
		
		public class TagTimeData
		{
			public TagTimeData(string tagName)
			{
				Name = tagName;
				StartTime = DateTime.Now;
			}
			
			public DateTime StartTime { get; private set; }
			public string Name { get; private set; }
		}
		
		public static List<BatchData> Batches { 
			get { return batches; }
		}
		
		public static void TagTime(string tagName, string batchName = null)
		{
		}
		
		public static void StartBatch(string batchName)
		{
		}
		
		public static void EndBatch(string batchName = null)
		{
		}
		
		public static void Clear()
		{
			batches.Clear();
			batchStack.Clear();
		}
	}
}

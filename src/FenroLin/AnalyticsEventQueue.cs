/*
 * Keeps analytic events in a first-in, first-out list and saves it to, or loads it from, a named
 * cache file as JSON. GetNextBatch reads a batch for sending and can remember the last event ID in
 * that batch. RemoveLastBatch then removes exactly that batch and anything before it. The
 * passphrase is used only outside debug builds, so a cache file must be read by the same kind of
 * build that wrote it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using JsonFx.Json;

namespace FenroLin
{
	[Serializable]
	public class AnalyticsEventQueue
	{
		private string defaultPassphrase = "CACHE_PASSPHRASE_PLACEHOLDER";
			
		[SerializeField]
		private List<AnalyticEvent> queue;
		
		private string cacheName = string.Empty;
		private string removalKey = string.Empty;
		
		public AnalyticsEventQueue(string fileName = "")
		{
			this.cacheName = fileName;
			this.queue = new List<AnalyticEvent>();
		}
		
		/// <summary>
		/// Tolerates a null list, which the other members do not.
		/// </summary>
		public int Count { get { return this.queue == null ? 0 : this.queue.Count; } }
		
		public void Enqueue (AnalyticEvent item)
		{
			this.queue.Add(item);
		}
		
		/// <summary>
		/// Dequeue and Peek read index 0, so they throw on an empty queue.
		/// </summary>
		public AnalyticEvent Dequeue()
		{
			AnalyticEvent item = this.queue[0];
			this.queue.RemoveAt(0);
			return item;
		}
		
		public AnalyticEvent Peek()
		{
			return this.queue[0];
		}
		
		public void Clear()
		{
			this.queue.Clear();
		}

		public void RemoveAnalyticEvent(string id)
		{
			if(string.IsNullOrEmpty(id)) { return; }
			
			// Searches from the end and stops at the first match, so only the newest event with
			// that ID is removed.
			for(int i = this.queue.Count - 1; i >= 0; i--)
			{
				if(this.queue[i].GetID() == id)
				{
					this.queue.RemoveAt(i);
					break;
				}
			}
		}

		public void RemoveRangeFromFirst(int lengthFromFirst)
		{
			// Asking for more events than the queue holds clears it instead of throwing.
			if(this.queue.Count >= lengthFromFirst)
			{
				this.queue.RemoveRange(0, lengthFromFirst);
			}
			else
			{
				this.queue.Clear();
			}
		}
		
		/**
		 * Gets the next batch of elements from the queue
		 * 
		 * @return The next collection of elements from the queue
		 */
		
		public AnalyticEvent[] GetNextBatch(int range, bool markForRemoval = false)
		{
			int numEvents = range;
			if(this.queue.Count <= numEvents)
			{
				numEvents = this.queue.Count;
			}
			// With markForRemoval, the queue must hold at least one event and range must be at
			// least 1, because index numEvents - 1 is read. Example: range 50 with 12 queued
			// returns 12 events and records the ID at index 11.
			this.removalKey = !markForRemoval ? string.Empty : this.queue[numEvents - 1].GetID();
			return this.queue.GetRange(0, numEvents).ToArray();
		}
		
		/**
		 * Remove only the last batch from the queue
		 * The last batch is determined by the ID of the last analytic event from the batch
		 */
		
		public void RemoveLastBatch()
		{
			if(string.IsNullOrEmpty(this.removalKey)) { return; }
			int removalIndex = -1;
			
			// Events enqueued after GetNextBatch sit behind the key and survive. Example: the key
			// at index 11 gives removalIndex 12, removing the first 12 events. If the key is no
			// longer present, nothing is removed; either way the key is then cleared.
			for(int i = 0; i < this.queue.Count; i++)
			{
				if(this.queue[i].GetID() == this.removalKey)
				{
					removalIndex = i + 1;
					break;
				}
			}
			
			if(removalIndex > 0)
			{
				this.queue.RemoveRange(0, removalIndex);
			}
			
			this.removalKey = string.Empty;
		}
		
		/**
		 * Saves events to the cache file
		 * Outside debug builds the cache is written with the passphrase
		 */
		 
		public void Save()
		{
			string jsonEncodedEvents = string.Empty;
			
			if(!Debug.isDebugBuild)
			{
				jsonEncodedEvents = JsonWriter.Serialize(this.queue);
				FileManager.SaveUserFile(this.cacheName, jsonEncodedEvents, 
				                            AnalyticsConfig.Inst.ThreadedAnalyticCacheOperation, this.defaultPassphrase, null, true);
			}
			else
			{
				var sb = new System.Text.StringBuilder();
				JsonWriterSettings settings = new JsonWriterSettings();
				settings.PrettyPrint = true;
				
				var writer = new JsonWriter(sb, settings);
				writer.Write(this.queue);
				jsonEncodedEvents = sb.ToString();
			
				FileManager.SaveUserFile(this.cacheName, jsonEncodedEvents, 
				                            AnalyticsConfig.Inst.ThreadedAnalyticCacheOperation, string.Empty, null, true);
			}
		}

		/**
		 * Loads events from the cache file into the container
		 */
		public void Load<T>() where T : AnalyticEvent
		{
			string jsonEncodedEvents = FileManager.LoadUserFile(this.cacheName);
			if(!string.IsNullOrEmpty(jsonEncodedEvents))
			{
				string decodedJson = jsonEncodedEvents;
				    
				if(!Debug.isDebugBuild)
				{	
					decodedJson = StringCipher.Decrypt(jsonEncodedEvents, this.defaultPassphrase, false);
				}
				
				var reader = new JsonReader(decodedJson);
				// Appends to whatever is already queued, so loading twice duplicates the cached
				// events; T picks the concrete event type to rebuild.
				this.queue.AddRange(reader.Deserialize<T[]>());
			}
			else
			{
				if(Debug.isDebugBuild)
				{
					Debug.LogWarning("AnalyticsEventQueue.Load | Could not find file.");
				}
			}
		}
	}
}

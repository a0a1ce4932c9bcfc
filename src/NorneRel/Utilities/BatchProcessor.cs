/*
 * Keeps items in a list and serves them in batches from the front. GetNextBatch copies items
 * without removing them. With markForRemoval, it records the batch size, so a later
 * RemoveLastBatch drops that many items from the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorneRel.Utilities
{
	public class BatchProcessor<T>
	{
		const int defaultBatchRange = 1;
		List<T> objectPool;
		int lastBatchCount = -1;

		public BatchProcessor()
		{
			objectPool = new List<T>();
		}

		public int TotalCount { get { return objectPool.Count; } }

		public void Add(T obj)
		{
			objectPool.Add(obj);
		}

		public void Add(T[] objects)
		{
			objectPool.AddRange(objects);
		}

		public void Remove(int range)
		{
			var rangeCount = Mathf.Clamp(range, 0, objectPool.Count);
			objectPool.RemoveRange(0, rangeCount);
		}

		public void RemoveAll()
		{
			Remove(TotalCount);
		}

		public T[] GetNextBatch(int range = defaultBatchRange, bool markForRemoval = false)
		{
			// The lower bound of 1 turns a request of 0 or less into one item, so 0 with 3 pooled
			// items returns 1.
			var rangeCount = Mathf.Clamp(range, defaultBatchRange, objectPool.Count);
			var rangeArray = objectPool.Take(rangeCount).ToArray();

			if(markForRemoval)
			{
				lastBatchCount = rangeArray.Length;
			}

			return rangeArray;
		}

		public void RemoveLastBatch()
		{
			if(lastBatchCount < 0)
			{
				return;
			}

			// The pool may have shrunk since the batch was taken, so the recorded count is capped
			// at the current size.
			var rangeCount = Mathf.Clamp(lastBatchCount, 0, TotalCount);
			objectPool.RemoveRange(0, rangeCount);
			lastBatchCount = -1;
		}

		public void Dispose()
		{
			objectPool.Clear();
			objectPool = null;
		}
	}
}

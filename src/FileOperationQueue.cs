/*
 * First-in, first-out holder for file jobs, backed by a list: new jobs go on the end and are taken
 * from index zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class FileOperationQueue
{
    private List<FileOperationData> queue;

    public FileOperationQueue()
    {
        queue = new List<FileOperationData>();
    }

    public int Count
    {
        get
        {
            return queue.Count;
        }
    }

    public void Enqueue(FileOperationData operation)
    {
        queue.Add(operation);
    }

    public FileOperationData Dequeue()
    {
        // Throws ArgumentOutOfRangeException when the queue is empty, so callers should check
        // Count first; Peek behaves the same way.
        FileOperationData toReturn = queue[0];
        queue.RemoveAt(0);
        return toReturn;
    }

    public FileOperationData Peek()
    {
        FileOperationData toReturn = queue[0];
        return toReturn;
    }

    public void Clear()
    {
        queue.Clear();
    }

    public void Destroy()
    {
        if (queue != null)
        {
            queue.Clear();
        }
        queue = null;
    }
}

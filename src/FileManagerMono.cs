/*
 * Runs queued file saves one at a time on the .NET thread pool. Awake maps each operation type to
 * a class looked up by name. Update starts the next queued item only when none is running, reusing
 * one ThreadedFileOperation instance per type, and clears the lock on a later frame once IsDone is
 * true.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;

public class FileManagerMono : MonoBehaviour {
	
	private bool operationLocked;
	private Dictionary<FileOperationData.OperationType, Type> operationPool;
	Dictionary<FileOperationData.OperationType, ThreadedFileOperation> threadPool;
	private ThreadedFileOperation threadedOperation;
	private FileOperationQueue queuedOperations;
	// Use this for initialization
	void Awake () 
	{
		UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
		operationLocked = false;
		queuedOperations = new FileOperationQueue();
		threadPool = new Dictionary<FileOperationData.OperationType, ThreadedFileOperation>();
		operationPool = new Dictionary<FileOperationData.OperationType, Type>();
		
		// Type.GetType with a bare name finds only types without a namespace, in this assembly or
		// mscorlib. A failed lookup stores null, and CreateInstance then throws when that
		// operation is first run.
		operationPool.Add(FileOperationData.OperationType.FileSave, Type.GetType("FileSave"));
		operationPool.Add(FileOperationData.OperationType.ObjectSave, Type.GetType("ObjectSave"));
	}
	
	void OnDestroy()
	{
		if(operationPool != null)
		{
			operationPool.Clear();
		}
		if(queuedOperations != null)
		{
			queuedOperations.Destroy();
		}
		threadedOperation = null;
		operationPool = null;
		queuedOperations = null;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(queuedOperations.Count > 0 && operationLocked == false)
		{
			operationLocked = true;
			var data = queuedOperations.Dequeue();
			threadedOperation = GetOperation(data.FileOpType);
			ThreadPool.QueueUserWorkItem(new WaitCallback(threadedOperation.Run), data);
		}
		else if(operationLocked == true && threadedOperation != null)
		{
			// The lock is released only after IsDone, so at most one operation runs at once and at
			// most one starts per frame.
			if(threadedOperation.IsDone == true)
			{
				operationLocked = false;
			}
		}
	}
	
	public void QueueOperation(FileOperationData newOperationData)
	{
		queuedOperations.Enqueue(newOperationData);
	}
	
	private ThreadedFileOperation GetOperation(FileOperationData.OperationType opType)
	{
		if(threadPool.ContainsKey(opType) == false)
		{
			// Each instance is created once per operation type and reused for every later
			// operation of that type.
			ThreadedFileOperation newOp = (ThreadedFileOperation)Activator.CreateInstance(operationPool[opType]);
			threadPool.Add(opType, newOp);
		}
		return threadPool[opType];
	}
}

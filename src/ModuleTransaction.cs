/*
 * Keeps an ordered list of transaction strings that callers append to, merge in from another
 * instance and consume from the front; ToList returns the live list, not a copy.
 */
using System.Collections.Generic;

public class ModuleTransaction : IUserData {
	public List<string> transactionList = new List<string>();

	public ModuleTransaction() {
	}

	public void GenerateDefaultData() {
		transactionList = new List<string>();
		transactionList.Clear();
	}

	public string First 
	{
		// Throws when the list is empty, so check IsEmpty first.
		get{ return transactionList[0]; }
	}

	public void RemoveFirst()
	{
		transactionList.RemoveAt(0);
	}

	public void Remove(string transaction)
	{
		transactionList.Remove(transaction);
	}

	public bool IsEmpty()
	{
		return transactionList.Count == 0;
	}

	public void Add(string transaction)
	{
		transactionList.Add(transaction);
	}

	public void Merge(ModuleTransaction dataToMerge)
	{
		transactionList.AddRange(dataToMerge.ToList());
	}

	public void Clear()
	{
		transactionList.Clear();
	}

	public List<string> ToList()
	{
		return transactionList;
	}
}

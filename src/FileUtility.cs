/*
 * Writes a string to a file, creating the folder first if needed and reporting progress from 0 to
 * 1 to an optional callback, and reads a whole text file back.
 */
using UnityEngine;
using System.IO;
using System;

public class FileUtility {

	public FileUtility ()
	{
	}

	public void SaveAndWrite (string data, string fileName, string path, Action<float> progressCallback=null)
	{
		ProgressCallback(progressCallback, 0f);
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
			ProgressCallback(progressCallback, 0.25f);
		}
		// The file name is appended directly, so path must end with a directory separator.
		StreamWriter writer = new StreamWriter(path + fileName);
		ProgressCallback(progressCallback, 0.5f);
		writer.Write(data);
		ProgressCallback(progressCallback, 0.75f);
		writer.Close();
		ProgressCallback(progressCallback, 1f);
	}

	public string Load (string path)
	{
		StreamReader reader = new StreamReader(path);
		string data = reader.ReadToEnd();
		reader.Close(); 
		return data;
	}

	private void ProgressCallback(Action<float> callback, float normalizedProgress) 
	{
		if (callback != null) 
		{
			callback(normalizedProgress);
		}
	}
}

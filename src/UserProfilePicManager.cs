/*
 * Caches profile pictures as JPEG files under a per-platform ProfilePic folder and reads them back
 * as textures. Both save coroutines encode at quality 75 across frames until JPGEncoder reports
 * done. SavePicture then writes on the calling thread, while SavePictureAsync hands the bytes to
 * ThreadedUserProfilePicSave on the thread pool. Reads and update checks compare the file's last
 * write time against the configured interval in hours.
 */
using System;
using UnityEngine;
using System.Collections;
using System.IO;
using System.Threading;

public class ThreadedUserProfilePicSave
{
	private string fullPath;
	private byte[] data;

	public ThreadedUserProfilePicSave(string fullPath, byte[] data) {
		this.fullPath = fullPath;
		this.data = data;
	}

	/// <summary>
	/// objData is ignored; an existing file is deleted and a missing folder created before the
	/// bytes are written.
	/// </summary>
	public void Run(object objData) {
		FileInfo fi = new FileInfo(fullPath);
		if (!fi.Exists) {
			fi.Directory.Create();
		} else {
			fi.Delete();
		}

		using (BinaryWriter bw = new BinaryWriter(fi.Create())) {
			bw.Write(data);
			bw.Close();
		}
	}
}

public class UserProfilePicManager
{
	public UserProfilePicManager()
	{
	}

	public static IEnumerator SavePicture(string fileName, Texture pic) {
		FileInfo fi = new FileInfo(GetPath() + fileName);
		if (!fi.Exists) {
			fi.Directory.Create();
		} else {
			fi.Delete();
		}
		
		JPGEncoder encoder = new JPGEncoder((Texture2D)pic, 75f);
		while (!encoder.isDone) {
			yield return null;
		}

		using (BinaryWriter bw = new BinaryWriter(fi.Create())) {
			bw.Write(encoder.GetBytes());
			bw.Close();
		}

		yield return null;
	}

	public static IEnumerator SavePictureAsync(string fileName, Texture pic) {

		JPGEncoder encoder = new JPGEncoder((Texture2D)pic, 75f);
		while (!encoder.isDone) {
			yield return null;
		}

		// The coroutine finishes without waiting for this write, so the file may not exist yet
		// when the caller continues.
		ThreadedUserProfilePicSave thread = new ThreadedUserProfilePicSave(GetPath() + fileName, encoder.GetBytes());
		ThreadPool.QueueUserWorkItem(new WaitCallback(thread.Run));

		yield return null;
	}

	private static string GetPath()
	{
		string outputPath = string.Empty;

		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			outputPath = Application.persistentDataPath + "/ProfilePic/";
		}
		else
		{
			// Outside mobile, the folder sits two levels above the data path.
			outputPath = Application.dataPath + "/../../Documents/ProfilePic/";
		}

		return outputPath;
	}

	public static void DeletePicture(string dirName) {
		string outputPath = GetPath() + dirName;
		DirectoryInfo dir = new DirectoryInfo(outputPath);
		if (dir.Exists) {
			// Only files directly in the folder are removed; subfolders and the folder itself
			// remain.
			foreach (FileInfo file in dir.GetFiles()) {
				file.Delete();
			}
		}
	}

	public static Texture LoadPicture(string fileName) {
		string filePath = GetPath() + fileName;
		return _ReadStream(filePath);
	}

	public static bool IsFBImageNeededUpdate(string fileName)
	{
		string filePath = GetPath() + fileName;
		
		// For a missing file this returns a very early fixed time, so the check reports that an
		// update is needed.
		DateTime fileLastUpdated = File.GetLastWriteTimeUtc(filePath);
		TimeSpan fileUpdatedDiff = DateTime.UtcNow - fileLastUpdated;

		// Debug builds treat a picture older than five minutes as stale instead of using the
		// configured hours.
		if(Debug.isDebugBuild)
			return fileUpdatedDiff.TotalMinutes > 5d;
		
		return fileUpdatedDiff.TotalHours > PPLSDKConfig.inst.FacebookProfilePicUpdateInterval;
	}

	private static Texture _ReadStream(string filePath)
	{
		if (File.Exists(filePath))
		{
			DateTime fileLastUpdated = File.GetLastWriteTimeUtc(filePath);
			TimeSpan fileUpdatedDiff = DateTime.UtcNow - fileLastUpdated;

            // Example: with an interval of 24, a file written 30 hours ago returns null, as if it
            // did not exist.
            if (fileUpdatedDiff.TotalHours > PPLSDKConfig.inst.FacebookProfilePicUpdateInterval)
				return null;

			BinaryReader binReader = new BinaryReader(File.Open(filePath, FileMode.Open));
			if (binReader != null)
			{
				// At most 500000 bytes are read; LoadImage then resizes the texture to the decoded
				// image, so the configured size only sets its starting dimensions.
				byte[] read = binReader.ReadBytes(500000);
				binReader.Close();

                int size = PPLSDKConfig.inst.FacebookProfileSize;
				Texture2D tempTex = new Texture2D(size, size, TextureFormat.ARGB32, false);
				tempTex.LoadImage(read);

				// A decoded image narrower than 50 pixels, for example 40 pixels wide, returns
				// null.
				return tempTex.width >= 50 ? tempTex : null;
			}
		}

		return null;
	}

}

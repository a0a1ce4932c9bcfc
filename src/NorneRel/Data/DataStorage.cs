/*
 * Reads and writes per-account files through FileManager, each under a folder named by the account
 * ID. Release builds decrypt on load and pass a key on save, while debug builds read and write
 * plain text. Typed loaders deserialize XML, and the string loader and the savers pass raw text or
 * objects straight to FileManager.
 */
using System;
using UnityEngine;
using IFileManager = FileManager;

namespace NorneRel.Data
{
	public class DataStorage : ILocalStorage
	{
		// account id for folder preference
		private string accountID;

		public DataStorage(string accountID)
		{
			this.accountID = accountID;
		}
		
		/// <summary>
		/// The path appends .xml to the filename, or to the type name when the filename is empty:
		/// account 42 loading Settings gives 42/Settings.xml. An empty file returns default(T), and
		/// so does a release-build FormatException, which is logged.
		/// </summary>
		public T LoadData<T>(string filename = "")
		{
			T returnValue = default(T);
			string targetFilename = accountID + "/" + ((string.IsNullOrEmpty (filename)) ? typeof(T).Name : filename) + ".xml";
			Debug.Log ("Target URL " + targetFilename);
			string filedata = IFileManager.LoadUserFile (targetFilename);
			if (!string.IsNullOrEmpty(filedata))
			{
				if (!Debug.isDebugBuild)
				{
					try
					{
						string stringDecrypted = StringCipher.Decrypt(filedata, "CIPHER_KEY_PLACEHOLDER", false);						
						returnValue = XML.DeserializeObject<T> (stringDecrypted);
					}
					catch(System.FormatException e)
					{
						UnityEngine.Debug.LogWarning(string.Format("[LocalStorage]{0}",e.ToString()));
					}
				}
				else
				{
					returnValue = XML.DeserializeObject<T> (filedata);
					if(returnValue == null) {
						returnValue = default(T);
					}
				}
			}
			
			return returnValue;
		}
		
		/// <summary>
		/// Always starts from a new T so that failures can fall back to defaults. An empty file
		/// gives default data when generateDefault is true; otherwise it gives default(T), which is
		/// null for reference types.
		/// </summary>
		public T LoadUserData<T>(string filename = "", bool generateDefault = true)
			where T : IUserData, new()
		{
			T loadedData = new T ();

			string targetFilename = accountID + "/" + ((string.IsNullOrEmpty (filename)) ? typeof(T).Name : filename) + ".xml";

			Debug.Log ("Target URL " + targetFilename);
			string filedata = IFileManager.LoadUserFile (targetFilename);
			if (!string.IsNullOrEmpty(filedata))
			{
				if (!Debug.isDebugBuild)
				{
					try
					{
						string stringDecrypted = StringCipher.Decrypt(filedata, "CIPHER_KEY_PLACEHOLDER", false);						
						loadedData = XML.DeserializeObject<T> (stringDecrypted);
					}
					catch(System.FormatException e)
					{
						UnityEngine.Debug.LogWarning(string.Format("[LocalStorage]{0}",e.ToString()));
						// The exception is thrown before loadedData is reassigned, so defaults are
						// generated on the fresh instance.
						loadedData.GenerateDefaultData();
					}
				}
				else
				{
					loadedData = XML.DeserializeObject<T> (filedata);
					// A null deserialization result is replaced by a fresh instance filled with
					// defaults.
					if(loadedData == null) {
						loadedData = new T ();
						loadedData.GenerateDefaultData ();
					}
				}
			}
			else if(generateDefault) {
				loadedData.GenerateDefaultData ();
			}
			else {
				loadedData = default(T);
			}
			
			return loadedData;
		}
		
		/// <summary>
		/// Unlike the typed loaders, no extension is added and decryption errors are not caught, so
		/// they reach the caller. An empty key falls back to the fixed key, and an empty file
		/// returns String.Empty.
		/// </summary>
		public string LoadData(string filename, string cipheryKey = "")
		{
			cipheryKey = !string.IsNullOrEmpty(cipheryKey) ? cipheryKey : "CIPHER_KEY_PLACEHOLDER";
			string targetFilename = accountID + "/" + filename;
			Debug.Log ("[DataCubesStorage]Target URL " + targetFilename);
			string unparsedData = IFileManager.LoadUserFile (targetFilename);
			if (!string.IsNullOrEmpty(unparsedData))
			{
				if (!Debug.isDebugBuild)
				{
					return StringCipher.Decrypt(unparsedData, cipheryKey, false);
				}
				else
				{
					return unparsedData;
				}
			}
			
			return String.Empty;
		}
		
		/// <summary>
		/// Saves the user data serialized to path.
		/// </summary>
		/// <returns><c>true</c>, if user data was saved, <c>false</c> otherwise.</returns>
		/// <param name="dataObject">Object data for serialization.</param>
		/// <param name="filename">Filename.</param>
		public bool SaveUserData (object dataObject, string filename = "")
		{
			// dataObject must be a string. The cast sits outside the try, so any other type throws
			// to the caller instead of returning false.
			string data = (string)dataObject;

			try {
				// Threading and cryptography options come from the shared SDK config. Any
				// exception inside the try is logged and reported as false.
				bool async     = PPLSDKConfig.inst.ThreadedSaveUserFileOperation;
				bool optimized = PPLSDKConfig.inst.OptimizedCryptographicServices;
				if(!Debug.isDebugBuild) {
					IFileManager.SaveUserFile(accountID + "/" + filename, data, async, "CIPHER_KEY_PLACEHOLDER", null, optimized);
				} else {
					IFileManager.SaveUserFile(accountID + "/" + filename, data, async, string.Empty, null, optimized);
				}
				
				return true;
			} catch(Exception e) {
				UnityEngine.Debug.LogWarning(string.Format("[DataCubesStorage]{0}",e.ToString()));
			}

			return false;
		}

		public bool SaveUserData (object dataObject, string filename, string cipherKey, bool optimizedFileSave, bool optimizedCryptography) {
			try {
				// With no filename the object's runtime type name is used, and no extension is
				// added. Debug builds ignore cipherKey and pass an empty key.
				string path = accountID + "/" + (string.IsNullOrEmpty(filename) ? dataObject.GetType().Name : filename);
				if(!Debug.isDebugBuild) {
					IFileManager.SaveUserObject(path, dataObject, cipherKey, optimizedFileSave, optimizedCryptography, null);
				} else {
					IFileManager.SaveUserObject(path, dataObject, string.Empty, optimizedFileSave, optimizedCryptography, null);
				}
				
				return true;
			} catch(System.Exception e) {
				UnityEngine.Debug.LogWarning(string.Format("[DataCubesStorage]{0}", e.ToString()));
			}
			
			return false;
		}
	}
}

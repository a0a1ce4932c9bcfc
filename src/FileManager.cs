/*
 * Reads and writes text and JSON files for the game. User files go to a per-platform folder chosen
 * by getUserFilePath, bundled files are read from each platform's packaged location, and remote
 * files are fetched from STREAMING_ASSETS_SERVER with a 60-second limit. Saves run inline or are
 * queued as FileOperationData on a FileManagerMono component created when first needed. Both
 * cached paths are filled when the class first initializes, through the private instance that the
 * Me field builds.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;


//-----------------------------------------------------------------------------
// class FileManager
//-----------------------------------------------------------------------------     

public class FileManager
	// class FileManager
{
	/// <summary>
	/// JsonName gives this type the JSON name "AssetFiles"; fileHash is a plain Hashtable.
	/// </summary>
	[JsonName("AssetFiles")]
	[Serializable]
	public class AssetFileList
	{
		public Hashtable fileHash;
	}

	// -------------------------------------------------------------------------
	// Private vars
	// -------------------------------------------------------------------------
	
	// Path to data store
	private static string		s_ApplicationDataPath = string.Empty;
	private static string		s_ApplicationPersistentDataPath = string.Empty;
	
	/// <summary>
	/// Field order matters here. The path fields above are set to empty first, and then this
	/// initializer runs the constructor, whose Init fills them. If this field were declared above
	/// them, Init's values would be overwritten with empty strings.
	/// </summary>
	private static FileManager	Me = new FileManager();
	public static string		STREAMING_ASSETS_SERVER = string.Empty;

	private static string		saveFolderName = "LorriRix";
	
	// -------------------------------------------------------------------------
	// Public getters/setters
	//-------------------------------
	//Some Delegates for platform dependent info, coming from Game level
	public delegate string				GetAssetServerURLDelegate();
	public delegate string				GetSocialUserIdDelegate();
	
	/// <summary>
	/// Set through SetCallbacks. It must be set before a web-player user path is requested, because
	/// getUserFilePath invokes it without a null check.
	/// </summary>
	private static GetSocialUserIdDelegate	getSocialUserIdDelegate;

	private FileManager()
	{
		Init();
	}
	
	public static void Init()
	{
		s_ApplicationDataPath = Application.dataPath;
		s_ApplicationPersistentDataPath = Application.persistentDataPath;
	}
	
	public static void SetCallbacks(	GetSocialUserIdDelegate getSocialUserId )
	{
		getSocialUserIdDelegate = getSocialUserId;
	}
	
	//-------------------------------
	public static void SetDebugMode(bool debugMode)
	{
	}
	
	//Length of time before we declare a timeout on network activity, works best with smaller files
	private const int TIMEOUT = 60;
	
	/// <summary>
	/// The folder name affects only the iOS and editor paths, and only for paths built after the
	/// change.
	/// </summary>
	public static void SetSaveGameFolderName( string name ) 
	{
		saveFolderName = name;
	}
	
	// -------------------------------------------------------------------------
	//  Depending on the platform, we redirect the user file path
	// -------------------------------------------------------------------------
	
	private static string getUserFilePath()
	{
		// On Android, files sit directly in the persistent data path, while iOS and the editor add
		// the save folder. In the editor, a dataPath of "/work/Proj/Assets" resolves to
		// "/work/Documents/LorriRix/". Other platforms get an empty prefix, which leaves fileName
		// relative to the working directory.
		if (Application.platform == RuntimePlatform.Android)
		{
			return s_ApplicationPersistentDataPath + "/";
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return s_ApplicationPersistentDataPath + "/" + saveFolderName + "/";
		}
		else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			return s_ApplicationDataPath + "/../../Documents/"+saveFolderName+"/";
		}
		else if (Application.isWebPlayer)
		{
			return getSocialUserIdDelegate() + "/";
		}

		return string.Empty;
	}

	// -------------------------------------------------------------------------
	// Saving
	// -------------------------------------------------------------------------

	public static void SaveUserFile(string fileName, string data, bool threadedOperation=false, string cipherKey="", Action<string>  onComplete = null, bool optimizeCryptography = false)	// New
	{
		// The queued operation receives the user path resolved now, on the calling thread,
		// together with onComplete.
		if(threadedOperation)
		{
			ResolveMonoReference();
			fileManagerMono.QueueOperation(new FileOperationData( FileOperationData.OperationType.FileSave, fileName, getUserFilePath(), data, cipherKey, onComplete, optimizeCryptography));
		}
		else
		{
			// Data is encrypted only when a non-empty cipher key is given.
			string dataToSave = !string.IsNullOrEmpty(cipherKey) ? StringCipher.Encrypt (data, cipherKey, optimizeCryptography) : data;
			
			string userFilePath = getUserFilePath() + fileName;
			FileInfo theFile = new FileInfo(userFilePath);
			
			StreamWriter writer;		
			// A missing file gets its directory created first, and an existing file is deleted, so
			// CreateText always starts an empty file.
			if(!theFile.Exists)
			{
				theFile.Directory.Create();
			}else{
				theFile.Delete();
			}
			
			writer = theFile.CreateText();
			writer.Write(dataToSave);
			writer.Close();
		}
	}
	
	/// <summary>
	/// The argument order differs from SaveUserFile: cipherKey comes before threadedOperation here.
	/// The inline path serializes with JsonWriter.Serialize's default settings, without type hints.
	/// </summary>
	public static void SaveUserObject(string fileName, object data, string cipherKey="", bool threadedOperation=false, bool optimizeCryptography = false, Action<string> onComplete = null)
	{
		if(threadedOperation)
		{
			ResolveMonoReference();
			fileManagerMono.QueueOperation(new FileOperationData( FileOperationData.OperationType.ObjectSave, fileName, getUserFilePath(), data, cipherKey, onComplete, optimizeCryptography));
		}
		else
		{
			string toSave = JsonWriter.Serialize(data);
			string dataToSave = !string.IsNullOrEmpty(cipherKey) ? StringCipher.Encrypt(toSave, cipherKey, optimizeCryptography) : toSave;
			
			string userFilePath = getUserFilePath() + fileName;
			FileInfo theFile = new FileInfo(userFilePath);
			
			StreamWriter writer;		
			if(!theFile.Exists)
			{
				theFile.Directory.Create();
			}else{
				theFile.Delete();
			}
			
			writer = theFile.CreateText();
			writer.Write(dataToSave);
			writer.Close();
		}
	}
	
	public static void DeleteUserFile( string fileName )
	{
		string filePath = getUserFilePath() + fileName;
		FileInfo theFile = new FileInfo(filePath);
		if(theFile.Exists)
		{
			theFile.Delete();
		}
	}
	
	// -------------------------------------------------------------------------
	// Loading
	// -------------------------------------------------------------------------
	public static string LoadUserFile( string fileName )
	{
		// Returns the raw text with no decryption, or an empty string when the file does not
		// exist.
		string filePath = getUserFilePath() + fileName;
		
		FileInfo theFile = new FileInfo( filePath );

		if( theFile.Exists )
		{
			StreamReader reader = File.OpenText(filePath);
			if(reader != null)
			{
				string result = reader.ReadToEnd();
				reader.Close();
				
				return result;
			}
		}
		
		return string.Empty;
	}
	
	public static string LoadAppFile( string fileName )
	{
		string filePath = string.Empty;
		
		// Each platform reads bundled files from its own location. iOS reads from the Raw folder
		// under dataPath, Android reads the assets inside the package through WWW, and the editor,
		// WP8 and Metro read from streamingAssetsPath. Any other platform returns an empty string.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			filePath = Application.dataPath + "/Raw/" + fileName;
			
			if(File.Exists(filePath))
			{
				StreamReader reader = File.OpenText(filePath);
				if(reader != null)
				{
					string result = reader.ReadToEnd();
					reader.Close();
					
					return result;
				}
			}
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			filePath = "jar:file://" + Application.dataPath + "!/assets/" + fileName;
			WWW www = new WWW( filePath );
			
			// The loop spins on the calling thread until the request finishes, which makes this
			// read synchronous.
			while( !www.isDone )
				;
			
			if(!String.IsNullOrEmpty(www.text))
			{
				string result = www.text;
				GC.Collect();
				return result;
			}
		}		
		else if (Application.isEditor || Application.platform == RuntimePlatform.WP8Player || Application.platform == RuntimePlatform.MetroPlayerARM)
		{
			filePath = Application.streamingAssetsPath + "/" + fileName;
			
			if(File.Exists(filePath))
			{
				StreamReader reader = File.OpenText(filePath);
				if(reader != null)
				{
					string result = reader.ReadToEnd();
					reader.Close();
					
					return result;
				}
			}
		}
		return string.Empty;
	}

	public static void SaveJson( object jsonObject, string filename, bool includeTypeHint = false )
	{
		// Writes pretty-printed output to streamingAssetsPath with ".json" added. Type hints are
		// written only when asked for, under "__type" as LoadJson expects.
		JsonWriterSettings settings = new JsonWriterSettings { PrettyPrint = true, };

		if ( includeTypeHint )
		{
			settings.TypeHintName = "__type";
		}

		JsonWriter writeOut = new JsonWriter( Application.streamingAssetsPath + "/" + filename + ".json", settings );
		writeOut.Write( jsonObject );
		writeOut.TextWriter.Flush();
		writeOut.TextWriter.Close();
	}
	
	public static Dictionary<string, object> LoadJson( string filename )
	{
		string loaded = LoadAppFile( filename + ".json" );
		// A missing or empty file yields null, and the cast below throws if the JSON root is not
		// an object.
		if ( string.IsNullOrEmpty( loaded ) ) return null;
		
		loaded = loaded.Trim();
		
		var parsed = new JsonReader(
			loaded, new JsonReaderSettings{
				TypeHintName = "__type",
			});
			return (Dictionary<string, object>)parsed.Deserialize();
	}
	
	public static T LoadJson<T>( string filename )
	{
		string loaded = LoadAppFile( filename + ".json" );
		if ( string.IsNullOrEmpty( loaded ) ) return default(T);
		
		loaded = loaded.Trim();
		
		var parsed = new JsonReader(
			loaded, new JsonReaderSettings{
				TypeHintName = "__type",
			});
			return parsed.Deserialize<T>();
	}

	//-----------------------------------------------------------------------------
	// File System
	//-----------------------------------------------------------------------------
	public static IEnumerator LoadWWWAsyncAppfile(string fileName, Action<string> callback )
	{
		WWW wwwData = new WWW( STREAMING_ASSETS_SERVER + fileName);
		Debug.Log("Loading: " + wwwData.url);
		DateTime currLoadTime = DateTime.UtcNow;
		// Polls once per frame until the request finishes or 60 seconds of wall-clock time pass.
		while(wwwData.isDone == false && DateTime.UtcNow.Subtract(currLoadTime).TotalSeconds < TIMEOUT)
			yield return null;
	
		// Errors are checked before the timeout. Each path calls the callback exactly once: with
		// an empty string on failure, or with the trimmed text on success.
		if (string.IsNullOrEmpty(wwwData.error) == false)
		{
			Debug.LogError(wwwData.error);
			callback(string.Empty);
			yield break;
		}
		
		if(wwwData.isDone == false)
		{
			Debug.Log(String.Format("Download timeout: {0}", fileName));
			callback(string.Empty);
			yield break;
		}
		
		callback(wwwData.text.Trim());
		
		yield break;
	}

#region "Ixrarex"
	private static FileManagerMono fileManagerMono;

	private static void ResolveMonoReference()
	{
		// Unity's equality also reports a destroyed component as null, so a destroyed
		// FileManagerMono is replaced by a new GameObject.
		if(fileManagerMono == null)
		{
			var fileManagerMonoObj = new GameObject("FileManagerMono");
			fileManagerMono = fileManagerMonoObj.AddComponent<FileManagerMono>();
		}
	}
#endregion
}

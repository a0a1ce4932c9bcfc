/*
 * Stores per-account user data as XML files at accountId/name.xml, where name is the given
 * filename or, when that is null or empty, the runtime type name. Release builds pass a cipher key
 * when saving and decrypt when loading. Debug builds pass an empty key when saving and load the
 * text without decrypting. Whenever a load finds no file text and generateDefault is true, the
 * data is filled with defaults.
 */
using System;
using UnityEngine;
using System.IO;

/// <summary>
/// Local File Storage.
/// - for User Data only.
/// </summary>
public class LocalStorage : ILocalStorage
{
    private string accountId;

    public LocalStorage(string accountId)
    {
        this.accountId = accountId;
    }

    public T LoadUserData<T>(string filename = "", bool generateDefault = true) where T : IUserData, new()
    {
        T data = new T();

        // Example: accountId "abc", an empty filename and a T named Settings give
        // "abc/Settings.xml".
        string url = accountId + "/" + (string.IsNullOrEmpty(filename) ? typeof(T).Name : filename) + ".xml";
        Debug.Log("Target URL " + url);

        string txt = FileManager.LoadUserFile(url);
        if (!string.IsNullOrEmpty(txt))
        {
            if (!Debug.isDebugBuild)
            {
                // Only a FormatException falls back to defaults here; other exceptions from
                // decrypting or deserializing reach the caller.
                try
                {
                    string decryptTxt = StringCipher.Decrypt(txt, "YOUR_CIPHER_KEY", false);
                    data = XML.DeserializeObject<T>(decryptTxt);
                }
                catch (System.FormatException e)
                {
                    Debug.LogWarning(string.Format("[LocalStorage]{0}", e.ToString()));
                    // data is still the fresh new T() here, because the assignment above never
                    // completed.
                    data.GenerateDefaultData();
                }
            }
            else
            {
                data = XML.DeserializeObject<T>(txt);
                // A null result from deserializing is replaced with fresh default data.
                if (data == null)
                {
                    data = new T();
                    data.GenerateDefaultData();
                }
            }
        }
        else
        {
            if (generateDefault)
            {
                data.GenerateDefaultData();
            }
            else
            {
                // With generateDefault false, a missing or empty file yields default(T), which is
                // null when T is a class.
                data = default(T);
            }
        }

        return data;
    }

    public bool SaveUserData(object dataObject, string filename = "")
    {
        try
        {
            string txt = XML.SerializeObject(dataObject);

            // Both flags are read from the shared SDK config on every save and passed straight
            // through to FileManager.
            bool threadedIO = PPLSDKConfig.inst.ThreadedSaveUserFileOperation;
            bool optimizedCrypto = PPLSDKConfig.inst.OptimizedCryptographicServices;

            if (!Debug.isDebugBuild)
            {
                FileManager.SaveUserFile(accountId + "/" + (string.IsNullOrEmpty(filename) ? dataObject.GetType().Name : filename) + ".xml", txt, threadedIO, "YOUR_CIPHER_KEY", null, optimizedCrypto);
            }
            else
            {
                FileManager.SaveUserFile(accountId + "/" + (string.IsNullOrEmpty(filename) ? dataObject.GetType().Name : filename) + ".xml", txt, threadedIO, string.Empty, null, optimizedCrypto);
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning(string.Format("[LocalStorage]{0}", e.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Hands the object itself to FileManager for serialization and takes the key and both
    /// optimization flags from the caller instead of the config; debug builds still replace the key
    /// with an empty string.
    /// </summary>
    public bool SaveUserData(object dataObject, string filename, string cipherKey, bool optimizedFileSave, bool optimizedCryptography)
    {
        try
        {
            string url = accountId + "/" + (string.IsNullOrEmpty(filename) ? dataObject.GetType().Name : filename) + ".xml";

            if (!Debug.isDebugBuild)
            {
                FileManager.SaveUserObject(url, dataObject, cipherKey, optimizedFileSave, optimizedCryptography);
            }
            else
            {
                FileManager.SaveUserObject(url, dataObject, string.Empty, optimizedFileSave, optimizedCryptography);
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return false;
        }
    }
}

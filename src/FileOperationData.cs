/*
 * Holds one file job: the kind of operation, the target path, the payload, an optional cipher key
 * and a completion callback. Every value is set in the constructor and can only be read back
 * through getters, which worker classes such as FileSave and ObjectSave use.
 */
using System;
using UnityEngine;

public class FileOperationData
{
    public enum OperationType
    {
        FileSave,
        FileDelete,
        FileLoad,
        ObjectSave,
    }

    private Action<string> onComplete;
    private OperationType fileOperationType;
    private object data;
    private string fileName;
    private string filePath;
    private string fullPath;
    /// <summary>
    /// An empty key is the default, and it makes the save workers write the text without
    /// encryption.
    /// </summary>
    private string cipherKey;

    public FileOperationData(OperationType type, string fileName, string filePath, object data = null, string cipherKey = "", Action<string> onComplete = null, bool optimizeCryptography = false)
    {
        fileOperationType = type;
        this.fileName = fileName;
        this.data = data;
        this.filePath = filePath;
        // The path is built by plain string concatenation with no separator added, so filePath
        // must end with one: "Saves/" + "slot1.dat" gives "Saves/slot1.dat".
        this.fullPath = this.filePath + this.fileName;
        this.onComplete = onComplete;
        this.cipherKey = cipherKey;

        this.OptimizeCryptography = optimizeCryptography;
    }

    #region properties and getters

    public Action<string> OnComplete
    {
        get
        {
            return onComplete;
        }
    }

    public OperationType FileOpType
    {
        get
        {
            return fileOperationType;
        }
    }

    public object Data
    {
        get
        {
            return data;
        }
    }

    public string FileName
    {
        get
        {
            return fileName;
        }
    }

    public string FilePath
    {
        get
        {
            return filePath;
        }
    }

    public string FullPath
    {
        get
        {
            return fullPath;
        }
    }

    public string CipherKey
    {
        get
        {
            return cipherKey;
        }
    }

    public bool OptimizeCryptography { get; private set; }

    #endregion
}

/*
 * Worker that writes a job's payload as text. It converts the payload with Convert.ToString and
 * encrypts it with StringCipher when the job has a non-empty cipher key.
 */
using System;
using System.IO;
using UnityEngine;

public class FileSave : ThreadedFileOperation
{
    public FileSave()
        : base()
    {
    }

    protected override void ThreadedFunction(object objData)
    {
        FileOperationData fileData = objData as FileOperationData;
        string convDataString = System.Convert.ToString(fileData.Data);

        string finalData = fileData.CipherKey.Length > 0 ? StringCipher.Encrypt(convDataString, fileData.CipherKey, fileData.OptimizeCryptography) : convDataString;

        FileInfo targetFile = new FileInfo(fileData.FullPath);
        // A missing file may mean a missing folder, so the directory is created first; an existing
        // file is deleted before it is recreated.
        if (!targetFile.Exists)
        {
            targetFile.Directory.Create();
        }
        else
        {
            targetFile.Delete();
        }

        using (FileStream fs = new FileStream(fileData.FullPath, FileMode.Create, FileAccess.Write, FileShare.Write, 4096, true))
            using (StreamWriter sw = new StreamWriter(fs)) sw.WriteLine(finalData);
    }
}

/*
 * Worker that serializes a job's payload to JSON with JsonFx, encrypts it with StringCipher when a
 * cipher key is set, and writes it to the job's full path.
 */
using System.IO;
using UnityEngine;

public class ObjectSave : ThreadedFileOperation
{
    public ObjectSave()
        : base()
    {
    }

    protected override void ThreadedFunction(object objData)
    {
        FileOperationData fileData = objData as FileOperationData;
        string cache = JsonFx.Json.JsonWriter.Serialize(fileData.Data);

        string final = fileData.CipherKey.Length > 0 ? StringCipher.Encrypt(cache, fileData.CipherKey, fileData.OptimizeCryptography) : cache;

        FileInfo targetFile = new FileInfo(fileData.FullPath);
        if (!targetFile.Exists)
        {
            targetFile.Directory.Create();
        }
        else
        {
            targetFile.Delete();
        }

        // FileMode.Create truncates any existing file, and WriteLine adds a line terminator after
        // the JSON.
        using (FileStream fs = new FileStream(fileData.FullPath, FileMode.Create, FileAccess.Write, FileShare.Write, 4096, true))
            using (StreamWriter sw = new StreamWriter(fs)) sw.WriteLine(final);
    }
}

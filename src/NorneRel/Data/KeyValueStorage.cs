/*
 * Merges a server DataGroup into the store, writing each public and private entry as text and null
 * values as empty strings. Keys new to the store are added and recorded in publicDataList or
 * privateDataList. Keys already present are overwritten without being recorded again, and keys
 * absent from the response are left as they were.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Data
{
    public class KeyValueStorage : KeyValueStorageAbstract
    {
        public KeyValueStorage()
        {
        }

        public KeyValueStorage(Dictionary<string, string> kvTable)
            : base(kvTable)
        {
        }

        public override bool Deserialize(DataResponse.DataGroup data)
        {
            // Only a null group returns false; null public or private maps are just skipped.
            if (data == null)
            {
                Debug.LogWarning("KeyValueStorage.deserialize | Something went wrong with deserializing");
                return false;
            }
            if (data.public_data != null)
            {
                foreach (KeyValuePair<string, object> publicEntry in data.public_data)
                {
                    string publicValue = (publicEntry.Value == null) ? string.Empty : publicEntry.Value.ToString();
                    if (!this.Set(publicEntry.Key, publicValue))
                    {
                        this.Add(publicEntry.Key, publicValue);
                        this.publicDataList.Add(publicEntry.Key);
                    }
                }
            }
            if (data.private_data != null)
            {
                foreach (KeyValuePair<string, object> privateEntry in data.private_data)
                {
                    string privateValue = (privateEntry.Value == null) ? string.Empty : privateEntry.Value.ToString();
                    if (!this.Set(privateEntry.Key, privateValue))
                    {
                        this.Add(privateEntry.Key, privateValue);
                        this.privateDataList.Add(privateEntry.Key);
                    }
                }
            }
            return true;
        }
    }
}

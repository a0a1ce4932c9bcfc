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

        /// <summary>
        /// A null group returns false and changes nothing. Null values are stored as empty strings.
        /// A key is recorded in the public or private list only when it is new, so existing keys
        /// keep their earlier list. Keys not in the response stay.
        /// </summary>
        public override bool Deserialize(DataResponse.DataGroup data)
        {
            if (data == null)
            {
                Debug.LogWarning("KeyValueStorage.deserialize | Something went wrong with deserializing");
                return false;
            }
            if (data.public_data != null)
            {
                foreach (KeyValuePair<string, object> current in data.public_data)
                {
                    string text = (current.Value == null) ? string.Empty : current.Value.ToString();
                    if (!this.Set(current.Key, text))
                    {
                        this.Add(current.Key, text);
                        this.publicDataList.Add(current.Key);
                    }
                }
            }
            if (data.private_data != null)
            {
                foreach (KeyValuePair<string, object> current2 in data.private_data)
                {
                    string text2 = (current2.Value == null) ? string.Empty : current2.Value.ToString();
                    if (!this.Set(current2.Key, text2))
                    {
                        this.Add(current2.Key, text2);
                        this.privateDataList.Add(current2.Key);
                    }
                }
            }
            return true;
        }
    }
}

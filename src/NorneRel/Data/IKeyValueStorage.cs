/*
 * String key-value store with add, set, get and membership checks, per-key scope lookup, and
 * loading from a DataResponse.DataGroup. Add, Set and Deserialize report success as a bool.
 */
using System.Collections.Generic;

namespace NorneRel.Data
{
    public interface IKeyValueStorage
    {
        void Dispose();
        bool Add(string key, string value);
        string Get(string key);
        bool Set(string key, string value);
        bool Contains(string key);
        bool Deserialize(DataResponse.DataGroup data);
        IEnumerable<string> GetKeys();
        object GetObject();
        Scope GetKeyScope(string key);
        Dictionary<string, string> GetKVPairs();
    }
}

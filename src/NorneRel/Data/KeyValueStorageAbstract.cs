/*
 * Holds string values under string keys in one dictionary, with a separate public key list that
 * decides each key's reported scope. Add only inserts new keys and Set only replaces existing
 * ones, and each returns false otherwise, so a key must be added before it can be set. GetObject
 * and GetKVPairs return the live dictionary itself rather than a copy. Dispose empties both lists
 * and the dictionary and then drops the dictionary, so any later key method meets a null
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace NorneRel.Data
{
	public abstract class KeyValueStorageAbstract : IKeyValueStorage
	{
		protected Dictionary<string, string> kvDataStore;
		protected List<string> privateDataList;
		protected List<string> publicDataList;

		protected string delimiter = "-";
		
		public KeyValueStorageAbstract()
		{
			this.privateDataList = new List<string>();
			this.publicDataList = new List<string>();
			
			this.kvDataStore = new Dictionary<string, string>();
		}

		/// <summary>
		/// The given dictionary is stored by reference, so later changes on either side are shared;
		/// the chained constructor still creates the two empty key lists.
		/// </summary>
		public KeyValueStorageAbstract(Dictionary<string, string> setObj) : this()
		{
			this.kvDataStore = setObj;
		}

		public virtual void Dispose()
		{
			if(this.privateDataList != null)
			{
				this.privateDataList.Clear();
			}
			if(this.publicDataList != null)
			{
				this.publicDataList.Clear();
			}
			if(this.kvDataStore != null)
			{
				this.kvDataStore.Clear();
			}
			this.kvDataStore = null;
		}

		public virtual bool Add(string key, string value)
		{
			if(this.Contains(key))
			{
				Debug.LogWarning("KeyValueStorageAbstract.add | Key '" + key + "' already exists");
				return false;
			}

			this.kvDataStore.Add(key, value);
			
			return true;
		}

		/// <summary>
		/// A missing key gives null, which callers cannot tell apart from a key stored with a null
		/// value.
		/// </summary>
		public virtual string Get(string key)
		{
			if(this.Contains(key))
			{
				return this.kvDataStore[key];
			}
			return null;
		}

		public virtual bool Set(string key, string value)
		{
			if(!this.Contains(key))
			{
				return false;
			}

			this.kvDataStore[key] = value;
			
			return true;
		}

		/// <summary>
		/// A null key makes ContainsKey throw ArgumentNullException, so Add, Get and Set also throw
		/// on a null key.
		/// </summary>
		public virtual bool Contains(string key)
		{
			return this.kvDataStore.ContainsKey(key);
		}

		public virtual bool Deserialize(DataResponse.DataGroup data)
		{
			throw new NotImplementedException();
		}

		public IEnumerable<string> GetKeys()
		{
			return this.kvDataStore.Keys;
		}

		public object GetObject()
		{
			return this.kvDataStore;
		}

		/// <summary>
		/// Any key not in the public list counts as PRIVATE, including keys absent from the store,
		/// and the private list is not consulted.
		/// </summary>
		public Scope GetKeyScope(string key)
		{
			if(this.publicDataList.Contains(key))
			{
				return Scope.PUBLIC;
			}
			return Scope.PRIVATE;
		}

		public Dictionary<string, string> GetKVPairs()
		{
			return this.kvDataStore;
		}
	}
}

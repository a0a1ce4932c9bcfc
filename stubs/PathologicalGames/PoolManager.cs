// Stand-in for PathologicalGames PoolManager: named SpawnPools that reuse despawned instances of their prefabs,
// sending OnSpawned/OnDespawned to the instance's behaviours as the real pools do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict
	{
		readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		public SpawnPool this[string key]
		{
			get
			{
				if (pools.TryGetValue(key, out var pool)) return pool;
				throw new KeyNotFoundException(string.Format("A Pool with the name '{0}' not found. \nPools={1}", key, string.Join(", ", pools.Keys)));
			}
		}

		/// <summary>Makes a GameObject named poolName + "Pool" holding a new SpawnPool, registered under poolName.</summary>
		public SpawnPool Create(string poolName)
		{
			var pool = new GameObject(poolName + "Pool").AddComponent<SpawnPool>();
			pool.poolName = poolName;
			Add(pool);
			return pool;
		}

		/// <summary>Destroys the named pool's GameObject (with its instances) and forgets it.</summary>
		public bool Destroy(string poolName)
		{
			if (!pools.TryGetValue(poolName, out var pool))
			{
				Debug.LogError(string.Format("PoolManager: Unable to destroy '{0}'. Not in PoolManager", poolName));
				return false;
			}
			pools.Remove(poolName);
			Object.Destroy(pool.gameObject);
			return true;
		}

		internal void Add(SpawnPool pool)
		{
			// A destroyed pool is forgotten (as its OnDestroy would have it), also when an engine reset skipped that.
			if (pools.TryGetValue(pool.poolName, out var known) && known)
			{
				if (known != pool) Debug.LogError(string.Format("A pool with the name '{0}' already exists. This should only happen if a SpawnPool with the same name is added to a scene twice.", pool.poolName));
				return;
			}
			pools[pool.poolName] = pool;
		}
		internal void Remove(SpawnPool pool)
		{
			if (pool.poolName != null && pools.TryGetValue(pool.poolName, out var known) && known == pool) pools.Remove(pool.poolName);
		}
	}

	public class SpawnPool : MonoBehaviour
	{
		public string poolName = "";
		// Not readonly: a cloned pool gets its own lists, as Instantiate copies a component's lists.
		List<PrefabPool> prefabPools = new List<PrefabPool>();
		List<Transform> spawned = new List<Transform>();

		void Awake()
		{
			if (string.IsNullOrEmpty(poolName)) poolName = name.Replace("Pool", "").Replace("(Clone)", "");
			PoolManager.Pools.Add(this);
		}

		void OnDestroy()
		{
			PoolManager.Pools.Remove(this);
			foreach (var pp in prefabPools)
				foreach (var inst in pp.instances) if (inst) Destroy(inst.gameObject);
			prefabPools.Clear();
			spawned.Clear();
		}

		public PrefabPool GetPrefabPool(Transform prefab)
		{
			return prefabPools.FirstOrDefault(pp => pp.prefab == prefab);
		}

		public void CreatePrefabPool(PrefabPool prefabPool)
		{
			if (GetPrefabPool(prefabPool.prefab) != null)
			{
				Debug.LogWarning(string.Format("SpawnPool {0}: Prefab '{1}' is already in  SpawnPool", poolName, prefabPool.prefab.name));
				return;
			}
			prefabPools.Add(prefabPool);
		}

		/// <summary>Takes a despawned instance of the prefab or instantiates a new one, places it at pos/rot under
		/// this pool, activates it and sends it OnSpawned(this).</summary>
		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
		{
			var pp = GetPrefabPool(prefab);
			if (pp == null) { pp = new PrefabPool(prefab); CreatePrefabPool(pp); }
			pp.despawned.RemoveAll(t => !t);
			var inst = pp.despawned.FirstOrDefault();
			if (inst != null)
			{
				pp.despawned.Remove(inst);
				inst.position = pos;
				inst.rotation = rot;
				inst.gameObject.SetActive(true);
			}
			else
			{
				inst = Object.Instantiate(prefab, pos, rot);
				inst.name = prefab.name + (pp.instances.Count + 1).ToString("#000");
				pp.instances.Add(inst);
				if (!inst.gameObject.activeSelf) inst.gameObject.SetActive(true);
			}
			if (inst.parent != transform) inst.parent = transform;
			spawned.Add(inst);
			Send(inst, "OnSpawned");
			return inst;
		}

		/// <summary>Sends OnDespawned(this) and deactivates the instance, keeping it for the next Spawn.</summary>
		public void Despawn(Transform instance)
		{
			var pp = prefabPools.FirstOrDefault(p => p.instances.Contains(instance));
			if (pp == null || !spawned.Remove(instance))
			{
				Debug.LogError(string.Format("SpawnPool {0}: {1} hasn't been spawned by this pool.", poolName, instance ? instance.name : "null"));
				return;
			}
			pp.despawned.Add(instance);
			Send(instance, "OnDespawned");
			instance.gameObject.SetActive(false);
		}

		public void DespawnAll()
		{
			spawned.RemoveAll(t => !t);
			foreach (var inst in spawned.ToArray()) Despawn(inst);
		}

		/// <summary>Sends the message to every behaviour of the instance and of its active children.</summary>
		void Send(Transform t, string message)
		{
			foreach (var mb in t.GetComponents<MonoBehaviour>()) if (mb) Engine.CallMessage(mb, message, this);
			foreach (Transform child in t) if (child.gameObject.activeSelf) Send(child, message);
		}
	}

	public class PrefabPool
	{
		public Transform prefab;
		internal readonly List<Transform> instances = new List<Transform>();
		internal readonly List<Transform> despawned = new List<Transform>();

		public PrefabPool(Transform prefab) { this.prefab = prefab; }
	}
}

// Stand-in for the Unity engine: the player loop that the host steps one frame at a time,
// MonoBehaviour messages by reflection, coroutines, Invoke, deferred Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>The engine's own loop; not a Unity API. The host calls Step() once a frame.</summary>
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
		static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		static List<MonoBehaviour> deferredAwake;
		internal static string loadingScene;
		internal static int prefabDepth;

		public const string DontDestroyOnLoadScene = "DontDestroyOnLoad";

		class InvokeEntry { public MonoBehaviour target; public string method; public float time; }

		/// <summary>Forgets every object and scene: a fresh start for tests.</summary>
		public static void Reset()
		{
			// What was made before is gone, as a new start's is: the game's singletons see their old objects as null.
			foreach (var o in objects) { o.destroyed = true; foreach (var c in o.components) c.destroyed = true; }
			objects.Clear(); awoken.Clear(); started.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
			deferredAwake = null; loadingScene = null; prefabDepth = 0;
			SceneManager.ResetScenes();
			Time.Reset();
			Input.Reset();
		}

		internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(o => !o.destroyed && !o.isAsset).ToArray(); }
		public static IEnumerable<GameObject> RootObjects(string scene)
		{
			return objects.Where(o => !o.destroyed && !o.isAsset && o.transform.parent == null && (scene == null || o.sceneName == scene)).ToArray();
		}

		/// <summary>Objects created inside this scope are prefabs (assets): never awoken, only cloned.</summary>
		public static IDisposable PrefabScope() { prefabDepth++; return new Scope(() => prefabDepth--); }
		/// <summary>Objects created inside this scope belong to the named scene; their Awake waits until the scope ends,
		/// when their fields are set, as a scene file's would be.</summary>
		public static IDisposable SceneScope(string scene)
		{
			var prevScene = loadingScene; var prevDeferred = deferredAwake;
			loadingScene = scene; deferredAwake = new List<MonoBehaviour>();
			return new Scope(() =>
			{
				var list = deferredAwake;
				loadingScene = prevScene; deferredAwake = prevDeferred;
				foreach (var mb in list) if (mb && mb.gameObject.activeInHierarchy) Awaken(mb);
			});
		}
		sealed class Scope : IDisposable { readonly Action a; public Scope(Action a) { this.a = a; } public void Dispose() { a(); } }

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			if (prefabDepth > 0) go.isAsset = true;
			go.sceneName = loadingScene ?? SceneManager.GetActiveScene().name;
		}
		internal static void Reparented(GameObject go)
		{
			var p = go.transform.parent;
			if (p != null) SetScene(go.transform, p.gameObject.sceneName, p.gameObject.isAsset);
		}
		static void SetScene(Transform t, string scene, bool asset)
		{
			t.gameObject.sceneName = scene; t.gameObject.isAsset = asset;
			foreach (var c in t.children) SetScene(c, scene, asset);
		}

		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb) || c.gameObject.isAsset) return;
			if (!c.gameObject.activeInHierarchy) return;
			if (deferredAwake != null) deferredAwake.Add(mb); else Awaken(mb);
		}
		internal static bool WasAwoken(MonoBehaviour mb) { return awoken.Contains(mb); }

		static void Awaken(MonoBehaviour mb)
		{
			if (!awoken.Add(mb)) return;
			CallMessage(mb, "Awake", null);
			if (mb && mb.enabled && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnEnable", null);
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			var behaviours = new List<MonoBehaviour>();
			Collect(go.transform, behaviours);
			if (nowActive) foreach (var a in go.GetComponentsInChildren<Animator>()) a.Rebind();
			foreach (var mb in behaviours)
			{
				if (nowActive)
				{
					if (!awoken.Contains(mb)) { if (deferredAwake != null) deferredAwake.Add(mb); else Awaken(mb); }
					else if (mb.enabled) CallMessage(mb, "OnEnable", null);
				}
				else
				{
					if (awoken.Contains(mb) && mb.enabled) CallMessage(mb, "OnDisable", null);
					StopCoroutines(mb, c => true);
				}
			}
		}
		static void Collect(Transform t, List<MonoBehaviour> into)
		{
			if (t != null && !t.gameObject.activeSelf && into.Count > 0) return;
			foreach (var c in t.gameObject.components) if (c is MonoBehaviour mb && !mb.destroyed) into.Add(mb);
			foreach (var child in t.children) if (child.gameObject.activeSelf) Collect(child, into);
		}

		// ---- messages ----
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			string key = type.FullName + "." + name + "/" + argCount;
			if (methodCache.TryGetValue(key, out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
			methodCache[key] = m;
			return m;
		}

		/// <summary>Calls a message such as "Start" or "OnSpawned" on a behaviour if it has one; a method that returns
		/// IEnumerator is started as a coroutine, as Unity does.</summary>
		public static void CallMessage(MonoBehaviour mb, string name, object arg)
		{
			var m = FindMethod(mb.GetType(), name, arg == null ? 0 : 1) ?? (arg != null ? FindMethod(mb.GetType(), name, 0) : null);
			if (m == null) return;
			object result;
			try { result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return; }
			if (result is IEnumerator routine) StartCoroutine(mb, routine);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			var co = new Coroutine(owner, routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Advance(co, false);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var c in coroutines.Where(c => c.owner == owner && which(c)).ToArray()) { c.done = true; coroutines.Remove(c); }
		}

		/// <summary>Runs a coroutine until it yields something to wait for; returns true while it lives.</summary>
		static void Advance(Coroutine co, bool endOfFrame)
		{
			while (!co.done)
			{
				if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; break; }
				if (co.wait != null)
				{
					if (!Ready(co.wait, endOfFrame)) return;
					co.wait = null;
				}
				var top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; break; }
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.wait = y is WaitForSeconds ws ? new WaitUntilTime(Time.time + ws.seconds)
					: y is YieldInstruction || y is CustomYieldInstruction ? y : new NextFrame(Time.frameCount);
				return;
			}
			coroutines.Remove(co);
		}
		sealed class NextFrame { public readonly int frame; public NextFrame(int f) { frame = f; } }
		sealed class WaitUntilTime { public readonly float t; public WaitUntilTime(float t) { this.t = t; } }

		static bool Ready(object w, bool endOfFrame)
		{
			switch (w)
			{
				case NextFrame nf: return Time.frameCount > nf.frame;
				case WaitUntilTime wt: return Time.time >= wt.t - 1e-5f;
				case WaitForEndOfFrame _: return endOfFrame;
				// Resumes at once, in the same pass; Unity resumes a coroutine that yields
				// WaitForFixedUpdate only after the next fixed physics step.
				case WaitForFixedUpdate _: return true;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				default: return true;
			}
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour mb, string method, float t)
		{
			invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + t });
		}
		internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.target == mb && (method == null || i.method == method)); }

		// ---- destroy ----
		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (obj is GameObject go && go.isAsset && prefabDepth == 0 && go.transform.parent == null) { }
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Transform tr) DestroyGameObject(tr.gameObject);
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb) Disposed(mb);
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else obj.destroyed = true;
		}
		static void DestroyGameObject(GameObject go)
		{
			if (go.destroyed) return;
			foreach (var child in go.transform.children.ToArray()) DestroyGameObject(child.gameObject);
			foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Disposed(mb);
			foreach (var c in go.components) c.destroyed = true;
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			go.destroyed = true;
			objects.Remove(go);
		}
		static void Disposed(MonoBehaviour mb)
		{
			if (awoken.Contains(mb))
			{
				if (mb.enabled && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnDisable", null);
				CallMessage(mb, "OnDestroy", null);
			}
			StopCoroutines(mb, c => true);
			CancelInvoke(mb, null);
			awoken.Remove(mb); started.Remove(mb);
		}

		internal static void KeepOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			var root = go.transform.root;
			SetScene(root, DontDestroyOnLoadScene, root.gameObject.isAsset);
		}

		/// <summary>Destroys every object of a scene (when it is unloaded).</summary>
		internal static void DestroyScene(string scene)
		{
			foreach (var go in objects.Where(o => !o.destroyed && !o.isAsset && o.sceneName == scene && o.transform.parent == null).ToArray())
				DestroyGameObject(go);
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = (Object)MemberwiseCloneOf(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>();
			var prevDeferred = deferredAwake;
			deferredAwake = new List<MonoBehaviour>();
			int prevPrefab = prefabDepth; prefabDepth = 0;
			GameObject clone;
			try
			{
				clone = CloneTree(srcGo, map);
				clone.name = srcGo.name + "(Clone)";
				foreach (var pair in map.ToArray())
					if (pair.Value is Component comp && !(comp is Transform)) Remap(comp, map);
				if (parent != null) clone.transform.SetParent(parent, worldStays && position.HasValue);
				if (position.HasValue) clone.transform.position = position.Value; 
				if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			}
			finally { prefabDepth = prevPrefab; }
			var toWake = deferredAwake; deferredAwake = prevDeferred;
			if (prevDeferred == null) { foreach (var mb in toWake) if (mb && mb.gameObject.activeInHierarchy) Awaken(mb); }
			else prevDeferred.AddRange(toWake);
			if (original is GameObject) return clone;
			return (Object)map[original];
		}
		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name);
			go.isAsset = false;
			go.sceneName = loadingScene ?? SceneManager.GetActiveScene().name;
			go.activeSelfFlag = src.activeSelfFlag;
			go.tag = src.tag; go.layer = src.layer;
			map[src] = go; map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)MemberwiseCloneOf(c);
				copy.destroyed = false;
				copy.Attach(go);
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in src.transform.children)
			{
				var cc = CloneTree(child.gameObject, map);
				cc.transform.parentRef = go.transform;
				go.transform.children.Add(cc.transform);
			}
			foreach (var c in go.components) if (c is MonoBehaviour mb && go.activeInHierarchy) deferredAwake.Add(mb);
			return go;
		}
		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object MemberwiseCloneOf(object o)
		{
			// Every field is copied, private and unserialized ones included; Unity copies only
			// serialized fields into a clone and leaves the others at their initializer values.
			var copy = memberwise.Invoke(o, null);
			// Lists and arrays that a component owns are its own in Unity (serialized, or made by a readonly field's
			// initializer): each clone gets its own copy.
			for (var t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var v = f.GetValue(copy);
					if (v is Array arr) f.SetValue(copy, arr.Clone());
					else if (v is IList list && v.GetType().IsGenericType) f.SetValue(copy, Activator.CreateInstance(v.GetType(), list));
				}
			return copy;
		}
		static void Remap(Component c, Dictionary<object, object> map)
		{
			for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly) continue;
					var v = f.GetValue(c);
					if (v is Object o && map.TryGetValue(o, out var n)) f.SetValue(c, n);
					else if (v is Object[] arr) { for (int i = 0; i < arr.Length; i++) if (arr[i] != null && map.TryGetValue(arr[i], out var m)) arr[i] = (Object)m; }
					else if (v is IList list && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
						for (int i = 0; i < list.Count; i++) if (list[i] != null && map.TryGetValue(list[i], out var m)) list[i] = m;
				}
		}

		// ---- the frame ----
		/// <summary>Runs one frame: input, Start, Update, coroutines, Invoke, LateUpdate, OnGUI, end of frame, deferred destroys.</summary>
		public static void Step()
		{
			// No FixedUpdate message is sent at any point of the frame, so such methods never run
			// in this stub; Unity calls FixedUpdate zero or more times per frame, before Update,
			// to keep pace with the physics time step.
			Time.BeginFrame();
			Input.BeginFrame();
			RunPendingStarts();
			foreach (var mb in LiveBehaviours())
				if (mb && mb.isActiveAndEnabled && started.Contains(mb)) CallMessage(mb, "Update", null);
			// Behaviours made during Update start before the coroutines that made them go on.
			RunPendingStarts();
			foreach (var co in coroutines.ToArray()) if (!co.done) Advance(co, false);
			foreach (var inv in invokes.ToArray())
			{
				if (!invokes.Contains(inv) || Time.time < inv.time - 1e-5f) continue;
				if (!inv.target) { invokes.Remove(inv); continue; }
				invokes.Remove(inv);
				CallMessage(inv.target, inv.method, null);
			}
			RunPendingStarts();
			foreach (var mb in LiveBehaviours())
				if (mb && mb.isActiveAndEnabled && started.Contains(mb)) CallMessage(mb, "LateUpdate", null);
			// After rendering, the immediate-mode GUI: one pass a frame, that keeps what it draws until the next.
			GUI.BeginFrame();
			// Each behaviour gets one OnGUI call per frame here; Unity calls OnGUI several times a
			// frame, once for each GUI event such as layout, repaint and input.
			foreach (var mb in LiveBehaviours())
				if (mb && mb.isActiveAndEnabled && started.Contains(mb)) CallMessage(mb, "OnGUI", null);
			foreach (var co in coroutines.ToArray()) if (!co.done) Advance(co, true);
			foreach (var pd in pendingDestroy.ToArray())
				if (Time.time >= pd.Value - 1e-5f) { pendingDestroy.Remove(pd); DestroyNow(pd.Key); }
			SceneManager.FinishPending();
		}
		static void RunPendingStarts()
		{
			foreach (var mb in LiveBehaviours())
				if (mb && mb.isActiveAndEnabled && started.Add(mb))
				{
					CallMessage(mb, "Start", null);
					// Each behaviour hears, as it starts, that the application runs (not paused).
					if (mb) CallMessage(mb, "OnApplicationPause", false);
				}
		}
		static List<MonoBehaviour> LiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in objects.ToArray())
				if (!go.destroyed && !go.isAsset && go.activeInHierarchy)
					foreach (var c in go.components) if (c is MonoBehaviour mb && awoken.Contains(mb)) list.Add(mb);
			return list;
		}
		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

		/// <summary>Sends OnApplicationPause / OnApplicationQuit to every live behaviour.</summary>
		public static void SendToAll(string message, object arg = null)
		{
			foreach (var mb in LiveBehaviours()) CallMessage(mb, message, arg);
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal bool done;
		internal string methodName;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
	}
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool finished;
		internal Action onFinish;
		public bool isDone { get { return finished; } }
		/// <summary>
		/// Progress jumps from 0 to 1 with nothing in between; Unity reports intermediate values
		/// while loading, and stops at 0.9 while scene activation is held back.
		/// </summary>
		public float progress { get { return finished ? 1f : 0f; } }
		internal void Finish() { if (finished) return; onFinish?.Invoke(); finished = true; }
	}
}

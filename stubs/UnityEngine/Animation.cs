// Stand-in for the Unity engine: Mecanim Animator and legacy Animation (no renderer; the animation art is not in
// the repository, so every animation counts as finished as soon as it starts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	/// <summary>The controller asset's art is missing; a placeholder may carry the transitions the code waits for:
	/// setting that bool true, or that trigger, enters the state on the layer; an exit transition leaves a state for
	/// the next once it has been current for a frame. Its entry (default) state on a layer is where the Animator
	/// starts, and starts again each time its GameObject is enabled.</summary>
	public class RuntimeAnimatorController : Object
	{
		internal readonly List<KeyValuePair<string, int>> entries = new List<KeyValuePair<string, int>>();
		public RuntimeAnimatorController AddEntryState(string state, int layer = 0)
		{
			entries.Add(new KeyValuePair<string, int>(state, layer));
			return this;
		}
		internal readonly List<KeyValuePair<string, KeyValuePair<string, int>>> transitions = new List<KeyValuePair<string, KeyValuePair<string, int>>>();
		public RuntimeAnimatorController AddTransition(string parameter, string state, int layer = 0)
		{
			transitions.Add(new KeyValuePair<string, KeyValuePair<string, int>>(parameter, new KeyValuePair<string, int>(state, layer)));
			return this;
		}
		internal readonly List<KeyValuePair<string, KeyValuePair<string, int>>> exits = new List<KeyValuePair<string, KeyValuePair<string, int>>>();
		public RuntimeAnimatorController AddExitTransition(string fromState, string toState, int layer = 0)
		{
			exits.Add(new KeyValuePair<string, KeyValuePair<string, int>>(fromState, new KeyValuePair<string, int>(toState, layer)));
			return this;
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public struct AnimatorStateInfo
	{
		internal int fullHash, shortHash, frame;
		internal bool played;
		public int fullPathHash { get { return fullHash; } }
		/// <summary>Both "State" and "Layer.State" name the state.</summary>
		public bool IsName(string name) { int h = Animator.StringToHash(name); return played && (h == fullHash || h == shortHash); }
	}

	/// <summary>Keeps parameters and, per layer, the state last entered by Play or CrossFade, or by a transition that
	/// the controller placeholder carries (the controllers' graphs are engine assets that are not here).</summary>
	public sealed class Animator : Behaviour
	{
		struct Param { public int hash; public int i; public bool b; }
		// Lists, not dictionaries: Instantiate gives each clone its own copy of a component's lists.
		List<Param> parameters = new List<Param>();
		List<AnimatorStateInfo> layers = new List<AnimatorStateInfo>();
		List<KeyValuePair<int, string>> pending = new List<KeyValuePair<int, string>>();

		RuntimeAnimatorController controller;
		public RuntimeAnimatorController runtimeAnimatorController { get { return controller; } set { controller = value; Rebind(); } }
		public float speed { get; set; } = 1f;

		public static int StringToHash(string name) { return (int)Crc32.Of(Encoding.UTF8.GetBytes(name ?? "")); }

		int Find(int hash) { for (int k = 0; k < parameters.Count; k++) if (parameters[k].hash == hash) return k; return -1; }
		Param Get(int hash) { int k = Find(hash); return k < 0 ? new Param { hash = hash } : parameters[k]; }
		void Put(Param p) { int k = Find(p.hash); if (k < 0) parameters.Add(p); else parameters[k] = p; }

		public void SetBool(string name, bool value) { var p = Get(StringToHash(name)); p.b = value; Put(p); if (value) Follow(p.hash); }
		public bool GetBool(string name) { return Get(StringToHash(name)).b; }
		public void SetInteger(string name, int value) { var p = Get(StringToHash(name)); p.i = value; Put(p); }
		public int GetInteger(string name) { return Get(StringToHash(name)).i; }
		public void SetFloat(string name, float value) { }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { var p = Get(id); p.b = true; Put(p); Follow(id); }
		/// <summary>A transition the controller carries takes this frame and the next: meanwhile its state is the next
		/// state, then the current one.</summary>
		void Follow(int hash)
		{
			if (runtimeAnimatorController == null) return;
			foreach (var t in runtimeAnimatorController.transitions)
				if (StringToHash(t.Key) == hash)
				{
					int layer = t.Value.Value;
					while (pending.Count <= layer) pending.Add(new KeyValuePair<int, string>(-1, null));
					pending[layer] = new KeyValuePair<int, string>(Time.frameCount, t.Value.Key);
				}
		}
		void Settle(int layer)
		{
			if (layer < pending.Count && pending[layer].Value != null)
			{
				if (Time.frameCount <= pending[layer].Key + 1) return;
				var state = pending[layer].Value;
				pending[layer] = new KeyValuePair<int, string>(-1, null);
				Play(state, layer);
			}
			if (runtimeAnimatorController == null || layer >= layers.Count || Time.frameCount <= layers[layer].frame + 1) return;
			foreach (var t in runtimeAnimatorController.exits)
				if (t.Value.Value == layer && layers[layer].IsName(t.Key)) { Play(t.Value.Key, layer); return; }
		}
		/// <summary>As the engine does when the Animator is enabled: parameters back to their defaults, no transition
		/// pending, each layer in the controller's entry state.</summary>
		internal void Rebind()
		{
			parameters.Clear(); layers.Clear(); pending.Clear();
			if (controller != null) foreach (var e in controller.entries) Play(e.Key, e.Value);
		}
		public void ResetTrigger(string name) { var p = Get(StringToHash(name)); p.b = false; Put(p); }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			int dot = stateName.LastIndexOf('.');
			string shortName = dot < 0 ? stateName : stateName.Substring(dot + 1);
			int l = layer < 0 ? 0 : layer;
			string full = dot < 0 ? (l == 0 ? "Base Layer" : "Layer " + l) + "." + stateName : stateName;
			Enter(l, StringToHash(full), StringToHash(shortName));
		}
		/// <summary>With only a hash, it stands for the state by either of its names.</summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { Enter(layer < 0 ? 0 : layer, stateNameHash, stateNameHash); }
		public void CrossFade(string stateName, float transitionDuration, int layer = -1) { Play(stateName, layer); }
		void Enter(int layer, int fullHash, int shortHash)
		{
			while (layers.Count <= layer) layers.Add(new AnimatorStateInfo());
			layers[layer] = new AnimatorStateInfo { fullHash = fullHash, shortHash = shortHash, played = true, frame = Time.frameCount };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { Settle(layerIndex); return layerIndex < layers.Count ? layers[layerIndex] : new AnimatorStateInfo(); }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			Settle(layerIndex);
			if (!IsInTransition(layerIndex)) return new AnimatorStateInfo();
			var name = pending[layerIndex].Value;
			return new AnimatorStateInfo { fullHash = StringToHash((layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex) + "." + name), shortHash = StringToHash(name), played = true };
		}
		public bool IsInTransition(int layerIndex) { Settle(layerIndex); return layerIndex < pending.Count && pending[layerIndex].Value != null; }
	}

	public enum WrapMode { Once = 1, Loop = 2 }
	public enum PlayMode { StopAll = 4 }

	/// <summary>The clip asset's curves are missing; a placeholder may carry the end state that the code waits for:
	/// objects (by path under the animated object, "" for itself) shown or hidden, and local positions.</summary>
	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		readonly List<KeyValuePair<string, bool>> actives = new List<KeyValuePair<string, bool>>();
		readonly List<KeyValuePair<string, Vector3>> positions = new List<KeyValuePair<string, Vector3>>();
		public AnimationClip EndsActive(string path, bool active) { actives.Add(new KeyValuePair<string, bool>(path, active)); return this; }
		public AnimationClip EndsAt(string path, Vector3 localPosition) { positions.Add(new KeyValuePair<string, Vector3>(path, localPosition)); return this; }
		/// <summary>Puts the animated object's parts in the clip's end state.</summary>
		internal void Apply(Transform root)
		{
			foreach (var a in actives) { var t = a.Key == "" ? root : root.Find(a.Key); if (t != null) t.gameObject.SetActive(a.Value); }
			foreach (var p in positions) { var t = p.Key == "" ? root : root.Find(p.Key); if (t != null) t.localPosition = p.Value; }
		}
	}

	public sealed class AnimationState
	{
		internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip == null ? 0f : clip.length; } }
	}

	public sealed class AnimationEvent
	{
		public string stringParameter { get; set; }
		public int intParameter { get; set; }
	}

	/// <summary>The legacy animation player: it holds its clips by name; playing one finishes at once.</summary>
	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		AnimationClip defaultClip;
		/// <summary>The default clip is one of the clips, under its own name, as in Unity.</summary>
		public AnimationClip clip { get { return defaultClip; } set { defaultClip = value; if (value != null && GetClip(value.name) != value) AddClip(value, value.name); } }
		public bool isPlaying { get { return false; } }
		public bool IsPlaying(string name) { return false; }
		public AnimationState this[string name] { get { foreach (var s in states) if (s.name == name) return s; return null; } }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
		public int GetClipCount() { return states.Count; }
		public AnimationClip GetClip(string name) { var s = this[name]; return s == null ? null : s.clip; }
		public void AddClip(AnimationClip clip, string newName)
		{
			var s = this[newName];
			if (s != null) states.Remove(s);
			states.Add(new AnimationState(clip, newName));
		}
		/// <summary>True when there is such a clip to play: it has already finished, leaving its end state.</summary>
		public bool Play() { if (clip != null) clip.Apply(transform); return clip != null; }
		public bool Play(string animation) { var s = this[animation]; if (s != null && s.clip != null) s.clip.Apply(transform); return s != null; }
		public bool Play(string animation, PlayMode mode) { return Play(animation); }
		public void Stop() { }
	}

	static class Crc32
	{
		public static uint Of(byte[] data) { return Update(0xFFFFFFFF, data, 0, data.Length) ^ 0xFFFFFFFF; }
		public static uint Update(uint crc, byte[] data, int start, int count)
		{
			for (int i = start; i < start + count; i++)
			{
				crc ^= data[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return crc;
		}
	}
}

// The host's stand-in for scene files and prefabs: objects named and nested as the game's code finds them, with the
// game's own components (named by class, as a scene file names its scripts) and their serialized fields set to
// blank placeholders. Art is missing, so every sprite, text and animation is an empty component that keeps what
// the code sets on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameHost
{
	public static class P
	{
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static Assembly game;

		/// <summary>A class of the game's own code by name ("LevelSelect", "GameScenes.GameSceneManager"); null, with a
		/// warning, when it is not in the build (as Unity reports a missing script).</summary>
		public static Type T(string name)
		{
			game = game ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game") ?? Assembly.Load("Game");
			var t = game.GetType(name) ?? typeof(Camera).Assembly.GetType(name) ?? typeof(tk2dSprite).Assembly.GetType(name)
				?? typeof(tk2dSprite).Assembly.GetType("UnityEngine." + name);
			if (t == null) Debug.LogWarning("host: the referenced script " + name + " is missing from the build");
			return t;
		}

		public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			go.transform.localPosition = new Vector3(x, y, z);
			return go;
		}
		public static GameObject Obj(string name, GameObject parent, float x = 0, float y = 0, float z = 0) { return Obj(name, parent == null ? null : parent.transform, x, y, z); }

		/// <summary>The object at a path under root ("Anim/Sprite/Text"), made where missing.</summary>
		public static GameObject Path(GameObject root, string path)
		{
			var t = root.transform;
			foreach (var part in path.Split('/'))
			{
				var next = t.Find(part);
				t = next != null ? next : Obj(part, t).transform;
			}
			return t.gameObject;
		}

		/// <summary>Adds the named class (with the children and components its code looks for), or returns the one there.</summary>
		public static Component Add(GameObject go, string type) { var t = T(type); return t == null ? null : Add(go, t); }
		public static Component Add(GameObject go, Type t)
		{
			var have = go.GetComponent(t);
			if (have != null && have.GetType() == t) return have;
			if (t == typeof(Transform)) return go.transform;
			if (t.IsAbstract) return null;
			Shape(go, t);
			if (t == typeof(Renderer)) t = typeof(SpriteRenderer);
			if (t == typeof(Collider2D)) t = typeof(BoxCollider2D);
			if (t == typeof(Collider)) t = typeof(BoxCollider);
			if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return go.transform;
			have = go.GetComponent(t);
			if (have != null) return have;
			var c = go.AddComponent(t);
			if (c is MonoBehaviour) Fill(c, -1);
			if (t.Name == "SwitchSprite") Set(c, "Sprites", Catalog());
			if (c is Animator a && a.runtimeAnimatorController == null) a.runtimeAnimatorController = Controllers.Element;
			if (c is TextMesh && go.GetComponent<MeshRenderer>() == null) go.AddMesh();
			if (c is Renderer r && r.sharedMaterial == null) r.sharedMaterial = new Material((Shader)null) { name = "Default-Material" };
			return c;
		}

		/// <summary>Sets a serialized field (public or private, on the class or a base) as the scene file would.</summary>
		public static void Set(object target, string field, object value)
		{
			if (target == null) return;
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, Inst);
				if (f != null) { f.SetValue(target, Fit(value, f.FieldType)); return; }
				var p = t.GetProperty(field, Inst);
				if (p != null && p.GetSetMethod(true) != null) { p.SetValue(target, Fit(value, p.PropertyType)); return; }
			}
			Debug.LogWarning("host: " + target.GetType().Name + " has no field " + field);
		}
		public static object Get(object target, string field)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, Inst);
				if (f != null) return f.GetValue(target);
			}
			return null;
		}

		/// <summary>A value in the field's type: a GameObject for a component or the reverse, arrays and lists element-wise,
		/// enum members by name.</summary>
		static object Fit(object v, Type ft)
		{
			if (v == null || ft.IsInstanceOfType(v)) return v;
			if (ft == typeof(GameObject) && v is Component c) return c.gameObject;
			if (typeof(Component).IsAssignableFrom(ft) && v is GameObject g) return g.GetComponent(ft);
			if (typeof(Component).IsAssignableFrom(ft) && v is Component c2) return c2.GetComponent(ft);
			if (ft.IsEnum && v is string s) return Enum.Parse(ft, s);
			if (ft.IsEnum) return Enum.ToObject(ft, v);
			var elem = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
			if (elem != null && v is IEnumerable seq)
			{
				var items = seq.Cast<object>().Select(o => Fit(o, elem)).ToArray();
				var arr = Array.CreateInstance(elem, items.Length);
				for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
				return ft.IsArray ? arr : Activator.CreateInstance(ft, arr);
			}
			return Convert.ChangeType(v, ft);
		}

		// ---------------- automatic placeholders for a component's serialized fields ----------------

		static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) return false;
			if (f.IsDefined(typeof(HideInInspector))) return false;
			if (f.Name.Contains("k__BackingField")) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField));
		}

		/// <summary>What Unity gives a component's serialized fields that nothing set: empty arrays, lists and strings, and
		/// fresh serializable objects; and here also a blank child object (named after the field) for each reference to
		/// a scene object, filled the same way to the given depth. Fields named as prefabs are left to the builders,
		/// and so are the ones listed in skip.</summary>
		public static void Fill(Component c, int depth = 1, params string[] skip)
		{
			if (c == null) return;
			int slot = 0;
			var types = new List<Type>();
			for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType) types.Insert(0, t);
			foreach (var t in types)
				foreach (var f in t.GetFields(Inst))
				{
					if (!Serialized(f) || skip.Contains(f.Name) || f.Name == "anim") continue;
					var ft = f.FieldType;
					var v = f.GetValue(c);
					bool has = v is UnityEngine.Object uo ? (bool)uo : v != null;
					if (has) continue;
					if (ft == typeof(string)) f.SetValue(c, "");
					else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
					else if (ft == typeof(RuntimeAnimatorController)) f.SetValue(c, Controllers.Element);
					else if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
					{
						string lower = f.Name.ToLowerInvariant();
						if (lower.Contains("prefab") || lower.Contains("perfab") || depth < 0) continue;
						if (ft.IsAbstract || (typeof(MonoBehaviour).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) == null && ft.GetConstructor(Inst, null, Type.EmptyTypes, null) == null)) continue;
						var child = c.transform.Find(f.Name)?.gameObject ?? Obj(f.Name, c.transform);
						bool button = IsA(ft, "Button2D") || IsA(ft, "M3Button") || IsA(ft, "Button");
						if (button) { child.transform.localPosition = new Vector3(-200 + (slot % 3) * 200, -300 + (slot / 3) * 130, -1); slot++; }
						if ((ft == typeof(GameObject) || ft == typeof(Transform)) && f.Name.StartsWith("Button")) Box(child, 150, 90);
						// A bare object is a picture, or a label when its name says so.
						if (ft == typeof(GameObject) || ft == typeof(Transform)) child.AddSprite();
						if ((ft == typeof(GameObject) || ft == typeof(Transform)) && lower.Contains("sprite")) SwitchSprite(child);
						if ((ft == typeof(GameObject) || ft == typeof(Transform)) && lower.EndsWith("text")) Text(c.gameObject, f.Name);
						var comp = ft == typeof(GameObject) ? null : Add(child, ft);
						f.SetValue(c, ft == typeof(GameObject) ? (object)child : comp);
						if (comp is MonoBehaviour mb && depth > 0) Fill(mb, depth - 1);
					}
					else if (!ft.IsValueType && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute)) && ft.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(ft))
						f.SetValue(c, Activator.CreateInstance(ft));
				}
		}

		static bool IsA(Type t, string name) { for (; t != null; t = t.BaseType) if (t.Name == name) return true; return false; }

		// ---------------- what each class's code looks for around itself ----------------

		/// <summary>Children and components that a class finds by name or GetComponent on its own object, by class name
		/// (its own or a base class's).</summary>
		static readonly Dictionary<string, Action<GameObject>> shapes = new Dictionary<string, Action<GameObject>>
		{
			{ "Element", go => { if (go.GetComponent<Animator>() == null) Anim(go); } },
			{ "Button2D", go => { Box(go, 150, 90); Text(Path(go, "Anim"), "Text"); } },
			{ "M3Button", go => { Box(go, 150, 90); Anim(go); Text(go, "Text"); } },
			{ "Button", go => { Box(go, 150, 90); Anim(go); Text(go, "Text"); } },
			{ "ClickItem", go => { if (go.GetComponent<BoxCollider>() == null) go.AddComponent<BoxCollider>().size = new Vector3(150, 90, 10); } },
			{ "ClickItem2D", go => Box(go, 150, 90) },
			{ "TextCtrl", go => { if (go.GetComponent<TextMesh>() == null) { go.AddComponent<TextMesh>(); go.AddMesh(); } Add(go, "Transition"); } },
			{ "tk2dTextMesh", go => Add(go, "Transition") },
			{ "SwitchSprite", go => { if (go.GetComponent<SpriteRenderer>() == null) go.AddSprite(); } },
			{ "ButtonBooster", go => { Anim(Path(go, "Anim/ButtonAnimation")); Anim(Path(go, "Anim/ButtonInfo")); SwitchSprite(Path(go, "Anim/ButtonAnimation/Anim/Sprite")); } },
			{ "StarGauge", go => { for (int i = 1; i <= 3; i++) { var s = Obj("Star" + i, go, -60 + 60 * i); Animator(s, Controllers.Element); Obj("mask", s); Obj("star_full", s).AddSprite(); } } },
			{ "HeartBar", go =>
				{
					var group = Obj("HeartGroup", go);
					for (int i = 1; i <= 8; i++) Obj("Heart" + i, group, 40 * i).AddComponent<Animation>();
					var timer = Anim(Path(go, "TimeGrp"));
					Add(timer, "AnimationHelper");
				} },
			{ "HeartMainPanel", go => Path(go, "Anim").AddComponent<Animation>() },
			{ "MoveMe", go => { Box(go, 600, 120); Add(go, "Slider"); Anim(Path(go, "ConnectButton")); } },
			{ "JungleMiniLoader", go => { Animator(go, Controllers.Loader); Obj("Hourglass", go); } },
			{ "Switch", go => Obj("SlideTap", go) },
			{ "Slider", go => Box(go, 600, 120) },
			{ "Slider2", go => Box(go, 600, 120) },
			{ "PanelPermanantBooster", go =>
				{
					Text(go, "Name");
					Text(Path(go, "Button/Anim/Sprite"), "Price");
					Add(go.transform.Find("Button").gameObject, "Button2D");
					Anim(Path(go, "Button/Anim"));
					Anim(Path(go, "InfoButton"));
					Obj("Pay_Check", go).SetActive(false);
				} },
		};

		static void Shape(GameObject go, Type t)
		{
			var chain = new List<Type>();
			for (var b = t; b != null && b != typeof(MonoBehaviour); b = b.BaseType) chain.Insert(0, b);
			foreach (var b in chain) if (shapes.TryGetValue(b.Name, out var make)) make(go);
		}

		// ---------------- small parts ----------------

		/// <summary>A renderer with its (blank) material, as every renderer in a scene file has one.</summary>
		public static SpriteRenderer AddSprite(this GameObject go) { var r = go.AddComponent<SpriteRenderer>(); r.sharedMaterial = new Material((Shader)null) { name = "Sprites-Default" }; return r; }
		public static MeshRenderer AddMesh(this GameObject go) { var r = go.AddComponent<MeshRenderer>(); r.sharedMaterial = new Material((Shader)null) { name = "Font Material" }; return r; }

		public static BoxCollider2D Box(GameObject go, float w, float h)
		{
			var b = go.GetComponent<BoxCollider2D>() ?? go.AddComponent<BoxCollider2D>();
			b.size = new Vector2(w, h);
			return b;
		}

		/// <summary>The object's "Anim" child (made if missing) with an Animator that has the controller.</summary>
		public static GameObject Anim(GameObject go, RuntimeAnimatorController ctl = null)
		{
			var a = go.name == "Anim" || go.GetComponent<Animator>() != null ? go : Path(go, "Anim");
			var an = a.GetComponent<Animator>() ?? a.AddComponent<Animator>();
			if (ctl != null || an.runtimeAnimatorController == null) an.runtimeAnimatorController = ctl ?? Controllers.Element;
			return a;
		}
		public static Animator Animator(GameObject go, RuntimeAnimatorController ctl)
		{
			var an = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
			an.runtimeAnimatorController = ctl;
			return an;
		}

		/// <summary>A text label: TextMesh with its renderer and the game's TextCtrl.</summary>
		public static GameObject Text(GameObject parent, string name, string text = "", float x = 0, float y = 0)
		{
			var go = parent.transform.Find(name)?.gameObject ?? Obj(name, parent, x, y);
			if (go.GetComponent<TextMesh>() == null) { go.AddComponent<TextMesh>().text = text; go.AddMesh(); }
			Add(go, "TextCtrl");
			return go;
		}

		/// <summary>A blank sprite per name, so SwitchSprite.ChangeSprite finds its art by name.</summary>
		public static Sprite[] Sprites(params string[] names)
		{
			return names.Select(n => { var s = Sprite.Create(null, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 1f); s.name = n; return s; }).ToArray();
		}
		/// <summary>A sprite switcher with the named sprites, and the ones the code picks by cube, booster or
		/// objective name ("Obj_Ruby", "ObjSmall_score", "Booster_ShuffleBoard"...).</summary>
		public static Component SwitchSprite(GameObject go, params string[] names)
		{
			if (go.GetComponent<SpriteRenderer>() == null) go.AddSprite();
			var sw = go.GetComponent(T("SwitchSprite")) ?? Add(go, "SwitchSprite");
			if (sw != null) Set(sw, "Sprites", Sprites(names).Concat(Catalog()).ToArray());
			return sw;
		}
		static Sprite[] catalog;
		static Sprite[] Catalog()
		{
			if (catalog != null) return catalog;
			var cubes = T("CubeType") is Type ct ? Enum.GetNames(ct) : new string[0];
			var boosters = T("BoosterTypeDef") is Type bt ? Enum.GetNames(bt) : new string[0];
			var names = cubes.SelectMany(n => new[] { "Obj_" + n, "ObjSmall_" + n }).Concat(boosters.Select(n => "Booster_" + n))
				.Concat(new[] { "Obj_mud", "ObjSmall_mud", "ObjSmall_score", "Obj_score", "BoosterBag", "gui_sheet_gold_15", "key", "paper_sheet_cube_random" });
			return catalog = Sprites(names.ToArray());
		}

		/// <summary>A Button2D-family button of the named class at a local position, with a collider of the given size.</summary>
		public static Component Button(GameObject parent, string name, float x, float y, string type = "Button2D", float w = 150, float h = 90)
		{
			var go = Obj(name, parent, x, y, -1);
			var b = Add(go, type);
			Box(go, w, h);
			Fill(b, 0);
			return b;
		}
	}

	/// <summary>Placeholders for the animator controllers (engine assets): only the transitions the code waits for.</summary>
	public static class Controllers
	{
		/// <summary>UI parts (buttons, panels): shown and initialised parts go idle, destroyed ones reach their end.</summary>
		public static readonly RuntimeAnimatorController Element = new RuntimeAnimatorController { name = "Element" }
			.AddTransition("Show", "Idle").AddTransition("Initialized", "Idle");
		/// <summary>Snap popups close when "ToDestroy" is set; folding popups wait for "Destroy".</summary>
		public static readonly RuntimeAnimatorController SnapPopup = new RuntimeAnimatorController { name = "SnapPopup" }
			.AddTransition("ToDestroy", "Destroyed").AddTransition("Show", "Idle").AddTransition("Initialized", "Idle");
		public static readonly RuntimeAnimatorController FoldingPopup = new RuntimeAnimatorController { name = "FoldingPopup" }
			.AddTransition("ToDestroy", "Destroy").AddTransition("Destroyed", "Destroy");
		/// <summary>The in-game option popup's panel reports "Open" once it is shown.</summary>
		public static readonly RuntimeAnimatorController OptionPanel = new RuntimeAnimatorController { name = "OptionPanel" }
			.AddTransition("isShow", "Open").AddTransition("Show", "Open");
		/// <summary>The mini loaders: "IsFinishLoading" plays the exit, whose layer-2 state is "Destroy".</summary>
		public static readonly RuntimeAnimatorController Loader = new RuntimeAnimatorController { name = "MiniLoader" }
			.AddTransition("IsFinishLoading", "Destroy", 2);
		/// <summary>Board effects play to "Finish" at once.</summary>
		public static readonly RuntimeAnimatorController Fx = new RuntimeAnimatorController { name = "Fx" }
			.AddTransition("EntryAnimationTrigger", "Finish").AddTransition("ShowBlast", "Finish").AddTransition("TriggerFX", "Finish")
			.AddTransition("Play", "Finish").AddTransition("play", "Finish").AddTransition("ToFinish", "Finish");
		/// <summary>Booster effects: "TriggerFX" starts them; the booster acts in the middle ("State2"), then "Finish".</summary>
		public static readonly RuntimeAnimatorController BoosterFx = new RuntimeAnimatorController { name = "BoosterFx" }
			.AddTransition("TriggerFX", "State1").AddExitTransition("State1", "State2").AddExitTransition("State2", "Finish");
		/// <summary>The boss: winds up, attacks ("Attack", then "Attack2", where the blocker lands) and is hit, each back to idle.</summary>
		public static readonly RuntimeAnimatorController Boss = new RuntimeAnimatorController { name = "Boss" }
			.AddTransition("ReadyAttack", "ReadyAttack").AddTransition("Damaged", "Damaged").AddExitTransition("Damaged", "idle1")
			.AddExitTransition("Attack", "Attack2").AddExitTransition("Attack2", "idle1");
	}
}

namespace GameHost
{
	/// <summary>A placeholder animation clip's events (clips are engine assets): when the Animator here gets the named
	/// bool or trigger set, the clip it starts runs for its placeholder length, then the clip's event message is sent
	/// to this object.</summary>
	public sealed class ClipEvents : MonoBehaviour
	{
		public List<string> parameters = new List<string>(), messages = new List<string>();
		public List<float> lengths = new List<float>();
		List<bool> seen;
		List<float> due;

		public static void On(GameObject go, string parameter, string message, float length)
		{
			var ce = go.GetComponent<ClipEvents>() ?? go.AddComponent<ClipEvents>();
			ce.parameters.Add(parameter); ce.messages.Add(message); ce.lengths.Add(length);
		}

		void Update()
		{
			var animator = GetComponent<Animator>();
			if (animator == null) return;
			if (seen == null) { seen = parameters.Select(p => false).ToList(); due = parameters.Select(p => float.NaN).ToList(); }
			for (int i = 0; i < parameters.Count; i++)
			{
				bool now = animator.GetBool(parameters[i]);
				if (now && !seen[i]) due[i] = Time.time + lengths[i];
				seen[i] = now;
				if (Time.time >= due[i]) { due[i] = float.NaN; SendMessage(messages[i]); }
			}
		}
	}
}

// Stand-in for the Unity engine: Time, Input, Application, PlayerPrefs, Resources, Screen, Debug and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>The fixed length of one frame, in seconds (stand-in setting).</summary>
		public static float frameStep = 1f / 30f;
		public static float timeScale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; private set; }
		static float levelLoadTime;
		internal static void Reset() { time = realtimeSinceStartup = deltaTime = 0f; frameCount = 0; levelLoadTime = 0f; timeScale = 1f; }
		internal static void BeginFrame()
		{
			frameCount++;
			// deltaTime here is the fixed step times timeScale, not the measured length of the
			// last frame as in Unity; with timeScale 0.5 and a 1/30 step it is 1/60 on every
			// frame.
			deltaTime = frameStep * timeScale;
			// This advances by the fixed step, not by the wall clock, so realtimeSinceStartup is
			// the frame count times frameStep (90 frames at 1/30 give 3 seconds, however long they
			// took); in Unity it measures real elapsed time.
			realtimeSinceStartup += frameStep;
			time += deltaTime;
		}
		internal static void LevelLoaded() { levelLoadTime = time; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Input fed by the host: each queued frame holds the pointer state and the keys pressed in that frame.</summary>
	public static class Input
	{
		public sealed class Frame
		{
			public bool pointerDown;
			public Vector2 position;
			public readonly List<KeyCode> keys = new List<KeyCode>();
			public string text = "";
		}
		static readonly Queue<Frame> queue = new Queue<Frame>();
		static bool wasDown, isDown;
		static Vector2 pos, lastPos;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static bool multiTouchEnabled { get; set; } = true;

		/// <summary>Queues one frame of input (stand-in API for the host and tests).</summary>
		public static void Enqueue(Frame f) { queue.Enqueue(f); }
		internal static void Reset() { queue.Clear(); wasDown = isDown = false; keysDown.Clear(); inputString = ""; pos = lastPos = Vector2.zero; }
		internal static void BeginFrame()
		{
			wasDown = isDown;
			lastPos = pos;
			keysDown.Clear();
			inputString = "";
			if (queue.Count == 0) return;
			var f = queue.Dequeue();
			inputString = f.text;
			isDown = f.pointerDown;
			if (f.pointerDown || wasDown) pos = f.position;
			foreach (var k in f.keys) keysDown.Add(k);
		}

		/// <summary>The characters typed in this frame.</summary>
		public static string inputString { get; private set; } = "";
		public static Vector3 mousePosition { get { return new Vector3(pos.x, pos.y, 0f); } }
		/// <summary>
		/// Only button 0 is tracked here, so buttons 1 and 2 always give false in these three
		/// methods, while Unity reports the right and middle mouse buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && isDown && !wasDown; }
		public static bool GetMouseButton(int button) { return button == 0 && isDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !isDown && wasDown; }
		public static int touchCount { get { return touches.Length; } }
		/// <summary>The pointer is also reported as one finger while it is down, and in the frame it lifts.</summary>
		public static Touch[] touches
		{
			get
			{
				if (!isDown && !wasDown) return new Touch[0];
				var phase = isDown && !wasDown ? TouchPhase.Began : !isDown ? TouchPhase.Ended : pos != lastPos ? TouchPhase.Moved : TouchPhase.Stationary;
				return new[] { new Touch { fingerId = 0, position = pos, phase = phase } };
			}
		}
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		/// <summary>Unity's key names: "a", "1", "[1]" (keypad), "escape", "space", "return"...</summary>
		public static bool GetKeyDown(string name)
		{
			KeyCode k;
			if (name.Length == 3 && name[0] == '[' && char.IsDigit(name[1])) k = KeyCode.Keypad0 + (name[1] - '0');
			else if (name.Length == 1 && char.IsDigit(name[0])) k = KeyCode.Alpha0 + (name[0] - '0');
			else if (!Enum.TryParse(name.Replace(" ", ""), true, out k)) throw new ArgumentException("Input Key named: " + name + " is unknown");
			return GetKeyDown(k);
		}
		/// <summary>
		/// The body is empty, so the current frame's pointer and key state stay as they are;
		/// Unity's ResetInputAxes clears all axes and buttons for a frame.
		/// </summary>
		public static void ResetInputAxes() { }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Menu = 319
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7,
		IPhonePlayer = 8, Android = 11, WebGLPlayer = 17, MetroPlayerARM = 20, WP8Player = 21
	}
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English = 10 }
	public enum LogType { Error, Warning, Log, Exception }

	public static class Application
	{
		static string root;
		/// <summary>The repository folder that holds Assets/ (stand-in: found upwards from the program, or UNITY_PROJECT_ROOT).</summary>
		public static string ProjectRoot
		{
			get
			{
				if (root != null) return root;
				var env = Environment.GetEnvironmentVariable("UNITY_PROJECT_ROOT");
				if (!string.IsNullOrEmpty(env)) return root = env;
				for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "Assets")) && File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return root = d.FullName;
				return root = Directory.GetCurrentDirectory();
			}
		}
		public static string dataPath { get { return Path.Combine(ProjectRoot, "Assets").Replace('\\', '/'); } }
		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
		static string persistent;
		/// <summary>Where saves go: UNITY_PERSISTENT_DATA, else run/data under the repository; a test may set it.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistent == null)
				{
					var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA");
					persistent = string.IsNullOrEmpty(env) ? Path.Combine(ProjectRoot, "run", "data") : env;
				}
				Directory.CreateDirectory(persistent);
				return persistent;
			}
			set { persistent = value; }
		}
		public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }
		/// <summary>The game is a mobile game: the device it runs on here is an Android phone.</summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static int targetFrameRate { get; set; } = 30;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		/// <summary>The stand-in is online unless a test says otherwise.</summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool HasProLicense() { return false; }
		/// <summary>
		/// This only writes the address to the log, while Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit() { Engine.SendToAll("OnApplicationQuit"); }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string msg, LogType type) { logMessageReceived?.Invoke(msg, "", type); }
		public static void LoadLevelAdditive(string name) { SceneManager.LoadScene(name, LoadSceneMode.Additive); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive); }
	}

	/// <summary>Kept in a JSON file under persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> data;
		static string loadedFrom;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, object> Data
		{
			get
			{
				if (data == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					data = new Dictionary<string, object>();
					if (File.Exists(loadedFrom))
					{
						var o = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(loadedFrom));
						foreach (var p in o.Properties())
							data[p.Name] = p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Integer ? (object)p.Value.ToObject<int>()
								: p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Float ? (object)p.Value.ToObject<float>() : p.Value.ToObject<string>();
					}
				}
				return data;
			}
		}
		/// <summary>
		/// Every Set call and DeleteKey rewrites the whole JSON file at once, whereas Unity keeps
		/// changes in memory and writes them on Save or when the application quits.
		/// </summary>
		public static void SetString(string key, string value) { Data[key] = value; Save(); }
		public static void SetInt(string key, int value) { Data[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Data[key] = value; Save(); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { return Data.TryGetValue(key, out var v) ? (v is float f ? f : v is int i ? i : defaultValue) : defaultValue; }
		public static bool HasKey(string key) { return Data.ContainsKey(key); }
		public static void DeleteKey(string key) { Data.Remove(key); Save(); }
		public static void Save() { File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(Data)); }
	}

	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
		public static float dpi { get; set; } = 320f;
		public static int sleepTimeout { get; set; }
	}
	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class Debug
	{
		public static bool isDebugBuild { get; set; } = true;
		/// <summary>Where the log goes (stand-in setting); the console by default.</summary>
		public static Action<LogType, string> Sink = (t, m) => Console.WriteLine((t == LogType.Log ? "" : "[" + t + "] ") + m);
		static void Write(LogType t, object m) { var s = m == null ? "Null" : m.ToString(); Sink?.Invoke(t, s); Application.RaiseLog(s, t); }
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception e) { Write(LogType.Exception, e); }
	}

	/// <summary>Loads from Assets/Resources: text files as TextAsset, registered placeholders for prefabs and art.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		/// <summary>Registers an asset that has no file here (a prefab or art placeholder); stand-in API for the host.</summary>
		public static void Register(string path, Object asset) { registered[path] = asset; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			if (registered.TryGetValue(path, out var a) && type.IsInstanceOfType(a)) return a;
			var script = ScriptOf(path);
			if (script != null && type.IsAssignableFrom(script)) return LoadScriptable(path, script);
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				var dir = Path.Combine(Application.dataPath, "Resources");
				var full = Path.Combine(dir, path);
				var dirName = Path.GetDirectoryName(full);
				if (Directory.Exists(dirName))
				{
					var file = Directory.GetFiles(dirName, Path.GetFileName(full) + ".*").FirstOrDefault();
					if (file != null) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
				}
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return LoadScriptable(path, type);
			return null;
		}
		/// <summary>A ScriptableObject asset is a JSON file of its fields; "m_Script" names its class, as Unity's asset files do.</summary>
		static Type ScriptOf(string path)
		{
			var file = Path.Combine(Application.dataPath, "Resources", path + ".json");
			if (!File.Exists(file)) return null;
			var name = (string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["m_Script"];
			if (name == null) return null;
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
		}
		static Object LoadScriptable(string path, Type type)
		{
			var file = Path.Combine(Application.dataPath, "Resources", path + ".json");
			if (!File.Exists(file)) return null;
			var so = ScriptableObject.CreateInstance(type);
			Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(file), so);
			so.name = Path.GetFileName(path);
			return so;
		}
		/// <summary>
		/// This unloads nothing and returns an operation that is already finished; Unity frees
		/// assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
	}

	public class TextAsset : Object
	{
		readonly string content;
		internal TextAsset(string text) { content = text; }
		public string text { get { return content; } }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		readonly string sceneName;
		internal Scene(string name) { sceneName = name; }
		public string name { get { return sceneName; } }
		public static bool operator ==(Scene a, Scene b) { return a.sceneName == b.sceneName; }
		public static bool operator !=(Scene a, Scene b) { return a.sceneName != b.sceneName; }
		public override bool Equals(object o) { return o is Scene s && s == this; }
		public override int GetHashCode() { return sceneName == null ? 0 : sceneName.GetHashCode(); }
	}

	/// <summary>Loads scenes by name through builders that the host registers (the scene files are engine assets
	/// that are not in the repository).</summary>
	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<string> buildOrder = new List<string>();
		static readonly List<string> loaded = new List<string>();
		static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
		static string active;


		/// <summary>Registers the code that creates a scene's root objects (stand-in API for the host).</summary>
		public static void RegisterBuilder(string name, Action build) { builders[name] = build; if (!buildOrder.Contains(name)) buildOrder.Add(name); }
		internal static void ResetScenes() { loaded.Clear(); pending.Clear(); active = null; }
		public static Scene GetActiveScene() { return new Scene(active ?? "Untitled"); }

		public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
		/// <summary>
		/// The scene's builder runs inside this call, so the load is complete when it returns;
		/// Unity's LoadScene completes the load in the next frame.
		/// </summary>
		public static void LoadScene(string name, LoadSceneMode mode) { DoLoad(name, mode); }
		public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			if (!builders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return null; }
			var op = new AsyncOperation();
			op.onFinish = () => DoLoad(name, mode);
			pending.Add(op);
			return op;
		}
		/// <summary>Async loads finish at the end of the frame they were asked in.</summary>
		internal static void FinishPending()
		{
			foreach (var op in pending.ToArray()) { pending.Remove(op); op.Finish(); }
		}
		public static AsyncOperation UnloadSceneAsync(string name)
		{
			var op = new AsyncOperation();
			op.onFinish = () => Unload(name);
			pending.Add(op);
			return op;
		}

		static void Unload(string name)
		{
			if (!loaded.Remove(name)) return;
			Engine.DestroyScene(name);
			if (active == name) active = loaded.FirstOrDefault();
		}
		static void DoLoad(string name, LoadSceneMode mode)
		{
			if (!builders.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
			if (mode == LoadSceneMode.Single) foreach (var s in loaded.ToArray()) Unload(s);
			if (loaded.Contains(name)) Unload(name);
			loaded.Add(name);
			if (mode == LoadSceneMode.Single || active == null) active = name;
			using (Engine.SceneScope(name)) build();
			Time.LevelLoaded();
		}
	}
}

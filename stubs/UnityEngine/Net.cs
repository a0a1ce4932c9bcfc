// Stand-in for the Unity engine: WWW (real HTTP and file reads), asset bundles and their cache (no renderer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>Reads file://, jar:file://...!/assets/X (StreamingAssets/X) and plain paths at once; fetches http(s) on a
	/// background task (POST when there is data). Headers come back under case-insensitive names, with the status line
	/// as "STATUS"; a status of 400 or more is also an error, as in Unity. Only loopback hosts are reached, directly or
	/// through the process's default proxy (HttpClient.DefaultProxy, read at each request) when that is on loopback.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { Proxy = new DefaultProxy() });
		sealed class DefaultProxy : System.Net.IWebProxy
		{
			public System.Net.ICredentials Credentials { get; set; }
			public Uri GetProxy(Uri destination) { return HttpClient.DefaultProxy.GetProxy(destination); }
			public bool IsBypassed(Uri host) { return HttpClient.DefaultProxy.IsBypassed(host); }
		}
		readonly object gate = new object();
		volatile bool done;
		byte[] data;
		string err;
		readonly Dictionary<string, string> headersIn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		AssetBundle bundle;
		string cacheFile;

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }
		WWW(string url, byte[] postData, Dictionary<string, string> headers, string cacheFile)
		{
			this.url = url; this.cacheFile = cacheFile;
			string path = LocalPath(url);
			if (path != null) { ReadFile(path); return; }
			if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				Finish(null, "Malformed URL: " + url);
				return;
			}
			// The device here reaches this machine only: no request goes to a host the code names.
			if (!IsLoopback(url) && !ViaLoopbackProxy(url)) { Finish(null, "Cannot resolve destination host"); return; }
			Task.Run(() => Fetch(postData, headers));
		}
		static bool IsLoopback(string url)
		{
			Uri u;
			if (!Uri.TryCreate(url, UriKind.Absolute, out u)) return false;
			System.Net.IPAddress ip;
			return u.IsLoopback || (System.Net.IPAddress.TryParse(u.Host, out ip) && System.Net.IPAddress.IsLoopback(ip));
		}

		static bool ViaLoopbackProxy(string url)
		{
			var proxy = HttpClient.DefaultProxy;
			return Uri.TryCreate(url, UriKind.Absolute, out Uri u) && !proxy.IsBypassed(u) && proxy.GetProxy(u) is Uri through && IsLoopback(through.ToString());
		}

		/// <summary>Reads a cached copy for this url and hash, else downloads the bundle and keeps it in the cache.</summary>
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
		{
			string file = Caching.FileFor(url, hash);
			if (File.Exists(file)) return new WWW(file) { url = url };
			return new WWW(url, null, null, file);
		}
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }

		static string LocalPath(string url)
		{
			if (url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase))
			{
				int bang = url.IndexOf("!/assets/", StringComparison.Ordinal);
				return bang < 0 ? url.Substring(11) : Application.streamingAssetsPath + "/" + url.Substring(bang + 9);
			}
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return Uri.UnescapeDataString(url.Substring(7));
			return url.Contains("://") ? null : url;
		}
		void ReadFile(string path)
		{
			try
			{
				var body = File.ReadAllBytes(path);
				if (cacheFile != null) { Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)); File.WriteAllBytes(cacheFile, body); }
				Finish(body, null);
			}
			catch (Exception) { Finish(null, "Couldn't open file " + path); }
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (var h in headers)
					{
						if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							if (req.Content == null) continue;
							req.Content.Headers.Remove(h.Key);
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (var resp = await client.SendAsync(req))
				{
					var body = await resp.Content.ReadAsByteArrayAsync();
					lock (gate)
					{
						headersIn["STATUS"] = "HTTP/" + resp.Version.ToString(2) + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
						foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headersIn[h.Key] = string.Join(", ", h.Value);
					}
					int code = (int)resp.StatusCode;
					if (code < 400 && cacheFile != null) { Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)); File.WriteAllBytes(cacheFile, body); }
					Finish(body, code >= 400 ? code + " " + resp.ReasonPhrase : null);
				}
			}
			catch (Exception e) { Finish(null, (e.InnerException ?? e).Message); }
		}
		void Finish(byte[] body, string error) { lock (gate) { data = body; err = error; } done = true; }

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public override bool keepWaiting { get { return !done; } }
		/// <summary>
		/// This goes straight from 0 to 1 when the request ends, whereas Unity's WWW reports the
		/// fraction downloaded so far.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { lock (gate) return done ? err : null; } }
		public byte[] bytes { get { lock (gate) return done && data != null ? data : new byte[0]; } }
		public string text { get { return done ? Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF') : ""; } }
		public Dictionary<string, string> responseHeaders
		{
			get { lock (gate) return new Dictionary<string, string>(headersIn, StringComparer.OrdinalIgnoreCase); }
		}
		/// <summary>A new texture each time, sized from the image data.</summary>
		public Texture2D texture { get { var t = new Texture2D(2, 2, TextureFormat.RGBA32, false); t.LoadImage(bytes); return t; } }
		/// <summary>The bundle in the data, once; null (with an error logged) when the data is not a bundle.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && done && error == null)
				{
					string path = LocalPath(url);
					bundle = AssetBundle.FromBytes(bytes, path, url);
				}
				return bundle;
			}
		}
		/// <summary>
		/// This does nothing, so a request already under way runs on and keeps its result, whereas
		/// Unity's Dispose aborts the download and frees its data.
		/// </summary>
		public void Dispose() { }
	}

	/// <summary>Only handed on to the Facebook API here; nothing reads its fields.</summary>
	public sealed class WWWForm { }

	public struct Hash128
	{
		readonly string hex;
		Hash128(string hex) { this.hex = hex; }
		internal static Hash128 Parse(string hashString)
		{
			var h = new string((hashString ?? "").ToLowerInvariant().Where(Uri.IsHexDigit).ToArray());
			return new Hash128(h.Length >= 32 ? h.Substring(0, 32) : h.PadRight(32, '0'));
		}
		public override string ToString() { return hex ?? new string('0', 32); }
	}

	/// <summary>Downloaded bundles kept under temporaryCachePath, one file per url and hash.</summary>
	public static class Caching
	{
		static string Dir { get { return Path.Combine(Application.temporaryCachePath, "AssetBundles"); } }
		internal static string FileFor(string url, Hash128 hash)
		{
			var key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url ?? "")));
			return Path.Combine(Dir, key + "_" + hash);
		}
		public static bool IsVersionCached(string url, Hash128 hash) { return File.Exists(FileFor(url, hash)); }
		public static bool CleanCache()
		{
			if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
			return true;
		}
	}

	/// <summary>A bundle's art is not here: its assets are blank placeholders of the asked type. What it holds is read
	/// from Unity's text manifest: the data itself when it is one, or the ".manifest" file beside a bundle file
	/// ("Assets:" lists its assets; a platform manifest's "AssetBundleInfos" lists bundles and dependencies).</summary>
	public sealed class AssetBundle : Object
	{
		string[] assetPaths;
		AssetBundleManifest manifest;
		readonly Dictionary<string, Object> made = new Dictionary<string, Object>();

		internal static AssetBundle FromBytes(byte[] data, string path, string source)
		{
			string head = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 8));
			string text = null;
			if (head.StartsWith("UnityFS") || head.StartsWith("UnityRaw") || head.StartsWith("UnityWeb"))
				text = path != null && File.Exists(path + ".manifest") ? File.ReadAllText(path + ".manifest") : null;
			else if (Encoding.UTF8.GetString(data).Contains("ManifestFileVersion")) text = Encoding.UTF8.GetString(data);
			else { Debug.LogError("The asset bundle '" + source + "' can't be loaded because it is not a valid asset bundle."); return null; }
			var bundle = new AssetBundle { name = Path.GetFileName(source ?? "") };
			if (text != null) bundle.Parse(text);
			return bundle;
		}

		void Parse(string text)
		{
			var lines = text.Replace("\r", "").Split('\n');
			var assets = new List<string>();
			string section = null;
			AssetBundleManifest.Info info = null;
			foreach (var raw in lines)
			{
				var line = raw.Trim();
				if (raw.Length > 0 && raw[0] != ' ' && raw[0] != '-') section = line.TrimEnd(':');
				if (section == "Assets" && line.StartsWith("- ")) assets.Add(line.Substring(2).Trim());
				if (section != "AssetBundleManifest") continue;
				if (manifest == null) manifest = new AssetBundleManifest { name = "AssetBundleManifest" };
				if (line.StartsWith("Name:")) manifest.infos.Add(info = new AssetBundleManifest.Info { name = line.Substring(5).Trim() });
				else if (info != null && line.StartsWith("Dependency_")) info.deps.Add(line.Substring(line.IndexOf(':') + 1).Trim());
				else if (info != null && line.StartsWith("Hash:")) info.hash = Hash128.Parse(line.Substring(5));
			}
			if (assets.Count > 0 || text.Contains("\nAssets:")) assetPaths = assets.ToArray();
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
			return FromBytes(File.ReadAllBytes(path), path, path);
		}
		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var req = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
			// The bundle is loaded before the request is handed back, so it is finished at once,
			// whereas in Unity the load runs in the background and the request at first reports
			// not done.
			req.Finish();
			return req;
		}

		string Match(string name)
		{
			if (assetPaths == null) return name;
			return assetPaths.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(Path.GetFileNameWithoutExtension(a), name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(Path.GetFileName(a), name, StringComparison.OrdinalIgnoreCase));
		}
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		Object LoadAsset(string name, Type type)
		{
			if (type == typeof(AssetBundleManifest)) return name == "AssetBundleManifest" ? manifest : null;
			string path = Match(name);
			if (path == null) return null;
			var t = type == typeof(Object) ? TypeOf(path) : type;
			if (t == null) return null;
			string key = path.ToLowerInvariant() + "|" + t.FullName;
			if (!made.TryGetValue(key, out var o)) made[key] = o = Placeholder(t, Path.GetFileNameWithoutExtension(path));
			return o;
		}
		public T[] LoadAllAssets<T>() where T : Object
		{
			return (assetPaths ?? new string[0]).Where(p => typeof(T) == typeof(Object) || typeof(T).IsAssignableFrom(TypeOf(p)))
				.Select(p => LoadAsset(p, typeof(T)) as T).Where(a => a != null).ToArray();
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (var o in made.Values) DestroyImmediate(o);
			made.Clear();
			destroyed = true;
		}

		static Type TypeOf(string path)
		{
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".png": case ".jpg": case ".jpeg": case ".psd": case ".tga": return typeof(Texture2D);
				case ".txt": case ".json": case ".bytes": case ".xml": case ".csv": return typeof(TextAsset);
				case ".wav": case ".mp3": case ".ogg": return typeof(AudioClip);
				case ".mat": return typeof(Material);
				case ".controller": return typeof(RuntimeAnimatorController);
				case ".anim": return typeof(AnimationClip);
				case ".asset": return typeof(ScriptableObject);
				default: return typeof(GameObject);
			}
		}
		static Object Placeholder(Type t, string name)
		{
			Object o;
			if (t == typeof(GameObject)) { using (Engine.PrefabScope()) o = new GameObject(name); }
			else if (t == typeof(Texture2D) || t == typeof(Texture)) o = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			else if (t == typeof(Sprite)) o = Sprite.Create(new Texture2D(2, 2, TextureFormat.RGBA32, false), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
			else if (t == typeof(Material)) o = new Material((Shader)null);
			else if (t == typeof(AudioClip)) o = AudioClip.Create(name, 0, 1, 44100, false);
			else if (typeof(ScriptableObject).IsAssignableFrom(t)) o = t.IsAbstract ? null : ScriptableObject.CreateInstance(t);
			else if (typeof(Component).IsAssignableFrom(t)) { using (Engine.PrefabScope()) o = new GameObject(name, t).GetComponent(t); }
			else o = t.IsAbstract ? null : (Object)Activator.CreateInstance(t, true);
			if (o != null) o.name = name;
			return o;
		}
	}

	public sealed class AssetBundleManifest : Object
	{
		internal sealed class Info { public string name; public Hash128 hash; public readonly List<string> deps = new List<string>(); }
		internal readonly List<Info> infos = new List<Info>();
		public string[] GetAllAssetBundles() { return infos.Select(i => i.name).ToArray(); }
		public string[] GetAllAssetBundlesWithVariant() { return infos.Select(i => i.name).Where(n => n.Contains('.')).ToArray(); }
		public Hash128 GetAssetBundleHash(string assetBundleName) { var i = infos.FirstOrDefault(x => x.name == assetBundleName); return i == null ? default(Hash128) : i.hash; }
		/// <summary>
		/// This is private in this stub, so callers can only get the full list from
		/// GetAllDependencies, whereas Unity's AssetBundleManifest exposes GetDirectDependencies
		/// publicly.
		/// </summary>
		string[] GetDirectDependencies(string assetBundleName) { var i = infos.FirstOrDefault(x => x.name == assetBundleName); return i == null ? new string[0] : i.deps.ToArray(); }
		public string[] GetAllDependencies(string assetBundleName)
		{
			var all = new List<string>();
			var todo = new Queue<string>(GetDirectDependencies(assetBundleName));
			while (todo.Count > 0)
			{
				var d = todo.Dequeue();
				if (d == assetBundleName || all.Contains(d)) continue;
				all.Add(d);
				foreach (var n in GetDirectDependencies(d)) todo.Enqueue(n);
			}
			return all.ToArray();
		}
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }
}

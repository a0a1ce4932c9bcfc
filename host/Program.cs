// The start: does the Unity engine host's part and no more. It registers the scene builders, steps frames,
// turns standard-input commands into taps, drags and keys, and prints the log and what is on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

namespace GameHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Runner.Boot(args);
			var lines = new Queue<string>();
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lock (lines) lines.Enqueue(line);
				lock (lines) lines.Enqueue(null);
			}) { IsBackground = true };
			reader.Start();
			bool interactive = !Console.IsInputRedirected;
			while (true)
			{
				string cmd = null; bool have = false;
				lock (lines) if (lines.Count > 0) { cmd = lines.Dequeue(); have = true; }
				if (have)
				{
					if (cmd == null || !Runner.Execute(cmd, Console.Out)) break;
					continue;
				}
				Runner.Frame();
				if (interactive) Thread.Sleep((int)(Time.frameStep * 1000));
			}
			Runner.Quit();
			return 0;
		}
	}

	/// <summary>The host's commands: one per line.</summary>
	public static class Runner
	{
		public const string Help =
			"commands: frames N | tap X Y | drag X1 Y1 X2 Y2 [STEPS] | key NAME (Escape is Android's back) | type TEXT | screen | wait SECONDS | quit";

		/// <summary>Registers the scenes and loads the first one, as the engine does at start.</summary>
		public static void Boot(string[] args)
		{
			// A start has no level selected (this matters where one process starts the game more than once, as tests do).
			LevelDataManager.ClearSelectedLevleData();
			Scenes.Register(args);
			Scenes.LoadFirst(args);
		}

		public static void Frame() { Engine.Step(); }

		/// <summary>Runs one command; false on quit.</summary>
		public static bool Execute(string line, TextWriter output)
		{
			var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
			Func<int, float> num = i => float.Parse(parts[i], CultureInfo.InvariantCulture);
			switch (parts[0].ToLowerInvariant())
			{
				case "quit": case "exit": return false;
				case "frames": Run(parts.Length > 1 ? (int)num(1) : 1); break;
				case "wait": Run((int)Math.Ceiling(num(1) / Time.frameStep)); break;
				case "tap": Tap(num(1), num(2)); break;
				case "drag": Drag(num(1), num(2), num(3), num(4), parts.Length > 5 ? (int)num(5) : 10); break;
				case "key":
					KeyCode key;
					if (!Enum.TryParse(parts[1], true, out key)) { output.WriteLine("unknown key " + parts[1]); break; }
					var f = new Input.Frame(); f.keys.Add(key); Input.Enqueue(f); Run(2);
					break;
				case "type": var t = new Input.Frame { text = line.Trim().Substring(4).Trim() }; Input.Enqueue(t); Run(2); break;
				case "screen": output.Write(Screen()); break;
				default: output.WriteLine(Help); break;
			}
			return true;
		}

		public static void Run(int frames) { for (int i = 0; i < frames; i++) Engine.Step(); }

		/// <summary>A press and release at a screen pixel (y up, as Unity's screen space).</summary>
		public static void Tap(float x, float y)
		{
			Input.Enqueue(new Input.Frame { pointerDown = true, position = new Vector2(x, y) });
			Input.Enqueue(new Input.Frame { pointerDown = true, position = new Vector2(x, y) });
			Input.Enqueue(new Input.Frame { pointerDown = false, position = new Vector2(x, y) });
			Run(4);
		}

		public static void Drag(float x1, float y1, float x2, float y2, int steps)
		{
			steps = Math.Max(1, steps);
			Input.Enqueue(new Input.Frame { pointerDown = true, position = new Vector2(x1, y1) });
			for (int i = 1; i <= steps; i++)
			{
				float t = (float)i / steps;
				Input.Enqueue(new Input.Frame { pointerDown = true, position = new Vector2(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t) });
			}
			Input.Enqueue(new Input.Frame { pointerDown = false, position = new Vector2(x2, y2) });
			Run(steps + 3);
		}

		public static void Quit()
		{
			Engine.SendToAll("OnApplicationPause", true);
			Engine.SendToAll("OnApplicationQuit");
		}

		/// <summary>The active objects of every loaded scene, with their screen positions, sprites and text.</summary>
		public static string Screen()
		{
			var sb = new StringBuilder();
			sb.AppendLine("== screen (frame " + Time.frameCount + ", scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ")");
			foreach (var root in Engine.RootObjects(null)) Print(root.transform, 0, sb);
			foreach (var drawn in GUI.Drawn) sb.AppendLine("GUI " + drawn);
			return sb.ToString();
		}

		static void Print(Transform t, int depth, StringBuilder sb)
		{
			if (!t.gameObject.activeSelf) return;
			var p = t.position;
			sb.Append(' ', depth * 2).Append(t.name).Append(string.Format(CultureInfo.InvariantCulture, " @({0:0.##},{1:0.##})", p.x, p.y));
			foreach (var c in t.gameObject.GetComponents<Component>())
			{
				var desc = Describe(c);
				if (desc != null) sb.Append(' ').Append(desc);
			}
			sb.AppendLine();
			foreach (Transform child in t) Print(child, depth + 1, sb);
		}

		/// <summary>Sprite names and text that a component shows, read from the members it keeps.</summary>
		static string Describe(Component c)
		{
			if (c is Transform) return null;
			var type = c.GetType();
			foreach (var member in new[] { "text", "spriteName", "sprite" })
			{
				var prop = type.GetProperty(member);
				if (prop == null || prop.GetIndexParameters().Length > 0) continue;
				object v;
				try { v = prop.GetValue(c); } catch { continue; }
				if (v == null) continue;
				var s = v is UnityEngine.Object o ? o.name : v.ToString();
				if (!string.IsNullOrEmpty(s)) return member + "=\"" + s.Replace("\n", "\\n") + "\"";
			}
			return null;
		}
	}
}

// Stand-in for the Unity engine: immediate-mode GUI, UnityEngine.UI widgets and UnityEngine.Events (no renderer).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	public sealed class GUIContent
	{
		internal readonly string text;
		public GUIContent(string text) { this.text = text; }
	}
	public sealed class GUIStyleState { public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f); }
	public sealed class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public GUIStyleState normal { get; } = new GUIStyleState();
	}
	public sealed class GUILayoutOption { internal GUILayoutOption() { } }

	/// <summary>Draws nothing, but keeps what was drawn in this frame's OnGUI calls (the host prints it). A button
	/// reports a click when the pointer is released inside its rectangle (GUI space: y down from the top of the
	/// screen, through GUI.matrix's scale and offset).</summary>
	public static class GUI
	{
		public static Matrix4x4 matrix { get; set; } = new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };
		static readonly List<string> drawn = new List<string>();
		/// <summary>This frame's labels, boxes and buttons: kind, rectangle (GUI space) and text (stand-in API for the host).</summary>
		public static string[] Drawn { get { return drawn.ToArray(); } }
		internal static void BeginFrame() { drawn.Clear(); }
		static void Draw(string kind, Rect r, string text)
		{
			drawn.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1:0.##},{2:0.##} {3:0.##}x{4:0.##}) \"{5}\"", kind, r.x, r.y, r.width, r.height, (text ?? "").Replace("\n", "\\n")));
		}
		static bool Clicked(Rect r)
		{
			if (!Input.GetMouseButtonUp(0)) return false;
			var m = matrix;
			float x = Input.mousePosition.x, y = Screen.height - Input.mousePosition.y;
			if (m.m00 != 0f) x = (x - m.m03) / m.m00;
			if (m.m11 != 0f) y = (y - m.m13) / m.m11;
			return x >= r.x && x < r.x + r.width && y >= r.y && y < r.y + r.height;
		}
		public static void Label(Rect position, string text) { Draw("label", position, text); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Draw("label", position, content.text); }
		public static void Box(Rect position, string text) { Draw("box", position, text); }
		public static bool Button(Rect position, string text) { Draw("button", position, text); return Clicked(position); }
		public static bool Button(Rect position, GUIContent content) { Draw("button", position, content.text); return Clicked(position); }
	}

	/// <summary>Automatic layout has no rectangles here, so its buttons are never clicked.</summary>
	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(string style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(string style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>Listeners run in the order they were added; one added or removed during Invoke counts from the next call.</summary>
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();
		internal Delegate[] Snapshot() { return listeners.ToArray(); }
	}
	[Serializable] public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
	}
	[Serializable] public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
	}
	[Serializable] public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1); }
	}
}

namespace UnityEngine
{
	/// <summary>A uGUI element's transform on a screen-space overlay canvas: its position is the centre of its
	/// rectangle in screen pixels, sizeDelta the rectangle's size.</summary>
	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
	}
}

namespace UnityEngine.UI
{
	/// <summary>What the event system does for an element: a press and release inside its RectTransform's rectangle
	/// is a click on it; a click elsewhere deselects it.</summary>
	public class Selectable : MonoBehaviour
	{
		bool pressed;
		bool Inside()
		{
			var rt = transform as RectTransform;
			if (rt == null) return false;
			Vector3 p = Input.mousePosition, c = transform.position;
			return Mathf.Abs(p.x - c.x) <= rt.sizeDelta.x / 2 && Mathf.Abs(p.y - c.y) <= rt.sizeDelta.y / 2;
		}
		/// <summary>Called once a frame: true when this frame's release ends a click on the element.</summary>
		internal bool Clicked()
		{
			if (Input.GetMouseButtonDown(0)) pressed = Inside();
			if (!Input.GetMouseButtonUp(0)) return false;
			bool click = pressed && Inside();
			pressed = false;
			return click;
		}
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		void Update() { if (Clicked()) onClick.Invoke(); }
	}

	/// <summary>A click focuses the field and a click elsewhere ends the editing; while focused, typed characters
	/// (Input.inputString) go into its text, a backspace takes the last one off, Return ends the editing.</summary>
	public class InputField : Selectable
	{
		public string text { get; set; } = "";
		bool focused;
		void Update()
		{
			bool released = Input.GetMouseButtonUp(0), click = Clicked();
			if (released) focused = click;
			if (!focused) return;
			foreach (char ch in Input.inputString)
			{
				if (ch == '\b') { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
				else if (ch == '\n' || ch == '\r') focused = false;
				else text += ch;
			}
		}
	}
}

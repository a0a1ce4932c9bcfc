// Stand-in for the deltaDNA Unity SDK's image message (no drawing). The engagement's "image" object, as in Engage:
//   { "url": "<sprite map>",
//     "spritemap": { "background": { "width", "height" }, "buttons": [ { "width", "height" } ] },
//     "layout": { "landscape" | "portrait": { "buttons": [ { "x", "y", "action": { "type": "action" | "link" | "dismiss" | "none", "value": "..." } } ] } } }
// FetchResources is ready when "url" is present. Show puts the message on screen, over the main camera's view: the
// background at its own size in the screen's middle, each button an object with a box collider at its layout place
// (x, y: pixels from the background's top-left). A tap released on a button acts: "action" and "link" raise OnAction ("link" also
// opens the URL), every type but "none" closes the message.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
	public class ImageMessage
	{
		public class EventArgs : System.EventArgs
		{
			public string ActionType { get; private set; }
			public string ActionValue { get; private set; }
			public EventArgs(string type, string value) { ActionType = type; ActionValue = value; }
		}

		readonly Dictionary<string, object> image;
		bool ready, showing;
		GameObject shown;

		public event Action OnDidReceiveResources;
		public event Action<EventArgs> OnAction;

		ImageMessage(Dictionary<string, object> image) { this.image = image; }

		/// <summary>Null when the engagement's reply holds no image.</summary>
		public static ImageMessage Create(Engagement engagement)
		{
			return engagement.JSON != null && engagement.JSON.TryGetValue("image", out var i) && i is Dictionary<string, object> d ? new ImageMessage(d) : null;
		}

		public void FetchResources()
		{
			if (!(image.TryGetValue("url", out var url) && url is string s && s.Length > 0)) return;
			ready = true;
			OnDidReceiveResources?.Invoke();
		}
		public bool IsShowing() { return showing; }

		static Dictionary<string, object> Obj(object o, string key) { return (Dictionary<string, object>)((Dictionary<string, object>)o)[key]; }
		static float Num(object o, string key) { return Convert.ToSingle(((Dictionary<string, object>)o)[key]); }
		List<object> Buttons()
		{
			var layout = Obj(image, "layout");
			return (List<object>)(layout.TryGetValue("landscape", out var l) ? (Dictionary<string, object>)l : Obj(layout, "portrait"))["buttons"];
		}

		public void Show()
		{
			if (!ready) return;
			showing = true;
			shown = new GameObject("DeltaDNA Image Message");
			var background = Obj(Obj(image, "spritemap"), "background");
			float left = (Screen.width - Num(background, "width")) / 2, top = (Screen.height - Num(background, "height")) / 2;
			var sizes = (List<object>)Obj(image, "spritemap")["buttons"];
			var buttons = Buttons();
			var rects = new Rect[buttons.Count];
			for (int i = 0; i < buttons.Count; i++)
			{
				// Screen pixels, y up from the bottom-left.
				float w = Num(sizes[i], "width"), h = Num(sizes[i], "height");
				rects[i] = new Rect(left + Num(buttons[i], "x"), Screen.height - (top + Num(buttons[i], "y") + h), w, h);
				new GameObject("Button" + (i + 1)).AddComponent<BoxCollider2D>().transform.SetParent(shown.transform, false);
			}
			shown.AddComponent<Taps>().Init(this, rects);
		}

		/// <summary>Keeps the buttons' colliders on their screen places under the main camera (an overlay) and reads the
		/// taps released on them, as the engine's input reaches them.</summary>
		sealed class Taps : MonoBehaviour
		{
			ImageMessage message;
			Rect[] rects;
			public void Init(ImageMessage message, Rect[] rects) { this.message = message; this.rects = rects; }

			void Update()
			{
				// No camera (between scenes): nothing is on screen to tap.
				var cam = Camera.main;
				if (cam == null) return;
				Func<float, float, Vector2> World = (x, y) => cam.ScreenPointToRay(new Vector3(x, y, 0f)).origin;
				for (int i = 0; i < rects.Length; i++)
				{
					var button = transform.GetChild(i);
					Vector2 min = World(rects[i].x, rects[i].y), max = World(rects[i].x + rects[i].width, rects[i].y + rects[i].height);
					button.position = (min + max) / 2;
					button.GetComponent<BoxCollider2D>().size = max - min;
				}
				if (!Input.GetMouseButtonUp(0)) return;
				var p = World(Input.mousePosition.x, Input.mousePosition.y);
				for (int i = 0; i < rects.Length; i++)
					if (transform.GetChild(i).GetComponent<BoxCollider2D>().OverlapPoint(p)) { message.Press(i); return; }
			}

			void OnDestroy() { if (message.shown == gameObject) message.showing = false; }
		}

		void Press(int index)
		{
			var action = Obj(Buttons()[index], "action");
			var type = action["type"] as string;
			var value = action.TryGetValue("value", out var v) ? v as string : null;
			if (type == "none") return;
			showing = false;
			UnityEngine.Object.Destroy(shown);
			if (type == "dismiss") return;
			OnAction?.Invoke(new EventArgs(type, value));
			if (type == "link") Application.OpenURL(value);
		}
	}
}

// Stand-in for the deltaDNA Unity SDK's image message (no drawing). The engagement's "image" object, as in Engage:
//   { "url": "<sprite map>", "layout": { "landscape" | "portrait": { "buttons": [ { "action": { "type": "action" | "link" | "dismiss" | "none", "value": "..." } } ] } } }
// FetchResources is ready when "url" is present. Nobody taps: a test presses a button with TestPressButton (test-only);
// "action" and "link" raise OnAction ("link" also opens the URL), every type but "none" closes the message.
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

		public void Show()
		{
			if (ready) showing = true;
		}

		/// <summary>Test-only: the player taps button index of the shown message.</summary>
		public void TestPressButton(int index)
		{
			if (!showing) throw new InvalidOperationException("The image message is not showing");
			var layout = (Dictionary<string, object>)image["layout"];
			var orientation = (Dictionary<string, object>)(layout.TryGetValue("landscape", out var l) ? l : layout["portrait"]);
			var action = (Dictionary<string, object>)((Dictionary<string, object>)((List<object>)orientation["buttons"])[index])["action"];
			var type = action["type"] as string;
			var value = action.TryGetValue("value", out var v) ? v as string : null;
			if (type == "none") return;
			showing = false;
			if (type == "dismiss") return;
			OnAction?.Invoke(new EventArgs(type, value));
			if (type == "link") Application.OpenURL(value);
		}
	}
}

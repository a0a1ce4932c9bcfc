using UnityEngine;

public class HUDFPS : MonoBehaviour
{
	/// <summary>
	/// Static so the on/off state is shared by every instance and survives changes of the instance
	/// reference.
	/// </summary>
	private static bool showing;

	private static HUDFPS inst;

	public bool ShowConsole {
		get {
			return HUDFPS.showing;
		}
		set {
			HUDFPS.showing = value;

			// Clearing on hide matters because Update stops writing while hidden, so the last
			// reading would otherwise stay on screen.
			if (!HUDFPS.showing) {
				base.GetComponent<GUIText>().text = string.Empty;
			}
		}
	}

	public void ShowStagingWarning ()
	{
		this.GetComponent <GUIText>().material.color = Color.red;
		this.GetComponent <GUIText>().text = "!!!!! DO NOT RELEASE " + BuildInfo.Instance.Revision + " | STAGING SERVER !!!!!";
	}

	// Use this for initialization
	private void Start ()
	{
		// Without a GUIText every later GetComponent access would fail, so the component disables
		// itself.
		if (!(bool)GetComponent<GUIText>()) {
			Debug.Log ("UtilityFramesPerSecond needs a GUIText component!");
			enabled = false;
			return;
		}

		// Set only after the GUIText check, so GetInstance returns null if the component was
		// missing or Start has not run yet.
		HUDFPS.inst = this;

		GetComponent<GUIText>().text = string.Empty;
		timeleft = updateInterval;
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if (HUDFPS.showing) {
			timeleft -= Time.deltaTime;
			// Averages instantaneous rates scaled by timeScale, e.g. 30 frames at 0.0167s with
			// timeScale 1 give about 60 FPS.
			accum += Time.timeScale / Time.deltaTime;
			++frames;
		
			// Interval ended - update GUI text and start new interval
			if (timeleft <= 0.0) {
				// display two fractional digits (f2 format)
				float fps = accum / frames;
				string format = System.String.Format ("{0:F2} FPS", fps);
				GetComponent<GUIText>().text = format;
				this.GetComponent <GUIText>().material.color = Color.red;

				timeleft = updateInterval;
				accum = 0.0f;
				frames = 0;
			}
		}
	}

	private float accum; // FPS accumulated over the interval

	private int frames; // Frames drawn over the interval

	private float timeleft; // Left time for current interval

	public float updateInterval = 0.5f;

	public static HUDFPS GetInstance ()
	{
		return HUDFPS.inst;
	}
}

/*
 * Checks connectivity in a coroutine and reports each status through ConnectivityChanged.
 * CheckInternet restarts the check, which first sets Checking. It then sets NoConnectivity when
 * the device reports no reachability; otherwise it loads a web page and sets Connected if that
 * finishes without error within six seconds, or BadInternet if not. Pausing the app stops a
 * running check, so the status can stay at Checking until CheckInternet is called again.
 */
using System.Collections;
using System.Net;
using UnityEngine;

public class InternetChecker : MonoBehaviour, IInternetChecker
{
	public delegate void ConnectivityEventHandler(InternetStatus status);

	private InternetStatus connectionStatus;

	public InternetStatus ConnectivityStatus
	{
		get
		{
			return this.connectionStatus;
		}
		private set
		{
			this.connectionStatus = value;
		}
	}

	public event InternetChecker.ConnectivityEventHandler ConnectivityChanged;

	public void CheckInternet()
	{
		// Stopping first keeps only one check running; StopCoroutine by name affects only
		// coroutines started by name, as this one is.
		base.StopCoroutine("checkForInternet");
		base.StartCoroutine("checkForInternet");
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			base.StopCoroutine("checkForInternet");
		}
	}

	private void notifyEvent()
	{
		if (this.ConnectivityChanged != null)
		{
			this.ConnectivityChanged(this.ConnectivityStatus);
		}
	}

	private bool IsWebplayer()
	{
		return false;
	}

	private IEnumerator checkForInternet()
	{
		DebugEx.Print(Channel.InternetChecker, "Start Checking");
		ConnectivityStatus = InternetStatus.Checking;
		notifyEvent();

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			DebugEx.Print(Channel.InternetChecker, "No Connectivity");
			ConnectivityStatus = InternetStatus.NoConnectivity;
			notifyEvent();
		}
		else if (IsWebplayer())
		{
			ConnectivityStatus = InternetStatus.Connected;
			notifyEvent();
		}
		else
		{
			float timeElapsed = 0f;
			float timeout = 6f;
			DebugEx.Print(Channel.InternetChecker, "Start to test connection");
			WWW www = new WWW("http://www.google.com");
			// The timeout adds up Time.deltaTime, so it follows game time rather than wall-clock
			// time.
			while (!www.isDone && timeElapsed < timeout)
			{
				timeElapsed += Time.deltaTime;
				yield return null;
			}
			// The result comes from the www request, which must have finished without an error.
			if (www.isDone && string.IsNullOrEmpty(www.error))
			{
				DebugEx.Print(Channel.InternetChecker, "Connected Yaay!");
				UnityEngine.Debug.LogWarning("InternetChecker Connected Yaay!");
				ConnectivityStatus = InternetStatus.Connected;
				notifyEvent();
			}
			else
			{
				DebugEx.Print(Channel.InternetChecker, "WWW timeout");
				UnityEngine.Debug.LogWarning("InternetChecker WWW timeout: ");
				ConnectivityStatus = InternetStatus.BadInternet;
				notifyEvent();
			}
		}
	}

	/// <summary>
	/// A blocking alternative check that returns true if a stream to the page opens and false on
	/// any exception.
	/// </summary>
	private bool CheckForInternetConnection()
	{
		try
		{
			using (WebClient wc = new WebClient())
			{
				using (wc.OpenRead("http://www.google.com"))
				{
					return true;
				}
			}
		}
		catch
		{
			return false;
		}
	}
}

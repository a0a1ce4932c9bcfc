/*
 * Sends HTTP requests to the analytics server as Unity coroutines and reports each outcome through
 * a BackendCallback carrying a BackendResult. Init must run first, because every
 * MakeBackendRequest overload starts its coroutine on the stored MonoBehaviour. The overloads
 * differ only in how the body is given; an IJsonSerializable body is converted to JSON before
 * sending. SendBackendRequest builds the request through the overridable createWWW2, waits frame
 * by frame up to the timeout, and then classifies the result.
 */
using System.Collections;
using System.Net;
using System.Text;
using UnityEngine;

namespace FenroLin
{
	public class AnalyticsBackendHandler
	{
		public class WebClientInternetCheck : WebClient
		{
			protected override WebRequest GetWebRequest(System.Uri address) {
				var result = base.GetWebRequest (address);
				// In milliseconds, so the connectivity probe gives up after 2.5 seconds.
				result.Timeout = 2500;
				return result;
			}
		}
		
		private MonoBehaviour engine;
		private float timeout;

		private bool simulateFailure;
		public bool SimulateFailure 
		{
			get
			{
				return this.simulateFailure;
			}
			
			set
			{
				this.simulateFailure = value;
			}
		}

		public void Init(MonoBehaviour engine, float timeout = 20.0f)
		{
			this.engine = engine;
			this.timeout = timeout;
		}

		public void MakeBackendRequest(string url, BackendCallback callback)
		{
			this.engine.StartCoroutine(SendBackendRequest(url, callback, null, IWWW2_HttpMethod.AUTO, null));
		}

		public void MakeBackendRequest(string url, BackendCallback callback, string body, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO)
		{
			this.engine.StartCoroutine(SendBackendRequest(url, callback, body, httpMethod, null));
		}

		public void MakeBackendRequest(string url, BackendCallback callback, IJsonSerializable body, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO, System.Collections.Hashtable customHeaders = null)
		{
			this.engine.StartCoroutine(SendBackendRequest(url, callback, body == null ? null : body.ToJson(), httpMethod, customHeaders ));
		}
		
		/// <summary>
		/// Returns true as soon as a read stream to a fixed public URL opens; any exception,
		/// including the short timeout, yields false. OpenRead is synchronous, so this blocks the
		/// calling thread.
		/// </summary>
		public bool HasInternetConnectivity()
        {
			try
			{
				using (var client = new WebClientInternetCheck())
					using (var stream = client.OpenRead("http://www.google.com"))
				{
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		private IEnumerator SendBackendRequest(string url, BackendCallback callback, string body, IWWW2_HttpMethod httpMethod, System.Collections.Hashtable customHeaders = null)
		{
			if(this.simulateFailure)
			{
				// String.Replace rewrites every '.com' so the request goes to another host; a URL
				// without '.com' is left unchanged.
				url = url.Replace(".com", "pooblimau.com");
			}
			
			float timeElapsed = 0.0f;
			
			IWWW2 www = null;
			BackendResult result = new BackendResult();
			try
			{
				byte[] postData = string.IsNullOrEmpty(body)?null:Encoding.UTF8.GetBytes(body);
				www = this.createWWW2(url, postData, httpMethod, customHeaders);
			}
			catch(System.FormatException ex)
			{
				result.Success = false;
				result.Body = ex.Message;
				Debug.LogException(ex);
				
				if(callback != null)
				{
					callback.Invoke(result);
				}
				
				yield break;
			}

			if(Debug.isDebugBuild)
			{
				string debug = string.Empty;
				debug += "url " + www.Url + " ";
				
				foreach(var pair in www.Headers)
				{
					debug += pair.Key + ":" + pair.Value + " ";
				}
				
				debug += "body: " + body;
				Debug.Log(debug);
			}
			
			www.Execute(null);
			
			// timeElapsed sums Time.deltaTime, so the limit counts scaled frame time. With the
			// default of 20, that is about 1200 frames at 60 fps.
			while(!www.IsDone && timeElapsed < this.timeout) 
			{
				timeElapsed += Time.deltaTime;
				yield return null;
			}
			
			if(www.IsDone)
			{
				result.StatusCode = www.StatusCode;
				
				// Success needs no error text, a non-empty body, and status 200 or 201. A 204 with
				// an empty body is therefore reported as a failure.
				if(string.IsNullOrEmpty(www.Error) && !string.IsNullOrEmpty(www.Text) &&
				   (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created))
				{
					result.Success = true;
					result.Body = www.Text;
				}
				else
				{
					// A 401 only adds a warning; the result is still handled as an ordinary
					// failure.
					if(this.isReloginNeeded(www))
					{
						Debug.LogWarning("[AnalyticsBackendHandler]Relogin needed");
					}
					
					result.Success = false;
					// Uses the server's body over the error text when the body is present.
					result.Body = !string.IsNullOrEmpty(www.Text) ? www.Text : www.Error;
					Debug.LogWarning("[AnalyticsBackendHandler]Failed to load " + url + 
					                 " ERROR:" + www.Error + " BODY:" + www.Text + " HTTPMethod: " + www.HTTPMethod);
				}
			}
			else
			{
				// Body stays null on a timeout; only the 408 code tells it apart from other
				// failures.
				result.StatusCode = HttpStatusCode.RequestTimeout; //Timeout error code
				result.Success = false;
			}
			
			if(callback != null)
			{
				callback.Invoke(result);
			}
		}
		
		/// <summary>
		/// Virtual, so a subclass can return a different IWWW2 implementation.
		/// </summary>
		public virtual IWWW2 createWWW2(string url, byte[] payload, IWWW2_HttpMethod httpMethod, System.Collections.Hashtable customHeaders = null)
		{
			Hashtable headerTable = new Hashtable();
			
			if(customHeaders != null)
			{
				foreach(System.Collections.DictionaryEntry header in customHeaders)
				{
					headerTable.Add(header.Key.ToString(), header.Value.ToString());
				}
			}

			// A JSON content type is set only when there is a payload; an empty or null body sends
			// none.
			string contentType = payload != null ? "application/json" : null;
			return new WWWLegacy(url, payload, headerTable, httpMethod, contentType);
		}
		
		private bool isReloginNeeded(IWWW2 www) 
		{
			if(www.IsDone && www.StatusCode == HttpStatusCode.Unauthorized)//Access token not valid.
			{
				return true;
			}
			
			return false;
		}
	}
}

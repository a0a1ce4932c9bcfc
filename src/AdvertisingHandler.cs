/*
 * Keeps a registry of ad services keyed by their runtime type and makes one of them active for
 * showing ads. It also posts the device advertising ID to the backend. Initialize creates the
 * registry, so it must come before RegisterService, InitAdService or Show. SetBackendHandler must
 * come before SendAdvertisingToken.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public class AdvertisingHandler : IAdvertisingHandler
{
	// Advertising tracking module, will take care of uploading the correct tokens to the backend.
	// It also manages all the ads services available, trough requests from the game side.

	public enum AdShowResult
	{
		/// <summary>
		/// Values passed to the callback given to Show.
		/// </summary>
		Failed = 0,
		Skipped = 1,
		Completed = 2
	}

	/// <summary>
	/// Makes a second Initialize call a no-op, so services that are already registered are kept.
	/// </summary>
	private bool initialized;

	private IBackendHandler backendHandler;
	private IAdvertisingService activeAdService;
	private Dictionary<Type, IAdvertisingService> adServicePool;  // All ads management scripts will be registered, wait and show when calls are made.

	/// <summary>
	/// Request body, serialized by JsonWriter as an object holding its public advertisingToken
	/// field.
	/// </summary>
	private class AdvertisingTokenRequest : IJsonSerializable {
		public string advertisingToken;
		
		public AdvertisingTokenRequest(string adsToken){
			this.advertisingToken = adsToken;
		}

		public string ToJson() {
			string json = JsonWriter.Serialize(this);
			return json;
		}
	}
	
	public AdvertisingHandler(){}
	
	public void Initialize()
	{
		if (initialized) return;
		initialized = true;
		
		// Setup the ad ads manager classes
		adServicePool = new Dictionary<Type, IAdvertisingService>();
	}
	
	public void SendAdvertisingToken()
	{
		if (backendHandler == null)
		{
			Debug.LogError("AdvertisingHandler.SendAdvertisingToken | backendHandler cannot be null!");
			return;
		}

		string adsToken = UniqueIdentifiers.Inst.GetAdvertisingID();
		string advertisingUrl = string.Format(BackendURL.AdvertisingToken, backendHandler.GetUserItemID());
		AdvertisingTokenRequest request = new AdvertisingTokenRequest(adsToken);
		// The callback is null, so the backend's response is ignored.
		backendHandler.MakeBackendRequest(advertisingUrl, null, request, IWWW2_HttpMethod.POST);
	}

	public void SetBackendHandler(IBackendHandler backendHandler)
	{
		this.backendHandler = backendHandler;
	}

	/// <summary>
	/// Passing true to Obsolete makes any call to this overload a compile error.
	/// </summary>
	[Obsolete("Please use RegisterService(IAdvertisingService) method instead.", true)]
	public void RegisterService(Type type, IAdvertisingService adService)
	{
		if (adServicePool.ContainsKey(type))
		{
			Debug.LogWarning("AdvertisingHandler.RegisterService | Ad Service of type '" + type + "' already registered.");
			return;
		}
		
		adServicePool.Add(type, adService);
	}
	
	public void RegisterService(IAdvertisingService adService)
	{
		// The key is the concrete runtime type, so InitAdService must be given that same type. A
		// second instance of a registered type is ignored with a warning.
		Type type = adService.GetType();
		Debug.Log("Trying to register ad service '"+ adService.ToString() +"' of type '"+ type +"'");
		if (adServicePool.ContainsKey(type))
		{
			Debug.LogWarning("AdvertisingHandler.RegisterService | Ad Service of type '" + type + "' already registered.");
			return;
		}
		
		adServicePool.Add(type, adService);
	}

	public void InitAdService(Type type, bool testMode = false)
	{
		if (!adServicePool.ContainsKey(type))
		{
			Debug.LogError("AdvertisingHandler.InitAdService | Ad Service of type '" + type + "' not registered.");
			return;
		}
		
		// Becomes the active service even if it was already initialized, and Init is called only
		// when IsInitialized is false.
		activeAdService = adServicePool[type];
		if (!activeAdService.IsInitialized)
			activeAdService.Init(testMode);
	}

	public void Show(System.Action<AdShowResult> onCompleted)
	{
		// With no active service this does nothing, and onCompleted is never called.
		if (activeAdService != null)
			activeAdService.Show(onCompleted);
	}
	
	public void Dispose ()
	{
		if (this.adServicePool != null && this.adServicePool.Count > 0)
		{
			foreach (var service in this.adServicePool)
			{
				service.Value.Dispose();
			}
			this.adServicePool.Clear();
		}

		// After Dispose the registry is null. Initialize will not recreate it, because initialized
		// stays true.
		this.adServicePool = null;
		this.activeAdService = null;
	}
}

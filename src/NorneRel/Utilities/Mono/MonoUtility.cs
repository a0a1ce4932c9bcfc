/*
 * Hosts per-frame services on a GameObject created at construction, which carries a
 * MonoUtilityGameObject component. One main coroutine on that object calls Update on every
 * registered service each frame. RunCoroutine starts caller coroutines on the same object after an
 * optional delay. The callback service is created lazily on the first register or unregister call
 * and added to the dictionary the main loop reads. Focus changes reported by the component are
 * raised again as OnApplicationFocusEvent. In test mode no GameObject exists, so no coroutine ever
 * starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Utilities.Mono
{
  public class MonoUtility
  {
    public enum DefaultMonoServices
    {
      CALLBACK_SERVICE
    }
    #region Private Vars.
    private Dictionary<DefaultMonoServices, IMonoUtilityService> monoServices;
    private CallbackService callbackService;
    #endregion

    #region Public Bindable.
    /// <summary>
    /// Stays null in test mode, and every coroutine path checks it with Unity's overloaded bool,
    /// which is also false once the object is destroyed.
    /// </summary>
    public MonoUtilityGameObject MonoEngine { get; private set; }
    public event Action<bool> OnApplicationFocusEvent;
    #endregion

    #region Constructor.
    public MonoUtility(bool testMode = false)
    {
      Initialize(testMode);
    }
    #endregion

    #region Public APIs
    public void Dispose()
    {
      if (monoServices != null)
      {
        monoServices.Clear();
      }

      monoServices = null;

      // Destroying the GameObject ends MainCoroutine's while loop and any running ProxyCoroutine
      // loop.
      if (MonoEngine)
      {
        MonoEngine.StopAllCoroutines();
        GameObject.Destroy(MonoEngine.gameObject);
      }
    }
    #endregion

    #region Private Set-up
    private void Initialize(bool testMode)
    {
      if (!testMode)
      {
        GameObject engineGO = new GameObject("MonoUtilityGameObject");
        MonoEngine = engineGO.AddComponent<MonoUtilityGameObject>();
        MonoEngine.OnApplicationFocusCallback = HandleOnApplicationFocusCallback;
      }
      monoServices = new Dictionary<DefaultMonoServices, IMonoUtilityService>();
      StartMainCoroutine();
    }
    #endregion

    #region Event Handlers

    private void HandleOnApplicationFocusCallback(bool focusStatus)
    {
      if (OnApplicationFocusEvent != null)
      {
        OnApplicationFocusEvent(focusStatus);
      }
    }
    #endregion

    #region Proxy for Services.

    public void RegisterForRepeatedCallback(Action callback, float interval)
    {
      ResolveCallbackServiceRef();
      callbackService.RegisterForRepeatedCallback(callback, interval);
    }

    public void UnregisterCallback(Action callback)
    {
      ResolveCallbackServiceRef();
      callbackService.UnregisterCallback(callback);
    }
    #endregion

    #region Utilities
    public void RunCoroutine(IEnumerator coroutine, float delay = 0f)
    {
      if (coroutine == null)
      {
        Debug.LogWarning("[ServiceUtility]MonoUtility.RunCoroutine | coroutine cannot be null.");
        return;
      }

      if (!MonoEngine)
      {
        Debug.LogWarning("[ServiceUtility]MonoUtility.RunCoroutine | MonoUtilityGameObject cannot be null.");
        return;
      }
      StartProxyCoroutine(new object[] { coroutine, delay });
    }
    #endregion

    #region Coroutine Starters.

    private void StartMainCoroutine()
    {
      if (MonoEngine)
      {
        MonoEngine.StartCoroutine(MainCoroutine());
      }
    }

    private void StartProxyCoroutine(object[] coroutineParams)
    {
      if (MonoEngine)
      {
        MonoEngine.StartCoroutine(ProxyCoroutine(coroutineParams));
      }
    }
    #endregion

    #region Service Resolvers

    private void ResolveCallbackServiceRef()
    {
      // Creates the service once and adds it to monoServices, so MainCoroutine starts updating it
      // on the next frame.
      if (callbackService == null)
      {
        callbackService = new CallbackService();
        monoServices.Add(DefaultMonoServices.CALLBACK_SERVICE, callbackService);
      }
    }
    #endregion

    #region Coroutines
    private IEnumerator MainCoroutine()
    {
      while (MonoEngine)
      {
        // Keyed by the DefaultMonoServices enum, so each service kind appears at most once.
        if (monoServices.Count > 0)
        {
          foreach (var monoService in monoServices)
          {
            // "MoveNext" call Forces update to execute just once per cycle.
            monoService.Value.Update(Time.deltaTime).MoveNext();
          }
        }
        yield return null;
      }
    }

    private IEnumerator ProxyCoroutine(object[] coroutineParams)
    {
      IEnumerator coroutine = (IEnumerator)coroutineParams[0];
      float delay = (float)coroutineParams[1];
      yield return new WaitForSeconds(delay);
      // Steps the caller's coroutine by hand, passing each yielded value back to Unity, so it
      // stops as soon as MonoEngine is destroyed even if the coroutine has more to run.
      while (MonoEngine && coroutine.MoveNext())
      {
        yield return coroutine.Current;
      }
    }

    #endregion
  }
}

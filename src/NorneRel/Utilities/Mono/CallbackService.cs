/*
 * Runs registered actions repeatedly, grouping them by interval so that each distinct interval has
 * one accumulated timer and one callback list. Registering first unregisters the callback, so each
 * callback sits under only one interval. Removing an interval's last callback drops its timer and
 * list. Update is fed the frame delta by its owner; it adds the delta to every timer, fires an
 * interval's callbacks once that timer reaches the interval, then resets the timer to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Utilities.Mono
{
  public class CallbackService : IMonoUtilityService
  {
    /// <summary>
    /// Seconds accumulated for each interval, keyed by the interval value itself.
    /// </summary>
    private Dictionary<float, float> timerPool;
    /// <summary>
    /// Reverse lookup from callback to interval, which lets UnregisterCallback find the right list.
    /// </summary>
    private Dictionary<Action, float> callbackRegistry;
    private Dictionary<float, List<Action>> intervalCallbackMapping;
    private List<float> intervalList;


    public CallbackService()
    {
      timerPool = new Dictionary<float, float>();
      callbackRegistry = new Dictionary<Action, float>();
      intervalCallbackMapping = new Dictionary<float, List<Action>>();
      intervalList = new List<float>();
    }

    public void RegisterForRepeatedCallback(Action callback, float interval)
    {
      UnregisterCallback(callback);
      callbackRegistry.Add(callback, interval);

      if (intervalCallbackMapping.ContainsKey(interval))
      {
        Debug.Log("Registering '" + callback.Method.Name + "' for repeated callbacks.");
        intervalCallbackMapping[interval].Add(callback);
      }
      else
      {
        Debug.Log("Registering new interval '" + interval + "' with '" + callback.Method.Name + "' for repeated callbacks.");
        intervalCallbackMapping.Add(interval, new List<Action>() { callback });
        intervalList.Add(interval);
        timerPool.Add(interval, 0f);
      }
    }

    public void UnregisterCallback(Action callback)
    {
      if (callbackRegistry.ContainsKey(callback))
      {
        float intervalFromRegister = callbackRegistry[callback];
        if (intervalCallbackMapping.ContainsKey(intervalFromRegister))
        {
          Debug.Log("Removing '" + callback.Method.Name + "' from list of associated callbacks for interval '" + intervalFromRegister + "'");
          intervalCallbackMapping[intervalFromRegister].Remove(callback);
          if (intervalCallbackMapping[intervalFromRegister].Count <= 0)
          {
            Debug.Log("Interval '" + intervalFromRegister + "' has no more associated callbacks. Removing it from registers.");
            intervalCallbackMapping.Remove(intervalFromRegister);
            intervalList.Remove(intervalFromRegister);
            timerPool.Remove(intervalFromRegister);
          }
        }

        Debug.Log("UnRegistering '" + callback.Method.Name + "' from callback register");
        callbackRegistry.Remove(callback);
      }
    }

    public IEnumerator Update(float deltaTime)
    {
      // Works on a copy so that callbacks can register or unregister during the loop, and the
      // ContainsKey checks skip intervals that a callback has removed in the meantime.
      var intervals = intervalList.ToArray();
      for (int i = 0; i < intervals.Length; i++)
      {
        float currInterval = intervals[i];
        if (!timerPool.ContainsKey(currInterval))
          continue;
        timerPool[currInterval] += deltaTime;
        // With a 0.5 interval and 0.2-second frames, the timer goes 0.2, 0.4, 0.6, fires on the
        // third frame and returns to 0, so the 0.1 overshoot is not carried over.
        if (timerPool[currInterval] >= currInterval)
        {
          var actions = intervalCallbackMapping[currInterval].ToArray();
          for (int j = 0; j < actions.Length; j++)
          {
            if (actions[j] != null)
              actions[j]();
          }
          // A callback may have unregistered the last member of its own interval, which removes
          // this timer.
          if (timerPool.ContainsKey(currInterval))
            timerPool[currInterval] = 0;
        }
      }

      // The single yield makes each MoveNext run the whole body exactly once.
      yield return null;
    }

    public void Dispose()
    {
      if (callbackRegistry != null)
      {
        callbackRegistry.Clear();
      }

      if (intervalCallbackMapping != null)
      {
        intervalCallbackMapping.Clear();
      }

      if (timerPool != null)
      {
        timerPool.Clear();
      }

      if (intervalList != null)
      {
        intervalList.Clear();
      }

      callbackRegistry = null;
      intervalCallbackMapping = null;
      timerPool = null;
      intervalList = null;
    }
  }
}

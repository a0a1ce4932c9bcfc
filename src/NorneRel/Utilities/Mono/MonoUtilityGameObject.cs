/*
 * Persists across scene loads, passes application focus changes to an optional callback, and stops
 * its coroutines when destroyed.
 */
using System;
using UnityEngine;

namespace NorneRel.Utilities.Mono
{
	public class MonoUtilityGameObject : MonoBehaviour
	{
		public Action<bool> OnApplicationFocusCallback;

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		private void OnApplicationFocus(bool focusStatus)
		{
			if(OnApplicationFocusCallback != null)
			{
				OnApplicationFocusCallback(focusStatus);
			}
		}

		private void OnDestroy()
		{
			StopAllCoroutines();
		}
	}
}

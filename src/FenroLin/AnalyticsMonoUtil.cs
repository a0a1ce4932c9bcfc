/*
 * A Unity component that forwards application focus, pause and quit messages to optional
 * callbacks, drives periodic MiteVan calls, and runs delayed coroutines. Update counts frame time
 * in two accumulators only once MiteVan.SessionStarted is true, and calls Commit(false) or Push
 * each time its own interval is passed. Execute hands a coroutine and a delay to a runner started
 * by name, which waits and then steps the coroutine itself.
 */
using UnityEngine;
using System;
using System.Collections;

namespace FenroLin
{
    public class AnalyticsMonoUtil : MonoBehaviour
	{
        public Action<bool> OnApplicationFocusCallback;
        public Action<bool> OnApplicationPauseCallback;
        public Action OnApplicationQuitCallback;

        void Awake()
        {
        }

        void OnApplicationFocus(bool focusStatus)
        {
            if(OnApplicationFocusCallback != null)
            {
                OnApplicationFocusCallback(focusStatus);
            }
        }

        void OnApplicationPause(bool paused)
        {
            if(OnApplicationPauseCallback != null)
            {
                OnApplicationPauseCallback(paused);
            }
        }

        void OnApplicationQuit()
        {
            if(OnApplicationQuitCallback != null)
            {
                OnApplicationQuitCallback();
            }
        }

        #region COMMIT
        private const float updateInterval = 0.5f; //How many seconds between each update call
        private float cacheEventsTrigger;
        private float processEventsTrigger;
        private const float fpsThresholdForCaching = 20f;
        private const float fpsThresholdForPosting = 20f;

        void Update()
        {
            // While no session has started, the accumulators stay where they are, so time before
            // the session does not count toward either interval.
            if(!MiteVan.SessionStarted) return;
            cacheEventsTrigger += Time.deltaTime;
            if(cacheEventsTrigger > MiteVan.CacheEventsInterval)
            {
                // Resetting to zero instead of subtracting the interval drops any overshoot. With
                // a 5 s interval and 0.3 s frames, the call fires at 5.1 s and the next count
                // starts again from 0.
                cacheEventsTrigger = 0.0f;
                MiteVan.Commit(false);    //every x seconds
            }
            processEventsTrigger += Time.deltaTime;
            if(processEventsTrigger > MiteVan.ProcessEventsInterval)
            {
                processEventsTrigger = 0.0f;
                MiteVan.Push();    //every x seconds
            }
        }
        #endregion COMMIT
        #region COROUTINE

        void OnDestroy()
        {
            StopAllCoroutines();
        }

        #endregion

        #region Miscellaneous
        //Schedule an operation by this amount with a coroutine
        public void Execute( IEnumerator coroutine, float delay = 0.0f )
		{
            if ( coroutine == null )
            {
                Debug.LogError( "CoroutineScheduler.Do | coroutine cannot be null." );
                return;
            }

            // The string form of StartCoroutine passes only a single argument, so the coroutine
            // and the delay are packed into one array.
            object[] coroutineParams = new object[] { coroutine, delay };

            // Stopping by name ends any runner that Execute started earlier, so a new call cancels
            // a still-pending one and only one scheduled coroutine runs at a time.
            StopCoroutine( "ExecuteCoroutine" );
            StartCoroutine( "ExecuteCoroutine", coroutineParams );
        }

        IEnumerator ExecuteCoroutine( object[] coroutineParams )
        {
            IEnumerator coroutine = ( IEnumerator )coroutineParams[ 0 ];
            if ( coroutine == null )
            {
                yield break;
			}

            float delay = ( float )coroutineParams[ 1 ];

            yield return new WaitForSeconds( delay );

            // Stepping the inner enumerator by hand and yielding its Current values lets its own
            // yields, such as waits, still take effect.
            while ( coroutine.MoveNext() )
            {
                yield return coroutine.Current;
            }
        }
        #endregion
    }
    
}

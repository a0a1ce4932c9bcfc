/*
 * Checks that two repeated callbacks registered on a MonoUtility fire at their 2 s and 3 s
 * intervals. Func1 stores its measured delay, rounded to whole seconds, and restarts its timer.
 * Func2 then checks both delays against the intervals.
 */
using UnityEngine;
using NorneRel.Utilities.Mono;

public class CallbackAddSuccessTest : MonoBehaviour
{
    private MonoUtility mono;

    private float func1Timer;
    private float func2Timer;

    private float func1Interval = 2f;
    private float func2Interval = 3f;

    private float actualDelayFunc1;
    private float actualDelayFunc2;

    private void Awake()
    {
        mono = new MonoUtility(false);
    }

	private void Start () 
    {
        func1Timer = Time.time;
        func2Timer = Time.time;

        mono.RegisterForRepeatedCallback(Func1, func1Interval);
        mono.RegisterForRepeatedCallback(Func2, func2Interval);
	}

    private void Func1()
    {
        // Rounding absorbs frame jitter, so a call at 2.02 s after the last one counts as 2.
        actualDelayFunc1 = Mathf.RoundToInt(Time.time - func1Timer);
        // Reset to the current time, so the next delay is measured from this call.
        func1Timer = Time.time;
    }

    private void Func2()
    {
        actualDelayFunc2 = Mathf.RoundToInt(Time.time - func2Timer);

        // At 3 s, Func1 has already fired at 2 s, so its stored delay is set; before that it would
        // still be 0.
        IntegrationTest.Assert(actualDelayFunc1 == func1Interval && actualDelayFunc2 == func2Interval);
        func2Timer = Time.time;
    }
}

/*
 * Checks that each callback fires once and then stops after unregistering itself on its first
 * call. Each callback stores the rounded seconds since Start in a counter. A third callback at 5 s
 * asserts the counters still hold 2 and 3.
 */
using UnityEngine;
using NorneRel.Utilities.Mono;

public class CallbackRemoveSuccessTest : MonoBehaviour 
{
    private MonoUtility mono;

    private float func1Timer;
    private float func2Timer;

    private float func1Interval = 2f;
    private float func2Interval = 3f;

    /// <summary>
    /// Starting at 1, which matches neither interval, makes the assertions fail if a callback never
    /// fires.
    /// </summary>
    private float func1CallCounter = 1;
    private float func2CallCounter = 1;

    private void Awake()
    {
        mono = new MonoUtility(false);
    }

    private void Start()
    {
        func1Timer = Time.time;
        func2Timer = Time.time;

        mono.RegisterForRepeatedCallback(Func1, func1Interval);
        mono.RegisterForRepeatedCallback(Func2, func2Interval);

        mono.RegisterForRepeatedCallback(() =>
        {
            // Runs at 5 s and passes only if both counters still hold their single-call values.
            IntegrationTest.Assert(func1CallCounter == func1Interval && func2CallCounter == func2Interval);
        },
            5.0f);
    }

    private void Func1()
    {
        mono.UnregisterCallback(Func1);
        func1CallCounter = Mathf.RoundToInt(Time.time - func1Timer);
        func1Timer--;
    }

    private void Func2()
    {
        mono.UnregisterCallback(Func2);
        func2CallCounter = Mathf.RoundToInt(Time.time - func2Timer);

        // This runs at 3 s, after Func1 has already run at 2 s and unregistered.
        IntegrationTest.Assert(func1CallCounter == func1Interval && func2CallCounter == func2Interval);
        func2Timer--;
    }
}

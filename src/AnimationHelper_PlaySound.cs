/*
 * Forwards sound requests by clip name to the AudioManager singleton, for both animation sounds
 * and environment sounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationHelper_PlaySound : MonoBehaviour {

    public Dictionary<string,int> runningNumber = new Dictionary<string, int>();

    public void PlaySound(string clip)
    {
        AudioManager.inst.PlayAnimationSound(clip);
    }

    public void PlayEnvironmentSound(string clip)
    {
        AudioManager.inst.PlayEnvironmentSound(clip);
    }

    public void PauseEnvironmentSound(string clip)
    {
        AudioManager.inst.PauseEnvironmentSound(clip);
    }

    public void ResumeEnvironmentSound(string clip)
    {
        AudioManager.inst.ResumeEnvironmentSound(clip);
    }

    public void StopEnvironmentSound(string clip)
    {
        AudioManager.inst.StopEnvironmentSound(clip);
    }

    /// <summary>
    /// Cycles through numbered clips for each base name: with stringParameter "hit" and
    /// intParameter 3, successive calls play "hit0", "hit1", "hit2" and then "hit0" again. Each
    /// name's counter lives in runningNumber and starts at 0 the first time that name is seen.
    /// intParameter must not be zero, because the modulo would throw.
    /// </summary>
    public void PlaySequenceSound(AnimationEvent animEvent)
    {
        if (!runningNumber.ContainsKey(animEvent.stringParameter))
        {
            runningNumber[animEvent.stringParameter] = 0;
        }

        AudioManager.inst.PlayAnimationSound(animEvent.stringParameter + runningNumber[animEvent.stringParameter]);

        runningNumber[animEvent.stringParameter]++;
        runningNumber[animEvent.stringParameter] = runningNumber[animEvent.stringParameter] % animEvent.intParameter;
    }
}

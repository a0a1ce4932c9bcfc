/*
 * Maps integer hashes to Sound objects and forwards play, pause, stop and volume fades to them,
 * with fades run as coroutines that change the volume once per frame. The lookup starts empty in
 * Awake, so a hash must be added before use; otherwise the indexer throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseSoundManager : MonoBehaviour
{
    protected Dictionary<int, Sound> soundsLookup;

    protected virtual void Awake()
    {
        soundsLookup = new Dictionary<int, Sound>();
    }

    public virtual void Play(int nameHash)
    {
        soundsLookup[nameHash].Play();
    }

    public virtual void Pause(int nameHash)
    {
        soundsLookup[nameHash].Pause();
    }

    public virtual void Stop(int nameHash)
    {
        soundsLookup[nameHash].Stop();
    }

    public virtual void FadeIn(int nameHash, float fadeSpeed)
    {
        soundsLookup[nameHash].Play();
        StartCoroutine(fadeInRoutine(nameHash, fadeSpeed));
    }

    public virtual void FadeOut(int nameHash, float fadeSpeed)
    {
        StartCoroutine(fadeOutRoutine(nameHash, fadeSpeed));
    }

    private System.Collections.IEnumerator fadeInRoutine(int nameHash, float fadeSpeed)
    {
        var sound = soundsLookup[nameHash];
        sound.source.volume = 0f;
        sound.Play();

        // Each pass applies one fade step, then yields so the next step runs on the next frame.
        while(sound.source.volume < 1f)
        {
            sound.UpdateFadeIn(fadeSpeed);
            yield return 0;
        }

        // Pins the final volume to exactly full, whatever the last step left.
        sound.source.volume = 1f;
    }

    private System.Collections.IEnumerator fadeOutRoutine(int nameHash, float fadeSpeed)
    {
        var sound = soundsLookup[nameHash];
        while (sound.source.volume > 0)
        {
            sound.UpdateFadeOut(fadeSpeed);
            yield return 0;
        }

        sound.source.volume = 0f;
        // Stop only after the volume reaches zero, so the sound fades out before it stops.
        sound.Stop();
    }
}

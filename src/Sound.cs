/*
 * Plays one of several clips on an assigned AudioSource, chosen at random or by index, and fades
 * its volume when the fade methods run each frame.
 */
using UnityEngine;

[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip[] clips;
    public AudioSource source;

    public Sound()
    {
    }

    public void Play()
    {
        // Integer Random.Range excludes the upper bound, giving 0 to Length-1; clips must be
        // non-empty.
        int randomIndex = Random.Range(0, clips.Length);
        Play(randomIndex);
    }

    public void Play(int index)
    {
        source.clip = clips[index];
        source.Play();
    }

    public void Pause()
    {
        source.Pause();
    }

    public void Stop()
    {
        source.Stop();
    }

    public bool IsPlaying
    {
        get
        {
            return source.isPlaying;
        }
    }

    public void UpdateFadeIn(float fadeSpeed)
    {
        // Changes volume by fadeSpeed per second, clamped to 0–1; fadeSpeed 0.5 takes silence to
        // full volume in 2 seconds.
        source.volume += Time.deltaTime * fadeSpeed;
        source.volume = Mathf.Clamp(source.volume, 0f, 1f);
    }

    public void UpdateFadeOut(float fadeSpeed)
    {
        source.volume -= Time.deltaTime * fadeSpeed;
        source.volume = Mathf.Clamp(source.volume, 0f, 1f);
    }
}

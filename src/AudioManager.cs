/*
 * Keeps one long-lived sound player that survives scene loads and plays sound effects, background
 * music and named environmental sounds. Awake indexes every serialized effect array into one
 * dictionary keyed by each entry's enum value, and indexes the animation clips by name. PlaySound
 * and PlayAnimationSound then hand a clip to PlaySfx, which reuses an idle AudioSource on the
 * holder object or adds a new one. Music uses one dedicated source: PlayBGM either switches at
 * once or starts a fade-out that plays the track stored in nextBGM when it ends. The shared field
 * t drives FadeInBGM, and callers set it to -1 to restart that fade from a silent lead-in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class BaseSFX {
    /// <summary>
    /// Also the key of animationSoundsLookup, so animation entries need distinct names.
    /// </summary>
    public string Name;
    public AudioClip Audio;
}

[System.Serializable]
public class AdventureSFX : BaseSFX {
    /// <summary>
    /// Cast to int to form this entry's key in allSounds.
    /// </summary>
    public ADVENTURE_SOUNDS SFXEnum;
}

public partial class AudioManager : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static AudioManager inst = null;

    /// <summary>
    /// Indexed by (int)BGM, so the array order must match the enum.
    /// </summary>
    public AudioClip[] bgm;

    [SoundFX(false)]
    public CommonSFX[] CommonSounds;
    [SoundFX(false)]
    public AdventureSFX[] AdventureSounds;
    [SoundFX(false)]
    public GameplaySFX[] GameplaySounds;
    [SoundFX(false)]
    public BoosterSFX[] BoosterSounds;
    [SoundFX(false)]
    public BossSFX[] BossSounds;
    [SoundFX(false)]
    public ComboSFX[] ComboSounds;
    
    public BaseSFX[] AnimationSounds;
    public List<BaseEnvSound> EnvironmentalSounds;

    public GameObject AudioSourceHolder;
    public AudioSource audioSourceBGM;

    /// <summary>
    /// One-shot sources reused by PlaySfx; the code here only adds to it.
    /// </summary>
    private List<AudioSource> audioList = new List<AudioSource>();
    /// <summary>
    /// True while FadeInBGM runs; it blocks SwicthBGM and a second fade-in.
    /// </summary>
    private bool isFadingBGM = false;

    /// <summary>
    /// Last requested track: PlayBGM skips a repeat, and FadeOut plays this track once its fade
    /// ends.
    /// </summary>
    private BGM nextBGM=BGM.NONE;

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so enum values must be distinct across all six
    /// categories.
    /// </summary>
    private Dictionary<int, BaseSFX> allSounds = new Dictionary<int, BaseSFX>();

    private static readonly GAMEPLAY_SOUNDS[] cubeCombineSounds = new []
    {
        GAMEPLAY_SOUNDS.CubeCombineVar01, 
        GAMEPLAY_SOUNDS.CubeCombineVar02, 
        GAMEPLAY_SOUNDS.CubeCombineVar03,
        GAMEPLAY_SOUNDS.CubeCombineVar04         
    };

    /// <summary>
    /// Combine variations already played in the current cycle of four.
    /// </summary>
    private List<int> playedeCombineSound;

    private Dictionary<string, AudioClip> animationSoundsLookup;

    void Awake() {
        inst = this;
        GameObject.DontDestroyOnLoad(this.gameObject);

        // A duplicate value throws here and ends Awake, so the later arrays and the animation
        // lookup stay unfilled.
        foreach (CommonSFX sfx in CommonSounds) {
        	allSounds.Add((int)sfx.SFXEnum, sfx);
        }

        foreach (AdventureSFX sfx in AdventureSounds) {
        	allSounds.Add((int)sfx.SFXEnum, sfx);
        }

        foreach (GameplaySFX sfx in GameplaySounds) {
        	allSounds.Add((int)sfx.SFXEnum, sfx);
        }

        foreach (BoosterSFX sfx in BoosterSounds) {
        	allSounds.Add((int)sfx.SFXEnum, sfx);
        }

        foreach (BossSFX sfx in BossSounds) {
        	allSounds.Add((int)sfx.SFXEnum, sfx);
        }

        foreach (ComboSFX sfx in ComboSounds) {
        	allSounds.Add((int)sfx.SFXEnum, sfx);
        }

        playedeCombineSound = new List<int>();

        animationSoundsLookup = new Dictionary<string, AudioClip>();
        foreach (BaseSFX sfx in AnimationSounds)
        {
            // Entries without a clip are skipped; a duplicate name still throws.
            if (sfx.Audio == null) continue;
            animationSoundsLookup.Add(sfx.Name, sfx.Audio);
        }
    }

    /// <summary>
    /// Unknown ids and entries without a clip are ignored without any log.
    /// </summary>
    public void PlaySound(int soundID, float delay=0f)
    {
        BaseSFX sfx;
        if (allSounds.TryGetValue(soundID, out sfx))
        {
            if (sfx.Audio != null) PlaySfx(sfx.Audio, delay);
        }
    }

    public void PlayEnvironmentSound(string clipName)
    {
        // Find returns the first entry with that name; a miss is logged and nothing plays.
        BaseEnvSound sfx = EnvironmentalSounds.Find(x => x.Name == clipName);
        if (sfx == null) { Debug.LogError("error in PlayEnvironmentSound - invalid audio clip name: " + clipName); return; }
        sfx.envSound.PlaySoundEvent();
    } 

    public void PauseEnvironmentSound(string clipName)
    {
        BaseEnvSound sfx = EnvironmentalSounds.Find(x => x.Name == clipName);
        if (sfx == null) { Debug.LogError("error in PlayEnvironmentSound - invalid audio clip name: " + clipName); return; }
        sfx.envSound.PauseSoundEvent();
    }

    public void ResumeEnvironmentSound(string clipName)
    {
        BaseEnvSound sfx = EnvironmentalSounds.Find(x => x.Name == clipName);
        if (sfx == null) { Debug.LogError("error in PlayEnvironmentSound - invalid audio clip name: " + clipName); return; }
        sfx.envSound.ResumeSoundEvent();
    }

    public void StopEnvironmentSound(string clipName)
    {
        BaseEnvSound sfx = EnvironmentalSounds.Find(x => x.Name == clipName);
        if (sfx == null) { Debug.LogError("error in PlayEnvironmentSound - invalid audio clip name: " + clipName); return; }
        sfx.envSound.StopSoundEvent();
    }

    public void PlayAnimationSound(string clipName)
    {
        AudioClip sfx;
        if (animationSoundsLookup.TryGetValue(clipName, out sfx)) 
        { 
            PlaySfx(sfx, 0);
        } 
        else 
        {
            Debug.LogError("error in PlayAnimationSound - invalid audio clip name: " + clipName);
        }
    }

    /// <summary>
    /// Plays each of the four variations once per cycle in random order, retrying by recursion
    /// until the random pick is unplayed. With three already played, each retry has a 1 in 4
    /// chance. Random.Range(0,4) on ints returns 0 to 3.
    /// </summary>
    public void PlayCubeCombineSound() {
        if (playedeCombineSound.Count < 4) 
        {
            int randVariation = Random.Range(0,4);                
            int newCombineSound = (int)cubeCombineSounds[randVariation];

            if (playedeCombineSound.Exists(s => s == newCombineSound)) { 
                PlayCubeCombineSound();
            }
            else {
                PlaySound(newCombineSound);
                playedeCombineSound.Add(newCombineSound);
            }
        }
        else 
        {
            // Once all four have played, the list is cleared and the call repeats to start a new
            // cycle.
            playedeCombineSound = new List<int>();
            PlayCubeCombineSound();
        }
    }   

    private void PlaySfx(AudioClip clip, float delay) {
        // Reuses the first source that is not playing; sources are added only when all are busy.
        AudioSource audioSource = audioList.Find(m => m.isPlaying == false);
        if(audioSource == null){
            audioSource = AudioSourceHolder.AddComponent<AudioSource>();
            audioList.Add(audioSource);
        }
        audioSource.clip = clip;
        audioSource.loop = false;

        // Volume follows soundOn at play time; without GameSetting a reused source keeps its old
        // volume.
        if (GameSetting.inst != null)
        	audioSource.volume = GameSetting.inst.soundOn?1:0;
        
        if (delay>0f) audioSource.PlayDelayed(delay);
        else audioSource.Play();
    }

    /// <summary>
    /// Does nothing on a disabled or already playing source, leaving the clip unchanged.
    /// </summary>
    private void Play(AudioSource audioSource, AudioClip clip, bool loop) {
        if(audioSource != null && audioSource.enabled == true && !audioSource.isPlaying) {
            audioSource.clip = clip;
            audioSource.loop = loop;
            audioSource.volume = 1;
            if(audioSource.enabled == true) {
                audioSource.Play();
            }
        }   
    }

    public void UpdatePosition(){
        // Moves x and y from the camera position by half the screen size in pixels and keeps the
        // camera's z.
        this.transform.position = new Vector3(Camera.main.transform.position.x+Screen.width/2.0f , Camera.main.transform.position.y+Screen.height/2.0f,Camera.main.transform.position.z);
    }

    public void PlayBGM(BGM id, bool toFade = true) {
            // A repeated id is ignored. When FadeOutBGM starts a fade it returns true, and the new
            // track waits for the coroutine, which reads the id stored in nextBGM below.
            if(nextBGM != id)
                if (!toFade || (toFade && !FadeOutBGM()))
                {

                    // Needed because Play refuses a source that is still playing.
                    audioSourceBGM.Stop();
                    audioSourceBGM.volume = 1;
                        Play(audioSourceBGM, bgm[(int)id], true);

                    audioSourceBGM.volume = GameSetting.inst.musicOn ? 1 : 0;
                }
        nextBGM = id;
    }

    /// <summary>
    /// Fades only music at full volume that is playing; muted or partly faded music returns false.
    /// Clearing nextBGM makes the fade end in silence unless PlayBGM sets a new id afterwards.
    /// </summary>
    public bool FadeOutBGM() {

        nextBGM = BGM.NONE;

        if (audioSourceBGM != null && audioSourceBGM.volume == 1 && audioSourceBGM.isPlaying)
        {
    		StartCoroutine(FadeOut(audioSourceBGM));
            return true;
        }

        return false;
    }

    IEnumerator FadeOut(AudioSource audioSource) {
	    float t = 0;
	     while (audioSource.volume > 0) {
	        // At 0.7 per second t reaches 1 after about 1.43 s; each frame removes a t² share of
	        // the remaining volume, and at t 0.7 that share is about half.
	        t += Time.deltaTime*0.7f;
				if (t< 1) {
	            audioSource.volume = Mathf.Lerp(audioSource.volume, 0, t*t);
	        } else {
	            audioSource.volume = 0;
	            t = 1;
	        }
	        yield return 0;
	     }

		audioSource.Stop();
		// Full volume is restored after stopping so the next track starts at full volume before
		// the music setting is applied.
		audioSource.volume = 1;

        if (nextBGM != BGM.NONE) 
        {
        	Play(audioSource, bgm[(int)nextBGM], true);
	    	if(audioSource == audioSourceBGM)
					audioSource.volume = GameSetting.inst.musicOn ? 1 : 0;
        }
    }

    void OnApplicationPause(bool pause) {
        
        if (GameSetting.inst != null) 
        {
            if(pause) 
            {
                // Muting on pause; resume brings the music back by fading in.
                audioSourceBGM.volume = 0;
                Debug.Log("pause");
            } 
            else 
            {
                Debug.Log("resume");
                if (isFadingBGM == false)
                {
                    // Starting at -1 gives about 2 s of silence, since t rises by 0.5 per second,
                    // and then a 2 s rise.
                    t = -1;
                    isFadingBGM = true;
                    StartCoroutine(FadeInBGM());
                }
                else
                    t = -1;
            }
        }
    }

    public void StartFadeInBGM()
    {

        // Starts a fade only from silence; otherwise resetting t restarts a running fade from its
        // silent lead-in.
        if (isFadingBGM == false && audioSourceBGM.volume == 0)
        {
            t = -1;
            isFadingBGM = true;
            StartCoroutine(FadeInBGM());
        } else {
            t = -1;
        }
    }

    public void PauseBGM(){
        // Mutes only when music is on.
        if(GameSetting.inst.musicOn)
            audioSourceBGM.volume = 0;
    }

    public void SwicthBGM(bool isOn) {
     	// Ignored while a fade-in runs, so the fade sets the volume instead.
     	if (isFadingBGM == false)
        {

            if (isOn)
            {
                audioSourceBGM.volume = 1;
            }
            else
            {
                audioSourceBGM.volume = 0;
            }
        }
    }

    public void SwitchSFX(bool isOn) {
        // Affects only environmental sounds; one-shot effects read soundOn each time they play.
        foreach (BaseEnvSound sfx in EnvironmentalSounds)
        {
            if (isOn) sfx.envSound.TurnOn();
            else sfx.envSound.TurnOff();
        }
    }

    /// <summary>
    /// Shared by FadeInBGM, OnApplicationPause and StartFadeInBGM.
    /// </summary>
    float t = 0;
    IEnumerator FadeInBGM()
    {
        audioSourceBGM.volume = 0.001f;
        // While music is on, the volume is t², so t 0.5 gives 0.25. Negative t holds silence, and
        // at t 1 the volume is set to 1 or 0 from musicOn.
        while (t < 1)
        {
            t += Time.deltaTime * 0.5f;
            if (t < 0)
            {
                audioSourceBGM.volume = 0;
            }
            else
            {
                if (t < 1)
                {

                    if(GameSetting.inst.musicOn)
                        audioSourceBGM.volume = Mathf.Lerp(0, 1, t*t);
                    else
                        audioSourceBGM.volume = 0;
                }
                else
                {
                    if (GameSetting.inst.musicOn)
                        audioSourceBGM.volume = 1;
                    else
                        audioSourceBGM.volume = 0;
                }
            }
            yield return 0;
        }

        isFadingBGM = false;
    }
    
}

/*
 * Plays an AudioSource's sound and sets its volume each frame to a fade level times a distance
 * factor. Start registers a name/component pair in AudioManager.inst's list, and OnDestroy removes
 * it. Start can also scale maxDistance by the x scale of the object tagged Map. TurnOn and TurnOff
 * ramp the fade level up or down. The sound-event methods drive playback, and PlaySoundEvent picks
 * one clip at random.
 */
using UnityEngine;
using System.Collections;

public class EnvironmentalSound : MonoBehaviour
{
	private BaseEnvSound package;
	
	#region Public Variables

	[Header("3D Sound Stereo Mode")]
	[SerializeField]bool StereoSupport;

	[Header("Optional For AnimationEvent")]
	[SerializeField]string Name;
	[SerializeField]AudioClip[] variations;
	protected AudioSource audioSource;

	[Header("(Map Only)Check this once per object")]
	[SerializeField]bool ScaleDistance = true;

	[Header("Use this to adjust sound distance at runtime")]
	[SerializeField]bool StopScalingDistance;

	float fadeVolume = 0f;
	float distanceModifier = 0f;

	float cacheDistance = 0f;

	#endregion
	
	
	#region Private Variables
	Transform mapObject = null;
	#endregion
	
	
	#region MonoBehaviour Methods
	
	void Start()
	{
		audioSource = GetComponent<AudioSource>();

		package = new BaseEnvSound();
		package.Name = Name;
		package.envSound = this;

		if(ScaleDistance)
		{
			mapObject = GameObject.FindGameObjectWithTag("Map").transform;

			// Keeps the unscaled base distance: for example, maxDistance 20 on a map scaled 2
			// becomes 40.
			cacheDistance = audioSource.maxDistance;
			UpdateDistance();
		}

		AudioManager.inst.EnvironmentalSounds.Add(package);

		// With no GameSetting instance, the sound starts at full volume.
		if(GameSetting.inst != null)
		{
			if (GameSetting.inst.soundOn) { fadeVolume = 1f; } else { fadeVolume = 0f; }
		}
		else
		{
			fadeVolume = 1f;
		}

		if(StereoSupport)
		{
			// This makes playback fully 2D, so Update applies the distance falloff itself.
			audioSource.spatialBlend = 0f;
		}

		

		_initialized = true;
	}
	

	
	void OnStateChange()
	{

	}

	void OnDestroy()
	{
		AudioManager.inst.EnvironmentalSounds.Remove(package);
	}

	bool _initialized = false;

	void OnValidate()
	{
		// Ignores inspector edits made before Start has run.
		if(!_initialized) return;

		if(ScaleDistance && !StopScalingDistance)
		{
			mapObject = GameObject.FindGameObjectWithTag("Map").transform;

			audioSource =  GetComponent<AudioSource>();
			// Divides the current map scale back out, so that Update's rescaling keeps the edited
			// distance.
			cacheDistance = audioSource.maxDistance / mapObject.localScale.x;	
		}
	}
	
	void Update()
	{
		if(Main.doUpdateLayout && ScaleDistance && !StopScalingDistance)
		{
			UpdateDistance();
		}

		if(StereoSupport)
		{
			// Linear falloff: with maxDistance 40, a distance of 10 gives 0.75, and any distance
			// beyond 40 gives 0.
			distanceModifier = Mathf.Max(0f,audioSource.maxDistance - GetDistanceToListener()) / audioSource.maxDistance;
		}
		else
		{
			distanceModifier = 1f;
		}

		audioSource.volume = fadeVolume * distanceModifier;
	}

    float GetDistanceToListener()
    {
        return Vector3.Distance(AudioManager.inst.transform.position, this.transform.position);
    }

    void UpdateDistance()
	{
		audioSource.maxDistance = cacheDistance * mapObject.localScale.x;
	}


	#endregion
	
	// Private methods
	#region Coroutine Methods
	
	IEnumerator TurnOnCoroutine()
	{
		float t = 0f;

		// t grows by frame time, so the ramp lasts about one second and then snaps to exactly 1.
		while(t < 1f)
		{
			fadeVolume = MathUtils.Linear(0f,1f,t);
			t += Time.deltaTime;

			yield return null;
		}

		fadeVolume = 1f;

		yield return null;
	}

	IEnumerator TurnOffCoroutine()
	{
		float t = 0f;

		// This is the same one-second ramp, but it ends at exactly 0.
		while(t < 1f)
		{
			fadeVolume = MathUtils.Linear(1f,0f,t);
			t += Time.deltaTime;

			yield return null;
		}

		fadeVolume = 0f;

		yield return null;
	}
	#endregion
	
	// Public Methods
	#region Public
	
	public void TurnOn()
	{
		StartCoroutine(TurnOnCoroutine());
	}

	public void TurnOff()
	{
		StartCoroutine(TurnOffCoroutine());
	}

	#endregion
	
	#region External methods

	public void PlaySoundEvent()
	{
		// Random.Range with ints excludes the upper bound, so any clip can be picked; the array
		// needs at least one clip.
		audioSource.clip = variations[Random.Range(0,variations.Length)];
		audioSource.Play();
	}

	public void PauseSoundEvent()
	{
		audioSource.Pause();
	}

	public void ResumeSoundEvent()
	{
		audioSource.UnPause();
	}

	public void StopSoundEvent()
	{
		audioSource.Stop();
	}
	#endregion
	
}

// Stand-in for the Unity engine: audio sources and clips, particle systems (no sound or particles are made).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	/// <summary>Plays for its clip's length in real time (the clips here are empty placeholders, so a one-shot ends at
	/// once); a looping source plays until stopped.</summary>
	public sealed class AudioSource : Behaviour
	{
		bool started, paused;
		float startAt, pausedAt;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public float maxDistance { get; set; } = 500f;
		public bool isPlaying
		{
			get
			{
				if (!started || paused) return false;
				if (loop) return true;
				return Time.realtimeSinceStartup < startAt + (clip == null ? 0f : clip.length);
			}
		}
		public void Play() { PlayDelayed(0f); }
		/// <summary>Counts as playing from the call, as Unity reports a scheduled source.</summary>
		public void PlayDelayed(float delay) { started = clip != null; paused = false; startAt = Time.realtimeSinceStartup + delay; }
		public void Stop() { started = paused = false; }
		public void Pause() { if (isPlaying) { paused = true; pausedAt = Time.realtimeSinceStartup; } }
		public void UnPause() { if (paused) { paused = false; startAt += Time.realtimeSinceStartup - pausedAt; } }
	}

	/// <summary>There are no particles (their art is not here): a system that is played has finished at once.</summary>
	public sealed class ParticleSystem : Component
	{
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float gravityModifier { get; set; }
		public Color startColor { get; set; } = Color.white;
		public bool playOnAwake { get; set; } = true;
		public bool isStopped { get { return true; } }
		public bool IsAlive() { return false; }
		public void Play() { }
		public void Stop() { }
	}
}

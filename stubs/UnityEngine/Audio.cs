// Plain stand-in for Unity's audio types (AudioSource, AudioClip, AudioListener): no sound is made.
// A source keeps what is set on it and plays for its clip's length in real time (Time.realtimeSinceStartup).
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		float clipLength;

		public float length { get { return clipLength; } }

		// For the host's part: a blank clip with a name and a length in seconds.
		public static AudioClip Create(string name, float length)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.clipLength = length;
			return clip;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		bool looping;
		// Playback, which a copy made by Instantiate does not take over.
		[NonSerialized] bool playing;
		[NonSerialized] bool paused;
		[NonSerialized] float startedAt;	// realtimeSinceStartup at the clip's start
		[NonSerialized] float pausedAt;		// position kept by Pause
		[NonSerialized] float oneShotsEnd;	// when the last PlayOneShot ends

		public AudioClip clip;
		public float volume = 1f;
		public float rolloffFactor = 1f;
		public bool ignoreListenerVolume;

		static float Now { get { return Time.realtimeSinceStartup; } }

		float ClipLength { get { return clip ? clip.length : 0f; } }

		// Seconds into the clip, wrapped when looping.
		float Position
		{
			get
			{
				float p = Now - startedAt;
				return looping && ClipLength > 0f ? p % ClipLength : p;
			}
		}

		bool ClipPlaying { get { return playing && (looping || Now - startedAt < ClipLength); } }

		// Switching looping off lets the current round finish.
		public bool loop
		{
			get { return looping; }
			set
			{
				if (ClipPlaying) startedAt = Now - Position;
				else playing = false;
				looping = value;
			}
		}

		public bool isPlaying { get { return ClipPlaying || Now < oneShotsEnd; } }

		// Resumes where Pause left off, else starts the clip from the beginning.
		public void Play()
		{
			if (!clip) return;
			startedAt = Now - (paused ? pausedAt : 0f);
			playing = true;
			paused = false;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			oneShotsEnd = 0f;
		}

		public void Pause()
		{
			if (ClipPlaying)
			{
				pausedAt = Position;
				paused = true;
			}
			playing = false;
			oneShotsEnd = 0f;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip) oneShotsEnd = Math.Max(oneShotsEnd, Now + clip.length);
		}
	}
}

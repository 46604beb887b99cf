// Plain stand-in for Unity's animation types (Animation, AnimationState, AnimationClip, WrapMode):
// no pose is computed. A state keeps what is set on it, and plays for its clip's length in game time (Time.time).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

	public class AnimationClip : Object
	{
		float clipLength;

		public float length { get { return clipLength; } }

		// For the host's part: a clip with a name and a length in seconds (no curves).
		public static AnimationClip Create(string name, float length)
		{
			AnimationClip clip = new AnimationClip();
			clip.name = name;
			clip.clipLength = length;
			return clip;
		}
	}

	public class AnimationState
	{
		readonly string stateName;
		readonly AnimationClip stateClip;
		bool isEnabled;
		float stateSpeed = 1f;
		float timeAt;		// time at the moment stamp
		float stamp;		// Time.time when timeAt was taken
		internal bool playing;

		public WrapMode wrapMode = WrapMode.Default;
		public int layer;

		internal AnimationState(string name, AnimationClip clip)
		{
			stateName = name;
			stateClip = clip;
		}

		public string name { get { return stateName; } }
		public AnimationClip clip { get { return stateClip; } }
		public float length { get { return stateClip ? stateClip.length : 0f; } }

		bool Running { get { return playing && isEnabled; } }

		// Rebased on each change, so the time runs on from where it was.
		void Rebase()
		{
			timeAt = time;
			stamp = Time.time;
		}

		public float time
		{
			get { return Running ? timeAt + (Time.time - stamp) * stateSpeed : timeAt; }
			set
			{
				timeAt = value;
				stamp = Time.time;
			}
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public float speed
		{
			get { return stateSpeed; }
			set
			{
				Rebase();
				stateSpeed = value;
			}
		}

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				Rebase();
				isEnabled = value;
			}
		}

		// A looping state plays until stopped; the others until their time leaves the clip.
		internal bool IsPlaying
		{
			get
			{
				if (!Running) return false;
				if (wrapMode == WrapMode.Loop) return true;
				float t = time;
				return stateSpeed >= 0f ? t < length : t > 0f;
			}
		}

		internal void Start()
		{
			if (!IsPlaying) time = 0f;
			playing = true;
			enabled = true;
		}

		internal void Stop()
		{
			playing = false;
			isEnabled = false;
			time = 0f;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		AnimationClip defaultClip;
		AnimationClip[] clips = new AnimationClip[0];
		string[] names = new string[0];
		// Built from the clips; a copy made by Instantiate builds its own, as Unity's states are not copied.
		[NonSerialized] List<AnimationState> states;

		List<AnimationState> States
		{
			get
			{
				if (states == null)
				{
					states = new List<AnimationState>();
					for (int i = 0; i < clips.Length; i++) states.Add(new AnimationState(names[i], clips[i]));
				}
				return states;
			}
		}

		// Setting the default clip also gives it a state.
		public AnimationClip clip
		{
			get { return defaultClip; }
			set
			{
				defaultClip = value;
				if (value && this[value.name] == null) AddClip(value, value.name);
			}
		}

		// For the host's part, as in Unity: a clip played under the given name.
		public void AddClip(AnimationClip clip, string newName)
		{
			int n = clips.Length;
			Array.Resize(ref clips, n + 1);
			Array.Resize(ref names, n + 1);
			clips[n] = clip;
			names[n] = newName;
			if (states != null) states.Add(new AnimationState(newName, clip));
		}

		// The state of that name, or null when the animation has no such clip.
		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in States) if (s.name == name) return s;
				return null;
			}
		}

		public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

		public bool Play()
		{
			foreach (AnimationState s in States) if (s.clip == defaultClip && defaultClip) return Play(s.name);
			return false;
		}

		// Other states stop; the state played does not rewind if it is already playing.
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null) return false;
			foreach (AnimationState s in States) if (s != state && s.playing) s.Stop();
			state.Start();
			return true;
		}

		// Without blending, a cross-fade is a play.
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public void Stop()
		{
			foreach (AnimationState s in States) s.Stop();
		}

		public void Sample() {}
	}
}

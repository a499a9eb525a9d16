// Stand-in for the Unity engine: Animation, AnimationState, AnimationClip and WrapMode (states are kept; nothing moves).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public class AnimationClip : Object
	{
		public float frameRate = 30f;
		public float length;
	}

	[Serializable]
	public class AnimationState
	{
		public string name;
		public float time;
		public float speed = 1f;
		public float length;
		public bool enabled;
	}

	public class Animation : Behaviour
	{
		// A list of serializable states, so Instantiate gives the copy its own states.
		List<AnimationState> states = new List<AnimationState>();

		// A blank clip stands in for the missing art until a view gives one.
		public AnimationClip clip = new AnimationClip { name = "Take 001" };
		public WrapMode wrapMode;

		public bool isPlaying { get; private set; }

		// A state for any name, sized from the clip of that name.
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state = states.Find(s => s.name == name);
				if (state == null)
				{
					state = new AnimationState();
					state.name = name;
					if (clip != null && clip.name == name)
						state.length = clip.length;
					states.Add(state);
				}
				return state;
			}
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public bool Play(string animation)
		{
			foreach (AnimationState s in states)
				s.enabled = false;
			AnimationState state = this[animation];
			state.enabled = true;
			state.time = 0f;
			isPlaying = true;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in states)
			{
				s.enabled = false;
				s.time = 0f;
			}
			isPlaying = false;
		}

		public void Sample()
		{
		}
	}
}

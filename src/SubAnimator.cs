/*
 * Plays named frame ranges of one clip on an Animation component, advancing playback time itself
 * while the AnimationState speed is held at 0. play finds the entry by name, collects that entry's
 * triggers sorted by frame, and converts the range to seconds. externalUpdate, called from Update
 * when updateSelf is set, advances time by Speed and fires the triggers it passes. At the range
 * end it loops, switches to a preferred or random linked animation, or falls back to the default
 * idle. Triggers either post a Fabric sound event or send a message to a target object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SubAnimator : MonoBehaviour {

	[SerializeField]
	public Animation AnimationRef;
	/// <summary>
	/// Null after a play call finds no entry with that name; externalUpdate then logs an error and
	/// does nothing.
	/// </summary>
	public SubAnimation CurrentAnimation;
	private AnimationState CurrentAnimationState;
	
	[System.Serializable]
	public class SubAnimation
	{
		[SerializeField]
		public string Name = string.Empty;
		[SerializeField]
		public int Start = 0;
		[SerializeField]
		public int End = 30;
		[SerializeField]
		public float Speed = 1.0f;
		[SerializeField]
		public string LinkedAnimations = string.Empty;
		
		/// <summary>
		/// Filled in Start from the comma-separated LinkedAnimations and left null when that string
		/// is empty; any spaces stay part of the names.
		/// </summary>
		public string[] SplitNames;
		
		/// <summary>
		/// When non-empty, this name is used instead of a random pick from SplitNames once the
		/// range ends.
		/// </summary>
		public string preferredLinkedAnimation = string.Empty;
	}

	private SubAnimation LastAnimation;
	
	[SerializeField]
	public List<SubAnimation> AnimationList = new List<SubAnimation>();		
	
	[System.Serializable]
	public class AnimationTrigger
	{
		public enum TriggerType
		{
			Method,
			Sound
		}
		
		[SerializeField]
		public TriggerType Type;
		[SerializeField]
		public int Frame;
		[SerializeField]
		public GameObject Target;
		[SerializeField]
		public string AnimationName = string.Empty;
		[SerializeField]
		public string Name = "AnimationTrigger";
	}
	
	/// <summary>
	/// Orders triggers by ascending Frame; equal frames compare as 0, so the unstable List.Sort may
	/// leave them in any order.
	/// </summary>
	public class TriggerComparer : IComparer<AnimationTrigger>
	{
		public int Compare(AnimationTrigger x, AnimationTrigger y)
		{
			if (x.Frame == y.Frame)
			{
				return 0;
			}
			
			if (x.Frame > y.Frame)
			{
				return 1;
			}
			
			return -1;
		}
	}
	
	[SerializeField]
	public List<AnimationTrigger> AnimationTriggers = new List<AnimationTrigger>();
	/// <summary>
	/// Triggers for CurrentAnimation only, sorted by frame and rebuilt by each successful play;
	/// curTriggerIdx is the first one not yet fired.
	/// </summary>
	public List<AnimationTrigger> curAnimationTriggers = new List<AnimationTrigger>();
	private int curTriggerIdx = 0;
	
	private string AnimationRefName = string.Empty;
	/// <summary>
	/// Range bounds in clip seconds are the frame number divided by frameRate; for example, End 30
	/// at 30 fps gives 1.0.
	/// </summary>
	private float StartTime;
	private float EndTime;
	private bool Looping;
	private bool IsInterruptible = true;
	private string defaultIdle = string.Empty;
	/// <summary>
	/// Incremented on each loop wrap, reset to 0 by play, and set to 1 when a non-looping range
	/// finishes.
	/// </summary>
	public int PlayCount = 0;
	
	public bool LockFPS = false;
	public int LockedFPS = 30;
	
	/// <summary>
	/// Unrounded playback time; the AnimationState time can differ from it when LockFPS rounds.
	/// </summary>
	private float PlaybackT;
	
	public bool PlayOnStart = false;
	public string StartAnimationName = string.Empty;
	public bool StartAnimationLoops = false;
	public bool StartAnimationInterruptible = true;
	
	public bool verbose = false;
	private Fabric.EventManager SoundEventMgr;
	public bool updateSelf = true;
	
	/// <summary>
	/// Shared by all instances and created by the first Awake.
	/// </summary>
	private static Notify notify = null;
	
	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
	}
	
	// Use this for initialization
	void Start () {
		
		foreach (SubAnimation anim in AnimationList)
		{
			if (anim.LinkedAnimations != string.Empty)
			{
				anim.SplitNames = anim.LinkedAnimations.Split(new char[]{','});
				
				if (anim.SplitNames.Length == 0)
				{
					anim.SplitNames = new string[]{anim.LinkedAnimations};
				}
			}
		}	
		
		if (PlayOnStart)
		{
			play(StartAnimationName, StartAnimationLoops, StartAnimationInterruptible);
		}
		
		SoundEventMgr = Fabric.EventManager.Instance;
	}
	
	// Update is called once per frame
	void Update () 
	{	
		if (updateSelf)
		{
			externalUpdate(Time.deltaTime);
		}		
	}
	
	// Call this only if you are not letting the animator update itself
	public void externalUpdate(float deltaTime)
	{
		if (CurrentAnimation == null)
		{
			string lastName = "null";
			if (LastAnimation != null) lastName = LastAnimation.Name;
			notify.Error("SubAnimator.cs > Update(): CurrentAnimation is null! Last animation was [" + lastName + "]");
			return;
		}
		
		float prevT = PlaybackT;
		int firedIdx = curTriggerIdx;
		float newT = PlaybackT;
		// Speed scales elapsed time: 0.016 s at Speed 2 advances 0.032 s.
		newT += deltaTime*CurrentAnimation.Speed;
		
		if (newT >= EndTime)
		{
			string linkedAnimation = string.Empty;
			bool defaultingToIdle = false;
			
			// Having somewhere to go next turns looping off, so the range finishes and hands over.
			if (CurrentAnimation.preferredLinkedAnimation != string.Empty || (CurrentAnimation.SplitNames != null && CurrentAnimation.SplitNames.Length != 0))
			{
				if (CurrentAnimation.preferredLinkedAnimation != string.Empty)
				{
					linkedAnimation = CurrentAnimation.preferredLinkedAnimation;
				}
				else
				{
					// The integer Random.Range excludes its upper bound, so every entry of
					// SplitNames can be picked.
					int idx = Random.Range(0, CurrentAnimation.SplitNames.Length);
					linkedAnimation = CurrentAnimation.SplitNames[idx];
				}
		
				Looping = false;
			}
			
			if (Looping)
			{
				float extraT = 0.0f;
				if (newT > EndTime)
				{
					extraT = newT - EndTime;
				}
				
				// The overshoot carries into the next pass: with StartTime 0, EndTime 1.0 and newT
				// 1.05, playback resumes at 0.05.
				newT = StartTime + extraT; 
				PlayCount ++;
				curTriggerIdx = 0;
			}
			else
			{
				newT = EndTime;
				PlayCount = 1;
				// Later updates stay at EndTime and re-enter this branch with firedIdx equal to
				// the count, so no trigger fires again.
				curTriggerIdx = curAnimationTriggers.Count;
				
				if (linkedAnimation == string.Empty && defaultIdle != string.Empty)
				{
					linkedAnimation = defaultIdle;
					defaultingToIdle = true;
				}
			}				

			PlaybackT = newT;
	
			// Triggers of this pass up to and including the End frame that have not fired yet
			// fire here.
			for (int i = 0; i < curAnimationTriggers.Count; i ++)
			{
				AnimationTrigger trigger = curAnimationTriggers[i];
				float triggerT = trigger.Frame/AnimationRef.clip.frameRate;
		
				// In the looping case curTriggerIdx has already been reset, but firedIdx, captured
				// earlier, stops triggers that already fired in this pass from firing twice.
				if (i >= firedIdx && triggerT >= StartTime && triggerT <= EndTime)
				{
					_applyTrigger(trigger);
				}
			}	
			
			float forceT = newT;
			if (LockFPS)
			{
				// Example: newT 0.51 at LockedFPS 30 rounds to frame 15, which is time 0.5.
				int frame = Mathf.RoundToInt(newT*LockedFPS);
				forceT = (float)frame/(float)LockedFPS;
			}
					
			if (AnimationRef.clip != null && CurrentAnimationState != null)
			{
				CurrentAnimationState.time = forceT;
			}
			
			
			if (linkedAnimation != string.Empty)
			{
				if (verbose)
				{
							
				}
				
				// play resets the range, the triggers and the state time to the new StartTime; an
				// unknown name leaves CurrentAnimation null, so the next update logs an error.
				play(linkedAnimation, defaultingToIdle);
			}
		}
		else
		{
			// Check for all triggered animation events between now and the last update
			for (int i = curTriggerIdx; i < curAnimationTriggers.Count; i ++)
			{
				AnimationTrigger trigger = curAnimationTriggers[i];
				
				float triggerT = trigger.Frame/AnimationRef.clip.frameRate;
				// Fires triggers not yet fired whose time lies in [StartTime, newT]. Sorted order
				// allows the break below.
				if (StartTime <= triggerT && newT >= triggerT)
				{
					// Moving the index past each fired trigger stops it from firing again on later
					// updates in this pass.
					curTriggerIdx = i+1;
					
					_applyTrigger(trigger);
				}
				
				if (triggerT > newT)
				{
					break;
				}
			}
			
			PlaybackT = newT;
			
			float forceT = newT;
			if (LockFPS)
			{
				int frame = Mathf.RoundToInt(newT*LockedFPS);
				forceT = (float)frame/(float)LockedFPS;
			}
			
			CurrentAnimationState.time = forceT;
		}		
	}

	/// <summary>
	/// An unmatched name sets CurrentAnimation to null and leaves all other state untouched. The
	/// clip name is cached on the first match, and every range reads that single AnimationState.
	/// </summary>
	public void play(string anim, bool loop, bool interruptible = true)
	{
		
		LastAnimation = CurrentAnimation;
		CurrentAnimation = null;
		for (int i = 0; i < AnimationList.Count; i ++)
		{
			if (AnimationList[i].Name == anim)
			{
				if (string.IsNullOrEmpty(AnimationRefName))
				{
					AnimationRefName = AnimationRef.clip.name;
				}
				
				CurrentAnimation = AnimationList[i];
				CurrentAnimationState = AnimationRef[AnimationRefName];	
				
				break;
			}
		}
		
		if (CurrentAnimation != null && AnimationRef.clip != null)
		{
			curTriggerIdx = 0;
			
			curAnimationTriggers.Clear();
			
			foreach (AnimationTrigger trigger in AnimationTriggers)
			{
				if (trigger.AnimationName == CurrentAnimation.Name)
				{
					curAnimationTriggers.Add(trigger);
				}
			}
		
			curAnimationTriggers.Sort(new TriggerComparer());
			
			Looping = loop;
			IsInterruptible = interruptible;
			
			PlayCount = 0;

			StartTime = CurrentAnimation.Start/AnimationRef.clip.frameRate;
			EndTime = CurrentAnimation.End/AnimationRef.clip.frameRate;
			
			AnimationRef.Play();
			CurrentAnimationState.time = StartTime;
			// Speed 0 keeps Unity from advancing the state on its own; time moves only through
			// externalUpdate, manualUpdate and jumpToInterp.
			CurrentAnimationState.speed = 0;
			
			PlaybackT = StartTime;
		}
	}
	
	public void PauseCurrentAnimation()
	{
		if(AnimationRef != null)
		{
			AnimationRef.Stop();
		}
	}

	/// <summary>
	/// Moves the state time directly, ignoring Speed, triggers and PlaybackT, and wraps past
	/// EndTime by the range length before sampling. Example: with Start 0 and End 1, time 0.9 plus
	/// 0.3 gives 0.2.
	/// </summary>
	public void manualUpdate(float elapsed)
	{
		float newTime = CurrentAnimationState.time + elapsed;
	
		while (newTime > EndTime)
		{
			newTime -= (EndTime-StartTime);
		}
	
		if (LockFPS)
		{
			int frame = Mathf.RoundToInt(newTime*LockedFPS);
			newTime = (float)frame/(float)LockedFPS;
		}	
		
		CurrentAnimationState.time = newTime;
	
		AnimationRef.Sample();
	}
	
	/// <summary>
	/// Sets the state to time 0, the clip start rather than StartTime, and samples it; PlaybackT is
	/// left as it is.
	/// </summary>
	public void manualReset()
	{
		curTriggerIdx = 0;
		if (CurrentAnimationState != null)
		{
			CurrentAnimationState.time = 0.0f;
		}
		
		if (AnimationRef != null)
		{
			AnimationRef.Sample();
		}
	}
	
	// Getter for current animation name
	public string getCurrentAnimationName()
	{
		if (CurrentAnimation != null)
		{
			return CurrentAnimation.Name;
		}
		else
		{
			return string.Empty;
		}
	}
	
	public void setPreferredLinkAnimation(string animation, string linkedAnimation)
	{
		for (int i = 0; i < AnimationList.Count; i ++)
		{
			if (AnimationList[i].Name == animation)
			{
				AnimationList[i].preferredLinkedAnimation = linkedAnimation;
				break;
			}
		}
	}
	
	public void setDefaultIdle(string newIdle)
	{
		defaultIdle = newIdle;
		
		if (verbose)
		{
			
		}
	}
	
	public bool canInterrupt()
	{
		return IsInterruptible;
	}
	
	public float getCurrentAnimationInterp()
	{
		// Fraction through the range: PlaybackT 0.75 with StartTime 0.5 and EndTime 1.0 gives 0.5.
		return (PlaybackT - StartTime)/(EndTime-StartTime);
	}

	public float getCurrentAnimationLength()
	{
		// Real seconds to play the range once: a 1 s range at Speed 2 takes 0.5 s.
		return (EndTime-StartTime)/CurrentAnimation.Speed;
	}
	
	/// <summary>
	/// Method triggers send Name as a message to Target, or to this object when Target is unset,
	/// and a missing receiver is ignored.
	/// </summary>
	private void _applyTrigger(AnimationTrigger trigger)
	{
		if (trigger.Type == AnimationTrigger.TriggerType.Sound)
		{
			if (SoundEventMgr != null)
			{
				SoundEventMgr.PostEvent(trigger.Name);
			}
		}
		else if (trigger.Type == AnimationTrigger.TriggerType.Method)
		{
			GameObject target = trigger.Target;
			if (target == null)
			{
				target = this.gameObject;
			}
			
			target.SendMessage(trigger.Name, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Sets only the state time; PlaybackT is unchanged, so the next externalUpdate writes its own
	/// time back over this.
	/// </summary>
	public void jumpToInterp(float interp)
	{
		if (CurrentAnimationState != null)
		{
			CurrentAnimationState.time = StartTime + ((EndTime-StartTime)*interp);
		}
	}
}

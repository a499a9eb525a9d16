/*
 * Plays a set of named particle effects as one unit at a shared position and rotation, and tracks
 * how long the group counts as playing. Each ParticleInfo entry wraps one ParticleSingle with its
 * own overrides, and the group passes play, stop, position and rotation calls on to every entry. A
 * play call runs each entry's init first. It then applies hue and brightness requests that
 * setHueBrightnessOfType queued when no entry matched, plays the entries, and starts a timer that
 * Update advances until it reaches the longest entry duration. init must supply a ParticlePool
 * before play, or play only logs a warning.
 */
#define SHOW_WARNING

using UnityEngine;
using System;
using System.Collections.Generic;

public class ParticleGroup : MonoBehaviour
{
	/// <summary>
	/// Shared by every group and every ParticleInfo, and created once by the first Awake to run.
	/// </summary>
	private static Notify notify = null;
    [Serializable]
    public class ParticleInfo
    {
        [SerializeField]
        public string systemName;

        public ParticleSingle single;

        [SerializeField]
        public float overrideDelay;

        [SerializeField]
        public bool colorable;

        [SerializeField]
        public ParticleTypes.Type overrideParticleType;

        [SerializeField]
        public float particleCountFactor;

        
        /// <summary>
        /// A negative overrideDelay or particleCountFactor and a NONE type are sentinels:
        /// ParticleSingle.play ignores a delay or factor below zero, and init only retextures when
        /// the type is not NONE.
        /// </summary>
        public ParticleInfo(string name)
        {
            systemName = name;
            single = null;
            colorable = false;
            overrideDelay = -1;
            particleCountFactor = -1;
            overrideParticleType = ParticleTypes.Type.NONE;
        }

        public void init(ParticlePool particlePool)
        {
            if (single != null)
            {
                single.stop(false);
                single = null;
            }
            
            if (single == null)
            {
                notify.Warning("ParticleUnit.cs > ParticleInfo > play(): Particle prefab [" + systemName + "] does not exist!");
                return;
            }

            if (overrideParticleType != ParticleTypes.Type.NONE)
                single.setTexture(overrideParticleType);
        }

        /// <summary>
        /// Colorable entries pass hue and brightness on, while the others keep the single's own
        /// colors. Either way the delay and count factor are passed through, where -1 leaves the
        /// single's values alone.
        /// </summary>
        public void play(int hue, int brightness)
        {
            if (!single) return;
            if (colorable)
                single.play(hue, brightness, overrideDelay, particleCountFactor);
            else single.play(overrideDelay, particleCountFactor);
        }

        /// <summary>
        /// A hard stop also drops the reference, so later calls on this entry do nothing until a
        /// single is assigned again.
        /// </summary>
        public void stop(bool hardStop)
        {
            if (!single) return;
            single.stop(hardStop);
            if (hardStop) single = null;
        }

        /// <summary>
        /// -1 marks an entry with no single, and calculateLength skips it.
        /// </summary>
        public float getDuration()
        {
            if (!single) return -1;
            return single.getDuration();
        }

        public void setPosition(Vector3 newPos)
        {
            if (single)
                single.cachedTransform.position = newPos;
        }

        public void setRotation(Quaternion rotation)
        {
            if (single)
                single.cachedTransform.rotation = rotation;
        }

        public bool isPlaying()
        {
            if (!single) return false;
            return single.isPlaying();
        }
    }

    private ParticlePool particlePool;

    [SerializeField]
    private List<ParticleInfo> particleList = new List<ParticleInfo>();
    /// <summary>
    /// Seconds since the last play; -1 means not playing, which is what isPlaying reports.
    /// </summary>
    private float animT = -1;
    private Transform cachedTransform;
    private float maxDuration;

    /// <summary>
    /// Hue and brightness requests for types that no entry matched yet, held until the next play
    /// applies them.
    /// </summary>
    private Dictionary<ParticleTypes.Type, KeyValuePair<int, int>> particleTypeToHueBrightness;

    [SerializeField]
    public bool playOnStart;
    [SerializeField]
    public int playHue;
    [SerializeField]
    public int playBrightness;
    
	void Awake ()
	{
		if (notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
        cachedTransform = transform;
        particleTypeToHueBrightness = new Dictionary<ParticleTypes.Type, KeyValuePair<int, int>>();
	}

    void Start()
    {
        // Autoplay runs only inside the editor, and it only reaches the particles if init has
        // already given the group a pool.
        if (playOnStart && Application.isEditor)
            play(playHue, playBrightness);
    }

    public void init(ParticlePool nPool)
    {
        particlePool = nPool;
    }

	void Update ()
    {
        // Counts up after play until the longest entry duration passes, then resets to -1. For
        // example, maxDuration 2 and 60 frames of about 1/30 s end it on the last frame.
        if (animT >= 0)
        {
            animT += Time.deltaTime;

            if (animT >= maxDuration)
                animT = -1;
        }
    }

    public void play()
    {
        // Plays with hue and brightness 0 at the group's current transform.
        play(transform.position, transform.rotation, 0, 0);
    }

    public void play(int hue, int brightness)
    {
        play(transform.position, transform.rotation, hue, brightness);
    }

    public void play(Vector3 worldPosition, Quaternion worldRotation, int hue, int brightness)
    {
        if (particlePool == null) {notify.Warning("ParticleUnit.cs > play(): Particle Pool does not exist!"); return; }

        for (int i = 0; i < particleList.Count; i++)
        {
            particleList[i].init(particlePool);
            particleList[i].setPosition(worldPosition);
            particleList[i].setRotation(worldRotation);
        }

        // Queued requests are applied after each entry's init and before the entries play, then
        // cleared, so each request affects one play only.
        foreach (var k in particleTypeToHueBrightness.Keys)
            setHueBrightnessOfType(k, particleTypeToHueBrightness[k].Key, particleTypeToHueBrightness[k].Value);
        particleTypeToHueBrightness.Clear();

        for (int i = 0; i < particleList.Count; i++)
            particleList[i].play(hue, brightness);

        

        // If no entry has a single, maxDuration stays -1 and the timer is not started, so
        // isPlaying stays false.
        calculateLength();
        if (maxDuration >= 0)
            animT = 0;
    }

    public void stop(bool hardStop = false)
    {
        for (int i = 0; i < particleList.Count; i++)
        {
            particleList[i].stop(hardStop);
        }
    }

    public void setPosition(Vector3 worldPosition)
    {
        cachedTransform.position = worldPosition;
        for (int i = 0; i < particleList.Count; i++)
        {
            particleList[i].setPosition(worldPosition);
        }
    }
    public void setRotation(Quaternion rotation)
    {
        cachedTransform.rotation = rotation;
        for (int i = 0; i < particleList.Count; i++)
        {
            particleList[i].setRotation(rotation);
        }
    }

    /// <summary>
    /// Based on the duration timer, not on the particle systems themselves.
    /// </summary>
    public bool isPlaying()
    {
        return animT >= 0;
    }


    private void calculateLength()
    {
        // Takes the largest non-negative entry duration: entries of 1.5, -1 and 3 give 3. A
        // looping single reports 1000 and outweighs the others.
        maxDuration = -1;
        for (int i = 0; i < particleList.Count; i++)
        {
            if (particleList[i].getDuration() >= 0)
            {
                if (particleList[i].getDuration() > maxDuration)
                    maxDuration = particleList[i].getDuration();
            }
        }
    }

    /// <summary>
    /// Only the first entry whose override type or single type matches is recolored. With no match,
    /// the request is queued for the next play, and a later request for a type already queued is
    /// ignored, so the first value wins.
    /// </summary>
    public void setHueBrightnessOfType(ParticleTypes.Type type, int hue, int brightness)
    {
        for (int i = 0; i < particleList.Count; i++)
        {
            if (particleList[i].single != null)
            {
                if (particleList[i].overrideParticleType == type ||
                    particleList[i].single.particleType == type)
                {
                    particleList[i].single.setHueAndBrightness(hue, brightness);
                    return;
                }
            }
        }
        if (!particleTypeToHueBrightness.ContainsKey(type))
            particleTypeToHueBrightness.Add(type, new KeyValuePair<int, int>(hue, brightness));
    }
    
    public float getDuration()
    {
        return maxDuration;
    }

    /// <summary>
    /// Returns the live list, so a caller's edits change the group directly.
    /// </summary>
    public List<ParticleInfo> getParticleList()
    {
        return particleList;
    }

    public void removeParticleInfo(ParticleInfo toRemove)
    {
        particleList.Remove(toRemove);
    }

    public void addParticleInfo(string name)
    {
        ParticleInfo nInfo = new ParticleInfo(name);
        particleList.Add(nInfo);
    }
}

/*
 * Drives a group of pooled ParticleSinglePrime effects by hand. The group defines no Update and
 * advances only when externalUpdate is called, which ParticlePool does for each group it created.
 * Each ParticleSingleInfo entry names a single pool, takes a single from ParticlePool in init, and
 * keeps its own emission timer, last emission time and emitted count. On every update the entry
 * pushes that state into the single and asks how many particles are due. It then reapplies its
 * texture, count and color, moves the single to the group's transform and emits. The group counts
 * as playing from play until stop, or until no entry is still playing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ParticleGroupPrime : MonoBehaviour {
    private ParticlePool particlePool;

    [Serializable]
    public class ParticleSingleInfo
    {
        public string singlePoolName = string.Empty;
        public ParticleSinglePrime particleSingle;
        public ParticleTypes.Type particleType;
        /// <summary>
        /// -1 means no scaling, because setNumParticles treats a negative factor as 1.
        /// </summary>
        public float numParticlesFactor = -1;

        public bool colorable;

        private int lastHue;
        private int lastBrightness;

        /// <summary>
        /// Set by forceHueBrightness so that the next play reapplies the forced color after the
        /// single's stop has reset it.
        /// </summary>
        private bool queuedHueBrightness;

        public ParticleSingleInfo(string poolName)
        {
            singlePoolName = poolName;
        }
        /// <summary>
        /// Pool singles are handed out round robin, so once a pool wraps, several entries can share
        /// one single; this is why each entry keeps its own timers below.
        /// </summary>
        public void init(ParticlePool particlePool)
        {
            particleSingle = particlePool.getParticleSingleUsingName(singlePoolName);
        }

        /// <summary>
        /// Hue and brightness only take effect for colorable entries, which also remember them so
        /// update can apply them again.
        /// </summary>
        public void setValues(int hue, int brightness)
        {
            particleSingle.setTexture(particleType);
            particleSingle.setNumParticles(numParticlesFactor);
            if (colorable)
            {
                lastHue = hue;
                lastBrightness = brightness;
                particleSingle.setHueAndBrightness(hue, brightness);
            }
        }

        public void forceHueBrightness(int hue, int brightness)
        {
            lastHue = hue;
            lastBrightness = brightness;
            particleSingle.setHueAndBrightness(hue, brightness);
            queuedHueBrightness = true;
        }

        private float lastEmit;
        private float particleTimer;
        private int particlesEmitted;
        private bool singleIsPlaying;

        /// <summary>
        /// stop resets the single first, which clears any previous run and also lets the single's
        /// play go ahead, since that play returns early while the single is playing. A burst single
        /// emits and resets inside play, so singleIsPlaying comes back false at once. Over-time and
        /// infinite singles emit one particle and stay playing.
        /// </summary>
        public void play(int hue, int brightness)
        {
            particleSingle.stop();
            setValues(hue, brightness);
            lastEmit = 0;
            particleTimer = 0;
            // A forced color is applied again here because the stop reset and setValues would
            // otherwise override it, and it must be in place before play emits the first particle.
            if (queuedHueBrightness)
            {
                forceHueBrightness(lastHue, lastBrightness);
                queuedHueBrightness = false;
            }
            particleSingle.play();
            // Takes the count left by play (1 for over-time and infinite singles) as this entry's
            // starting count.
            particlesEmitted = particleSingle.particlesEmitted;
            singleIsPlaying = particleSingle.isPlaying();
        }
        public void stop()
        {
            particleSingle.stop();
            singleIsPlaying = particleSingle.isPlaying();
        }
        public void setPosition(Vector3 worldPos)
        {
            particleSingle.setPosition(worldPos);
        }
        public void setRotation(Quaternion worldRotation)
        {
            particleSingle.setRotation(worldRotation);
        }

        public float getDuration()
        {
            return particleSingle.getDuration();
        }
        public bool isPlaying()
        {
            return singleIsPlaying;
        }

        /// <summary>
        /// Worked example: 2 particles per second gives a step of 0.5. With timer 0, lastEmit 0 and
        /// deltaTime 1.2, the single reports 2 particles due, the timer becomes 1.2 and lastEmit
        /// becomes 1.0, leaving 0.2 toward the next particle. The single caps an over-time run at
        /// its particle count and flags completion, and this entry then stops itself.
        /// </summary>
        public void update(float deltaTime, Vector3 worldPos, Quaternion worldRotation)
        {
            bool completed = false;
            int emitAmount = particleSingle.updateViaGroup(deltaTime, particleTimer, lastEmit, particlesEmitted, out completed);
            particleTimer += deltaTime;
            if (emitAmount > 0)
            {
                // The values are applied again before each emission because the shared single may
                // have been reset or recolored by another holder since the last frame.
                setValues(lastHue, lastBrightness);
                setPosition(worldPos);
                setRotation(worldRotation);

                particleSingle.emit(emitAmount);
                particlesEmitted += emitAmount;
                lastEmit += particleSingle.getStep() * emitAmount;
            }
            if (completed)
            {
                stop();
            }
        }
    }

    [SerializeField]
    private List<ParticleSingleInfo> particleSingleList = new List<ParticleSingleInfo>();

    private bool groupUpdating;

    private Transform cachedTransform;

    void Awake()
    {
        cachedTransform = transform;
    }

    public void init(ParticlePool particlePool)
    {
        this.particlePool = particlePool;
        for (int i = 0; i < particleSingleList.Count; i++)
        {
            particleSingleList[i].init(this.particlePool);
        }
    }

    /// <summary>
    /// -1 is passed through to each entry unchanged, and only colorable entries use it.
    /// </summary>
    public void play(int hue = -1, int brightness = -1)
    {
        for (int i = 0; i < particleSingleList.Count; i++)
            particleSingleList[i].play(hue, brightness);
        groupUpdating = true;
    }
    public void stop()
    {
        for (int i = 0; i < particleSingleList.Count; i++)
            particleSingleList[i].stop();
        groupUpdating = false;
    }

    public void setPosition(Vector3 worldPos)
    {
        cachedTransform.position = worldPos;
        for (int i = 0; i < particleSingleList.Count; i++)
            particleSingleList[i].setPosition(worldPos);
    }
    public void setRotation(Quaternion rotation)
    {
        cachedTransform.rotation = rotation;
        for (int i = 0; i < particleSingleList.Count; i++)
            particleSingleList[i].setRotation(rotation);
    }

    public bool isPlaying()
    {
        return groupUpdating;
    }

    /// <summary>
    /// Entries that have finished are skipped, and once a frame finds none playing, the group stops
    /// counting as playing. Each emission moves the entry to the group's current transform, so
    /// moving the group carries later particles along.
    /// </summary>
    public void externalUpdate(float deltaTime)
    {
        if (groupUpdating)
        {
            bool completed = true;
            for (int i = 0; i < particleSingleList.Count; i++)
            {
                if (particleSingleList[i].isPlaying())
                {
                    particleSingleList[i].update(deltaTime, cachedTransform.position, cachedTransform.rotation);
                    completed = false;
                }
            }
            if (completed)
                groupUpdating = false;
        }
    }

    /// <summary>
    /// Only the first entry that matches by its own type or its single's type is recolored, and a
    /// request that matches nothing is dropped.
    /// </summary>
    public void setHueBrightnessOfType(ParticleTypes.Type type, int hue, int brightness)
    {
        for (int i = 0; i < particleSingleList.Count; i++)
        {
            if (particleSingleList[i].particleType == type ||
                    particleSingleList[i].particleSingle.particleType == type)
            {
                particleSingleList[i].forceHueBrightness(hue, brightness);
                return;
            }
        }
    }

    
    /// <summary>
    /// Starts from 0, so a group of only bursts, whose singles report -1, gives 0, and an infinite
    /// single gives 10000.
    /// </summary>
    public float getDuration()
    {
        float g = 0;

        for (int i = 0; i < particleSingleList.Count; i++)
        {
            g = Mathf.Max(particleSingleList[i].getDuration(), g);
        }

        return g;
    }

    /// <summary>
    /// Returns true for an empty list, and false as soon as one entry lacks a single.
    /// </summary>
    public bool hasSingle()
    {
        for (int i = 0; i < particleSingleList.Count; i++)
        {
            if (!particleSingleList[i].particleSingle) return false;
        }

        return true;
    }


    public void clearParticles()
    {
        for (int i = 0; i < particleSingleList.Count; i++)
        {
            if (particleSingleList[i].particleSingle)
                particleSingleList[i].particleSingle.system.Clear();
        }
    }

    public List<ParticleSingleInfo> getParticleList()
    {
        return particleSingleList;
    }

    public void removeParticleInfo(ParticleSingleInfo toRemove)
    {
        particleSingleList.Remove(toRemove);
    }

    public void addParticleInfo(string name)
    {
        ParticleSingleInfo nInfo = new ParticleSingleInfo(name);
        particleSingleList.Add(nInfo);
    }
}

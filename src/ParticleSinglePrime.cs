/*
 * Emits particles from one ParticleSystem in one of three behaviors: a burst of numParticles at
 * once, a fixed number spread over time, or an endless stream at particlesPerSecond. The timer
 * particleT is -1 when idle, and isPlaying reads it. The single can run on its own through
 * manualUpdate. A group can also drive it through updateViaGroup, which loads the caller's saved
 * timer, last emission time and count, then returns the amount due instead of emitting it. Every
 * stop goes through reset, which restores the texture, the original hue and brightness range and
 * the unscaled particle count.
 */
using UnityEngine;

public class ParticleSinglePrime : MonoBehaviour
{
    public enum ParticleBehaviors
    {
        Burst,
        OverTime,
        Infinite
    }

    public ParticleSystem system;
    private Transform cachedTransform;
    public ParticleTypes.Type particleType;
    private Color color0 = Color.white;
    private Color color1 = Color.white;

    public int originalHue;
    public int originalMaxHue;
    public int originalBrightness;
    public int originalMaxBrightness;
    private int numParticles;
    /// <summary>
    /// Base count that setNumParticles scales into numParticles.
    /// </summary>
    public int originalNumParticles = 10;

    public ParticleBehaviors particleBehavior;
    public float particlesPerSecond = 2;
    private float particleT = -1;
    private float lastEmit;
    public int particlesEmitted;

    void Awake()
    {
        cachedTransform = transform; 
    }

    public void init()
    {
        reset();
    }
    public void play()
    {
        // A single that is already running is left as it is, so callers stop it first to restart.
        if (isPlaying()) return;

        switch (particleBehavior)
        {
            case ParticleBehaviors.Burst:
                // A burst emits everything and resets right away, so it never counts as playing.
                emit(numParticles);
                stop();
                break;
            case ParticleBehaviors.OverTime:
            case ParticleBehaviors.Infinite:
                particleT = 0;
                lastEmit = 0;
                // Over-time and infinite runs emit one particle at the start, so the count begins
                // at 1.
                emit(1);
            break;
        }
    }

    // for particle group manual update only
    public int updateViaGroup(float deltaTime, float overrideParticleTimer, float lastEmitOverride, int particlesEmittedOverride, out bool completed)
    {
        // Overwriting the state lets one pooled single serve several group entries that each keep
        // their own progress.
        particleT = overrideParticleTimer; 
        lastEmit = lastEmitOverride;
        particlesEmitted = particlesEmittedOverride;
        return _update(deltaTime, out completed, true);
    }
    private int _update(float deltaTime, out bool completed, bool returnAmount = false)
    {
        completed = false;
        if (particleT >= 0)
        {
            particleT += deltaTime;

            int emitAmount = 0;
            switch (particleBehavior)
            {
                case ParticleBehaviors.OverTime:
                case ParticleBehaviors.Infinite:
                    {
                        float step = getStep();

                        // The comparison is strict, so particles come only once the time since the
                        // last emission passes a full step. For example, a step of 0.5 with 1.2
                        // elapsed gives 2 particles and moves lastEmit forward by 1.0.
                        if (particleT - lastEmit > step)
                        {
                            emitAmount = (int)((particleT - lastEmit) / step);
                            lastEmit += (emitAmount * step);
                        }
                    }
                    break;
            }

            // Over-time runs are capped at numParticles: with 10 allowed, 9 emitted and 2 due,
            // only 1 is emitted and the run completes. Infinite runs never complete.
            if (particleBehavior == ParticleBehaviors.OverTime && particlesEmitted + emitAmount >= numParticles)
            {
                emitAmount = numParticles - particlesEmitted;
                completed = true;
            }

            // In group mode the amount is returned before the stop below runs, which leaves the
            // stop to the caller.
            if (returnAmount)
                return emitAmount;
            else
                emit(emitAmount);
        }
        if (completed)
        {
            stop();
        }
        return 0;
    }

    public void emit(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            // A random blend between the two colors for each particle.
            system.startColor = Color.Lerp(color0, color1, UnityEngine.Random.value);
            system.Emit(1);
        }
        // Counted here as well, so play's first particle and direct emit calls add to the running
        // total.
        particlesEmitted += amount;
    }
    public void stop()
    {
        reset();
    }

    private void reset()
    {
        setTexture(particleType);
        setHueAndBrightness(originalHue, originalBrightness, originalMaxHue, originalMaxBrightness);
        // A factor of 1 restores the unscaled count.
        setNumParticles(1f);
        particleT = -1;
        lastEmit = 0;
        particlesEmitted = 0;
    }

    public void setTexture(ParticleTypes.Type type)
    {
        if (type == ParticleTypes.Type.NONE)
            type = particleType;
        if (type != ParticleTypes.Type.NONE)
        {
            color0 = ParticleTypes.setTexture(type, true, color0);
            color1 = ParticleTypes.setTexture(type, false, color1);
        }
    }

    public void setHueAndBrightness(int hue, int brightness, int maxHue = -1, int maxBrightness = -1)
    {
        // -1 collapses the range to a single hue or brightness.
        if (maxHue == -1)
            maxHue = hue;
        if (maxBrightness == -1)
            maxBrightness = brightness;

        color0 = ParticleTypes.setHueAndBrightness(hue, brightness, color0);
        color1 = ParticleTypes.setHueAndBrightness(maxHue, maxBrightness, color1);
    }

    public void setNumParticles(float factor)
    {
        // Negative factors mean no scaling. With a base of 10, factor 1.5 gives 15 and factor 0.25
        // gives 2.
        if (factor < 0) factor = 1;
        numParticles = (int)(originalNumParticles * factor);
    }

    public void setPosition(Vector3 worldPos)
    {
        cachedTransform.position = worldPos;
    }
    public void setRotation(Quaternion worldRotation)
    {
        cachedTransform.rotation = worldRotation;
    }

    public bool isPlaying()
    {
        return particleT >= 0;
    }

    public float getStep()
    {
        return 1f / particlesPerSecond;
    }

    /// <summary>
    /// Bursts report -1, over-time runs report their particle count times the step (10 particles at
    /// 2 per second is 5 seconds), and infinite runs report a fixed 10000.
    /// </summary>
    public float getDuration()
    {
        switch (particleBehavior)
        {
            case ParticleBehaviors.Burst: return -1;
            case ParticleBehaviors.OverTime: return numParticles * getStep();
            case ParticleBehaviors.Infinite: return 10000;
        }
        return -1;
    }

    /// <summary>
    /// Standalone path: emits directly and resets the single once an over-time run completes.
    /// </summary>
    public bool manualUpdate(float deltaTime)
    {
        bool completed = false;

        _update(deltaTime, out completed);

        return completed;
    }
}

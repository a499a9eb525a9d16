/*
 * Wraps one ParticleSystem and emits its particles by hand, giving each one a random blend between
 * two colors. init records the starting particle count, the start delay, and the colors after its
 * own texture and hue are applied, and stop restores those values through reset. A non-looping
 * play emits maxParticles at once. A looping play starts a timer that Update turns into one
 * emission every 1 / loopingEmissionRate seconds until stop. The color, delay and count overrides
 * in play apply only for arguments of zero or more.
 */
using UnityEngine;

public class ParticleSingle : MonoBehaviour
{
    [SerializeField]
    public ParticleSystem system;
    public Transform cachedTransform;

    private bool initialized;

    [SerializeField]
    public ParticleTypes.Type particleType;
    [SerializeField]
    private Color color0 = Color.white;
    [SerializeField]
    private Color color1 = Color.white;

    [SerializeField]
    public int maxParticles = 10;
    
    [SerializeField]
    public bool looping;

    [SerializeField]
    public bool hueBrightnessRange;
    [SerializeField]
    public int hue;
    [SerializeField]
    public int maxHue;
    [SerializeField]
    public int brightness = 100;
    [SerializeField]
    public int maxBrightness = 100;
    [SerializeField]
    public float loopingEmissionRate = 1;
    private float particleTimer = -1;

    private Color originalColor0 = Color.white;
    private Color originalColor1 = Color.white;
    private float originalDelay = -1;
    private int originalMaxParticles = -1;

    void Start()
    {
        init();
    }

    public void init()
    {
        // The guard keeps the originals recorded by the first call, whether that came from Start
        // or another caller.
        if (initialized) return;
        originalMaxParticles = maxParticles;
        originalDelay = system.startDelay;
        cachedTransform = transform;

        setTexture(ParticleTypes.Type.NONE);
        setHueAndBrightness(hue, brightness, hueBrightnessRange);
        // The originals are taken after the texture and hue are applied, so reset returns to these
        // colored values rather than white.
        originalColor0 = color0;
        originalColor1 = color1;
        initialized = true;
    }

    public void play(float delay, float maxFactor)
    {
        play(-1, -1, delay, maxFactor);
    }

    public void play(int hue = -1, int brightness = -1, float delay = -1, float maxFactor = -1)
    {
        if (hue >= 0 && brightness >= 0)
            setHueAndBrightness(hue, brightness, false);

        // Scales the current count, not the original. For example, 10 with factor 0.5 gives 5, and
        // another 0.5 before any stop gives 2; stop restores the original.
        if (maxFactor >= 0)
            setMaximumParticles(maxFactor);

        if (delay >= 0)
            system.startDelay = delay;

        system.enableEmission = true;
        if (!looping)
        {
            emit(maxParticles);
        }
        else
        {
            // Looping emission is left to Update, starting from a zero timer.
            particleTimer = 0;
        }
    }

    void Update()
    {
        _update(Time.deltaTime);
    }

    /// <summary>
    /// Worked example: rate 4 gives a step of 0.25, so a timer of 0.6 emits two particles and keeps
    /// 0.1 for later. A timer of -1 means stopped.
    /// </summary>
    private float _update(float deltaTime)
    {
        if (looping)
        {
            if (particleTimer >= 0)
            {
                particleTimer += deltaTime;

                float step = 1 / loopingEmissionRate;
                while (particleTimer >= step)
                {
                    particleTimer -= step;
                    emit(1);
                }
            }
        }
        return particleTimer;
    }

    private void emit(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            // Each particle gets its own color because startColor is set before every
            // single-particle Emit.
            Color cColor = Color.Lerp(color0, color1, UnityEngine.Random.Range(0f, 1f));
            system.startColor = cColor;
            system.Emit(1);
        }
    }

    /// <summary>
    /// Restores the recorded originals, turns emission off and halts the looping timer.
    /// </summary>
    public void stop(bool hardStop)
    {
        reset();
        system.enableEmission = false;
        particleTimer = -1;
    }

    public float getDuration()
    {
        // Looping singles report a fixed 1000 seconds; all others report the system's duration
        // plus its start delay.
        if (looping) return 1000;
        return system.duration + system.startDelay;
    }

    public void setTexture(ParticleTypes.Type type = ParticleTypes.Type.NONE)
    {
        // NONE falls back to the single's own type, and if that is also NONE the colors stay
        // unchanged.
        if (type == ParticleTypes.Type.NONE)
            type = particleType;
        if (type != ParticleTypes.Type.NONE)
        {
            color0 = ParticleTypes.setTexture(type, true, color0);
            color1 = ParticleTypes.setTexture(type, false, color1);
        }
    }

    public void setHueAndBrightness(int hue, int brightness, bool useRange = false)
    {
        color0 = ParticleTypes.setHueAndBrightness(hue, brightness, color0);
        color1 = ParticleTypes.setHueAndBrightness(hue, brightness, color1);

        // With a range, color1 takes the maximum hue and brightness, so emitted colors spread
        // between the two ends.
        if (useRange)
            color1 = ParticleTypes.setHueAndBrightness(maxHue, maxBrightness, color1);
    }

    private void setMaximumParticles(float factor)
    {
        maxParticles = (int)(maxParticles * factor);
    }

    public void reset()
    {
        color0 = originalColor0;
        color1 = originalColor1;
        maxParticles = originalMaxParticles;
        system.startDelay = originalDelay;
    }

    public bool isPlaying()
    {
        return system.isPlaying;
    }

    public void inspectorSetTexture(ParticleTypes.Type type)
    {
        setTexture(type);
    }

    public void inspectorSetHueAndBrightness(int hue, int brightness)
    {
        setHueAndBrightness(hue, brightness, hueBrightnessRange);
    }

    public void inspectorSimulate(float t)
    {
       system.Simulate(t, true);
    }

    public void playOverride()
    {
        setTexture(particleType);
        setHueAndBrightness(hue, brightness, hueBrightnessRange);
        // -1 leaves the color, delay and count as just set.
        play(-1);
    }

    /// <summary>
    /// The value is added to the timer as a time step, despite the parameter name, and the
    /// remaining timer is returned.
    /// </summary>
    public float forceUpdate(float currentTime)
    {
        return _update(currentTime);
    }
}

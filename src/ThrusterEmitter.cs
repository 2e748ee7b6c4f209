using UnityEngine;

/// <summary>
/// Changes the emission values on the attached thruster particle systems.
/// </summary>

public class ThrusterEmitter : MonoBehaviour
{
    [Range(0f, 1f)]
    public float emission = 0f;

    public ParticleSystem primarySystem;
    public ParticleSystem secondarySystem;
    public ParticleSystem glowSystem;
    public Light lightSource;

    public Color primaryColor = new Color(1f, 0.35f, 0f);
    public Color secondaryColor = new Color(1f, 0.35f, 0f);

    [System.NonSerialized]
    bool mActive = false;
    [System.NonSerialized]
    float mStartingIntensity = 1f;

    /// <summary>
    /// Hack-like function to scale particle system size based on the transform scale as well.
    /// </summary>

    static void ScaleSystem (ParticleSystem sys, float size)
    {
        sys.startSize *= size;
        sys.startSpeed *= size;
    }

    /// <summary>
    /// Turn off the particle emission values regardless of current settings.
    /// </summary>

    void Awake ()
    {
        if (primarySystem != null) primarySystem.enableEmission = false;
        if (secondarySystem != null) secondarySystem.enableEmission = false;
        if (glowSystem != null) glowSystem.enableEmission = false;

        if (lightSource != null)
        {
            lightSource.enabled = false;
            mStartingIntensity = lightSource.intensity;
        }
    }

    /// <summary>
    /// Automatically scale the particle systems based on the transform's estimated size.
    /// </summary>

    void Start ()
    {
        Vector3 scale = transform.lossyScale;

        if (Mathf.Abs(scale.x - 1f) > 0.001f)
        {
            if (primarySystem != null) ScaleSystem(primarySystem, scale.x);
            if (secondarySystem != null) ScaleSystem(secondarySystem, scale.x);
            if (glowSystem != null) ScaleSystem(glowSystem, scale.x);
        }
    }

    /// <summary>
    /// Update the multipliers based on the assigned emission value.
    /// </summary>

    void Update ()
    {
        // Turn off all particle systems
        if (emission == 0f)
        {
            if (mActive)
            {
                if (primarySystem != null) primarySystem.enableEmission = false;
                if (secondarySystem != null) secondarySystem.enableEmission = false;
                if (glowSystem != null) glowSystem.enableEmission = false;
                mActive = false;
            }
        }
        else
        {
            // Set their colors
            Color col0 = Color.Lerp(primaryColor, Color.white, 0.2f);
            Color col1 = secondaryColor;
            Color col2 = Color.Lerp(primaryColor, secondaryColor, 0.35f);
            col0.a = emission;
            col1.a = emission;
            col2.a = emission;

            if (primarySystem != null) primarySystem.startColor = col0;
            if (secondarySystem != null) secondarySystem.startColor = col1;
            if (glowSystem != null) glowSystem.startColor = col2;

            if (lightSource != null)
            {
                lightSource.color = Color.Lerp(Color.Lerp(primaryColor, secondaryColor, 0.5f), Color.white, 0.35f);
            }

            // Re-enable particle color systems
            if (!mActive)
            {
                if (primarySystem != null) primarySystem.enableEmission = true;
                if (secondarySystem != null) secondarySystem.enableEmission = true;
                if (glowSystem != null) glowSystem.enableEmission = true;
                mActive = true;
            }

            mActive = true;
        }

        // Update the light source's intensity if it has one
        if (lightSource != null)
        {
            lightSource.intensity = Mathf.MoveTowards(lightSource.intensity, emission * mStartingIntensity, Time.deltaTime * 12f);
            lightSource.enabled = (lightSource.intensity > 0.01f);
        }
    }
}

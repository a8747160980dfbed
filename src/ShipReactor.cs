/*
 * Animates a ship's engine particles from two ratios that other code sets, throttle and speed.
 * Each frame it eases the thrust particles' start speed, size and colour toward targets derived
 * from those ratios and the boost state. Switching boost on also fires a one-off burst from a
 * separate particle system.
 */
using UnityEngine;

public class ShipReactor : MonoBehaviour
{
    public float ThrustRatio { private get; set; }
    public float SpeedRatio { private get; set; }
    public bool IsBoosting {
        set {
            if (m_isBoosting != value)
            {
                // The burst fires only on the false-to-true change, so setting true repeatedly
                // does not re-emit.
                if (value)
                    m_boostParticleSystem.Emit( m_boostParticleCounter );

                m_isBoosting = value;
            }
        }
    }

    [Header( "Thrust Effect" )]
    [SerializeField] private ParticleSystem m_thrustParticleSystem;
    [SerializeField, Range( 0f, 10f )] private float m_thrustParticleSpeedMin;
    [SerializeField, Range( 0f, 10f )] private float m_thrustParticleSpeedMax = 2f;
    [SerializeField, Range( 0f, 1f )] private float m_thrustParticleSizeMin;
    [SerializeField, Range( 0f, 1f )] private float m_thrustParticleSizeMax = 0.05f;

    [Header( "Boost Effect" )]
    [SerializeField] private ParticleSystem m_boostParticleSystem;
    [SerializeField, Range( 0f, 1000f )] private int m_boostParticleCounter = 100;

    [SerializeField, Range( 0f, 100f )] private float m_thrustSmoothing = 10f;
    [SerializeField, Range( 0f, 10f )] private float m_thrustBoostMultiplierMin = 2f;
    [SerializeField, Range( 0f, 10f )] private float m_thrustBoostMultiplierMax = 2f;
    [SerializeField] private Color m_thrustDefaultColor = Color.white;
    [SerializeField] private Color m_thrustBoostColor = Color.white;

    private bool m_isBoosting;

    private void Awake()
    {
        // Starting from zero makes the thrust plume grow in rather than pop in.
        m_thrustParticleSystem.startSpeed = .0f;
        m_thrustParticleSystem.startSize = .0f;

        m_isBoosting = false;
    }

    private void Update()
    {
        // Moves a fraction smoothing × deltaTime of the remaining gap each frame, e.g. 10 × 0.016
        // = 0.16. Negative thrust is treated as zero, and values above 1 extrapolate past the
        // maximum.
        m_thrustParticleSystem.startSpeed = Mathf.Lerp( m_thrustParticleSystem.startSpeed, Mathf.LerpUnclamped( m_thrustParticleSpeedMin, m_thrustParticleSpeedMax, Mathf.Max( 0, ThrustRatio ) ), m_thrustSmoothing * Time.deltaTime );
        // While boosting, throttle × speed is clamped into the boost multiplier range; with both
        // bounds at 2 the size targets LerpUnclamped(0, 0.05, 2) = 0.1.
        m_thrustParticleSystem.startSize = Mathf.Lerp( m_thrustParticleSystem.startSize, Mathf.LerpUnclamped( m_thrustParticleSizeMin, m_thrustParticleSizeMax, m_isBoosting ? Mathf.Clamp( ThrustRatio * SpeedRatio, m_thrustBoostMultiplierMin, m_thrustBoostMultiplierMax ) : ThrustRatio * SpeedRatio ), m_thrustSmoothing * Time.deltaTime );
        m_thrustParticleSystem.startColor = Color.Lerp( m_thrustParticleSystem.startColor, m_isBoosting ? m_thrustBoostColor : m_thrustDefaultColor, m_thrustSmoothing * Time.deltaTime );
    }
}

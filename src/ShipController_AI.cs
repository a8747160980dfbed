/*
 * Drives an AI ship by steering toward a point a number of track samples ahead, which it gets from
 * the assigned GameObjectTracker. Each frame Update compares the ship's heading with the track
 * direction there. From that it picks how far ahead to look and how much throttle to use, then
 * turns, slides, accelerates, brakes or boosts through the inherited control calls. While the ship
 * is crashed it instead counts up to the difficulty's respawn delay. ObjectTracker must be set
 * before Start, and Difficulty may be set before or after Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using Utils;

[RequireComponent (typeof (ShipBehavior))]
public class ShipController_AI : IShipController
{
    /// <summary>
    /// Each value keys one row of the tuning table filled in Awake, RaceFinished included.
    /// </summary>
    public enum EDifficulty
    {
        RaceFinished,
        Easy,
        Medium,
        Hard
    }

    private struct SWayPoint
    {
        public Vector3  position;
        public Vector3  direction;
        public Vector3  normal;
        public float    inflexion;
        public float    distance;
        public float    time;

        public SWayPoint( Vector3 pos, Vector3 dir, Vector3 norm, float inf, float dist, float t )
        {
            position    = pos;
            direction   = dir;
            normal      = norm;
            inflexion   = inf;
            distance    = dist;
            time        = t;
        }
    }

    /// <summary>
    /// speedMaxRatio scales all throttle, accelInTurnRatio is the throttle fraction when facing
    /// across the track, respawnTime is seconds spent crashed, boostRatio is compared with 1 -
    /// turnRatio, and energyMinTarget is the energy kept in reserve after paying for a boost.
    /// </summary>
    private struct SDifficultyData
    {
        public float speedMaxRatio;
        public float accelInTurnRatio;
        public float respawnTime;
        public float boostRatio;
        public float energyMinTarget;

        public SDifficultyData( float speedMaxRatio, float accelInTurnRatio, float respawnTime, float boostRatio, float energyMinTarget )
        {
            this.speedMaxRatio      = speedMaxRatio;
            this.accelInTurnRatio   = accelInTurnRatio;
            this.respawnTime        = respawnTime;
            this.boostRatio         = boostRatio;
            this.energyMinTarget    = energyMinTarget;
        }
    }

    public GameObjectTracker ObjectTracker { private get; set; }
    /// <summary>
    /// Before Awake the table is empty, so only m_difficulty is stored, and Start resolves it
    /// later; after Awake the active profile switches at once.
    /// </summary>
    public EDifficulty Difficulty { set { m_difficulty = value; if (m_difficultyData.ContainsKey(value)) m_currentDifficulty = m_difficultyData[m_difficulty]; } }

    [SerializeField] private EDifficulty    m_difficulty            = EDifficulty.Easy;
    /// <summary>
    /// The look-ahead offset is lerped between these two bounds: the minimum when facing across the
    /// track, the maximum when aligned with it.
    /// </summary>
    [SerializeField, Range( 0f, 100f)] private  int m_targetIndexOffsetMin  = 15;
    [SerializeField, Range( 0f, 100f)] private  int m_targetIndexOffsetMax  = 20;
    /// <summary>
    /// Heading error in degrees tolerated before the AI stops driving straight and starts
    /// correcting.
    /// </summary>
    [SerializeField, Range( 0f, 30f)] private   float   m_targetAngle       = 1f;

    private ShipBehavior m_shipBehavior;
    private float m_respawnTimer;
    private SDifficultyData m_currentDifficulty;
    private TrackProceduralData.TrackData m_targetTrackData;
    private int m_targetIndexOffset;
    private Dictionary<EDifficulty, SDifficultyData> m_difficultyData = new Dictionary<EDifficulty, SDifficultyData>();

    private void OnDrawGizmos()
    {
        if (m_targetTrackData != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere( m_targetTrackData.TrackProjection, 0.5f );
            Gizmos.DrawLine( transform.position, m_targetTrackData.TrackProjection );
        }
    }

    /// <summary>
    /// Columns are speed, accel-in-turn, respawn seconds, boost ratio and energy reserve; the tiny
    /// boost ratios mean boosting happens only when turnRatio is within that amount of 1, so almost
    /// perfectly aligned.
    /// </summary>
    private void Awake()
    {
        //                                                          spd,     acc,   resp.   ,   boost, nrg
        m_difficultyData[EDifficulty.RaceFinished] = new SDifficultyData( 1f,     0.5f,   0f,     1e-5f,   0.5f);
        m_difficultyData[EDifficulty.Easy]         = new SDifficultyData( 0.8f,   0f,     1f,     1e-6f,   0.4f );
        m_difficultyData[EDifficulty.Medium]       = new SDifficultyData( 0.9f,   0.5f,   0.5f,   1e-5f,   0.2f);
        m_difficultyData[EDifficulty.Hard]         = new SDifficultyData( 1f,     1f,     0f,     1e-4f,   0f );
    }

    private void Start()
    {
        // Without a tracker the component logs and bails out before caching ShipBehavior or
        // creating target data.
        if (ObjectTracker == null)
        {
            Debug.LogError( "Invalid member in AI controller." );
            return;
        }
        m_shipBehavior      = GetComponent<ShipBehavior>();
        m_currentDifficulty = m_difficultyData[m_difficulty];
        m_targetTrackData   = new TrackProceduralData.TrackData();
    }

    private void Update()
    {
        if (!m_shipBehavior.IsState( ShipBehavior.EShipState.Crashed ))
        {
            float turnRatio = 0f;
            // On failure the previous target data is kept and turnRatio stays 0, so the ship
            // drives toward the old point at the in-turn throttle.
            if (ObjectTracker.GetOffsetTrackingData( gameObject, m_targetIndexOffset, 0.5f, out m_targetTrackData ))
            {
                // Half-blending the ship's up with the track normal gives a plane on which both
                // headings can be compared even on banked or curved track.
                Vector3 up = Vector3.Lerp( transform.up, m_targetTrackData.TrackNormal, 0.5f );
                float targetAngle = VectorHelper.SignedAngle( Vector3.ProjectOnPlane( transform.forward, up ), Vector3.ProjectOnPlane( m_targetTrackData.TrackDirection, up ), up );

                // 1 when the ship points along the track and near 0 at 90 degrees; the absolute
                // value also treats driving backwards as aligned.
                turnRatio           = Mathf.Abs( Mathf.Cos( targetAngle * Mathf.Deg2Rad ) );
                m_targetIndexOffset = Mathf.RoundToInt( Mathf.Lerp( m_targetIndexOffsetMin, m_targetIndexOffsetMax, turnRatio ) );
            }

            Vector3 targetDirection = m_targetTrackData.TrackProjection - transform.position;
            float angleDif          = VectorHelper.SignedAngle( transform.forward, targetDirection, transform.up );
            float distanceDif       = targetDirection.magnitude;

            // Example on Medium with turnRatio 0.5: Lerp(0.5, 1, 0.5) = 0.75, times 0.9 gives a
            // 0.675 throttle.
            float speedRatio        = Mathf.Lerp( m_currentDifficulty.accelInTurnRatio, 1f, turnRatio ) * m_currentDifficulty.speedMaxRatio;

            if (Mathf.Abs( angleDif ) > m_targetAngle)
            {
                // 666 stands in as a very long time when the ship is stationary or not rotating,
                // so the ratios below stay finite.
                float shipDistanceTime  = m_shipBehavior.WorldVelocity.magnitude > 0f ? distanceDif / m_shipBehavior.WorldVelocity.magnitude : 666f;
                float arriveTime        = Mathf.Abs( m_shipBehavior.AngularVelocity ) > 0f ? Mathf.Abs( (Mathf.Abs( angleDif ) - m_targetAngle) / m_shipBehavior.AngularVelocity ) : 666f;

                float slideRatio = 0f;
                if (shipDistanceTime > 0f)
                {
                    // The slower the turn compared with reaching the point, the harder it steers
                    // and slides, up to full input, in the direction of the error's sign.
                    slideRatio = Mathf.Clamp01( arriveTime / shipDistanceTime ) * Mathf.Sign( angleDif );
                    Turn_Set( slideRatio );
                    Slide_Set( slideRatio );
                }

                // If the point would be reached before the nose swings round, throttle is released
                // first, and braking starts on a later frame only once throttle is already off.
                if (arriveTime > shipDistanceTime && m_shipBehavior.TurnRatio >= turnRatio)
                {
                    if (IsAccelerating)
                        Accel_Stop();
                    else if (!IsBraking)
                        Brake_Start();
                }
                else
                {
                    if (IsBraking)
                        Brake_Stop();

                    if (!IsAccelerating)
                        Accel_Set( speedRatio );
                }
            }
            else
            {
                Accel_Set( speedRatio );
                Brake_Stop();
                Turn_Stop();
                Slide_Stop();

                // A reserve of 1 or more disables boosting entirely.
                if (m_currentDifficulty.energyMinTarget < 1f && m_currentDifficulty.boostRatio >= (1f - turnRatio) && !m_shipBehavior.IsBoosting)
                {
                    float completion = ObjectTracker.GetCompletion( gameObject );
                    // The needed surplus shrinks as the race progresses: at 60% completion with
                    // reserve 0.2, boosting needs Energy minus the boost cost to be at least 0.8.
                    if (m_shipBehavior.Energy - m_shipBehavior.EnergyBoostCost - m_currentDifficulty.energyMinTarget >= (1f - completion))
                        Boost_Once();
                }
            }
        }
        else
        {
            // With a respawn time of 0, as on Hard, this respawns on the first crashed frame.
            m_respawnTimer += Time.deltaTime;
            if (m_respawnTimer > m_currentDifficulty.respawnTime)
            {
                Respawn_Once();
                // Reset after respawning so the next crash waits the full delay.
                m_respawnTimer = 0f;
            }
        }
    }
}

/*
 * Simulates one hover racing ship as a state machine over EShipState, driving arcade physics from
 * the IShipController component that ControllerType adds to the same object. While the ship is
 * Racing or Finished, Move runs each fixed step. It reads the controller's axes, integrates a 2D
 * local velocity (x sideways, y forward), steers a pivot child, lets the body follow it by the
 * grip ratio to produce drift, and pushes the results to ShipAnimator and ShipAudio. Energy ties
 * the parts together: collisions and boosts drain it, and lap crossings and respawns refill it.
 * Energy below zero while Racing starts Crashing, which settles into Crashed; a respawn input then
 * leads through Respawning back to Racing. TrackManager and ControllerType must be set before
 * Start.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(StateMachine.StateEngine))]
[RequireComponent(typeof(TrackHover))]
public class ShipBehavior : StateMachine.StateBehaviour, GameObjectTracker.ITrackingObject
{
    /// <summary>
    /// In the ControllerType setter, the player values map to PlayerIndex 0 to 3 and the AI values
    /// to a difficulty. None adds no controller and makes Start log an error.
    /// </summary>
    public enum EShipControllerType
    {
        None = 0,
        Player1,
        Player2,
        Player3,
        Player4,
        AI_Easy,
        AI_Medium,
        AI_Hard,
        AI_RaceFinished
    }

    /// <summary>
    /// This class moves Init on Start, Racing to Crashing when energy goes negative, Crashing to
    /// Crashed once the ship has slowed, Crashed to Respawning on respawn input, and Respawning
    /// straight to Racing. It never enters Ready or Finished itself; those arrive through SetState.
    /// </summary>
    public enum EShipState
    {
        Init = 0,
        Ready,
        Racing,
        Finished,
        Crashing,
        Crashed,
        Respawning
    }

    public delegate void ShipEvent(ShipBehavior ship);

    public event ShipEvent StartLinePassed;
    public event ShipEvent JustCrashed;
    public event ShipEvent JustRespawned;
    /// <summary>
    /// CameraPressed and StartPressed only originate from player controllers, since AI controllers
    /// are not subscribed to those inputs.
    /// </summary>
    public event ShipEvent CameraPressed;
    public event ShipEvent StartPressed;

    public TrackManager TrackManager
    {
        private get;
        set;
    }

    public GameObjectTracker ObjectTracker
    {
        private get;
        set;
    }

    public EShipControllerType ControllerType
    {
        get { return m_controllerType; }
        set
        {
            // Assigning the current type again does nothing, so no controller is rebuilt. A
            // different type destroys the old component and adds a fresh one configured from the
            // enum value.
            if (m_controllerType != value)
            {
                // Cleanup old controller.
                if (m_controller != null)
                {
                    // Unity's Destroy defers the removal to the end of the frame.
                    Destroy(m_controller);
                }

                switch (value)
                {
                    case EShipControllerType.None:
                        {
                            break;
                        }

                    case EShipControllerType.Player1:
                    case EShipControllerType.Player2:
                    case EShipControllerType.Player3:
                    case EShipControllerType.Player4:
                        {
                            // The player index follows enum order: Player1 gets 0, through
                            // Player4, which gets 3.
                            m_controller = gameObject.AddComponent<ShipController_Player>();

                            switch (value)
                            {
                                case EShipControllerType.Player1:
                                    {
                                        ((ShipController_Player)m_controller).PlayerIndex = 0;
                                        break;
                                    }

                                case EShipControllerType.Player2:
                                    {
                                        ((ShipController_Player)m_controller).PlayerIndex = 1;
                                        break;
                                    }

                                case EShipControllerType.Player3:
                                    {
                                        ((ShipController_Player)m_controller).PlayerIndex = 2;
                                        break;
                                    }

                                case EShipControllerType.Player4:
                                    {
                                        ((ShipController_Player)m_controller).PlayerIndex = 3;
                                        break;
                                    }
                            }

                            // Player controllers forward all four input events, while the AI
                            // branch below subscribes only boost and respawn.
                            m_controller.InputBoost += OnBoost;
                            m_controller.InputCamera += OnCamera;
                            m_controller.InputRespawn += OnRespawn;
                            m_controller.InputStart += OnStart;
                            break;
                        }

                    case EShipControllerType.AI_Easy:
                    case EShipControllerType.AI_Medium:
                    case EShipControllerType.AI_Hard:
                    case EShipControllerType.AI_RaceFinished:
                        {
                            m_controller = gameObject.AddComponent<ShipController_AI>();
                            ((ShipController_AI)m_controller).ObjectTracker = ObjectTracker;

                            switch (value)
                            {
                                case EShipControllerType.AI_Easy:
                                    {
                                        ((ShipController_AI)m_controller).Difficulty = ShipController_AI.EDifficulty.Easy;
                                        break;
                                    }

                                case EShipControllerType.AI_Medium:
                                    {
                                        ((ShipController_AI)m_controller).Difficulty = ShipController_AI.EDifficulty.Medium;
                                        break;
                                    }

                                case EShipControllerType.AI_Hard:
                                    {
                                        ((ShipController_AI)m_controller).Difficulty = ShipController_AI.EDifficulty.Hard;
                                        break;
                                    }

                                case EShipControllerType.AI_RaceFinished:
                                    {
                                        ((ShipController_AI)m_controller).Difficulty = ShipController_AI.EDifficulty.RaceFinished;
                                        break;
                                    }
                            }

                            m_controller.InputBoost += OnBoost;
                            m_controller.InputRespawn += OnRespawn;
                            break;
                        }
                }

                m_controllerType = value;
            }
        }
    }

    public bool IsAudioEnabled
    {
        get { return m_isAudioEnabled; }
        set
        {
            if (m_isAudioEnabled != value)
            {
                // Enabling creates the audio instance only once and keeps it. Disabling only stops
                // and disables it, so re-enabling reuses the same instance.
                if (value)
                {
                    // Create the audio component if needed
                    if (m_audio == null)
                    {
                        m_audio = Instantiate<ShipAudio>(m_audioPrefab);
                        m_audio.transform.SetParent(transform);

                        // The energy alarm is hooked here if the animator already exists, and
                        // otherwise in Init_Enter. Whichever of the two objects is created second
                        // wires the event, so it is wired only once.
                        if (m_animator != null)
                        {
                            m_animator.EnergyAlarmUpdate += m_audio.OnUpdateEnergyAlarm;
                        }
                    }

                    // Enable the audio component.
                    m_audio.StartEngineSound();
                    m_audio.enabled = true;
                }
                else
                {
                    // Stop the audio if needed.
                    if (m_audio != null)
                    {
                        m_audio.enabled = false;
                        m_audio.StopEngineSound();
                    }
                }

                m_isAudioEnabled = value;
            }
        }
    }

    /// <summary>
    /// Local velocity x is sideways and y is forward, so they map to the transform's local X and Z,
    /// with no vertical component.
    /// </summary>
    public Vector3 WorldVelocity
    {
        get { return transform.TransformVector(m_localVelocity.x, 0, m_localVelocity.y); }
    }

    public float AngularVelocity
    {
        get { return m_angularVelocity; }
    }

    /// <summary>
    /// The absolute angular velocity over m_turnRateMax, not clamped to 1, because Move adds a slip
    /// angle term to m_angularVelocity.
    /// </summary>
    public float TurnRatio
    {
        get { return Mathf.Abs(m_angularVelocity / m_turnRateMax); }
    }

    /// <summary>
    /// Speed relative to m_speedMax, not clamped by Move. This ratio scales thrust fade, braking,
    /// sliding, drift rate and hit costs.
    /// </summary>
    public float SpeedRatio
    {
        get { return m_localVelocity.magnitude / m_speedMax; }
    }

    public int DisplaySpeed
    {
        // For example, a speed of 12.7 with a multiplier of 10 gives 127; flooring drops the
        // fraction.
        get { return Mathf.FloorToInt(m_localVelocity.magnitude * m_displaySpeedMultiplier); }
    }

    public float Energy
    {
        get { return m_energy; }
    }

    public float EnergyBoostCost
    {
        get { return m_energyBoostCost; }
    }

    public bool WrongWay
    {
        // Reports false until Init_Enter assigns m_trackHover.
        get { return m_trackHover != null ? m_trackHover.IsWrongWay : false; }
    }

    public float HoverHeight
    {
        get { return m_trackHover.HoverHeight; }
    }

    /// <summary>
    /// HueRatio and EnableProjector are only read in Init_Enter and passed to the new animator, so
    /// later changes do not reach it.
    /// </summary>
    public float HueRatio
    {
        private get;
        set;
    }

    public bool EnableProjector
    {
        private get;
        set;
    }

    public int LapCount
    {
        get { return m_lapCount; }
    }

    public bool Finished
    {
        get { return IsState(EShipState.Finished); }
    }

    public Transform Pivot
    {
        get { return m_pivot; }
    }

    public bool IsBoostUnlocked
    {
        get;
        set;
    }

    /// <summary>
    /// Several boosts can run at once, for example ApplyBoost during a user boost; m_boostCount
    /// tracks how many Boost coroutines are active.
    /// </summary>
    public bool IsBoosting
    {
        get { return m_boostCount > 0; }
    }

    public ShipAnimator ShipAnimator
    {
        get { return m_animator; }
    }

    public int ShipIdx
    {
        get;
        set;
    }

    public int ShipDefinitionIndex
    {
        get;
        set;
    }

    public float GripRatio
    {
        get { return m_gripRatio; }
    }

    // -------------------------------------------------------------

    private void Start()
    {
        // Validate members.
        if (this.TrackManager == null)
        {
            // Returning here skips state engine initialization, so a ship missing TrackManager or
            // a controller type never enters Init.
            Debug.LogError("Invalid member in ship behavior.");
            return;
        }

        if (ControllerType == EShipControllerType.None)
        {
            Debug.LogError("Ship behavior controller not initialized.");
            return;
        }

        // Initialize the state engine.
        Initialize<EShipState>();
        ChangeState(EShipState.Init);
    }

    /// <summary>
    /// Entered once from Start. It resets the race state, wires TrackHover, and creates the
    /// animator under the pivot so the visuals follow the steering pivot rather than the body.
    /// </summary>
    private void Init_Enter()
    {
        // Initialize members.
        m_localVelocity = Vector2.zero;
        m_gripRatio = 1f;
        m_startLineFlag = 0;
        m_energy = 1f;
        m_boostCount = 0;
        m_userBoostCooldown = false;
        m_lapCount = 0;

        // Initialize the track hover component.
        m_trackHover = GetComponent<TrackHover>();
        m_trackHover.TrackManager = this.TrackManager;
        m_trackHover.ObjectTracker = ObjectTracker;

        // Instantiate the ship animator.
        m_animator = Instantiate<ShipAnimator>(m_animatorPrefab);
        m_animator.transform.SetParent(m_pivot);
        m_animator.HueRatio = this.HueRatio;
        m_animator.IsProjectorEnabled = this.EnableProjector;

        if (m_audio != null)
        {
            m_animator.EnergyAlarmUpdate += m_audio.OnUpdateEnergyAlarm;
        }
    }

    private void Racing_Enter()
    {
        // Hover physics is switched on only when the ship enters Racing.
        m_trackHover.Active = true;
    }

    private void Racing_FixedUpdate()
    {
        // At exactly 0 energy the ship still drives; only a negative value, reached through hits
        // or boost drain, starts a crash.
        if (m_energy >= 0)
        {
            Move(Time.fixedDeltaTime);
        }
        else
        {
            ChangeState(EShipState.Crashing);
        }
    }

    private void Finished_Enter()
    {
        // After finishing, an AI controller takes over so the ship keeps driving. The setter
        // destroys the player controller, so player input events stop.
        ControllerType = EShipControllerType.AI_RaceFinished;
    }

    private void Finished_FixedUpdate()
    {
        Move(Time.fixedDeltaTime);
    }

    private void Crashing_Enter()
    {
        // Clears the crash state: energy, grip, boost count and cooldown are reset and the
        // animator is posed neutrally. Any Boost coroutines still running are left to finish.
        m_energy = 0;
        m_gripRatio = 1f;
        m_boostCount = 0;
        m_userBoostCooldown = false;
        m_animator.YawRatio = 0f;
        m_animator.RollRatio = 0f;
        m_animator.PitchRatio = 0f;
        m_animator.GripRatio = 1f;
        m_animator.ThrustRatio = 0;
        m_animator.IsBoosting = false;
        m_animator.SpeedRatio = SpeedRatio;
        m_animator.Energy = 0;
        // Set here and cleared again in Respawning_Enter, which brackets the crash.
        m_trackHover.Ground = true;
    }

    private void Crashing_FixedUpdate()
    {
        Vector2 localAcceleration = Vector2.zero;
        // Each fixed step removes min(speed, drag squared)/mass from each axis, with no input or
        // steering. For example, with drag 3, mass 2 and forward speed 20 the ship loses 4.5 per
        // step; at speed 2 it loses 1.
        localAcceleration.y = Mathf.Min(m_localVelocity.y, m_drag * m_drag);
        localAcceleration.x = Mathf.Min(m_localVelocity.x, m_drag * m_drag);
        Vector2 localForce = -localAcceleration / m_mass;
        m_localVelocity += localForce;

        transform.position += transform.TransformVector(m_localVelocity.x, 0, m_localVelocity.y) * Time.fixedDeltaTime;

        UpdateAudio();

        // The crash lasts at least m_crashDurationMin seconds even if the ship stops earlier, and
        // it never ends while the ship still moves faster than 0.01.
        if (TimeInState >= m_crashDurationMin && m_localVelocity.magnitude < 0.01f)
        {
            ChangeState(EShipState.Crashed);
        }
    }

    /// <summary>
    /// JustCrashed fires once per crash, when Crashed is entered. From here OnRespawn moves the
    /// ship on when the respawn input arrives.
    /// </summary>
    private void Crashed_Enter()
    {
        if (JustCrashed != null)
        {
            JustCrashed(this);
        }
    }

    private void Respawning_Enter()
    {
        // Respawning is transient. In a single call it resets the position, sets energy to the
        // refill amount (replacing, not adding), notifies listeners and returns to Racing.
        m_trackHover.ResetToLastSplinePosition();
        m_energy = m_energyRespawnRefill;
        m_trackHover.Ground = false;

        if (JustRespawned != null)
        {
            JustRespawned(this);
        }

        ChangeState(EShipState.Racing);
    }

    private void Move(float deltaTime)
    {
        // Compute longitudinal variables.
        float longEngineForce = m_thrust * m_controller.InputAccel * (m_boostCount > 0 ? m_boost : 1f - m_thrustCurve.Evaluate(SpeedRatio));
        float longBrakingForce = m_brake * m_controller.InputBrake;
        // Strafing force grows with speed, so sliding has no effect at a standstill.
        float frontSlidingForce = m_slide * m_controller.InputSlide * SpeedRatio;
        float turnRatio = m_inputCurve.Evaluate(Mathf.Abs(m_controller.InputTurn));
        float turnRateTarget = m_turnRateMax * turnRatio * Mathf.Sign(m_controller.InputTurn);
        // Mathf.Lerp clamps t to [0, 1] and weights the previous rate by t. A larger smoothness
        // times deltaTime keeps more of the old rate, and at 1 or more the target is ignored.
        m_turnRate = Mathf.Lerp(turnRateTarget, m_turnRate, m_turnRateSmoothness * deltaTime);

        // Longitudinal acceleration.
        Vector2 longAcceleration = Vector2.zero;
        // Braking scales with SpeedRatio, so it fades to nothing at rest.
        longAcceleration.y = longEngineForce - longBrakingForce * SpeedRatio;
        longAcceleration.x = frontSlidingForce;

        // Longitudinal drag.
        Vector2 longDrag = Vector2.zero;
        // When throttle exceeds SpeedRatio this term turns negative, and subtracting it adds extra
        // push. When coasting it is drag × SpeedRatio capped by forward speed, so with m_mass at
        // least 1 drag alone cannot reverse the ship. For example, drag 10, SpeedRatio 0.5, no
        // throttle and forward speed 2 give min(2, 5) = 2.
        longDrag.y = Mathf.Min(m_localVelocity.y, m_drag * (SpeedRatio - m_controller.InputAccel));
        // Sideways velocity is fully opposed, so each step removes 1/m_mass of it; with mass 4, a
        // quarter of the slide is lost per step.
        longDrag.x = m_localVelocity.x;

        // Longitudinal net force.
        Vector2 longForce = (longAcceleration - longDrag) / m_mass;
        // Forces are divided by mass and added to velocity once per call without deltaTime, so the
        // tuning values act per fixed step.
        m_localVelocity += longForce;
        // Position advances before steering, so this step moves along the previous heading. The
        // pivot then turns by the turn rate times (2 - grip): full grip turns at the nominal rate
        // and the 0.1 floor turns 1.9 times faster.
        transform.position += transform.TransformVector(m_localVelocity.x, 0, m_localVelocity.y) * deltaTime;

        // Turning physics.
        m_pivot.transform.Rotate(Vector3.up * m_turnRate * (2 - m_gripRatio) * deltaTime);

        // Lateral variables.
        float gripRatioTarget = Mathf.Clamp01(1f - Mathf.Abs(m_controller.InputTurn) * Mathf.Abs(m_controller.InputAccel) - ((m_boostCount > 0) ? 1f : 0));
        // Local euler yaw lies in [0, 360), so a yaw under 180 means the pivot is turned right and
        // yields +1, and a yaw above 180 yields -1. Vector3.Angle is unsigned, so this sign
        // restores the direction.
        float yawSign = -Mathf.Sign(m_pivot.localRotation.eulerAngles.y - 180);
        float pivotBodyAngle = Vector3.Angle(m_pivot.transform.forward, transform.forward);

        // Lateral kinematics.
        m_gripRatio = Mathf.Max(0.1f, Mathf.Lerp(m_gripRatio, gripRatioTarget, deltaTime * m_drift * SpeedRatio));
        // The sum of the body's yaw rate this step, in degrees per second, and the slip angle
        // between velocity and heading, in degrees.
        m_angularVelocity = yawSign * pivotBodyAngle * m_gripRatio / deltaTime + Mathf.Atan2(m_localVelocity.x, m_localVelocity.y) * Mathf.Rad2Deg;

        // Lateral forces.
        m_pivot.SetParent(null);
        // The pivot is detached while the body turns so that it keeps its world heading. The body
        // follows by the grip fraction and the rest remains as visible drift; for example, a pivot
        // 20° ahead with grip 0.25 turns the body 5° and leaves 15°.
        transform.Rotate(Vector3.up, yawSign * pivotBodyAngle * m_gripRatio);
        m_pivot.SetParent(transform);

        // Update the ship animator.
        m_animator.YawRatio = m_controller.InputTurn;
        m_animator.RollRatio = m_controller.InputTurn + m_controller.InputSlide;
        m_animator.PitchRatio = (0.5f * m_controller.InputAccel - m_controller.InputBrake) * SpeedRatio;
        m_animator.GripRatio = m_gripRatio;
        // While boosting, the displayed thrust rises by SpeedRatio on top of throttle, and it
        // falls with braking, so it can go negative or above 1.
        m_animator.ThrustRatio = m_controller.InputAccel + ((m_boostCount > 0) ? SpeedRatio : 0f) - m_controller.InputBrake;
        m_animator.IsBoosting = m_boostCount > 0;
        m_animator.SpeedRatio = SpeedRatio;
        m_animator.Energy = m_energy;

        UpdateAudio();
    }

    private void UpdateAudio()
    {
        // m_audio exists whenever IsAudioEnabled is true, because the setter creates it before
        // setting the flag.
        if (IsAudioEnabled)
        {
            m_audio.SpeedRatio = SpeedRatio;
            m_audio.AccelRatio = m_controller.InputAccel;
            m_audio.BrakeRatio = m_controller.InputBrake;
            m_audio.IsDrifting = m_animator.IsDrifting;
        }
    }

    public void SetState(EShipState state)
    {
        ChangeState(state);
    }

    public void ApplyBoost()
    {
        // A free boost: it raises thrust like a user boost but drains no energy, sets no cooldown,
        // and needs neither input nor an unlocked boost.
        StartCoroutine(Boost(m_energyBoostDuration, 0f, false));
    }

    // -------------------------------------------------------------

    private void OnBoost()
    {
        // A user boost needs the Racing state, boost unlocked, non-zero throttle, no user boost
        // already running, and enough energy to pay the full cost.
        if (IsState(EShipState.Racing) && IsBoostUnlocked && m_controller.InputAccel != 0f && !m_userBoostCooldown && m_energy >= m_energyBoostCost)
        {
            StartCoroutine(Boost(m_energyBoostDuration, m_energyBoostCost, true));
        }
    }

    private void OnCamera()
    {
        // Camera presses are swallowed while the ship is crashing or crashed.
        if (!IsState(EShipState.Crashing) && !IsState(EShipState.Crashed))
        {
            if (CameraPressed != null)
            {
                CameraPressed(this);
            }
        }
    }

    private void OnRespawn()
    {
        // Respawn input is ignored in every state except Crashed.
        if (IsState(EShipState.Crashed))
        {
            ChangeState(EShipState.Respawning);
        }
    }

    private void OnStart()
    {
        if (StartPressed != null)
        {
            StartPressed(this);
        }
    }

    /// <summary>
    /// Runs once per rendered frame rather than per fixed step and drains the cost evenly over the
    /// duration. For example, a cost of 0.3 over 1.5 s drains 0.2 per second; the last frame can
    /// overshoot the timer, so slightly more than the cost may be drained.
    /// </summary>
    private IEnumerator Boost(float duration, float cost, bool userBoost)
    {
        if (IsAudioEnabled)
        {
            m_audio.OnBoost();
        }
        m_boostCount++;

        if (userBoost)
        {
            m_userBoostCooldown = true;
        }

        float timer = duration;
        float energyCostPerSec = cost / duration;

        while (timer > 0)
        {
            m_energy -= energyCostPerSec * Time.deltaTime;
            timer -= Time.deltaTime;
            yield return null;
        }

        // Crashing_Enter zeroes the count while a boost may still be running, so this guard keeps
        // it from going negative.
        if (m_boostCount > 0)
        {
            m_boostCount--;
        }

        if (userBoost)
        {
            m_userBoostCooldown = false;
        }
    }

    // -------------------------------------------------------------

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public float GetRadius()
    {
        return m_trackHover.ColliderRadius;
    }

    public void OnBorderCollide(int colliderId, Vector3 contactPoint, Vector3 contactNormal, GameObjectTracker.ECollisionState collisionState, float friction)
    {
        // The contact normal is flattened onto the ship's plane and moved to local space. Its x
        // and z pair with the velocity's x (sideways) and y (forward).
        Vector3 localNormal = transform.InverseTransformVector(Vector3.ProjectOnPlane(contactNormal, transform.up)).normalized;
        switch (collisionState)
        {
            case GameObjectTracker.ECollisionState.Enter:
                // Friction is the fraction of speed lost on contact; for example, 0.2 keeps 80
                // percent before the bounce.
                m_localVelocity -= m_localVelocity * friction;
                // On Stay, the velocity is reflected only while it still heads into the wall.
                m_localVelocity = Vector2.Reflect(m_localVelocity, new Vector2(localNormal.x, localNormal.z));

                // A crashed ship still bounces off walls but takes no energy loss, effects or
                // jump.
                if (!IsState(EShipState.Crashed))
                {
                    m_gripRatio = 1f;
                    // Impact cost scales with speed, so a hit cost of 0.1 at SpeedRatio 0.5 costs
                    // 0.05 energy. The grip reset above ends any drift on impact.
                    m_energy -= m_energyHitCost * SpeedRatio;
                    m_animator.Collision(colliderId, contactPoint, contactNormal, SpeedRatio, m_energy > 0f);

                    if (IsAudioEnabled)
                    {
                        m_audio.OnCollision();
                    }

                    m_trackHover.Jump(SpeedRatio);
                }
                break;

            case GameObjectTracker.ECollisionState.Stay:
                m_localVelocity -= m_localVelocity * friction;
                if (Vector2.Dot(m_localVelocity, new Vector2(localNormal.x, localNormal.z)) < 0f)
                {
                    m_localVelocity = Vector2.Reflect(m_localVelocity, new Vector2(localNormal.x, localNormal.z));
                }

                if (!IsState(EShipState.Crashed))
                {
                    // Sustained contact drains energy at the hit cost per second of fixed-step
                    // time, regardless of speed.
                    m_energy -= m_energyHitCost * Time.fixedDeltaTime;
                    m_animator.Collision(colliderId, contactPoint, contactNormal, SpeedRatio, m_energy > 0f);
                }
                break;
        }
    }

    public void OnObjectCollide(int colliderId, Vector3 contactPoint, Vector3 contactNormal, Vector3 contactVelocity, GameObjectTracker.ECollisionState collisionState, float friction)
    {
        Vector3 localNormal = transform.InverseTransformVector(Vector3.ProjectOnPlane(contactNormal, transform.up)).normalized;
        // Only the other body's velocity along the contact normal is kept, then flattened and made
        // local, so it acts as a push across the contact.
        Vector3 localVelocity = transform.InverseTransformVector(Vector3.ProjectOnPlane(Vector3.Project(contactVelocity, contactNormal), transform.up));
        // Intensity is the difference in speeds over m_speedMax, not a relative velocity, so equal
        // speeds give 0 even in a head-on hit.
        float intensity = Mathf.Abs(localVelocity.magnitude - m_localVelocity.magnitude) / m_speedMax;

        switch (collisionState)
        {
            case GameObjectTracker.ECollisionState.Enter:
                // The push is scaled by friction and added, then speed is capped at m_speedMax, so
                // an object hit never sends the ship past that speed.
                m_localVelocity += new Vector2(localVelocity.x, localVelocity.z) * friction;
                if (m_localVelocity.magnitude > m_speedMax)
                {
                    m_localVelocity = m_localVelocity.normalized * m_speedMax;
                }

                // Unlike a border hit, this impact effect plays even while the ship is crashed;
                // only the energy cost and sound are skipped.
                m_animator.Collision(colliderId, contactPoint, contactNormal, intensity, m_energy > 0f);

                if (!IsState(EShipState.Crashed))
                {
                    m_energy -= m_energyHitCost * SpeedRatio;
                    if (IsAudioEnabled)
                    {
                        m_audio.OnCollision();
                    }
                }
                break;

            case GameObjectTracker.ECollisionState.Stay:
                m_localVelocity += new Vector2(localVelocity.x, localVelocity.z) * friction;
                if (m_localVelocity.magnitude > m_speedMax)
                {
                    m_localVelocity = m_localVelocity.normalized * m_speedMax;
                }

                // Ongoing contact also skips Crashing, so a crashing ship is not drained further.
                if (!IsState(EShipState.Crashed) && !IsState(EShipState.Crashing))
                {
                    m_animator.Collision(colliderId, contactPoint, contactNormal, intensity, m_energy > 0f);
                    m_energy -= m_energyHitCost * Time.fixedDeltaTime;
                }
                break;
        }
    }

    public void OnCrossFinishLine(int direction)
    {
        // Crossings count in every state except Init and Ready, so movement over the line before
        // the race does not count.
        if (IsState(EShipState.Racing) || IsState(EShipState.Crashed) || IsState(EShipState.Crashing) || IsState(EShipState.Respawning) || IsState(EShipState.Finished))
        {
            // The direction is added straight to the lap count, so crossing backwards takes a lap
            // away.
            m_lapCount += direction;

            // Only a forward crossing that directly follows another forward crossing fires the
            // event and the refill. The flag starts at 0, so the first forward crossing only arms
            // it. For example, +1 then +1 fires once, while +1, -1, +1 never fires.
            if (direction > 0 && m_startLineFlag > 0)
            {
                if (StartLinePassed != null)
                {
                    StartLinePassed(this);
                }

                // The refill is capped at a full energy of 1.
                m_energy = Mathf.Min(1f, m_energy + m_energyLapRefill);
            }

            m_startLineFlag = direction;
        }
    }

    // -------------------------------------------------------------

    [SerializeField]
    private ShipAnimator m_animatorPrefab;

    [SerializeField]
    private ShipAudio m_audioPrefab;

    private EShipControllerType m_controllerType;
    private bool m_isAudioEnabled;

    [SerializeField]
    private Transform m_pivot;

    [SerializeField]
    private AnimationCurve m_thrustCurve;

    [SerializeField]
    private AnimationCurve m_inputCurve;

    [SerializeField]
    private AnimationCurve m_turnCurve;

    [SerializeField]
    [Range(0f, 100)]
    private float m_thrust;

    [SerializeField]
    [Range(0f, 100)]
    private float m_brake;

    [SerializeField]
    [Range(0f, 100f)]
    private float m_slide;

    [SerializeField]
    [Range(0f, 100)]
    private float m_drag;

    /// <summary>
    /// Thrust multiplier while boosting, which replaces the speed-based thrust fade.
    /// </summary>
    [SerializeField]
    [Range(1f, 10f)]
    private float m_boost = 1f;

    [SerializeField]
    [Range(0f, 360)]
    private float m_turnRateMax;

    /// <summary>
    /// Lerp weight per second for keeping the previous turn rate in Move.
    /// </summary>
    [SerializeField]
    private float m_turnRateSmoothness;

    /// <summary>
    /// Divisor for every speed ratio, and the cap applied after object hits; Move itself does not
    /// clamp speed to it.
    /// </summary>
    [SerializeField]
    [Range(0f, 100)]
    private float m_speedMax = 1f;

    /// <summary>
    /// Scales how fast grip moves toward its target in Move.
    /// </summary>
    [SerializeField]
    [Range(0f, 10)]
    private float m_drift;

    /// <summary>
    /// Every velocity change in Move and Crashing_FixedUpdate is divided by this value.
    /// </summary>
    [SerializeField]
    [Range(1f, 100)]
    private float m_mass;

    /// <summary>
    /// Energy runs on a 0 to 1 scale, so these costs and refills are fractions of a full tank.
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    private float m_energyHitCost;

    [SerializeField]
    [Range(0f, 1f)]
    private float m_energyLapRefill;

    [SerializeField]
    [Range(0f, 1f)]
    private float m_energyRespawnRefill;

    [SerializeField]
    [Range(0f, 1f)]
    private float m_energyBoostCost;

    [SerializeField]
    [Range(0f, 10f)]
    private float m_energyBoostDuration = 1f;

    [SerializeField]
    [Range(0f, 10f)]
    private float m_crashDurationMin = 1f;

    [SerializeField]
    [Range(0f, 100)]
    private float m_displaySpeedMultiplier = 1f;


    /// <summary>
    /// Written by Move as yaw rate plus slip angle, and read through AngularVelocity and TurnRatio.
    /// </summary>
    private float m_angularVelocity;
    /// <summary>
    /// x is sideways and y is forward, in the ship body's frame.
    /// </summary>
    private Vector2 m_localVelocity = Vector2.zero;
    private float m_gripRatio = 1f;
    private float m_energy = 1f;

    private TrackHover m_trackHover;
    private ShipAnimator m_animator;
    private ShipAudio m_audio;
    private IShipController m_controller;

    /// <summary>
    /// Direction of the last finish-line crossing, which is 0 before any crossing.
    /// </summary>
    private int m_startLineFlag;
    private int m_lapCount;
    private int m_boostCount;
    private bool m_userBoostCooldown;
    /// <summary>
    /// Smoothed turn rate in degrees per second, applied to the pivot on each Move.
    /// </summary>
    private float m_turnRate;
}

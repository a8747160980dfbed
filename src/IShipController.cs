/*
 * Holds one ship's current control inputs as five float axes and four one-shot events, so
 * different input sources share one interface. Subclasses write axes through the protected Start,
 * Stop and Set helpers and fire events through the Once helpers. Readers poll the public
 * properties, as ShipBehavior.Move does each fixed step, and subscribe to the events. An axis
 * value persists until the subclass changes it.
 */
using UnityEngine;

public abstract class IShipController : MonoBehaviour
{
    public delegate void ShipInputEvent();

    public event ShipInputEvent InputBoost;
    public event ShipInputEvent InputStart;
    public event ShipInputEvent InputCamera;
    public event ShipInputEvent InputRespawn;

    public float InputAccel
    {
        get { return m_inputAccel; }
    }

    public bool IsAccelerating
    {
        get { return m_inputAccel > 0; }
    }

    public float InputBrake
    {
        get { return m_inputBrake; }
    }

    public bool IsBraking
    {
        get { return m_inputBrake > 0; }
    }

    public float InputTurn
    {
        get { return m_inputTurn; }
    }

    public bool IsTurning
    {
        get { return Mathf.Abs(m_inputTurn) > 0; }
    }

    public float InputSlide
    {
        get { return m_inputSlide; }
    }

    public bool IsSliding
    {
        get { return Mathf.Abs(InputSlide) > 0; }
    }

    public float InputPitch
    {
        get { return m_inputPitch; }
    }

    public bool IsPitching
    {
        get { return Mathf.Abs(m_inputPitch) > 0f; }
    }

    // -------------------------------------------------------------

    protected void Accel_Start()
    {
        // A digital press gives full throttle of 1. Accel_Set takes analog values and clamps
        // nothing, so whatever range a subclass passes reaches the physics unchanged.
        m_inputAccel = 1f;
    }

    protected void Accel_Stop()
    {
        m_inputAccel = 0f;
    }

    protected void Accel_Set(float value)
    {
        m_inputAccel = value;
    }

    protected void Turn_Start(bool left)
    {
        // Left is -1 and right is +1, the sign Move passes to Mathf.Sign when it sets the turn
        // rate direction.
        m_inputTurn = left ? -1f : 1f;
    }

    protected void Turn_Stop()
    {
        m_inputTurn = 0f;
    }

    protected void Turn_Set(float value)
    {
        m_inputTurn = value;
    }

    protected void Pitch_Start(bool up)
    {
        // Up is +1 and down is -1, the reverse of the turn and slide helpers, where the first
        // named direction is negative.
        m_inputPitch = up ? 1f : -1f;
    }

    protected void Pitch_Stop()
    {
        m_inputPitch = 0f;
    }

    protected void Pitch_Set(float value)
    {
        m_inputPitch = value;
    }

    protected void Brake_Start()
    {
        m_inputBrake = 1f;
    }

    protected void Brake_Stop()
    {
        m_inputBrake = 0f;
    }

    protected void Brake_Set(float value)
    {
        m_inputBrake = value;
    }

    protected void Slide_Start(bool left)
    {
        m_inputSlide = left ? -1f : 1f;
    }

    protected void Slide_Stop()
    {
        m_inputSlide = 0f;
    }

    protected void Slide_Set(float value)
    {
        m_inputSlide = value;
    }

    protected void Boost_Once()
    {
        // Invoking a field-like event with no subscribers throws, so each Once helper checks for
        // null first. ShipBehavior never subscribes AI controllers to the Camera or Start events.
        if (InputBoost != null)
        {
            InputBoost();
        }
    }

    protected void Respawn_Once()
    {
        if (InputRespawn != null)
        {
            InputRespawn();
        }
    }

    protected void Camera_Once()
    {
        if (InputCamera != null)
        {
            InputCamera();
        }
    }

    protected void Start_Once()
    {
        if (InputStart != null)
        {
            InputStart();
        }
    }

    // -------------------------------------------------------------

    [ReadOnly]
    [SerializeField]
    private float m_inputAccel;

    /// <summary>
    /// The backing fields are serialized so the current input values show in the Unity inspector,
    /// and only the helpers above write them.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private float m_inputBrake;

    [SerializeField]
    [ReadOnly]
    private float m_inputTurn;

    [ReadOnly]
    [SerializeField]
    private float m_inputSlide;

    [ReadOnly]
    [SerializeField]
    private float m_inputPitch;
}

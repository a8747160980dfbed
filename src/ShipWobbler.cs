/*
 * Makes an object sway on damped springs in response to its own movement and to pushes applied
 * from outside. Each physics step compares the current pose with the previous world position and
 * up vector, accumulates spring and damping terms into force and torque, and integrates them into
 * local position and Euler angles. The Apply methods add to the torque or angular velocity between
 * steps, and Solve then clears the accumulators.
 */
using UnityEngine;

public class ShipWobbler : MonoBehaviour
{
    [SerializeField, Header( "Movement")] private Vector3 m_linearAxisMultiplier;
    [SerializeField] private float m_linearDamping;
    [SerializeField] private float m_linearSpringConstant;

    [SerializeField, Header( "Rotation" )] private float m_pushAngleMax;
    [SerializeField] private float m_angularDamping;
    [SerializeField] private float m_angularSpringConstant;

    private Vector3 m_prevPosition;
    private Vector3 m_prevUp;
    private Vector3 m_linearVelocity;
    private Vector3 m_angularVelocity;
    private Vector3 m_force;
    private Vector3 m_torque;

    private void FixedUpdate()
    {
        Solve( Time.fixedDeltaTime );
    }

    private void Solve( float dt )
    {
        float iDT = 1f / dt;

        // Linears.
        Vector3 localPos = transform.InverseTransformPoint( m_prevPosition );
        localPos = Vector3.Scale( localPos, m_linearAxisMultiplier );

        // Scaled by 1/dt² so that, from rest, one step removes the fraction k of the offset: v +=
        // −x·k/dt and then x += v·dt = −x·k. Damping likewise removes the fraction d of the
        // velocity per step.
        m_force += -(transform.localPosition + localPos)    * Mathf.Clamp01( m_linearSpringConstant )   * iDT * iDT
                 - Mathf.Clamp01( m_linearDamping )          * m_linearVelocity                          * iDT;

        // Angulars.
        Vector3 prevUp  = ClampAngle180( Quaternion.FromToRotation( transform.InverseTransformDirection( m_prevUp ), Vector3.up ).eulerAngles );
        Vector3 currUp  = ClampAngle180( transform.localEulerAngles );

        m_torque += -(currUp - prevUp)                      * Mathf.Clamp01( m_angularSpringConstant )  * iDT * iDT
                 - Mathf.Clamp01( m_angularDamping )       * m_angularVelocity                         * iDT;

        // Update.
        m_linearVelocity    += m_force  * dt;
        m_angularVelocity   += m_torque * dt;

        transform.localPosition += m_linearVelocity  * dt;
        transform.localEulerAngles += m_angularVelocity * dt;

        // Cleared after integration so external pushes act for exactly one step.
        m_force = Vector3.zero;
        m_torque = Vector3.zero;

        m_prevPosition = transform.position;
        m_prevUp = transform.up;
    }

    public void ApplyForceAtPosition( Vector3 position, Vector3 force, Space space = Space.World )
    {
        if (space == Space.World)
            position = transform.InverseTransformPoint( position ).normalized;

        m_torque += Vector3.Cross( position, force );
    }

    public void ApplyImpulseAtPosition( Vector3 position, Vector3 impulse, Space space = Space.World )
    {
        if (space == Space.World)
            position = transform.InverseTransformPoint( position ).normalized;

        m_angularVelocity += Vector3.Cross( position, impulse );
    }

    public void ApplyPushAtPosition( Vector3 position, Vector3 direction, float ratio, Space space = Space.World )
    {
        ApplyForceAtPosition( position, direction * AngleToForce( m_pushAngleMax * ratio ), space );
    }

    private float AngleToForce( float angle )
    {
        // Uses the same 1/dt² scaling as the spring, so a unit push perpendicular to the lever
        // turns by about angle × spring constant in one step.
        return angle / (Time.fixedDeltaTime * Time.fixedDeltaTime) * m_angularSpringConstant;
    }

    private Vector3 ClampAngle180( Vector3 angle )
    {
        Vector3 ret = Vector3.zero;
        // Wraps into ±180: 350 gives −DeltaAngle(350, 360) = −10, and 10 stays 10.
        ret.x = -Mathf.DeltaAngle( angle.x, 360f );
        ret.y = -Mathf.DeltaAngle( angle.y, 360f );
        ret.z = -Mathf.DeltaAngle( angle.z, 360f );

        return ret;
    }
}

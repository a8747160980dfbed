/*
 * Keeps an object hovering over the track during physics steps. When Active and the object tracker
 * returns track data for this object, FixedUpdate tilts the object's up axis toward the track
 * normal and pushes it along that axis toward a target height. It also flags whether the object
 * faces against the track direction. Jump raises the target height, and the raise decays back each
 * step. ResetToLastSplinePosition returns the object to the centre line using the last stored
 * track data.
 */
using UnityEngine;

public class TrackHover : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField]
    private float m_colliderRadius = 0.1f;

    [Range(0, 10)]
    [SerializeField]
    private float m_hoverHeight;
    [Range(0, 10)]
    [SerializeField]
    private float m_hoverHeightMin = 0.05f;
    [Range(0, 10)]
    [SerializeField]
    private float m_hoverHeightJumpFactorMax = 4;

    [Range(0, 100)]
    [SerializeField]
    private float m_hoverHeightSmoothing;
    [Range(0, 100)]
    [SerializeField]
    private float m_hoverRotationSmoothing;
    
    [ReadOnly]
    [SerializeField]
    private float m_hoverTraction;

    private float m_hoverHeightMultiplier = 1;

    private bool m_isWrongWay;

    public TrackManager TrackManager { private get; set; }
    public GameObjectTracker ObjectTracker { private get; set; }

    public bool IsWrongWay { get { return m_isWrongWay; } }
    public float ColliderRadius { get { return m_colliderRadius; } }
    public float HoverHeight { get { return m_hoverHeight; } }
    public bool Active { get; set; }
    public bool Ground { private get; set; }

    private TrackProceduralData.TrackData m_trackData;
    private float m_curvatureTransverseRatio;
    public float CurvatureTransverseRatio { get { return m_curvatureTransverseRatio; } }

    /// <summary>
    /// Uses the track data stored by the last FixedUpdate lookup, or the world origin if there is
    /// none. Clearing m_hoverTraction drops the previous height correction.
    /// </summary>
    public void ResetToLastSplinePosition()
    {
        Vector3 position = new Vector3();
        Vector3 direction = new Vector3();
        if (m_trackData != null)
        {
            position = m_trackData.CenterPosition;
            direction = m_trackData.CenterDirection;
        }

        transform.position = position + transform.up * m_hoverHeight;
        transform.rotation = Quaternion.LookRotation(direction, transform.up);
        m_hoverTraction = 0;
    }

    private void FixedUpdate()
    {
        if (TrackManager == null)
        {
            Debug.LogError("Invalid track manager!");
            return;
        }

        float error = 0;

        // Track based movement
        if (Active && ObjectTracker.GetTrackingData(gameObject, out m_trackData))
        {
            // Rotate to align with track normal
            m_curvatureTransverseRatio = Mathf.Abs(m_trackData.CurvatureAngle / 180) * (1 - Mathf.Abs(transform.InverseTransformDirection(m_trackData.TrackDirection).z));
            // The ratio grows with the curvature angle and with how far the object faces across
            // the track. A CurvatureAngle of 90 gives 0.5 when facing sideways and 0 when facing
            // along the track. A higher ratio lowers the Slerp factor, which keeps the new up
            // closer to the track normal.
            Vector3 normal = Vector3.Slerp(m_trackData.TrackNormal, transform.up, m_hoverRotationSmoothing * (1 - m_curvatureTransverseRatio) * Time.fixedDeltaTime);
            Quaternion rotation = Quaternion.FromToRotation(transform.up, normal);
            transform.rotation = rotation * transform.rotation;

            // Height above track
            float height = Ground
                ? m_hoverHeightMin
                : m_hoverHeight * m_hoverHeightMultiplier * (1 + m_curvatureTransverseRatio);
            // The object's own position is the local origin, so error is the negative of the track
            // projection's local height. That is the distance above the projection along local up.
            error = (transform.InverseTransformPoint(transform.position) - transform.InverseTransformPoint(m_trackData.TrackProjection)).y;
            // Lerps from the height gap toward the previous step's value. The closer error is to
            // the target height, the more of the previous value is kept.
            m_hoverTraction = Mathf.Lerp(height - error, m_hoverTraction, Mathf.Clamp01(error / height) * m_hoverHeightSmoothing * (1 - m_curvatureTransverseRatio) * Time.fixedDeltaTime);
            transform.Translate(Vector3.up * m_hoverTraction, Space.Self);

            // Check direction
            m_isWrongWay = transform.InverseTransformDirection(m_trackData.TrackDirection).z < 0;

            // Height multiplier decrease
            if (m_hoverHeightMultiplier > 1)
            {
                m_hoverHeightMultiplier = Mathf.Lerp(m_hoverHeightMultiplier, 1, m_hoverHeightSmoothing * (1 - m_curvatureTransverseRatio) * Time.fixedDeltaTime);
            }
        }
    }

    /// <summary>
    /// ratio is clamped to 0..1. With a max factor of 4, a ratio of 0.5 gives a multiplier of 3,
    /// which FixedUpdate then lerps back toward 1.
    /// </summary>
    public void Jump(float ratio)
    {
        m_hoverHeightMultiplier = 1 + Mathf.Clamp01(ratio) * m_hoverHeightJumpFactorMax;
    }
}

using System;
using UnityEngine;

/// <summary>
/// Moves one player's camera. Until SwitchToGameplay it circles the current ship (race intro);
/// then it shows the gameplay view picked by GameplayCameraIndex: the chase views first, then one
/// on-board view per ShipAnimator.OnBoardCameraTransform of the current ship, then, in marketing
/// mode only, a track-side view that watches the nearest ship.
/// </summary>
public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// A view from behind and above the ship, looking ahead of it.
    /// </summary>
    [Serializable]
    private class ChaseView
    {
        public float Distance = 6f;
        public float Height = 2f;
        public float LookAhead = 4f;
    }

    [SerializeField]
    private Camera m_camera;

    [Header("Gameplay")]
    [SerializeField]
    private ChaseView[] m_chaseViews = new ChaseView[0];
    [SerializeField]
    [Range(0f, 100f)]
    private float m_chaseSmoothing = 10f;

    [Header("Intro")]
    [SerializeField]
    private float m_introDistance = 12f;
    [SerializeField]
    private float m_introHeight = 4f;
    [SerializeField]
    [Range(0f, 360f)]
    private float m_introOrbitSpeed = 30f;

    [Header("Marketing")]
    [SerializeField]
    private float m_trackSideSpacing = 80f;
    [SerializeField]
    private float m_trackSideHeight = 3f;

    private TrackManager m_trackManager;
    private ShipBehavior[] m_ships = new ShipBehavior[0];
    private ShipBehavior m_currentShip;
    private bool m_enableMarketingMode;
    private bool m_gameplay;
    private int m_gameplayCameraIndex;
    private float m_introAngle;
    private bool m_trackSidePlaced;
    private Vector3 m_trackSidePosition;
    private int m_trackSideSection;

    /// <summary>
    /// Track of the track-side view.
    /// </summary>
    public TrackManager TrackManager { set { m_trackManager = value; } }

    /// <summary>
    /// Adds the track-side view after the gameplay views.
    /// </summary>
    public bool EnableMarketingMode { set { m_enableMarketingMode = value; } }

    /// <summary>
    /// Every ship of the race; the track-side view watches the nearest.
    /// </summary>
    public ShipBehavior[] Ships { set { m_ships = value; } }

    /// <summary>
    /// The ship the camera follows.
    /// </summary>
    public ShipBehavior CurrentShip { set { m_currentShip = value; } }

    /// <summary>
    /// Gameplay view: chase views, then on-board views, then the track-side view. Values wrap
    /// around the number of views, so index + 1 steps to the next one.
    /// </summary>
    public int GameplayCameraIndex
    {
        get { return m_gameplayCameraIndex; }
        set
        {
            int count = m_chaseViews.Length + OnBoardTransforms.Length + (m_enableMarketingMode ? 1 : 0);
            m_gameplayCameraIndex = count > 0 ? (value % count + count) % count : 0;
            m_trackSidePlaced = false;
        }
    }

    /// <summary>
    /// The camera every view moves (its rect is the player's part of the screen).
    /// </summary>
    public Camera CurrentCamera { get { return m_camera; } }

    /// <summary>
    /// Ends the intro orbit and shows the gameplay view.
    /// </summary>
    public void SwitchToGameplay()
    {
        m_gameplay = true;
    }

    private Transform[] OnBoardTransforms
    {
        get
        {
            ShipAnimator animator = m_currentShip != null ? m_currentShip.ShipAnimator : null;
            return animator != null && animator.OnBoardCameraTransform != null ? animator.OnBoardCameraTransform : new Transform[0];
        }
    }

    // Monobehaviour
    private void LateUpdate()
    {
        if (m_currentShip == null)
        {
            return;
        }

        Transform ship = m_currentShip.transform;
        Transform view = m_camera.transform;
        if (!m_gameplay)
        {
            m_introAngle += m_introOrbitSpeed * Time.deltaTime;
            view.position = ship.position + Quaternion.AngleAxis(m_introAngle, ship.up) * (ship.forward * m_introDistance) + ship.up * m_introHeight;
            view.LookAt(ship.position, ship.up);
            return;
        }

        Transform[] onBoard = OnBoardTransforms;
        int onBoardIndex = m_gameplayCameraIndex - m_chaseViews.Length;
        if (onBoardIndex < 0)
        {
            ChaseView chase = m_chaseViews[m_gameplayCameraIndex];
            Vector3 target = ship.position - ship.forward * chase.Distance + ship.up * chase.Height;
            view.position = Vector3.Lerp(view.position, target, m_chaseSmoothing * Time.deltaTime);
            view.LookAt(ship.position + ship.forward * chase.LookAhead, ship.up);
        }
        else if (onBoardIndex < onBoard.Length)
        {
            view.position = onBoard[onBoardIndex].position;
            view.rotation = onBoard[onBoardIndex].rotation;
        }
        else if (m_enableMarketingMode)
        {
            UpdateTrackSideView(view);
        }
    }

    /// <summary>
    /// The camera stands on a track border ahead of the current ship, a little above it, and looks
    /// at the nearest ship; it moves to the next spot once the current ship is a spacing away.
    /// </summary>
    private void UpdateTrackSideView(Transform view)
    {
        if (!m_trackSidePlaced || Vector3.Distance(m_trackSidePosition, m_currentShip.transform.position) > m_trackSideSpacing)
        {
            float t = m_trackManager.FindClosestTimeOnSpline(m_currentShip.gameObject, ref m_trackSideSection, 1);
            float distance = (m_trackManager.GetDistance(t) + m_trackSideSpacing * 0.5f) % m_trackManager.TrackLength;
            Vector3 point = Vector3.zero;
            Vector3 direction = Vector3.zero;
            Vector3 normal = Vector3.zero;
            m_trackManager.FindTrackData(distance, 1f, ref point, ref direction, ref normal);
            m_trackSidePosition = point + normal * m_trackSideHeight;
            m_trackSidePlaced = true;
        }

        Transform nearest = m_currentShip.transform;
        foreach (ShipBehavior ship in m_ships)
        {
            if (ship != null && Vector3.Distance(ship.transform.position, m_trackSidePosition) < Vector3.Distance(nearest.position, m_trackSidePosition))
            {
                nearest = ship.transform;
            }
        }

        view.position = m_trackSidePosition;
        view.LookAt(nearest.position, Vector3.up);
    }
}

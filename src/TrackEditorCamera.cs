/*
 * Drives one editor camera's pose from four values: a view position, a view direction, an up
 * vector and an orbit target. RefreshView writes them to the transform. StartRotateTo records
 * source and target poses and a start time, and Update then blends between them over
 * m_viewTransitionLength seconds along m_viewTransitionCurve; StartMoveTo reuses it with the
 * current direction. StartMoveAlong instead walks the camera along a Bezier spline for about a
 * second. RotateTo, Zoom, the orbit methods and MoveTo change the pose immediately, and
 * OnPostRender draws a square line grid with GL.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TrackEditorCamera : MonoBehaviour
{
    public enum EViewType
    {
        Flat,
        Orthogonal,
        TrackFollow
    }

    public enum EProjectionType
    {
        Perspective,
        Orthonormal
    }

    public delegate void OnViewTransitionEvent();

    public event OnViewTransitionEvent  OnViewTransitionBegin;
    public event OnViewTransitionEvent  OnViewTransitionEnd;

    [SerializeField][FormerlySerializedAs("m_position")][Tooltip("The position to place the camera at by default")] private Vector3 m_defaultPosition = Vector3.zero;
    [SerializeField][Tooltip("The direction to point the camera towards by default - if zero, Default Target will be used instead")] private Vector3 m_defaultDirection = Vector3.zero;
    [SerializeField][FormerlySerializedAs("m_target")][Tooltip("The target to point the camera at by default - if Default Direction is not zero, it will be used instead of this")] private Vector3 m_defaultTarget = Vector3.zero;
    [SerializeField][FormerlySerializedAs("m_normal")][Tooltip("The up vector to use by default")] private Vector3 m_defaultNormal = Vector3.up;
    [SerializeField][Header("Camera positioning")] TrackEditorCamera.EViewType m_viewType = TrackEditorCamera.EViewType.Flat;

    [SerializeField][Range(0.1f, 10.0f)] private float m_viewTransitionLength = 1.0f;
    [SerializeField][Header("Camera movement")] AnimationCurve m_viewTransitionCurve = null;

    [SerializeField][Header("Ground grid")] private Material m_gridMaterial = null;
    /// <summary>
    /// Side length of the drawn grid in world units, centred on the world origin; m_gridStep is the
    /// line spacing. E.g. 64 and 1 give 65 lines each way, from -32 to 32.
    /// </summary>
    [SerializeField] private int m_gridSide = 64;
    [SerializeField] private int m_gridStep = 1;
    /// <summary>
    /// World y at which the grid lines are drawn.
    /// </summary>
    [SerializeField] private float m_yOffset = 0.0f;

    private Camera m_camera = null;

    /// <summary>
    /// Orbit point for rotation and zoom; m_distance is the camera's distance from it.
    /// </summary>
    private Vector3 m_viewTarget = Vector3.zero;
    private Vector3 m_viewPos = Vector3.zero;
    private Vector3 m_srcViewPos = Vector3.zero;
    private Vector3 m_targetViewPos = Vector3.zero;

    private Vector3 m_viewDir = Vector3.down;
    private Vector3 m_srcViewDir = Vector3.zero;
    private Vector3 m_targetViewDir = Vector3.zero;

    private Vector3 m_upDir = Vector3.zero;
    private Vector3 m_srcUpDir = Vector3.zero;
    private Vector3 m_targetUpDir = Vector3.zero;

    /// <summary>
    /// Old and new orbit targets of a rotate transition, blended linearly in Update.
    /// </summary>
    private Vector3 m_srcRotationCenter = Vector3.zero;
    private Vector3 m_targetRotationCenter = Vector3.zero;
    
    /// <summary>
    /// During move-along, x is the offset along the spline direction and y the offset along its
    /// normal.
    /// </summary>
    private Vector2 m_moveAlongOffset = Vector2.up;

    public TrackEditorCamera.EViewType ViewType   { get { return m_viewType; } }

    public int          GridCellSize        { get { return m_gridStep; } }
    public Camera       Camera              { get { return m_camera; } }


	/// <summary>
	/// TrackEditor reads this every frame to know when to reposition control point icons.
	/// </summary>
	public bool	        IsTransitionning    { get { return  m_moveToRequested ||
                                                            m_rotateToRequested || 
                                                            m_moveAlongRequested; } }
	public float        DistanceToTarget    { get { return Vector3.Distance (transform.position, m_viewTarget); } }
    /// <summary>
    /// The orbit distance to the target, not a field of view.
    /// </summary>
    public float        ZoomValue           { get { return m_distance; } }

    void Awake()
    {
        m_camera = GetComponent<Camera> ();
        m_viewTarget = m_defaultTarget;
        m_viewPos = m_defaultPosition;
        m_viewDir = m_defaultDirection != Vector3.zero ? m_defaultDirection : (m_defaultTarget - m_defaultPosition);
        m_upDir = m_defaultNormal;
        // E.g. a default position (0,100,-100) with the target at the origin gives a distance of
        // about 141.4.
        m_distance = Vector3.Distance (m_viewTarget, m_viewPos);
        RefreshView ();
    }

    void Update()
    {
        if (m_moveToRequested)
        {
            // Start time and current time both come from Time.fixedTime, so elapsed time is
            // measured on one clock.
            float currentTime = Time.fixedTime - m_moveToTime;
            if (currentTime < m_viewTransitionLength)
            {
                float lerpValue = m_viewTransitionCurve.Evaluate (currentTime / m_viewTransitionLength);
                m_viewPos = Vector3.Lerp (m_srcViewPos, m_targetViewPos, lerpValue);
                m_viewDir = m_defaultDirection != Vector3.zero ? m_defaultDirection : (m_defaultTarget - m_defaultPosition);
                m_upDir = Vector3.Lerp (m_srcUpDir, m_targetUpDir, lerpValue);
                RefreshView ();

                // Need to refresh the target position
                m_viewTarget = m_viewPos + (m_defaultTarget - m_defaultPosition);

                if (m_moveToEvent != null) m_moveToEvent ();
            }
            else
            {
                m_moveToRequested = false;
                if (m_moveToEndEvent != null) m_moveToEndEvent ();

                if (OnViewTransitionEnd != null) OnViewTransitionEnd ();
            }
        }

        if (m_rotateToRequested)
        {
            float currentTime = Time.fixedTime - m_rotateToTime;
            if (currentTime < m_viewTransitionLength)
            {
                // The curve maps normalised time 0..1 to a blend factor; m_viewTransitionCurve
                // must be assigned for transitions to run.
                float lerpValue = m_viewTransitionCurve.Evaluate (currentTime / m_viewTransitionLength);
                // Interpolate position on the circle in the plane normal to the camera's up vector
                Vector3 dir1 = Vector3.ProjectOnPlane (m_srcViewPos - m_srcRotationCenter, m_upDir);
                Vector3 dir2 = Vector3.ProjectOnPlane (m_targetViewPos - m_targetRotationCenter, m_upDir);
                Vector3 dir = Vector3.Slerp (dir1, dir2, lerpValue);
                // The orbit centre moves linearly from the old target to the new one while the
                // horizontal offset swings around it.
                m_viewTarget = Vector3.Lerp (m_srcRotationCenter, m_targetRotationCenter, lerpValue);
                // Adds the starting height above the centre (along world up) to the slerped
                // horizontal offset, so the camera keeps its elevation. The sum is negated because
                // the view direction points from camera to target.
                m_viewDir = -(dir + Vector3.up * (m_srcViewPos - m_srcRotationCenter).y).normalized;
                // This uses the distance left from the previous frame, because m_distance is only
                // blended on the next lines.
                m_viewPos = m_viewTarget - m_viewDir * m_distance;

                m_upDir = Vector3.Lerp (m_srcUpDir, m_targetUpDir, lerpValue);
                m_distance = Mathf.Lerp (m_srcDistance, m_targetDistance, lerpValue);
                RefreshView ();

                if (m_moveToEvent != null) m_moveToEvent ();
            }
            else
            {
                m_rotateToRequested = false;
                if (m_moveToEndEvent != null) m_moveToEndEvent ();

                if (OnViewTransitionEnd != null) OnViewTransitionEnd ();
            }
        }

        if (m_moveAlongRequested)
        {
            // SmoothStep eases the spline parameter, and m_currentSplineTime grows by deltaTime,
            // so the walk takes about one second. E.g. time 0.25 maps to 0.15625.
            float lerpValue = Mathf.SmoothStep (0.0f, 1.0f, m_currentSplineTime);
            m_viewDir = m_splineToFollow.GetDirection (lerpValue).normalized;
            m_upDir = m_splineToFollow.GetNormal (lerpValue).normalized;
            m_viewPos = m_splineToFollow.GetPoint (lerpValue) + m_viewDir * m_moveAlongOffset.x + m_upDir * m_moveAlongOffset.y;
            m_viewTarget = m_splineToFollow.GetPoint (lerpValue);
            RefreshView ();

            // SmoothStep clamps to 1, so the frame that ends the walk has already placed the
            // camera at the spline's end.
            if (m_currentSplineTime > 1.0f)
            {
                m_moveAlongRequested = false;
                if (m_moveAlongEndEvent != null) m_moveAlongEndEvent ();

                if (OnViewTransitionEnd != null) OnViewTransitionEnd ();
                return;
            }
            else
            {
                m_currentSplineTime += Time.deltaTime;
                if (m_moveAlongEvent != null) m_moveAlongEvent ();
            }
        }    
    }

    void OnEnable()
    {
        // Vectrosity draws 3D lines with whichever editor camera was enabled last.
        Vectrosity.VectorLine.SetCamera3D (m_camera);
    }

    void OnPostRender()
    {
        // The grid material's pass must be bound before GL.Begin for the lines to render with it.
        m_gridMaterial.SetPass (0);
        GL.Begin (GL.LINES);

        float x, y;
        // Half the side, via a shift; e.g. 64 gives -32, and an odd side such as 65 also gives
        // -32.
        x = -(m_gridSide >> 1);
        y = -(m_gridSide >> 1);


        // Each step draws one line parallel to z and one parallel to x.
        for (float i = 0; i <= m_gridSide; i += m_gridStep)
        {
            GL.Vertex3 (x + i, m_yOffset, y);                  GL.Vertex3 (x + i,                  m_yOffset, y + m_gridSide);
            GL.Vertex3 (x,                   m_yOffset, y + i);    GL.Vertex3 (x + m_gridSide, m_yOffset, y + i);
        }

        GL.End();
    }

	public void Transform(Vector3 pos, Vector3 dir, Vector3 up)
	{
        // Sets the pose directly and leaves m_viewTarget and m_distance unchanged.
        m_viewPos = pos;
        m_viewDir = dir;
        m_upDir = up;
        RefreshView ();
	}

    public void StartMoveTo(Vector3 newTarget, OnViewTransitionEvent beginEvent = null, OnViewTransitionEvent transitionEvent = null, OnViewTransitionEvent endEvent = null, float distance = -1)
    {
        // Keeps the current view direction.
        StartRotateTo (newTarget, m_viewDir, beginEvent, transitionEvent, endEvent, distance);
    }

    public void StartRotateTo(Vector3 newTarget, Vector3 newDir, OnViewTransitionEvent beginEvent = null, OnViewTransitionEvent transitionEvent = null, OnViewTransitionEvent endEvent = null, float distance = -1)
    {
        // A non-positive distance keeps the current one, which is the default (-1).
        if (distance <= 0.0f)
            distance = m_distance;

        // Move back along the dir to position the camera behing the new target
        m_srcViewPos = m_viewPos;
        m_srcViewDir = m_viewDir;
        m_srcUpDir = m_upDir;
        m_srcDistance = m_distance;

        // The target position sits behind newTarget along newDir at the current m_distance.
        m_targetViewPos = newTarget - newDir.normalized * m_distance;
        m_targetViewDir = newDir;
        m_targetUpDir = m_upDir;
        m_targetDistance = distance;
        m_srcRotationCenter = m_viewTarget;
        m_targetRotationCenter = newTarget;

        m_rotateToRequested = true;
        // Setting the flag and start time hands the animation to Update, beginning next frame.
        m_rotateToTime = Time.fixedTime;

        if (beginEvent != null) beginEvent ();
        if (OnViewTransitionBegin != null) OnViewTransitionBegin ();

        // These slots are shared by every StartRotateTo call, so a new transition replaces the
        // previous one's callbacks.
        m_moveToEvent = transitionEvent;
        m_moveToEndEvent = endEvent;
    }

    public void RotateTo(Vector3 newTarget, Vector3 newDir)
    {
        // Immediate orbit: the direction is normalised and the position backed off from the target
        // by m_distance.
        m_viewDir = newDir.normalized;
        m_viewTarget = newTarget;
        m_viewPos = m_viewTarget - m_viewDir * m_distance;
        RefreshView ();
    }

    public void Zoom(float value)
    {
        // Clamped to at least 10 units, e.g. distance 15 with Zoom(-20) gives 10.
        m_distance = Mathf.Max (10.0f, m_distance + value);
        m_viewPos = m_viewTarget - m_viewDir * m_distance;
        RefreshView ();
    }

    public void RotateAroundTarget_Horizontal(float angle)
    {
        // Orbits about the up vector, keeping the target and distance.
        RotateTo (m_viewTarget, Quaternion.AngleAxis(angle, m_upDir) * m_viewDir);
    }

    public void RotateAroundTarget_Vertical(float angle)
    {
        Vector3 newDir = Quaternion.AngleAxis (angle, Camera.transform.right) * m_viewDir;
        // Rejects tilts that bring the view within about 8 degrees of the up vector (dot above
        // 0.99), where LookRotation would have no stable roll.
        if (Mathf.Abs (Vector3.Dot (newDir.normalized, m_upDir.normalized)) > 0.99f)
            return;
            
        RotateTo (m_viewTarget, newDir);
    }

    public void MoveTo(Vector3 newTarget, Vector3 newDir, bool preserveOffset)
    {
        // Offset from the default target to the default position. With preserveOffset, its x goes
        // along newDir and its y along up. Otherwise the whole length goes behind newDir. E.g.
        // (0,50,-100) gives up*50, or -newDir*111.8.
        Vector3 offset = m_defaultPosition - m_defaultTarget;
        if (newDir != Vector3.zero)
        {
            if (preserveOffset)
                offset = newDir.normalized * offset.x + m_upDir.normalized * offset.y;
            else
                offset = -newDir.normalized * offset.magnitude;
        }

        Transform (newTarget + offset, newDir != Vector3.zero ? newDir.normalized : m_viewDir, m_upDir);
        // The target is set after Transform, which leaves it untouched.
        m_viewTarget = newTarget;
    }

    private float   m_distance;
    private float   m_srcDistance;
    private float   m_targetDistance;

    bool                                m_moveToRequested   = false;
    float                               m_moveToTime        = 0.0f;
    OnViewTransitionEvent               m_moveToEvent       = null;
    OnViewTransitionEvent               m_moveToEndEvent    = null;
    private bool                        m_rotateToRequested   = false;
    private float                       m_rotateToTime        = 0.0f;

    private bool                        m_moveAlongRequested   = false;
    private OnViewTransitionEvent       m_moveAlongEvent       = null;
    private OnViewTransitionEvent       m_moveAlongEndEvent    = null;
    private Bezier                      m_splineToFollow       = null;
    private float                       m_currentSplineTime    = 0.0f;

    public void StartMoveAlong(Bezier spline, OnViewTransitionEvent beginEvent = null, OnViewTransitionEvent transitionEvent = null, OnViewTransitionEvent endEvent = null)
    {
        m_moveAlongRequested = true;
        m_splineToFollow = spline;
        m_currentSplineTime = 0.0f;
        // Taken from the default position minus the default target, x and y only.
        m_moveAlongOffset = new Vector2 (m_defaultPosition.x - m_defaultTarget.x, m_defaultPosition.y - m_defaultTarget.y);
        // The orbit target becomes the spline's last control point, where the walk ends.
        m_viewTarget = spline.GetControlPoint (spline.ControlPointCount - 1);

        if (beginEvent != null) beginEvent ();
        if (OnViewTransitionBegin != null) OnViewTransitionBegin ();

        m_moveAlongEvent = transitionEvent;
        m_moveAlongEndEvent = endEvent;
    }

    public void LookAt(Vector3 target)
    {
        // Rotates only the transform; the stored view direction is unchanged, so the next
        // RefreshView overrides this.
        transform.LookAt (target);
    }

    private void RefreshView()
    {
        transform.position = m_viewPos;
        // Every pose change goes through here; a zero view direction or an up vector parallel to
        // it gives no usable rotation.
        transform.rotation = Quaternion.LookRotation (m_viewDir.normalized, m_upDir.normalized);
    }
}

/*
 * Moves an editor brush used to place track points, driven either by the mouse or by a gamepad
 * stick read through Rewired. DoOnEnter spawns the brush from the prefab near the track origin,
 * DoOnLeave destroys it, and each DoUpdate turns stick input into a camera-relative ground
 * direction before UpdateBrushPosition moves the brush. Every candidate position goes through
 * ApplyPositionConstraints, which pushes it off nearby spline points, can snap it onto the
 * previous point's direction line, keeps it within 90 degrees of that direction, clamps it to the
 * screen and maps it onto the grid. The brush exists only between DoOnEnter and DoOnLeave, and the
 * update path reads it.
 */
using Rewired;
using UnityEngine;

public abstract class TrackEditorBrushTool : TrackEditorTool
{
    [SerializeField]
    private GameObject m_brushPrefab;

    /// <summary>
    /// Reads and writes the brush transform directly, so it needs the brush created by DoOnEnter.
    /// </summary>
    protected Vector3 BrushPosition
    {
        get
        {
            return m_brush.transform.position;
        }
        set
        {
            m_brush.transform.position = value;
        }
    }
    protected TrackEditorSplinePoint m_lastOverlappedPoint;
    private GameObject m_brush;
    /// <summary>
    /// Mouse position at the last brush move; the mouse moves the brush only after drifting more
    /// than 0.4 pixels from it.
    /// </summary>
    private Vector3 m_mousePos = Vector3.zero;
    /// <summary>
    /// Seconds the stick has been held; it goes back to zero on the frame the brush enters the
    /// snapped state.
    /// </summary>
    protected float m_snapToDirTimer = 0.0f;
    protected bool m_snappedToDir   = false;
    private Vector3 m_gamepadMoveDirection = Vector3.zero;
protected override string GetToolName()
    {
        return "BrushTool";
    }
    protected override void DoOnEnter(bool firstTool, bool isFirstToolWithinGroup)
    {
        if (m_brushPrefab == null)
        {
            Debug.LogError("Invalid member in brush tool.");
            return;
        }

        Vector3 trackZeroPoint = new Vector3(0.0f, m_defaultTrackHeight, 0.0f);

        m_brush = Instantiate(m_brushPrefab);
        m_brush.transform.parent = transform;
        // Starts four grid cells along +X from the point (0, default track height, 0).
        m_brush.transform.position = trackZeroPoint + Vector3.right * Camera.GridCellSize * 4.0f;
        // Recording the mouse now keeps the first update from moving the brush unless the mouse
        // actually moves.
        m_mousePos = Input.mousePosition;
    }
    protected override void DoOnLeave()
    {
        Destroy(m_brush);
        m_brush = null;
    }
    protected override void DoUpdate()
    {
        // Cleared every frame, so while suspended the gamepad branch sees no movement and leaves
        // the brush alone.
        m_gamepadMoveDirection = Vector3.zero;
        if(!Suspended)
        { 
            Vector2 axis = Player.GetAxis2D(RewiredActions.TrackEditorBrushHorizontal, RewiredActions.TrackEditorBrushVertical);

            Vector3 cameraForward = Camera.transform.TransformDirection(Vector3.forward);
            cameraForward.y = 0.0f;
            cameraForward = cameraForward.normalized;
            // Forward is flattened onto the XZ plane and turned 90 degrees about Y: forward
            // (0,0,1) gives right (1,0,0).
            Vector3 cameraRight = new Vector3(cameraForward.z, 0.0f, -cameraForward.x);

            // Normalizing gives full speed at any stick deflection and equal speed on diagonals; a
            // zero axis stays zero.
            m_gamepadMoveDirection = (axis.x * cameraRight + axis.y * cameraForward).normalized;
        }
        UpdateBrushPosition();
    }
    private void UpdateBrushPosition()
    {
        // Static mouse
        if (Player.controllers.GetLastActiveController().type == ControllerType.Mouse)
        {
            if (Vector3.Distance(Input.mousePosition, m_mousePos) > 0.4f)
            {
                Vector3 newPos = Vector3.zero;
                if(GetGridPositionUnderCursor(ref newPos))
                {
                    bool snapToDir = false;
                    // The mouse path skips the overlap push but can snap to the previous
                    // direction; the snapped flag is discarded.
                    m_brush.transform.position = ApplyPositionConstraints(GetSnappedPos(newPos), false, true, ref snapToDir);
                }

                m_mousePos = Input.mousePosition;
            }
        }
        else // Gamepad
        {
            if (m_gamepadMoveDirection.sqrMagnitude > 0.01f)
            {
                m_snapToDirTimer += Time.deltaTime;
                // A sideways axis perpendicular to both the previous point's direction and its
                // normal.
                Vector3 posNormalDir = Vector3.Cross(TrackSpline.PrevPoint.Direction.normalized, TrackSpline.PrevPoint.Normal.normalized);
                // True when the brush, one step ahead, lies on the positive side of the plane
                // through the previous point with this axis as its normal.
                bool moveDirIsInFront  = Vector3.Dot((m_brush.transform.position + m_gamepadMoveDirection - TrackSpline.PrevPoint.transform.position).normalized, posNormalDir) > 0.0f;
                // True when the stick points further away from that plane on the side the brush is
                // on; false means it heads back across it.
                bool moveDirIsOnSameDir = Vector3.Dot(moveDirIsInFront ? posNormalDir : -posNormalDir, m_gamepadMoveDirection.normalized) > 0.0f;

                bool snappedLastFrame = m_snappedToDir;
                // Snapping to the previous direction stays active while the first 0.4 s of holding
                // the stick have not passed, or while the stick points back across the previous
                // point's side plane. The brush moves 60 units a second (one a frame at 60 fps).
                m_brush.transform.position = ApplyPositionConstraints(m_brush.transform.position + m_gamepadMoveDirection * Time.deltaTime * 60.0f, true, !moveDirIsOnSameDir || m_snapToDirTimer < 0.4f, ref m_snappedToDir);

                // The timer restarts only on the transition into snapping, not while snapping
                // continues.
                if(!snappedLastFrame && m_snappedToDir)
                {
                    m_snapToDirTimer = 0.0f;
                }

            }
        }
    }
    /// <summary>
    /// Steps run in order and later ones override earlier ones: overlap push, direction snap,
    /// 90-degree cone, screen clamp, grid mapping, global limits. The snap and cone steps start
    /// from the raw pos, so when they apply they discard the overlap push.
    /// </summary>
    private Vector3 ApplyPositionConstraints(Vector3 pos, bool checkOverlapping, bool snapToPreviousDir, ref bool snappedToPreviousDir)
    {
        Vector3 correctedPos = pos;
        snappedToPreviousDir = false;

        Vector3 prevPointPos = TrackSpline.PrevPoint.transform.position;
        Vector3 prevPointDir = TrackSpline.PrevPoint.Direction;
        Vector3 dirToPos = (pos - prevPointPos).normalized;

        TrackEditorSplinePoint overlappedPoint = null;
        // The last control point is passed as the point to ignore.
        bool isOverlapping = IsOverlappingPoint(correctedPos, TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1], out overlappedPoint);

        // Overlapping
        if (checkOverlapping && isOverlapping)
        {
            Vector3 overlappedPointPos = overlappedPoint.transform.position;
            // Pushes the position out to exactly 16 units from the overlapped point, the overlap
            // radius; within about 0.32 units (sqrMagnitude 0.1) the direction is undefined, so it
            // moves half a grid cell along -X.
            correctedPos = (correctedPos - overlappedPointPos).sqrMagnitude > 0.1f ? overlappedPointPos + (correctedPos - overlappedPointPos).normalized * 16.0f : overlappedPointPos + Vector3.left * Grid.CellSize * 0.5f;
        }

        // Change orientation
        if (TrackSpline.PrevPoint.PointIndex != 0)
        {
            if (snapToPreviousDir)
            {
                // proj is the foot of the perpendicular from pos onto the line through the
                // previous point along its direction; it is snapped to when within 5 units.
                Vector3 proj = prevPointPos + Vector3.Project(pos - prevPointPos, prevPointDir);
                if (Vector3.Distance(pos, proj) < 5.0f && !isOverlapping)
                {
                    snappedToPreviousDir = true;
                    correctedPos = proj;
                }
            }
            if (Vector3.Angle(prevPointDir, dirToPos) > 90.0f)
            {
                // Beyond 90 degrees, RotateTowards turns the previous direction exactly 90 degrees
                // toward dirToPos. Example: direction (1,0,0) and offset (-3,0,4) give axis
                // (0,0,1) and projected offset (0,0,4), on the cone's edge.
                correctedPos = prevPointPos + Vector3.Project(pos - prevPointPos, Vector3.RotateTowards(prevPointDir, dirToPos, Mathf.PI * 0.5f, 0.0f));
            }
        }

        // Stay inside screen area limits
        Vector3 scrPos = Camera.Camera.WorldToScreenPoint(correctedPos);
        // Clamps to the camera's pixel rect and keeps the depth, so the brush can't leave the
        // view.
        scrPos = new Vector3(Mathf.Clamp(scrPos.x, Camera.Camera.pixelRect.x, Camera.Camera.pixelRect.x + Camera.Camera.pixelRect.width), Mathf.Clamp(scrPos.y, Camera.Camera.pixelRect.y, Camera.Camera.pixelRect.y + Camera.Camera.pixelRect.height), scrPos.z);

        // Map constraints
        Vector3 gridPosUnderCursor = scrPos;
        // When the grid lookup fails, the unclamped world position from the earlier steps is kept.
        if (GetGridPositionUnderPos(ref gridPosUnderCursor))
        {
            correctedPos = gridPosUnderCursor;
        }

        ApplyGlobalLimitsConstraints(ref correctedPos);

        return correctedPos;
    }

    /// <summary>
    /// Returns the first match in list order: a non-helper spline point other than ignorePoint
    /// within 16 units. The first control point counts only when the list holds exactly three
    /// entries.
    /// </summary>
    private bool IsOverlappingPoint(Vector3 pos, TrackEditorSelectable ignorePoint, out TrackEditorSplinePoint overlappedPoint)
    {
        foreach (TrackEditorSelectable point in TrackSpline.ControlPoints)
        {
            if (point != ignorePoint && !point.IsHelper && point is TrackEditorSplinePoint && Vector3.Distance(point.transform.position, pos) < 16.0f)
            {
                if (point != TrackSpline.ControlPoints[0] || TrackSpline.ControlPoints.Count == 3)
                {
                    overlappedPoint = point as TrackEditorSplinePoint;
                    return true;
                }
            }
        }
        overlappedPoint = null;
        return false;
    }

}

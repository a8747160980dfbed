using UnityEngine;

/// <summary>
/// One on-curve control point of the editor spline (every other control point of the quadratic
/// Bezier). User points alternate with helper points, whose place follows from the user points around.
/// </summary>
public class TrackEditorSplinePoint : TrackEditorSelectable
{
    private bool m_isHelper;
    private bool m_showDirection;
    private bool m_showReverseDirection;
    private bool m_showLimitLines;
    private bool m_showRadiusHelper;
    private bool m_showTransversal;

    /// <summary>
    /// True for an automatic point between two user points.
    /// </summary>
    public override bool IsHelper
    {
        get { return m_isHelper; }
    }

    /// <summary>
    /// Index of this point among the Bezier control points (twice its index among the points).
    /// </summary>
    public int PointIndex
    {
        get { return Index * 2; }
    }

    /// <summary>
    /// Track normal (up) at this point.
    /// </summary>
    public Vector3 Normal
    {
        get { return Spline.GetPointNormal(this); }
    }

    /// <summary>
    /// Normalized direction of the track at this point.
    /// </summary>
    public Vector3 Direction
    {
        get { return Spline.GetPointDirection(this); }
    }

    /// <summary>Shows the direction arrow.</summary>
    public bool ShowDirection { set { m_showDirection = value; } }

    /// <summary>Shows the arrow of the incoming direction.</summary>
    public bool ShowReverseDirection { set { m_showReverseDirection = value; } }

    /// <summary>Shows the track limit lines.</summary>
    public bool ShowLimitLines { set { m_showLimitLines = value; } }

    /// <summary>Shows the no-overlap radius.</summary>
    public bool ShowRadiusHelper { set { m_showRadiusHelper = value; } }

    /// <summary>Shows the transversal line.</summary>
    public bool ShowTransversal { set { m_showTransversal = value; } }

    internal void SetHelper(bool isHelper)
    {
        m_isHelper = isHelper;
        gameObject.name = isHelper ? "HelperPoint" : "SplinePoint";
        RefreshCollider();
    }

    /// <summary>
    /// Moves the point being drawn by delta and reshapes the curve from the previous point to it.
    /// direction, when not zero, points back from the point along its incoming tangent (otherwise the
    /// curve is an arc continuing the previous point's heading); normal becomes the point's normal.
    /// </summary>
    public void MoveForSampling(Vector3 delta, Vector3 direction, Vector3 normal)
    {
        if (IsEditable)
        {
            Spline.MovePointForSampling(Index, delta, direction, normal);
        }
    }

    /// <summary>
    /// Whether the point moved by offset lies inside the global edit zone (TrackEditorTool limits).
    /// </summary>
    public bool IsWithinGlobalEditZone(Vector3 offset)
    {
        Vector3 pos = transform.position + offset;
        return Mathf.Abs(pos.x - TrackEditorTool.Origin.x) <= TrackEditorTool.SideRadius &&
               Mathf.Abs(pos.z - TrackEditorTool.Origin.z) <= TrackEditorTool.SideRadius &&
               pos.y >= TrackEditorTool.MinHeight && pos.y <= TrackEditorTool.MaxHeight;
    }

    /// <summary>
    /// Moves a user point and its tangents; helpers only follow their user points.
    /// </summary>
    public override void Move(Vector3 delta)
    {
        if (IsEditable && !IsHelper)
        {
            Spline.MovePoint(Index, delta);
        }
    }

    /// <summary>
    /// Clamps dir so the point stays inside the edit zone.
    /// </summary>
    public override void ApplyDirGlobalLimitsConstraints(ref Vector3 dir)
    {
        Vector3 pos = transform.position;
        Vector3 target = pos + dir;
        target.x = Mathf.Clamp(target.x, TrackEditorTool.Origin.x - TrackEditorTool.SideRadius, TrackEditorTool.Origin.x + TrackEditorTool.SideRadius);
        target.y = Mathf.Clamp(target.y, TrackEditorTool.MinHeight, TrackEditorTool.MaxHeight);
        target.z = Mathf.Clamp(target.z, TrackEditorTool.Origin.z - TrackEditorTool.SideRadius, TrackEditorTool.Origin.z + TrackEditorTool.SideRadius);
        dir = target - pos;
    }

    /// <summary>
    /// Turns a user point's direction (yaw, pitch) or normal (roll).
    /// </summary>
    public override void Rotate(float angle, ERotationAxis axis, bool refresh)
    {
        if (IsEditable && !IsHelper)
        {
            Spline.RotatePoint(Index, angle, axis, refresh);
        }
    }

    /// <summary>
    /// A user point not at the start of a loop can be deleted while enough points remain.
    /// </summary>
    public override bool CanBeDeleted()
    {
        return IsEditable && !IsHelper && Spline.CanDeletePoint(Index);
    }

    /// <summary>
    /// Deletes the point: the curves on both sides become one pair.
    /// </summary>
    public override void RemoveFromSpline()
    {
        if (CanBeDeleted())
        {
            Spline.DeletePoint(Index);
        }
    }

    /// <summary>
    /// Widens (or narrows) the track at a user point.
    /// </summary>
    public override void ChangeWidth(float step)
    {
        if (IsEditable && !IsHelper)
        {
            Spline.ChangePointWidth(Index, step);
        }
    }

    /// <summary>
    /// Refreshes the sections of the pairs on both sides of the point.
    /// </summary>
    public override void RefreshRenderPointsAround(bool prioritize = false, bool updateColliders = false, bool skipPreview = false)
    {
        if (IsEditable)
        {
            Spline.RefreshSectionsAround(Index, prioritize, updateColliders, skipPreview);
        }
    }
}

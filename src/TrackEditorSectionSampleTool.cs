/*
 * Samples a new track section with a brush, building spline points toward EndPoint. On entering,
 * it either recreates the start point at the leftmost section's first point or resumes from the
 * last two spline points. Each frame the brush drags the last control point, and adding a point or
 * reaching EndPoint ends the section. FinalizeSection moves the last point onto EndPoint, oriented
 * against the tangent that BackgroundSpline has there.
 */
using UnityEngine;
using Rewired;

public class TrackEditorSectionSampleTool : TrackEditorSplineSampleTool
{
    public TrackEditorSelectable EndPoint { get; set; }
    public Bezier BackgroundSpline { get; set; }
    public TrackEditorSplineSection LeftmostSection { get; set; }
    public TrackEditorSplineSection RightmostSection { get; set; }

    protected override Vector3 GetStartupPosition()
    {
        return m_gridPlaneOrigin;
    }

    /// <summary>
    /// Faces along the grid direction, with the grid normal as up.
    /// </summary>
    protected override Quaternion GetStartupRotation()
    {
        return Quaternion.LookRotation(m_gridPlaneDir, m_gridPlaneNormal);
    }

    protected override void DoOnEnter(bool isStartupTool, bool isFirstToolWithinGroup)
    {
        // Cleared before base.DoOnEnter so the flag already holds during that call.
        m_usedefaultStartLine = false;

        base.DoOnEnter(isStartupTool, isFirstToolWithinGroup);

        if (isFirstToolWithinGroup) {
            // If first tool within group, then we need to recreate the start point
            AddPoint(LeftmostSection.FirstPoint.transform.position, true);
            TrackSpline.TrackManager.RefreshSpline(TrackSpline.BezierSpline, false); // Needed to refresh spline and have the new section's helper point to be properly located
            // The brush starts, snapped, at the rightmost section's first point.
            BrushPosition = GetSnappedPos(RightmostSection.FirstPoint.transform.position);
        } else {
            // If it's not the first tool within group just setup the previous position and set the initial point (start angle) to the last added point
            m_prevPoint = TrackSpline.PrevPoint.transform.position;
            m_prevPaintPosition = TrackSpline.LastPoint.transform.position;
            m_hasInitialPoint = true;

            BrushPosition = GetSnappedPos(TrackSpline.LastPoint.transform.position);
        }
    }

    protected override void DoOnLeave()
    {
        base.DoOnLeave();
    }

    protected override void UpdateMoving()
    {
        // Update last point
        Vector3 snappedPos = GetSnappedPos(BrushPosition);
        Vector3 deltaMove = snappedPos - m_prevPaintPosition;

        // Only moves of more than 1 unit are applied. m_prevPaintPosition stays put until then, so
        // small moves add up.
        if (deltaMove.sqrMagnitude > 1f) {
            TrackEditorSelectable lastPoint = TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1];

            // Pointing at EndPoint snaps the last point onto it instead of letting it follow the
            // brush.
            if (IsPointingAtSplinePoint(EndPoint)) {
                FinalizeSection();
            } else {
                TrackSpline.PrevPoint.ShowDirection = true;
                TrackSpline.PrevPoint.ShowTransversal = true;
                (lastPoint  as TrackEditorSplinePoint).MoveForSampling(deltaMove, Vector3.zero,  m_gridPlaneNormal);
            }
            m_prevPaintPosition = snappedPos;
        }
    }

    protected override void OnAddPoint(InputActionEventData inputData)
    {
        if (Suspended)
            return;

        m_snapToStartPlane = false;
        m_numPointsToTwist = 1;
        int lastIndex = TrackSpline.BezierSpline.ControlPointCount - 1;
        // The grid is re-aimed along the last segment before the point is added.
        RefreshGridParameters(TrackSpline.BezierSpline.GetControlPoint(lastIndex), TrackSpline.BezierSpline.GetControlPoint(lastIndex - 1), TrackSpline.PrevPoint.Normal); 

        Vector3 finalPos = BrushPosition;

        // Pointing at EndPoint exits without adding a point. A point is also skipped when the last
        // control point overlaps EndPoint.
        if (IsPointingAtSplinePoint(EndPoint)) {
            ExitTool();
        } else {
            if (!IsOverlappingPoint(TrackSpline.BezierSpline.GetControlPoint(lastIndex), EndPoint)) {
                RefreshCamera(TrackSpline.LastPoint);
                AddPoint(finalPos);
            }
        }
    }

    protected override void OnUndo(InputActionEventData inputData)
    {
        // Undo is refused at four curves or fewer, so the start of the section stays.
        if (TrackSpline.CurveCount > 4) {
            base.OnUndo(inputData);
        }
    }

    protected override void OnFinalize(InputActionEventData inputData)
    {
        if (Suspended)
            return;

        // Requires more than two curves; otherwise finalizing does nothing.
        if (TrackSpline.CurveCount > 2) {
            FinalizeSection();
            ExitTool();
        }
    }

    private void FinalizeSection() {
        TrackSpline.PrevPoint.ShowDirection = false;
        TrackSpline.PrevPoint.ShowTransversal = false;

        int endIndex = (EndPoint as TrackEditorSplinePoint).PointIndex;
        // Tangent of BackgroundSpline at EndPoint's index, from that control point to the next
        // one. Its reverse is passed to MoveForSampling, together with the offset that brings the
        // last point onto EndPoint.
        Vector3 dir = BackgroundSpline.GetControlPoint(endIndex + 1) - BackgroundSpline.GetControlPoint(endIndex);
        Vector3 finalPos = TrackSpline.LastPoint.transform.position;
        TrackSpline.LastPoint.MoveForSampling(EndPoint.transform.position - finalPos, -dir.normalized, m_gridPlaneNormal);
    }
}

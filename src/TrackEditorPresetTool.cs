/*
 * Lets the user append preset track pieces from a browser on the canvas. The browser opens when
 * the tool is entered and closes when it is left, with preview, append and undo callbacks.
 * Appending only sets a pending flag; the next DoUpdate adds a spline point 10 units past the last
 * control point, along the direction of the final segment. Undo removes the last two sections.
 * While the twist flag is set, each selected item is rolled by a fixed step every frame.
 */
using UnityEngine;
using Rewired;

public class TrackEditorPresetTool : TrackEditorTool
{
    /// <summary>
    /// Passed to the preset browser. When UseSubSpline is set, an append that leaves the last point
    /// within 20 units of it finishes the tool.
    /// </summary>
    public TrackEditorSelectable EndPoint { get; set; }
    public bool UseSubSpline { get; set; }
    private bool m_pendingAddPoint = false;
    /// <summary>
    /// Number of points the twist applies to. It is reset to 1 on each added point and set to half
    /// the previewed preset's curve count.
    /// </summary>
    protected int m_numPointsToTwist = 1;
    private bool m_isTwisting = false;
    private float m_twistAngleStep;
    private float m_twistAngle = 0;

	protected override void RegisterInputs()
	{
        base.RegisterInputs();
	}

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();
    }

    protected override string GetToolName()
    {
        return "PresetTool";
    }

    protected override void DoOnEnter(bool firstTool, bool isFirstToolWithinGroup)
    {
        base.DoOnEnter(firstTool, isFirstToolWithinGroup);

        Canvas.TogglePresetBrowser(true, TrackSpline, null, null, OnPreviewPresetFromBrowser, OnAppendPresetFromBrowser, OnUndo, EndPoint, UseSubSpline);
        Canvas.SetupPresetBrowserInputs();
    }

    protected override void DoOnLeave()
    {
        base.DoOnLeave();

        // The grid plane is set from the previous spline point's direction, normal and position as
        // the tool is left.
        m_gridPlaneDir = TrackSpline.PrevPoint.Direction.normalized;
        m_gridPlaneNormal = TrackSpline.PrevPoint.Normal.normalized;
        m_gridPlaneOrigin = TrackSpline.PrevPoint.transform.position;
        Canvas.TogglePresetBrowser(false, TrackSpline, null, null, null, null, OnUndo, EndPoint, UseSubSpline);

        Canvas.ResetPresetBrowserInputs();
    }

    protected override void DoUpdate()
    {
        // Add pending spline points
        if (m_pendingAddPoint) {
            AddPoint();
            // Cleared right after adding, so each append adds one point.
            m_pendingAddPoint = false;
        }

        // Twist track
        if (m_isTwisting) {
            UpdateTwisting();
        }
    }

    /// <summary>
    /// Rolls each selected item by m_twistAngleStep, which is ±2, on every frame the flag is set.
    /// </summary>
    private void UpdateTwisting() {
        if ( m_isTwisting ) {
            foreach (TrackEditorSelectable item in SelectedItems) {
                item.Rotate(m_twistAngleStep, TrackEditorSelectable.ERotationAxis.Roll, true);
            }
        }
    }

    /// <summary>
    /// Resets the twist state and aims the grid along the last segment. For example, a last control
    /// point at (10, 0, 0) after one at (5, 0, 0) gives direction (1, 0, 0), and the new point is
    /// appended 10 units ahead at (20, 0, 0).
    /// </summary>
    private void AddPoint()
    {
        m_twistAngle = 0;
        m_numPointsToTwist = 1;

        int lastIndex = TrackSpline.BezierSpline.ControlPointCount - 1;
        RefreshGridParameters(TrackSpline.BezierSpline.GetControlPoint(lastIndex), TrackSpline.BezierSpline.GetControlPoint(lastIndex - 1), TrackSpline.LastPoint.Normal);

        RefreshCamera(TrackSpline.LastPoint);
        TrackSpline.LastPoint.RefreshRenderPointsAround(false, true, false);

        AddPoint(TrackSpline.BezierSpline.GetControlPoint(lastIndex) + m_gridPlaneDir.normalized * 10f, true);
    }

    protected void RefreshGridParameters(Vector3 point, Vector3 prevPoint, Vector3 prevNormal)
    {
        m_gridPlaneDir = (point - prevPoint).normalized;
        m_gridPlaneNormal = prevNormal;
        m_gridPlaneOrigin = point;
    }

    /// <summary>
    /// When curves exist, the direction and transversal guides pass from the previous point to the
    /// last one, and the last control point's move is ended. Only then are the new point and a
    /// helper point in the newest section added.
    /// </summary>
    protected void AddPoint(Vector3 currentPos, bool force = false)
    {
        if (TrackSpline.CurveCount > 0) {
            TrackSpline.PrevPoint.ShowDirection = false;
            TrackSpline.PrevPoint.ShowTransversal = false; 

            TrackSpline.LastPoint.ShowDirection = true;
            TrackSpline.LastPoint.ShowTransversal = true;

            TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1].StopMove();
        }

        TrackSpline.AppendPoint(currentPos);
        TrackSpline.InsertSectionHelperPoint(TrackSpline.Sections.Count - 1); 
    }

	private void OnPreviewPresetFromBrowser(TrackEditorPreset preset)
    {
        m_twistAngle = 0;
        // Integer division: 6 curves twist 3 points, and 5 curves twist 2.
        m_numPointsToTwist = preset.Bezier.CurveCount / 2;
    }

    /// <summary>
    /// The point is still queued when the tool finishes here.
    /// </summary>
    private void OnAppendPresetFromBrowser(TrackEditorPreset preset)
    {
        m_pendingAddPoint = true;

        // A looped track is done after any append. A sub-spline is done once its last point lies
        // within 20 units of EndPoint, compared squared (400).
        if (TrackSpline.Loop) {
            IsDone = true;
        } else if (UseSubSpline) {
            float newPointDistThreshold = 20.0f;
            Vector3 newPointPos = TrackSpline.LastPoint.transform.position;
            if ((EndPoint.transform.position - newPointPos).sqrMagnitude < newPointDistThreshold * newPointDistThreshold) {
                IsDone = true;
            }
        }
    }
    
    protected virtual void OnUndo()
    {
        // Requires more than two curves, so the first curves are never removed; each undo removes
        // two sections.
        if (TrackSpline.CurveCount > 2) {
            TrackSpline.PrevPoint.ShowDirection = false;
            TrackSpline.PrevPoint.ShowTransversal = false; 

            TrackSpline.RemoveLastSection();
            TrackSpline.RemoveLastSection();

            // Guides are shown again unless the new previous point is the very first one.
            if (TrackSpline.PrevPoint.PointIndex > 0) {
                TrackSpline.PrevPoint.ShowDirection = true;
                TrackSpline.PrevPoint.ShowTransversal = true; 
            }

            int prevIndex = TrackSpline.PrevPoint.PointIndex;
            Vector3 prevPoint = TrackSpline.BezierSpline.GetControlPoint(prevIndex);
            // The grid direction comes from the control point before, or from the one after when
            // the previous point is at index 0.
            m_gridPlaneDir = prevIndex > 0 ? (prevPoint - TrackSpline.BezierSpline.GetControlPoint(prevIndex - 1)).normalized : (TrackSpline.BezierSpline.GetControlPoint(prevIndex + 1) - prevPoint).normalized;

            m_gridPlaneNormal = TrackSpline.PrevPoint.Normal;
            m_gridPlaneOrigin = prevPoint;
            RefreshCamera(TrackSpline.PrevPoint);

            // The last point's normal is rotated onto the previous point's normal, then the last
            // helper point is repositioned.
            TrackSpline.RotateNormal(TrackSpline.LastPoint.PointIndex, Quaternion.FromToRotation(TrackSpline.LastPoint.Normal, TrackSpline.PrevPoint.Normal));
            TrackSpline.UpdateHelperPoint(TrackSpline.LastHelper.PointIndex, false);

            m_twistAngle = 0;
        } 
    }

    /// <summary>
    /// The twist handlers set a per-frame step of -2 or +2, and OnStopTwist ends the twist.
    /// </summary>
    private void OnStartTwistLeft(InputActionEventData inputData) {
        m_isTwisting = true;
        m_twistAngleStep = -2;
    }

    private void OnStartTwistRight(InputActionEventData inputData) {
        m_isTwisting = true;
        m_twistAngleStep = 2;
    }

    private void OnStopTwist(InputActionEventData inputData) {
        m_isTwisting = false;
    }
}

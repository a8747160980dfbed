/*
 * Grows a track spline by sampling the brush: on each update the last control point follows the
 * brush position, and the select action commits it and appends a fresh point to keep dragging.
 * DoOnEnter must leave an initial point, setting m_hasInitialPoint, before UpdateMoving runs from
 * DoUpdate. UpdateMoving also closes the loop when the brush points at the first point, and keeps
 * new points out of a 16-unit radius around existing ones. Elevation, twist, snapping to a
 * horizontal plane and undo all change the same last point and the inherited grid-plane fields
 * (m_gridPlaneDir, m_gridPlaneNormal, m_gridPlaneOrigin). These grid-plane fields set the plane
 * that the brush moves on.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class TrackEditorSplineSampleTool : TrackEditorBrushTool
{
	private const int ActionStartDraw = RewiredActions.TrackEditorSelect;
	private const int ActionElevateUp = RewiredActions.TrackEditorElevateUp;
	private const int ActionElevateDown = RewiredActions.TrackEditorElevateDown;
	private const int ActionSnapToPlane = RewiredActions.TrackEditorSnapToPlane;
	private const int ActionUndo = RewiredActions.TrackEditorUndo;

	/// <summary>
	/// Gates UpdateMoving; set by AddPoint or by resuming an existing spline, and cleared by
	/// ExitTool.
	/// </summary>
	protected bool m_hasInitialPoint;
	private bool m_pendingAddPoint;
	protected bool m_snapToStartPlane;

	// 'Sample' behaviour
	private bool m_isTwisting;
	/// <summary>
	/// Twist state: m_twistAngle accumulates m_twistAngleStep per update and is clamped to ±179
	/// degrees in DoUpdate.
	/// </summary>
	private float m_twistAngleStep;
	private float m_twistAngle;
	private bool m_isElevating;
	private float m_elevationStep;

	/// <summary>
	/// Brush position at the last sample; UpdateMoving moves the last point by the offset from
	/// here.
	/// </summary>
	protected Vector3 m_prevPaintPosition = Vector3.zero;
	protected Vector3 m_prevPoint = Vector3.zero;
	protected bool m_usedefaultStartLine = true;
	// Temporal variables to store grid parameters while snapping to start plane
	private Vector3 m_bkpGridPlaneDirection = Vector3.left;
	private Vector3 m_bkpGridPlaneNormal = Vector3.up;
	private Vector3 m_bkpGridPlaneOrigin = Vector3.zero;

	// Number of recent points that receive the twist
	protected int m_numPointsToTwist = 1;

	/// <summary>
	/// Set to an elevation direction while an elevate button is held, and back to All2D on release.
	/// </summary>
	private TrackEditorSelectable.EMoveDirection m_moveDirection = TrackEditorSelectable.EMoveDirection.All2D;

	private List<TrackEditorSelectable> m_selectablesUnderCursor = new List<TrackEditorSelectable>(4);

	protected virtual Vector3 GetStartupPosition()
	{
		return new Vector3(0f, m_defaultTrackHeight, 0f);
	}

	protected virtual Quaternion GetStartupRotation()
	{
		return Quaternion.LookRotation(Vector3.forward, Vector3.up);
	}

	protected override void RegisterInputs()
	{
		base.RegisterInputs();

		RegisterButtonInput(ActionStartDraw, InputActionEventType.ButtonJustPressed, OnAddPoint);

		RegisterButtonInput(ActionSnapToPlane, InputActionEventType.ButtonJustPressed, OnSnapToStartPlane);

		RegisterButtonInput(ActionUndo, InputActionEventType.ButtonJustPressed, OnUndo);

		RegisterButtonInput(ActionElevateUp, InputActionEventType.ButtonJustPressed, OnStartElevateUp);
		RegisterButtonInput(ActionElevateUp, InputActionEventType.ButtonJustReleased, OnStopElevate);

		RegisterButtonInput(ActionElevateDown, InputActionEventType.ButtonJustPressed, OnStartElevateDown);
		RegisterButtonInput(ActionElevateDown, InputActionEventType.ButtonJustReleased, OnStopElevate);
	}

	protected override void UnregisterInputs()
	{
		base.UnregisterInputs();
		UnregisterButtonInput(OnAddPoint);
		UnregisterButtonInput(OnSnapToStartPlane);
		UnregisterButtonInput(OnUnsnapFromStartPlane);
		UnregisterButtonInput(OnUndo);
		UnregisterButtonInput(OnStartElevateUp);
		UnregisterButtonInput(OnStartElevateDown);
		UnregisterButtonInput(OnStopElevate);
	}

	protected override string GetToolName()
	{
		return "SampleTool";
	}

	/// <summary>
	/// Either seeds a new spline at the startup position or resumes from the spline's last point.
	/// For a startup tool, it also realigns the grid and camera.
	/// </summary>
	protected override void DoOnEnter(bool isStartupTool, bool isFirstToolWithinGroup)
	{
		base.DoOnEnter(isStartupTool, isFirstToolWithinGroup);

		// Add initial point at the startup position and setup the grid
		if (m_usedefaultStartLine && TrackSpline.ControlPoints.Count == 0)
		{
			// Forced, so the grid-cell distance check in AddPoint cannot skip this first point.
			AddPoint(GetStartupPosition(), true);
		}
		else
		{
			// Resumes drawing from the existing last point; the grid plane fields still hold what
			// DoOnLeave saved.
			m_hasInitialPoint = true;
			m_prevPaintPosition = TrackSpline.LastPoint.transform.position;
			BrushPosition = TrackSpline.LastPoint.transform.position;
			Grid.Transform(m_gridPlaneOrigin, Quaternion.LookRotation(m_gridPlaneDir, m_gridPlaneNormal));
		}

		// Startup the camera to start point
		if (isStartupTool)
		{
			RefreshGridParameters(GetStartupPosition(), GetStartupPosition(), Vector3.up);
			// Sets the system aligned with the grid
			Grid.Transform(GetStartupPosition(), GetStartupRotation());
			switch (Camera.ViewType)
			{
				case TrackEditorCamera.EViewType.Flat:
					Camera.StartMoveTo(m_gridPlaneOrigin, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
					break;
				case TrackEditorCamera.EViewType.Orthogonal:
					// Flips the plane normal so that it points downward, then flattens it against
					// the (1, 1.5, 1) normal to get the orthogonal camera's view direction.
					Vector3 projectedVector = Vector3.ProjectOnPlane(m_gridPlaneNormal.y > 0 ? -m_gridPlaneNormal : m_gridPlaneNormal, new Vector3(1f, 1.5f, 1f));
					Camera.StartRotateTo(m_gridPlaneOrigin, projectedVector, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
					break;
			}
		}
	}

	protected override void DoOnLeave()
	{
		base.DoOnLeave();

		// Update starting state of grid
		m_gridPlaneDir = (TrackSpline.BezierSpline.GetControlPoint(1) - TrackSpline.BezierSpline.GetControlPoint(0)).normalized;
		m_gridPlaneNormal = TrackSpline.BezierSpline.GetNormal(0f);
		m_gridPlaneOrigin = TrackSpline.ControlPoints[0].transform.position;
	}

	protected override void DoUpdate()
	{
		base.DoUpdate();

		if (m_pendingAddPoint)
		{
			ForceAddPoint();
			m_pendingAddPoint = false;
		}

		if (m_hasInitialPoint)
		{
			UpdateMoving();
		}

		if (m_isElevating)
		{
			// A step of ±1 unit per update along the grid normal is applied only when the moved
			// point would still project inside the camera's pixel rect, so the point cannot be
			// raised off-screen.
			var elevatedPos = TrackSpline.LastPoint.transform.position + m_gridPlaneNormal * m_elevationStep;
			var elevatedScreenPos = Camera.Camera.WorldToScreenPoint(elevatedPos);
			if (elevatedScreenPos.x >= Camera.Camera.pixelRect.x && elevatedScreenPos.x <= Camera.Camera.pixelRect.x + Camera.Camera.pixelRect.width &&
				elevatedScreenPos.y >= Camera.Camera.pixelRect.y && elevatedScreenPos.y <= Camera.Camera.pixelRect.y + Camera.Camera.pixelRect.height)
			{
				TrackSpline.LastPoint.MoveForSampling(m_gridPlaneNormal * m_elevationStep, Vector3.zero, m_gridPlaneNormal);
			}
		}

		if (m_isTwisting)
		{
			// Clamps the running angle at ±179 degrees and applies only the remainder. For
			// example, at 178 with step 2 the sum is 180, so the angle becomes 179 and angleChange
			// becomes 1.
			float angleChange = m_twistAngleStep;
			m_twistAngle += m_twistAngleStep;
			if (Mathf.Abs(m_twistAngle) > 179f)
			{
				float twistAngle = 179f * Mathf.Sign(m_twistAngle);
				angleChange = twistAngle - (m_twistAngle - m_twistAngleStep);
				m_twistAngle = twistAngle;
			}
			// The index steps back by two per point to pass over the helper that AddPoint inserts
			// after each point. Older points get a smaller share: with step 2 and three points,
			// they roll by 2, 1 and about 0.67 degrees.
			for (int i = 0; i < m_numPointsToTwist; ++i)
			{
				// Rotate the points the same amount of degrees
				float anglePartition = angleChange / (i + 1);
				var currentPoint = (TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1 - (i * 2)] as TrackEditorSplinePoint);
				currentPoint.Rotate(anglePartition, TrackEditorSelectable.ERotationAxis.Roll, true);
			}
		}

		if (m_lastOverlappedPoint != null)
		{
			// 16.1 is just above the 16-unit push-out in UpdateMoving, so the radius helper stays
			// visible while the last point rests exactly on the boundary.
			bool overlap = Vector3.Distance(TrackSpline.LastPoint.transform.position, m_lastOverlappedPoint.transform.position) < 16.1f;
			m_lastOverlappedPoint.ShowRadiusHelper = overlap;
			if (!overlap)
			{
				m_lastOverlappedPoint = null;
			}
		}
	}

	/// <summary>
	/// Moves the last point with the brush once it has moved more than sqrt(0.4), about 0.63 units,
	/// since the last sample, or closes the loop when the brush points at the first point.
	/// </summary>
	protected virtual void UpdateMoving()
	{
		Vector3 currentPos = BrushPosition;

		Vector3 nextPointSegment = currentPos - m_prevPaintPosition;

		// Closing the loop drops the last two sections, which are the point being dragged and its
		// helper, and then joins the spline end to the start.
		if (TrackSpline.CurveCount > 2 && IsPointingAtSplinePoint(TrackSpline.ControlPoints[0]))
		{
			if (!TrackSpline.Loop)
			{
				TrackSpline.PrevPoint.ShowDirection = false;
				TrackSpline.PrevPoint.ShowTransversal = false;
				TrackSpline.LastPoint.ShowLimitLines = false;

				TrackSpline.RemoveLastSection();
				TrackSpline.RemoveLastSection();
				TrackSpline.LoopSpline();
				m_prevPaintPosition = currentPos;
			}
		}
		else if (nextPointSegment.sqrMagnitude > 0.4f)
		{
			// Nothing to overlap, we can place a new point
			if (!IsOverlappingPoint(currentPos, TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1], ref m_lastOverlappedPoint))
			{
				// Moving away from a closed loop reopens it and starts a new point at the brush.
				if (TrackSpline.Loop)
				{
					TrackSpline.UnloopSpline();

					AddPoint(currentPos, true);
				}
				else
				{
					TrackEditorSelectable previousControlPoint = TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1];
					(previousControlPoint as TrackEditorSplinePoint).MoveForSampling(nextPointSegment, Vector3.zero, m_gridPlaneNormal);
					TrackSpline.UpdateNormal((previousControlPoint as TrackEditorSplinePoint).PointIndex, ComputeCurrentPointNormal());
					TrackSpline.LastPoint.Rotate(m_twistAngle, TrackEditorSelectable.ERotationAxis.Roll, false);
				}
			}
			else
			{
				TrackEditorSelectable previousControlPoint = TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1];
				// Pushes the position out to exactly 16 units from the overlapped point along the
				// line from that point to the brush. The offset is then recomputed from this
				// clamped position.
				currentPos = m_lastOverlappedPoint.transform.position + ((currentPos - m_lastOverlappedPoint.transform.position).normalized * 16f);
				nextPointSegment = currentPos - m_prevPaintPosition;
				(previousControlPoint as TrackEditorSplinePoint).MoveForSampling(nextPointSegment, Vector3.zero, m_gridPlaneNormal);
				TrackSpline.UpdateNormal((previousControlPoint as TrackEditorSplinePoint).PointIndex, ComputeCurrentPointNormal());
				TrackSpline.LastPoint.Rotate(m_twistAngle, TrackEditorSelectable.ERotationAxis.Roll, false);
			}

			m_prevPaintPosition = currentPos;
		}
	}

	/// <summary>
	/// Commits the dragged point and starts a new one at the same place. The new point is skipped
	/// if the brush overlaps the first point or is less than one grid cell from the last added
	/// point.
	/// </summary>
	protected virtual void OnAddPoint(InputActionEventData inputData)
	{
		if (Suspended) return;

		m_snapToStartPlane = false;

		m_twistAngle = 0f;

		// Each time have an angle to rotate the point, the number of points to rotated is reset to 1
		m_numPointsToTwist = 1;

		m_snappedToDir = false;
		m_snapToDirTimer = 0f;

		// Update the grid to the last point, it will become active in the next frame
		int lastIndex = TrackSpline.BezierSpline.ControlPointCount - 1;
		// The grid is taken from the last segment's direction and the last point's normal.
		RefreshGridParameters(TrackSpline.BezierSpline.GetControlPoint(lastIndex), TrackSpline.BezierSpline.GetControlPoint(lastIndex - 1), TrackSpline.LastPoint.Normal);

		BrushPosition = TrackSpline.BezierSpline.GetControlPoint(TrackSpline.BezierSpline.ControlPointCount - 1);
		// A loop with more than four curves finishes the tool; smaller loops do nothing here.
		if (TrackSpline.Loop)
		{
			if (TrackSpline.CurveCount > 4)
			{
				ExitTool();
			}
		}
		else if (!IsOverlappingPoint(BrushPosition, TrackSpline.ControlPoints[0]))
		{
			RefreshCamera(TrackSpline.LastPoint);
			TrackSpline.LastPoint.RefreshRenderPointsAround();
			AddPoint(BrushPosition);
		}
	}

	/// <summary>
	/// Same sequence as OnAddPoint, but it ignores Suspended and overlap with the first point, and
	/// it forces AddPoint past its distance check.
	/// </summary>
	private void ForceAddPoint()
	{
		m_snapToStartPlane = false;

		m_twistAngle = 0f;

		// Each time have an angle to rotate the point, the number of points to rotated is reset to 1
		m_numPointsToTwist = 1;

		m_snappedToDir = false;
		m_snapToDirTimer = 0f;

		// Update the grid to the last point, it will become active in the next frame
		int lastIndex = TrackSpline.BezierSpline.ControlPointCount - 1;
		RefreshGridParameters(TrackSpline.BezierSpline.GetControlPoint(lastIndex), TrackSpline.BezierSpline.GetControlPoint(lastIndex - 1), TrackSpline.LastPoint.Normal);

		BrushPosition = TrackSpline.BezierSpline.GetControlPoint(lastIndex);
		if (TrackSpline.Loop)
		{
			if (TrackSpline.CurveCount > 4)
			{
				ExitTool();
			}
		}
		else
		{
			RefreshCamera(TrackSpline.LastPoint);
			TrackSpline.LastPoint.RefreshRenderPointsAround();
			AddPoint(BrushPosition, true);
		}
	}

	/// <summary>
	/// Without force, a point less than one grid cell from m_prevPoint is dropped; with cell size
	/// 4, a squared distance under 16 returns early.
	/// </summary>
	public void AddPoint(Vector3 currentPos, bool force = false)
	{
		float cellSize = Grid.CellSize;
		if (!force)
		{
			Vector3 dist = currentPos - m_prevPoint;
			if (dist.sqrMagnitude < cellSize * cellSize)
			{
				return;
			}
		}
		m_prevPoint = currentPos;
		m_prevPaintPosition = currentPos;

		// If there's no line drawn and we have reached this function, there's an initial point set
		m_hasInitialPoint = true;

		// Hide data helpers and lines from previous point and show it in the new
		if (TrackSpline.CurveCount > 0)
		{
			TrackSpline.PrevPoint.ShowDirection = false;
			TrackSpline.PrevPoint.ShowTransversal = false;
			TrackSpline.LastPoint.ShowDirection = true;
			TrackSpline.LastPoint.ShowTransversal = true;
			TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1].StopMove();
		}

		// Each appended point is followed by a section helper, which is why other code steps the
		// control point list by two.
		TrackSpline.AppendPoint(currentPos);
		TrackSpline.InsertSectionHelperPoint(TrackSpline.Sections.Count - 1);

		TrackSpline.PrevPoint.ShowLimitLines = false;
		TrackSpline.LastPoint.ShowLimitLines = true;

		ClearManipulated();
		HighlightItems(new List<TrackEditorSelectable>() { TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1] });
	}

	/// <summary>
	/// Clearing m_hasInitialPoint stops UpdateMoving on later updates.
	/// </summary>
	protected void ExitTool()
	{
		// Finalize tool
		m_hasInitialPoint = false;
		IsDone = true;
	}

	/// <summary>
	/// overlappedPoint is written only when true is returned. The first control point counts only
	/// while the list holds exactly three entries.
	/// </summary>
	protected bool IsOverlappingPoint(Vector3 pos, TrackEditorSelectable ignorePoint, ref TrackEditorSplinePoint overlappedPoint)
	{
		foreach (var point in TrackSpline.ControlPoints)
		{
			if (point != ignorePoint)
			{
				if (IsOverlappingPoint(pos, point))
				{
					if (point != TrackSpline.ControlPoints[0] || TrackSpline.ControlPoints.Count == 3)
					{
						overlappedPoint = point as TrackEditorSplinePoint;
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Helpers and non-spline selectables never overlap; spline points overlap within 16 units.
	/// </summary>
	protected bool IsOverlappingPoint(Vector3 pos, TrackEditorSelectable selectable)
	{
		if (!selectable.IsHelper && selectable is TrackEditorSplinePoint)
		{
			if (Vector3.Distance(selectable.transform.position, pos) < 16f)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Rotates the grid normal by the turn from the grid direction to the last segment. When the
	/// two are nearly opposite (dot below -0.99), the plain grid normal is returned instead,
	/// because that rotation is unstable.
	/// </summary>
	protected virtual Vector3 ComputeCurrentPointNormal()
	{
		int lastIndex = TrackSpline.BezierSpline.ControlPointCount - 1;

		Vector3 currentDir = (TrackSpline.BezierSpline.GetControlPoint(lastIndex) - TrackSpline.BezierSpline.GetControlPoint(lastIndex - 1)).normalized;
		return Vector3.Dot(m_gridPlaneDir, currentDir) >= -0.99f ? Quaternion.FromToRotation(m_gridPlaneDir, currentDir) * m_gridPlaneNormal : m_gridPlaneNormal;
	}

	protected bool IsPointingAtSplinePoint(TrackEditorSelectable point)
	{
		Vector3 start = Camera.Camera.WorldToScreenPoint(point.transform.position);
		start.z = 0f;
		Vector3 end = Camera.Camera.WorldToScreenPoint(BrushPosition);
		end.z = 0f;

		// Requires the brush to be within 20 pixels on screen and within 400 world units, so a
		// distant point that projects nearby does not count.
		return Vector3.Distance(start, end) < 20f && Vector3.Distance(point.transform.position, BrushPosition) < 400f;
	}

	/// <summary>
	/// Saves the grid plane to the backup fields, then lays it flat at the default track height
	/// below or above the last point.
	/// </summary>
	private void OnSnapToStartPlane(InputActionEventData inputData)
	{
		m_bkpGridPlaneDirection = m_gridPlaneDir;
		m_bkpGridPlaneNormal = m_gridPlaneNormal;
		m_bkpGridPlaneOrigin = m_gridPlaneOrigin;

		// Tilts the direction with the same rotation that brings the normal to up, so the heading
		// is kept.
		m_gridPlaneDir = Quaternion.FromToRotation(m_gridPlaneNormal, Vector3.up) * m_gridPlaneDir;
		m_gridPlaneNormal = Vector3.up;
		m_gridPlaneOrigin = new Vector3(TrackSpline.LastPoint.transform.position.x, m_defaultTrackHeight, TrackSpline.LastPoint.transform.position.z);
		Grid.Transform(m_gridPlaneOrigin, Quaternion.LookRotation(Vector3.Cross(m_gridPlaneDir, m_gridPlaneNormal), m_gridPlaneNormal));

		// A joystick brush is simply dropped to the default height, while a mouse brush is
		// re-picked on the new grid under the cursor.
		if (Player.controllers.GetLastActiveController().type == ControllerType.Joystick)
		{
			BrushPosition = new Vector3(BrushPosition.x, m_defaultTrackHeight, BrushPosition.z);
		}
		else
		{
			Vector3 destPos = Vector3.zero;
			if (GetGridPositionUnderCursor(ref destPos))
			{
				BrushPosition = destPos;
			}
		}

		m_prevPaintPosition = TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1].transform.position;

		// Turns the last point's normal to up to match the flat plane, then refreshes the helper
		// that follows it.
		TrackSpline.RotateNormal(TrackSpline.LastPoint.PointIndex, Quaternion.FromToRotation(TrackSpline.LastPoint.Normal, Vector3.up));
		TrackSpline.UpdateHelperPoint(TrackSpline.LastHelper.PointIndex, false);

		m_snapToStartPlane = true;

		// Avoid twisting after this operation
		m_twistAngle = 0f;
	}

	/// <summary>
	/// Does nothing unless a snap is active; restores the saved plane and puts the brush back onto
	/// it.
	/// </summary>
	private void OnUnsnapFromStartPlane(InputActionEventData inputData)
	{
		if (m_snapToStartPlane)
		{
			m_gridPlaneDir = m_bkpGridPlaneDirection;
			m_gridPlaneNormal = m_bkpGridPlaneNormal;
			m_gridPlaneOrigin = m_bkpGridPlaneOrigin;
			Grid.Transform(m_gridPlaneOrigin, Quaternion.LookRotation(Vector3.Cross(m_gridPlaneDir, m_gridPlaneNormal), m_gridPlaneNormal));

			if (Player.controllers.GetLastActiveController().type == ControllerType.Joystick)
			{
				BrushPosition = m_gridPlaneOrigin + Vector3.ProjectOnPlane(BrushPosition - m_gridPlaneOrigin, m_gridPlaneNormal);
			}
			else
			{
				Vector3 destPos = Vector3.zero;
				if (GetGridPositionUnderCursor(ref destPos))
				{
					BrushPosition = destPos;
				}
			}
		}
	}

	/// <summary>
	/// Removes the dragged point and its helper, then rebuilds the grid and brush around the new
	/// last committed point. This needs more than two curves.
	/// </summary>
	protected virtual void OnUndo(InputActionEventData inputData)
	{
		if (TrackSpline.CurveCount > 2)
		{
			TrackSpline.PrevPoint.ShowDirection = false;
			TrackSpline.PrevPoint.ShowTransversal = false;
			TrackSpline.LastPoint.ShowLimitLines = false;

			TrackSpline.RemoveLastSection();
			TrackSpline.RemoveLastSection();

			if (TrackSpline.PrevPoint.PointIndex > 0)
			{
				TrackSpline.PrevPoint.ShowDirection = true;
				TrackSpline.PrevPoint.ShowTransversal = true;
				TrackSpline.LastPoint.ShowLimitLines = true;
			}
			int prevIndex = TrackSpline.PrevPoint.PointIndex;
			Vector3 prevPointPos = TrackSpline.BezierSpline.GetControlPoint(prevIndex);
			// The direction is the segment entering the previous point, or the one leaving it when
			// that point is the first.
			m_gridPlaneDir = prevIndex > 0 ? (prevPointPos - TrackSpline.BezierSpline.GetControlPoint(prevIndex - 1)).normalized : (TrackSpline.BezierSpline.GetControlPoint(prevIndex + 1) - prevPointPos).normalized;
			m_gridPlaneNormal = TrackSpline.PrevPoint.Normal;
			m_gridPlaneOrigin = prevPointPos;
			RefreshCamera(TrackSpline.PrevPoint);
			// Places the brush 40 units ahead along the previous point's direction.
			BrushPosition = TrackSpline.PrevPoint.transform.position + TrackSpline.PrevPoint.Direction * 40f;
			m_prevPaintPosition = TrackSpline.ControlPoints[TrackSpline.ControlPoints.Count - 1].transform.position;
			// Aligns the new last point's normal with the previous point's, so it starts without a
			// roll.
			TrackSpline.RotateNormal(TrackSpline.LastPoint.PointIndex, Quaternion.FromToRotation(TrackSpline.LastPoint.Normal, TrackSpline.PrevPoint.Normal));
			TrackSpline.UpdateHelperPoint(TrackSpline.LastHelper.PointIndex, false);

			// Avoid twisting after this operation
			m_twistAngle = 0f;
		}
	}

	/// <summary>
	/// Closes the spline in place of the point being dragged, sets the grid from the final segment,
	/// and ends the tool.
	/// </summary>
	protected virtual void OnFinalize(InputActionEventData inputData)
	{
		if (Suspended) return;

		if (TrackSpline.CurveCount > 2)
		{
			// Hide data helpers and lines from previous point
			TrackSpline.PrevPoint.ShowDirection = false;
			TrackSpline.PrevPoint.ShowTransversal = false;
			TrackSpline.LastPoint.ShowLimitLines = false;

			// Remove the last two points: the last is to close the spline, and the last-but-one is the current direction
			TrackSpline.RemoveLastSection();
			TrackSpline.RemoveLastSection();
			TrackSpline.LoopSpline();

			int lastIndex = TrackSpline.BezierSpline.ControlPointCount - 1;
			RefreshGridParameters(TrackSpline.BezierSpline.GetControlPoint(lastIndex), TrackSpline.BezierSpline.GetControlPoint(lastIndex - 1), TrackSpline.LastPoint.Normal);

			ExitTool();
		}
	}

	/// <summary>
	/// Twist handlers set a step of ±2 degrees per update, which DoUpdate applies while
	/// m_isTwisting is set.
	/// </summary>
	private void OnStartTwistLeft(InputActionEventData inputData)
	{
		m_isTwisting = true;
		m_twistAngleStep = -2;
	}

	private void OnStartTwistRight(InputActionEventData inputData)
	{
		m_isTwisting = true;
		m_twistAngleStep = 2;
	}

	private void OnStopTwist(InputActionEventData inputData)
	{
		m_isTwisting = false;
	}

	/// <summary>
	/// Starts a move on the selected items when OperateOnSelected is set, otherwise on the
	/// highlighted ones. DoUpdate then raises the last point one unit per update.
	/// </summary>
	private void OnStartElevateUp(InputActionEventData inputData)
	{
		m_isElevating = true;
		m_elevationStep = 1;

		m_moveDirection = TrackEditorSelectable.EMoveDirection.ElevationUp;

		// Prepare actors before initializing with the move (will create history step)
		List<TrackEditorSelectable> startingActors = OperateOnSelected ? SelectedItems : HighlightedItems;
		foreach (TrackEditorSelectable actor in startingActors)
		{
			actor.StartMove();
		}
	}

	private void OnStartElevateDown(InputActionEventData inputData)
	{
		m_isElevating = true;
		m_elevationStep = -1;

		m_moveDirection = TrackEditorSelectable.EMoveDirection.ElevationDown;

		// Prepare actors before initializing with the move (will create history step)
		List<TrackEditorSelectable> startingActors = OperateOnSelected ? SelectedItems : HighlightedItems;
		foreach (TrackEditorSelectable actor in startingActors)
		{
			actor.StartMove();
		}
	}

	/// <summary>
	/// Ends the elevation; it calls StopMove on the set that the same OperateOnSelected choice
	/// gives at release.
	/// </summary>
	private void OnStopElevate(InputActionEventData inputData)
	{
		m_isElevating = false;
		m_moveDirection = TrackEditorSelectable.EMoveDirection.All2D;

		// The same items as the move was started on are stopped here.
		List<TrackEditorSelectable> startingActors = OperateOnSelected ? SelectedItems : HighlightedItems;
		foreach (TrackEditorSelectable actor in startingActors)
		{
			actor.RefreshRenderPointsAround();
			actor.StopMove();
		}
	}
}

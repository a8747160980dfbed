/*
 * Drags the highlighted track items with the mouse or gamepad, and raises or lowers items while an
 * elevation button is held. Button handlers set m_isMoving or m_isElevating, call StartMove on the
 * items and lock the selection. DoUpdate then runs UpdateMoving or UpdateElevating each frame, and
 * the stop handlers call StopMove, unlock the selection and refresh render points. UpdateMoving
 * turns cursor or stick motion into a world vector limited to the current move direction. When
 * exactly one spline point is dragged, ApplyPositionConstraints can pull it onto the line of a
 * nearby spline point on either side. Collider updates on all sections stay suspended for the
 * whole drag.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
public class TrackEditorMoveTool : TrackEditorSplinePointSelectTool
{
    /// <summary>
    /// Screen position that the next drag step is measured from. After a constrained single-point
    /// step it holds the screen position where the point landed, not the cursor.
    /// </summary>
    private Vector3 m_prevMovePosition = Vector3.zero;
    private Vector3 m_prevMoveDirection = Vector3.zero;
    /// <summary>
    /// Limits which world axes a drag step may use. The move shortcut sets it to All2D, and it is
    /// ElevationUp or ElevationDown while an elevate button is held.
    /// </summary>
    private TrackEditorSelectable.EMoveDirection m_moveDirection = TrackEditorSelectable.EMoveDirection.All2D;
	private bool m_isMoving;
    private bool m_isElevating;
    /// <summary>
    /// Either +1 or -1; this much world height is added to every elevated item each frame while the
    /// button is held.
    /// </summary>
    private float m_elevationStep;
    /// <summary>
    /// Seconds since the gamepad drag last newly snapped to the previous point's line. While it is
    /// under 0.4 the snap stays enabled even when the stick pushes away; the next-direction timer
    /// works the same way.
    /// </summary>
    private float m_snapToPrevDirTimer;
    /// <summary>
    /// Result of the last gamepad snap test, kept between frames so that a new snap can be detected
    /// and can restart its timer.
    /// </summary>
    private bool m_snappedToPrevDir;
    private float m_snapToNextDirTimer;
    private bool m_snappedToNextDir;
   
    
    protected override void RegisterInputs()
    {
        base.RegisterInputs();

        // The move button must be held for 0.1 seconds before a drag starts, so a quicker tap
        // starts no drag. The release handler uses the same hold time.
        RegisterButtonInput("TrkEdMove", InputActionEventType.ButtonPressedForTime, OnStartMovingShortcut, 0.1f);
        RegisterButtonInput("TrkEdMove", InputActionEventType.ButtonPressedForTimeJustReleased, OnStopMovingShortcut, 0.1f);

        // Both elevate buttons stop through OnStopElevate when released.
        RegisterButtonInput("TrkEdElevateUp", InputActionEventType.ButtonJustPressed, OnStartElevateUp);
        RegisterButtonInput("TrkEdElevateUp", InputActionEventType.ButtonJustReleased, OnStopElevate);

        RegisterButtonInput("TrkEdElevateDn", InputActionEventType.ButtonJustPressed, OnStartElevateDown);
        RegisterButtonInput("TrkEdElevateDn", InputActionEventType.ButtonJustReleased, OnStopElevate);
    }

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();

        UnregisterButtonInput(OnStartMovingShortcut);
        UnregisterButtonInput(OnStopMovingShortcut);
        UnregisterButtonInput(OnStartElevateUp);
        UnregisterButtonInput(OnStartElevateDown);
        UnregisterButtonInput(OnStopElevate);
    }

    protected override string GetToolName()
    {
        return "MoveTool";
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

		// Moving takes priority: elevation is only updated on frames with no drag in progress.
		if ( m_isMoving ) {
			UpdateMoving(GetCursorScreenPos());
		} else if (m_isElevating) {
            UpdateElevating();
        }
    }


    /// <summary>
    /// Pulls pos onto the straight line through the control point (ControlPointsPerCurveCount - 1)
    /// * 2 indices back, and likewise forward, when pos lies within 5 units of that line; it then
    /// applies the global limits. If that count were 4, point 9 would look back to 3 and forward to
    /// 15. Both flags are cleared first, so a disabled or missed snap reports false.
    /// </summary>
    protected void ApplyPositionConstraints(ref Vector3 pos, int pointIndex, bool snapToPrevDir, ref bool snappedToPrevDir, bool snapToNextDir, ref bool snappedToNextDir )
    {
        snappedToPrevDir = false;
        snappedToNextDir = false;

        if ( snapToPrevDir ) {
            int prevControlPoint = pointIndex - (TrackSpline.ControlPointsPerCurveCount - 1) * 2;
            Vector3 prevSplinePos = TrackSpline.BezierSpline.GetControlPoint(prevControlPoint);
            // The line runs from that point toward the control point after it, which gives the
            // spline's direction there.
            Vector3 prevSplineDir = (TrackSpline.BezierSpline.GetControlPoint(prevControlPoint + 1) - prevSplinePos).normalized;
            // Projection of pos onto that line. With the line along x through the origin, pos (3,
            // 0, 4) projects to (3, 0, 0) at distance 4, which is under 5, so it snaps.
            Vector3 prevSplineProjPositionNorm = prevSplinePos + Vector3.Project(pos - prevSplinePos, prevSplineDir);

            if (Vector3.Distance(pos, prevSplineProjPositionNorm) < 5f) {
                pos = prevSplineProjPositionNorm;
                snappedToPrevDir = true;
            }
        }
            
        if (snapToNextDir ) {
            int nextControlPoint = pointIndex + (TrackSpline.ControlPointsPerCurveCount - 1) * 2;
            Vector3 nextSplinePos = TrackSpline.BezierSpline.GetControlPoint(nextControlPoint);
            // On the forward side the line runs from the point back toward the control point
            // before it.
            Vector3 nextSplineDir = (TrackSpline.BezierSpline.GetControlPoint(nextControlPoint - 1) - nextSplinePos).normalized;
            Vector3 nextSplineProjPositionNorm = nextSplinePos + Vector3.Project(pos - nextSplinePos, nextSplineDir);
                
            if (Vector3.Distance(pos, nextSplineProjPositionNorm) < 5f) {
                pos = nextSplineProjPositionNorm;
                snappedToNextDir = true;
            }
        }
            
        // Global limits are applied after any snap, so they have the final say over the position.
        ApplyGlobalLimitsConstraints(ref pos);
    }

    /// <summary>
    /// Applies one drag step only when the cursor has moved more than sqrt(40), about 6.3 screen
    /// units, from m_prevMovePosition. Smaller motions are ignored until they add up past that
    /// distance. The step starts as the gamepad world direction and is replaced by a grid direction
    /// from the screen delta when the mouse was the last active controller.
    /// </summary>
    private void UpdateMoving(Vector3 cursorScreenPos) {
		Vector3 moveDirection = m_gamepadMoveWorldDirection;
        if ((cursorScreenPos - m_prevMovePosition).sqrMagnitude > 40f ) {
            if (Player.controllers.GetLastActiveController().type == ControllerType.Mouse)
            {
                GetGridDirection(ref moveDirection, m_prevMovePosition, cursorScreenPos);

                // Near-axis mouse motion is straightened: when x is more than four times y, as in
                // (8, 1.5), y is dropped, while (8, 3) keeps both.
                if (Mathf.Abs(moveDirection.x) > Mathf.Abs(moveDirection.y)*4f) {
                    moveDirection.y = 0;
                }
                if (Mathf.Abs(moveDirection.y) > Mathf.Abs(moveDirection.x)*4f) {
                    moveDirection.x = 0;
                }
            }		

            // All2D keeps x and z, Left/Right keep only x, and Up/Down keep only z. The elevation
            // modes take a vertical direction from the screen delta instead.
            switch (m_moveDirection) {
                case TrackEditorSelectable.EMoveDirection.All2D:
                    moveDirection.y = 0;
                    break;
                case TrackEditorSelectable.EMoveDirection.Left:
                case TrackEditorSelectable.EMoveDirection.Right:
                    moveDirection.y = 0;
                    moveDirection.z = 0;
                    break;
                case TrackEditorSelectable.EMoveDirection.Up:
                case TrackEditorSelectable.EMoveDirection.Down:
                    moveDirection.x = 0;
                    moveDirection.y = 0;
                    break;
                case TrackEditorSelectable.EMoveDirection.ElevationUp:
                case TrackEditorSelectable.EMoveDirection.ElevationDown:
                    GetVerticalDirection(ref moveDirection, m_prevMovePosition, cursorScreenPos);
                    break;
            }

            m_prevMoveDirection += moveDirection;

            // Apply additional constraints if moving a single point
            if (HighlightedItems.Count == 1 && HighlightedItems[0] is TrackEditorSplinePoint &&
                m_moveDirection != TrackEditorSelectable.EMoveDirection.ElevationDown && m_moveDirection != TrackEditorSelectable.EMoveDirection.ElevationUp) {
                // With the mouse, both snaps are always enabled and their results are discarded.
                // The step becomes the constrained position minus the current one.
                if (Player.controllers.GetLastActiveController().type == ControllerType.Mouse) {
                    bool dummy = false;
                    Vector3 newPos = HighlightedItems[0].transform.position + moveDirection;
                    ApplyPositionConstraints(ref newPos, (HighlightedItems[0] as TrackEditorSplinePoint).PointIndex, true, ref dummy, true, ref dummy);
                    moveDirection = newPos - HighlightedItems[0].transform.position;
                    // The next step is measured from the constrained point's screen position,
                    // keeping the cursor's depth, rather than from the cursor. So while the point
                    // is held on a line, the cursor's offset from it counts toward the next
                    // threshold of 40.
                    m_prevMovePosition = Camera.Camera.WorldToScreenPoint(newPos);
                    m_prevMovePosition.z = cursorScreenPos.z;
                } else if (m_gamepadMoveWorldDirection.sqrMagnitude > 0.01f) {
                    m_snapToPrevDirTimer += Time.deltaTime;
                    m_snapToNextDirTimer += Time.deltaTime;

                    TrackEditorSplinePoint hp = HighlightedItems[0] as TrackEditorSplinePoint;
                    // The spline points two neighbours away on each side. Their direction and
                    // normal define the planes tested below, and OnStartMoving shows their
                    // direction guides.
                    TrackEditorSplinePoint prevHp = HighlightedItems[0].LeftNeighbour.LeftNeighbour as TrackEditorSplinePoint;
                    TrackEditorSplinePoint nextHp = HighlightedItems[0].RightNeighbour.RightNeighbour as TrackEditorSplinePoint;
                    // Transversal axis of the previous point, the cross product of its direction
                    // and normal; it serves as the normal of a plane through that point.
                    Vector3 prevSplineTransversalNorm = Vector3.Cross(prevHp.Direction.normalized, prevHp.Normal.normalized);
                    // True when the target position lies on the positive side of that plane.
                    bool inPrevSideNorm = Vector3.Dot((hp.transform.position + m_gamepadMoveWorldDirection - prevHp.transform.position).normalized, prevSplineTransversalNorm) > 0;
                    // True when the stick pushes further toward the side the point is already on,
                    // that is, away from the plane through the previous point.
                    bool approchingPrevSplineFromSideNorm = Vector3.Dot(inPrevSideNorm ? prevSplineTransversalNorm : -prevSplineTransversalNorm, m_gamepadMoveWorldDirection.normalized) > 0;
                    Vector3 nextSplineTransversalNorm = Vector3.Cross(nextHp.Direction.normalized, nextHp.Normal.normalized);
                    bool inNextSideNorm = Vector3.Dot((hp.transform.position + m_gamepadMoveWorldDirection - nextHp.transform.position).normalized, nextSplineTransversalNorm) > 0;
                    bool approchingNextSplineFromSideNorm = Vector3.Dot(inNextSideNorm ? nextSplineTransversalNorm : -nextSplineTransversalNorm, m_gamepadMoveWorldDirection.normalized) > 0;
					
                    bool prevSnapped = m_snappedToPrevDir; 
                    bool nextSnapped = m_snappedToNextDir; 
                    Vector3 newPos = hp.transform.position + moveDirection;
                    // A snap is tested unless the stick pushes away and at least 0.4 seconds have
                    // passed since the last new snap. So a freshly snapped point holds for 0.4
                    // seconds, and after that, pushing away lets it go. Snap results are stored in
                    // the fields for the next frame.
                    ApplyPositionConstraints(ref newPos, hp.PointIndex, !approchingPrevSplineFromSideNorm || m_snapToPrevDirTimer < 0.4f, ref m_snappedToPrevDir, !approchingNextSplineFromSideNorm || m_snapToNextDirTimer < 0.4f, ref m_snappedToNextDir);
                    moveDirection = newPos - HighlightedItems[0].transform.position;
                    m_prevMovePosition = Camera.Camera.WorldToScreenPoint(newPos);
                    m_prevMovePosition.z = cursorScreenPos.z;
                                        
                    // A timer restarts only on a change from unsnapped to snapped, not while the
                    // snap merely persists.
                    if (!prevSnapped && m_snappedToPrevDir) {
                        m_snapToPrevDirTimer = 0;
                    }
                    if (!nextSnapped && m_snappedToNextDir) {
                        m_snapToNextDirTimer = 0f;
                    }
                } 
            } else {
                // The multi-item path, the elevation modes and a single point driven by a still
                // stick measure the next step from the cursor itself.
                m_prevMovePosition = cursorScreenPos;
            }
						
            // Apply movement constraints
            for (int i = 0; i < HighlightedItems.Count; ++i) {
                HighlightedItems[i].ApplyDirGlobalLimitsConstraints(ref moveDirection);
            }
            
            for (int i = 0; i < HighlightedItems.Count; ++i) {
                HighlightedItems[i].Move(moveDirection);
            }

            // Marks that a drag step happened; OnStopMoving clears it.
            IgnoreClick = true;
        }
    }

    /// <summary>
    /// Adds m_elevationStep world units of height to each item every frame, so the climb rate
    /// follows the frame rate. As in UpdateMoving, every item clamps the direction before any item
    /// moves.
    /// </summary>
    private void UpdateElevating() {
        if ( m_isElevating ) {
            // Vector2.up converts to (0, 1, 0), so the step is purely vertical.
            Vector3 direction = Vector2.up*m_elevationStep;
            List<TrackEditorSelectable> moveItems = OperateOnSelected ? SelectedItems : HighlightedItems;

            // Apply movement constraints
            for (int i = 0; i < moveItems.Count; ++i) {
                moveItems[i].ApplyDirGlobalLimitsConstraints(ref direction);
            }
            
            for (int i = 0; i < moveItems.Count; ++i) {
                moveItems[i].Move(direction);
            }
        }
    }


	protected void OnStartMovingShortcut(InputActionEventData inputData) {
        if ( Suspended)
            return;
        
        // The shortcut always drags in All2D, overwriting any elevation mode.
        m_moveDirection = TrackEditorSelectable.EMoveDirection.All2D;
		OnStartMoving(m_moveDirection);
	}

    protected void OnStopMovingShortcut(InputActionEventData inputData) {
        if (Suspended)
            return;
        
        OnStopMoving();
    }


	/// <summary>
	/// Ignored while a drag is running or the tool is suspended. With no highlighted items,
	/// m_isMoving stays false and nothing else changes. The cursor position is captured so that the
	/// first step is measured from where the drag began.
	/// </summary>
	public void OnStartMoving(TrackEditorSelectable.EMoveDirection direction)
	{
		if ( m_isMoving || Suspended )
			return;

        m_isMoving = HighlightedItems.Count > 0;
		if (m_isMoving)
		{
            // Turn off collider updates during the move to save performance (updating in FixedUpdate())
            foreach (TrackEditorSplineSection section in TrackSpline.Sections) {
                section.SuspendColliderUpdate = true;
            }

            // Shows the direction guides of the spline points two neighbours away, the same points
            // the gamepad snap tests against.
            if (HighlightedItems.Count == 1 && HighlightedItems[0] is TrackEditorSplinePoint) {
                (HighlightedItems[0].LeftNeighbour.LeftNeighbour as TrackEditorSplinePoint).ShowDirection = true;
                (HighlightedItems[0].RightNeighbour.RightNeighbour as TrackEditorSplinePoint).ShowReverseDirection = true;
            }

            m_prevMovePosition = GetCursorScreenPos();
            m_prevMoveDirection = Vector3.zero;

		    foreach (TrackEditorSelectable item in HighlightedItems) {
                item.StartMove();
            }

            // Hide the group selection
            foreach (TrackEditorSelectable item in SelectedItems) {
                item.Suspended = true;
            }

            LockSelection = true;
		}
	}
	
	/// <summary>
	/// Undoes OnStartMoving: clears the drag flags, ends the move on each highlighted item, shows
	/// the group selection again and hides the direction guides. Collider updates then resume,
	/// every section rebuilds its render points, and OnSelect runs with empty input data.
	/// </summary>
	public void OnStopMoving()
	{
        if (Suspended )
            return;
        
		m_isMoving = false;
        IgnoreClick = false;
        LockSelection = false;

		foreach (TrackEditorSelectable item in HighlightedItems) {
            item.StopMove();
        }

        foreach (TrackEditorSelectable item in SelectedItems) {
            item.Suspended = false;
        }
	
        if (HighlightedItems.Count == 1 && HighlightedItems[0] is TrackEditorSplinePoint) {
            (HighlightedItems[0].LeftNeighbour.LeftNeighbour as TrackEditorSplinePoint).ShowDirection = false;
            (HighlightedItems[0].RightNeighbour.RightNeighbour as TrackEditorSplinePoint).ShowReverseDirection = false;
        }
        
        foreach (TrackEditorSplineSection section in TrackSpline.Sections) {
            section.SuspendColliderUpdate = false;
            section.RefreshRenderPoints(false, true, false, false);
        }
        
        OnSelect(new InputActionEventData());
	}

    /// <summary>
    /// Starts raising by +1 per frame. Pressing it while a drag runs still sets m_isElevating, but
    /// DoUpdate keeps handling the drag first.
    /// </summary>
    private void OnStartElevateUp(InputActionEventData inputData) {
        m_isElevating = true;
        m_elevationStep = 1.0f;
        m_moveDirection = TrackEditorSelectable.EMoveDirection.ElevationUp;

        // Elevation starts, moves and stops either the selected or the highlighted items, as
        // UpdateElevating and OnStopElevate pick them the same way. Like the drag, it locks the
        // selection so that they stay the same items until the release.
        List<TrackEditorSelectable> moveItems = OperateOnSelected ? SelectedItems : HighlightedItems;
        foreach (TrackEditorSelectable item in moveItems) {
            item.StartMove();
        }
        LockSelection = true;
    }
    
    private void OnStartElevateDown(InputActionEventData inputData) {
        m_isElevating = true;
        // Same as OnStartElevateUp, but with a step of -1.
        m_elevationStep = -1.0f;
        m_moveDirection = TrackEditorSelectable.EMoveDirection.ElevationDown;

        List<TrackEditorSelectable> moveItems = OperateOnSelected ? SelectedItems : HighlightedItems;
        foreach (TrackEditorSelectable item in moveItems) {
            item.StartMove();
        }
        LockSelection = true;
    }

    /// <summary>
    /// Each item's nearby render points are refreshed before its move is ended. Resetting
    /// m_moveDirection to All2D returns later drag steps to the flat grid.
    /// </summary>
    private void OnStopElevate(InputActionEventData inputData) {
        m_isElevating = false;
        m_moveDirection = TrackEditorSelectable.EMoveDirection.All2D;
        LockSelection = false;
        List<TrackEditorSelectable> moveItems = OperateOnSelected ? SelectedItems : HighlightedItems;
        foreach (TrackEditorSelectable item in moveItems) {
            item.RefreshRenderPointsAround(false, true, false);
            item.StopMove();
        }
    }
}

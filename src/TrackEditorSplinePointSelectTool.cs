using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class TrackEditorSplinePointSelectTool : TrackEditorCursorTool
{
    int m_currentHighlightIndex;
    List<TrackEditorSelectable> m_highlightedItemsCache = new List<TrackEditorSelectable>(4);
    List<TrackEditorSelectable> m_highlightedItemsEmptyCache = new List<TrackEditorSelectable>();

    public bool LockSelection { get; set; }
    protected bool IgnoreClick { get; set; }

    protected override void RegisterInputs()
    {
        base.RegisterInputs();

        // Selection fires on release, not on press.
        RegisterButtonInput(RewiredActions.TrackEditorSelect, InputActionEventType.ButtonJustReleased, OnSelect);
    } //method

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();

        UnregisterButtonInput(OnSelect);
    } //method

    protected override string GetToolName()
    {
        return "SelectTool";
    } //m

    protected override void DoOnEnter(bool firstTool, bool isFirstToolWithinGroup)
    {
        base.DoOnEnter(firstTool, isFirstToolWithinGroup);

        m_currentCameraTarget = TrackSpline.ControlPoints[0] as TrackEditorSplinePoint;
        if (isFirstToolWithinGroup)
        {
            // Highlight the first point to make shure the user knows the tool move the ring around and dont enter in panic mode
            if (Player.controllers.GetLastActiveController().type == ControllerType.Joystick)
            {
                // Only gamepad users get an initial highlight; with a mouse the cursor already
                // shows what it points at.
                List<TrackEditorSelectable> highlightedItems = new List<TrackEditorSelectable>();      
                highlightedItems.Add(TrackSpline.ControlPoints[0]);
                HighlightItems(highlightedItems);
            }

            // Force an initial cursor position and selection
            switch (Camera.ViewType)
            {
                case TrackEditorCamera.EViewType.Flat:
                    Camera.StartMoveTo(m_gridPlaneOrigin, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
                    break;
                case TrackEditorCamera.EViewType.Orthogonal:
                    // Flips the normal to point downward when it points up, then projects it onto
                    // the plane with normal (1, 1.5, 1) to get the orthogonal view direction.
                    Vector3 dir = Vector3.ProjectOnPlane(m_gridPlaneNormal.y > 0 ? -m_gridPlaneNormal : m_gridPlaneNormal, new Vector3(1, 1.5f, 1));
                    Camera.StartRotateTo(m_gridPlaneOrigin, dir, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
                    break;
                default:
                    break;
            }

            m_cursorWorldPos = TrackSpline.ControlPoints[0].transform.position;
        } //if

        OperateOnSelected = true;
    } //method

    protected override void DoOnLeave()
    {
        base.DoOnLeave();
    }//method 

    protected override void DoUpdate()
    {
        base.DoUpdate();

        if (LockSelection == false)
        {
            UpdateSelecting();
        }

        // If the spline has no items (sections and control points) destroyed it
        if (TrackSpline.CurveCount == 0)
        {
            IsDone = true;
        } //if
    }//method

    public override void ChangeCamera(TrackEditorCamera camera)
    {
        // If changing to following the track on the original point it offsets it to make the camera move nicely
        if (camera.ViewType == TrackEditorCamera.EViewType.TrackFollow)
        {
            // Entering track follow shifts the target two neighbours left; leaving it shifts two
            // right. Both checks run before base.ChangeCamera, so Camera still holds the old view
            // here.
            m_currentCameraTarget = m_currentCameraTarget.LeftNeighbour.LeftNeighbour as TrackEditorSplinePoint;
        } // if

        // If we change the camera from track follow to another mode we need to go forward again at origin 
        if (Camera.ViewType == TrackEditorCamera.EViewType.TrackFollow)
        {
            m_currentCameraTarget = m_currentCameraTarget.RightNeighbour.RightNeighbour as TrackEditorSplinePoint;
        } // if

        base.ChangeCamera(camera);
    } //method

    protected virtual void UpdateSelecting()
    {
        // This can happen when panning the camera
        if (Suspended)
        {
            return;
        }//if

        m_highlightedItemsCache.Clear();
        // A gamepad uses the virtual cursor position; a mouse uses the real cursor.
        TrackEditorSelectable highlightItemCandidate = (Player.controllers.GetLastActiveController().type == ControllerType.Joystick) ?
        GetSelectableUnderPos(CursorPosition) : GetSelectableUnderCursor();

        m_highlightedItemsCache.Add(highlightItemCandidate);

        if (highlightItemCandidate is TrackEditorSplineSection)
        {
            // A section touching a helper point is highlighted together with its neighbour on that
            // side, so both are picked as one unit.
            if ((highlightItemCandidate as TrackEditorSplineSection).FirstPoint.IsHelper && highlightItemCandidate.LeftNeighbour != null)
            {
                m_highlightedItemsCache.Add(highlightItemCandidate.LeftNeighbour);
            }
            else if ((highlightItemCandidate as TrackEditorSplineSection).LastPoint.IsHelper && highlightItemCandidate.RightNeighbour != null)
            {
                m_highlightedItemsCache.Add(highlightItemCandidate.RightNeighbour);
            } //if
        } // if

        // Passes the empty list when nothing is under the cursor, so the cache never hands a
        // single null entry to HighlightItems.
        HighlightItems(highlightItemCandidate != null ? m_highlightedItemsCache : m_highlightedItemsEmptyCache);
    } //method

    public virtual void OnSelect(InputActionEventData inputData)
    {
        // This can happen when panning the camera
        if (Suspended || LockSelection)
        {
            return;
        }//if

        if (IgnoreClick == false)
        {
            if (HighlightedItems.Count > 0)
            {
                // Clears first, so the toggle below only ever adds; the Contains branch matters
                // only if the same item shows up twice among the highlighted items.
                ClearSelection();

                foreach (TrackEditorSelectable item in HighlightedItems)
                {
                    if (SelectedItems.Contains(item) == false)
                    {
                        AddItemToSelection(item);
                    }
                    else
                    {
                        RemoveItemFromSelection(item);
                    } //if
                }//foreach


                int selectedPointsCount = 0;
                Vector3 selectedPointsPos = Vector3.zero;
                Vector3 normalReference = Vector3.up;
                TrackEditorSplinePoint lastSelectedPoint = null;
                // Each point or section overwrites the grid plane, so the last one listed decides
                // it, while lastSelectedPoint keeps the first one found.
                foreach (TrackEditorSelectable item in SelectedItems)
                {
                    if (item is TrackEditorSplinePoint)
                    {
                        selectedPointsPos += item.transform.position;
                        ++selectedPointsCount;

                        int itemIndex = (item as TrackEditorSplinePoint).PointIndex;
                        // Reads control point itemIndex + 1, so the point must not be the last
                        // control point.
                        m_gridPlaneDir = (TrackSpline.BezierSpline.GetControlPoint(itemIndex + 1) - TrackSpline.BezierSpline.GetControlPoint(itemIndex)).normalized;
                        m_gridPlaneNormal = TrackSpline.BezierSpline.GetNormal(itemIndex);
                        m_gridPlaneOrigin = item.transform.position;
                        if(lastSelectedPoint == null)
                        {
                            lastSelectedPoint = item as TrackEditorSplinePoint;
                        }//if
                    }
                    else if (item is TrackEditorSplineSection)
                    {
                        selectedPointsPos += (item as TrackEditorSplineSection).FirstPoint.transform.position;
                        selectedPointsPos += (item as TrackEditorSplineSection).LastPoint.transform.position;
                        selectedPointsCount += 2;

                        if (!(item as TrackEditorSplineSection).FirstPoint.IsHelper)
                        {
                            int itemIndex = ((item as TrackEditorSplineSection).FirstPoint as TrackEditorSplinePoint).PointIndex;
                            m_gridPlaneDir = (TrackSpline.BezierSpline.GetControlPoint(itemIndex + 1) - TrackSpline.BezierSpline.GetControlPoint(itemIndex)).normalized;
                            m_gridPlaneNormal = TrackSpline.BezierSpline.GetNormal(itemIndex);
                            m_gridPlaneOrigin = (item as TrackEditorSplineSection).FirstPoint.transform.position;
                            if (lastSelectedPoint == null)
                            {
                                lastSelectedPoint = (item as TrackEditorSplineSection).FirstPoint as TrackEditorSplinePoint;
                            }//if
                        }//if
                    } // if
                }//foreach

                // Averages every collected position; a section adds both end points and counts 2,
                // so one point at (0,0,0) plus a section ending at (2,0,0) and (4,0,0) gives
                // (6,0,0)/3 = (2,0,0).
                selectedPointsPos /= selectedPointsCount;

                // In track follow mode the stored target sits two neighbours left of the real
                // point, so it is shifted two to the right before comparing with the selection.
                TrackEditorSplinePoint realCameraTarget = Camera.ViewType == TrackEditorCamera.EViewType.TrackFollow ? m_currentCameraTarget.RightNeighbour.RightNeighbour as TrackEditorSplinePoint : m_currentCameraTarget;
                // Moves the camera only when the selection starts somewhere other than the current
                // target, so clicking the same spot again does not restart a transition; a lone
                // section starting on a helper (no left neighbour) gives no point and leaves it.
                if (lastSelectedPoint != null && lastSelectedPoint != realCameraTarget)
                {
                    if (Player.controllers.GetLastActiveController().type == ControllerType.Joystick)
                    {
                        Vector3 newPos = Vector3.zero;
                        if (GetSelectableHitPointUnderPos(CursorPosition, ref newPos))
                        {
                            // Places the cursor at the hit point on the selectable and keeps it
                            // there while the camera moves.
                            KeepCursorWorldPos = true;
                            CursorWorldPosition = newPos;
                        }//if
                    }
                    // Move the camera target to the first selected selectable
                    switch (Camera.ViewType)
                    {
                        case TrackEditorCamera.EViewType.Flat:
                            Camera.StartMoveTo(selectedPointsPos, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
                            break;
                        case TrackEditorCamera.EViewType.Orthogonal:
                            Vector3 dir = Vector3.ProjectOnPlane(m_gridPlaneNormal.y > 0 ? -m_gridPlaneNormal : m_gridPlaneNormal, new Vector3(1, 1.5f, 1));
                            Camera.StartRotateTo(selectedPointsPos, dir, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
                            break;
                        case TrackEditorCamera.EViewType.TrackFollow:
                            // The move along returns the same item the call started in so I pass the current control point that is base for the track follow camera
                            TrackSpline.BezierSpline.CopyTo(ref m_cameraSpline, TrackSpline.BezierSpline.ComputePointIndex(m_currentCameraTarget.PointIndex), TrackSpline.BezierSpline.ComputePointIndex(lastSelectedPoint.PointIndex - (TrackSpline.ControlPointsPerCurveCount - 1) * 2));
                            Camera.StartMoveAlong(m_cameraSpline, OnCameraTransitionBegin, OnCameraTransition, OnCameraTransitionEnd);
                            break;
                        default:
                            break;
                    } // switch
                    // Stores the new target with the same two-to-the-left offset when the camera
                    // follows the track, keeping the rule that ChangeCamera and the comparison
                    // above rely on.
                    m_currentCameraTarget = Camera.ViewType == TrackEditorCamera.EViewType.TrackFollow ? lastSelectedPoint.LeftNeighbour.LeftNeighbour as TrackEditorSplinePoint : lastSelectedPoint;
                }//if
            }
            else
            {
                ClearSelection();
            }//if
        }  //if
    }//method

    void HighlightNextItem(float value)
    {
        // I dont want to keep this list as i cannot guarantee no new user actions affecting it, and the extra
        // cost is minimum as this is a developer feature anyway.
        List<TrackEditorSelectable> points = new List<TrackEditorSelectable>();
        // Builds an ordered list of alternating point, section pairs, skipping sections that start
        // on a helper point; the index walks this list.
        foreach (TrackEditorSelectable item in TrackSpline.Sections)
        {
            if (item is TrackEditorSplineSection && !(item as TrackEditorSplineSection).FirstPoint.IsHelper)
            {
                points.Add((item as TrackEditorSplineSection).FirstPoint);
                points.Add(item);
            }
        }

        List<TrackEditorSelectable> itemsToHighlight = new List<TrackEditorSelectable>();
        if (HighlightedItems.Count == 0)
        {
            m_currentHighlightIndex = 0;
            // Indexes points[0], so this needs at least one non-helper section.
            itemsToHighlight.Add(points[0]);
            HighlightItems(itemsToHighlight);
        }
        else
        {
            itemsToHighlight.Add(null);
            m_currentHighlightIndex += (int)Mathf.Sign(value);
            // Wraps the index both ways: with 6 entries, 6 becomes 0 and -1 becomes 5. A step of
            // -1 from 0 is the only way below zero, so adding Count once is enough.
            m_currentHighlightIndex = m_currentHighlightIndex >= 0 ? m_currentHighlightIndex % points.Count : points.Count + m_currentHighlightIndex;

            TrackEditorSelectable currentItem = points[m_currentHighlightIndex];
            itemsToHighlight[0] = currentItem;
            if (currentItem is TrackEditorSplineSection && (currentItem as TrackEditorSplineSection).LastPoint.IsHelper)
            {
                itemsToHighlight.Add(currentItem.RightNeighbour);
            } // if

            HighlightItems(itemsToHighlight);
        } // if
    } //method
}// class
